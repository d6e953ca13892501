/*
 * Sets up the application: it loads the XAML resources, registers an empty window mapping hook,
 * and shows MainPage inside a navigation page.
 */
using Microsoft.Maui.Handlers;
using Microsoft.Maui.LifecycleEvents;
using Microsoft.Maui.Platform;

namespace EduSystemViewer;


	public partial class App : global::Microsoft.Maui.Controls.Application
	{
		private const int _windowWidth = 1280;
		private const int _windowHeight = 800;

		public App()
        {
            InitializeComponent();

            WindowHandler.Mapper.AppendToMapping("IWindow", (handler, view) =>
            {
            });
			MainPage = new NavigationPage(new MainPage());
        }
	}
