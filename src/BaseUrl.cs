using Foundation;

namespace EduSystemViewer;

internal class BaseUrl
{
    public static string GetEmbededUrl()
    {
        string url = "ms-appx-web:///assets/";
        url = NSBundle.MainBundle.BundlePath;
        return url;
    }
    public static string GetLocalUrl()
    {
        string url = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        url = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
        return url;
    }
}
