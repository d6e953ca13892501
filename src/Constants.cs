/*
 * Shared names for the app's local data folder, the saved profile and download files, and an API
 * base address.
 */
namespace EduSystemViewer;

public class Constants
{
    public const string APP_FOLDER = "EduSystemX";
    public const string PROFILES_FILENAME = "profiles.js";
    public const string DOWNLOADS_FILENAME = "downloads.js";
    public const string API_URL = "https://api.example/";
}
