/*
 * Plain data holder for a bookmark's id, url, name and type.
 */
namespace EduSystemViewer;

public class Bookmark
{
    public string id;
    public string url, name, type;
}
