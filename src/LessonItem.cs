/*
 * Plain data holder for a lesson entry's name, path and type.
 */
namespace EduSystemViewer;

internal class LessonItem
{
    public string name, path, type;
}
