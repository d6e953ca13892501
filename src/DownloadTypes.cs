/*
 * Lists the kinds of download that Downloader uses to choose a save folder and extension.
 */
namespace EduSystemViewer
{
    public class DownloadTypes
    {
        public enum Types { Json, Key, Overview, Summary, Lesson, Homework }
        public DownloadTypes() { }
    }
}
