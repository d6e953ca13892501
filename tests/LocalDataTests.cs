/*
 * Tests LocalData's per-user list of downloads, read from and written to downloads.js in the
 * user's folder. Each check reads the result back through a new LocalData, so only what was
 * written to disk counts.
 */
namespace EduSystemViewer.Tests;

public class LocalDataTests : AppHost
{
    string user => Path.Combine(home, "EduSystemX", "ana");

    void write(string downloads)
    {
        Directory.CreateDirectory(user);
        File.WriteAllText(Path.Combine(user, "downloads.js"), downloads);
    }

    [Fact]
    public void notesAndBookmarksAreKeptOnADownload()
    {
        // Each entry carries "modified"; a list without it is reset, as the next test shows.
        write("[{\"id\":\"l1\",\"modified\":\"2026-01-01\"}]");
        var data = new LocalData();

        data.saveNotes("ana", "l1", "read page 3");
        data.addBookmark("ana", "l1", new Bookmark { id = "b1", name = "Start", url = "index.html", type = "page" });
        data.addBookmark("ana", "l1", new Bookmark { id = "b2", name = "End", url = "end.html", type = "page" });
        data.deleteBookmark("ana", "l1", "b1");

        // Notes and the bookmark left after deleting b1 must still be there when read through a
        // fresh LocalData.
        Assert.Equal("read page 3", new LocalData().getNotes("ana", "l1"));
        var bookmarks = new LocalData().getBookmarks("ana", "l1");
        Assert.Equal("b2", Assert.Single(bookmarks).id);
        Assert.Equal("end.html", bookmarks[0].url);
    }

    [Fact]
    public void listWithoutModifiedIsReset()
    {
        write("[{\"id\":\"old\"}]");

        Assert.Equal("[]", new LocalData().getDownloads("ana"));
        // The reset is also written back, so the file itself holds "[]".
        Assert.Equal("[]", File.ReadAllText(Path.Combine(user, "downloads.js")));
    }

    [Fact]
    public void deleteOutsideTheDownloadsFolderIsRefused()
    {
        // An id that climbs out of the downloads folder with "../" reaches the keys folder.
        write("[{\"id\":\"../keys/k\",\"modified\":\"2026-01-01\"}]");
        Directory.CreateDirectory(Path.Combine(user, "keys"));
        File.WriteAllText(Path.Combine(user, "keys", "k"), "key");

        new LocalData().deleteDownload("ana", "../keys/k");

        // The file outside the downloads folder is kept, yet the entry is still dropped from the
        // list.
        Assert.True(File.Exists(Path.Combine(user, "keys", "k")));
        Assert.Equal("[]", new LocalData().getDownloads("ana"));
    }
}
