/*
 * Shell subclass whose constructor only loads the layout declared in its XAML.
 */
namespace EduSystemViewer;


	public partial class AppShell : global::Microsoft.Maui.Controls.Shell
	{
		public AppShell()
		{
			InitializeComponent();
		}
	}
