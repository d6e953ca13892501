/*
 * Gives two base paths: the app bundle folder, and the app's folder under the local data path with
 * a trailing slash.
 */
using Foundation;

namespace EduSystemViewer;

internal class BaseUrl
{
    public static string GetEmbededUrl()
    {
        return NSBundle.MainBundle.BundlePath;
    }
    public static string GetLocalUrl()
    {
        return Path.Combine(LocalData.getLocalPath(), Constants.APP_FOLDER) + "/";
    }
}
