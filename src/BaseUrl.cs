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
        url = Path.Combine(LocalData.getLocalPath(), Constants.APP_FOLDER) + "/";
        return url;
    }
}
