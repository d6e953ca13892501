/*
 * Tests the downloads page of a teacher's profile. `record` puts lessons on disk as if they were
 * downloaded: a list in downloads.js plus one package file per id. `openDownloads` starts the app,
 * enters the profile, opens the page, and then types the given lines. Each test checks what the
 * host printed and what is left on disk.
 */
using System.Reflection;
using System.Text;
using ICSharpCode.SharpZipLib.Zip;

namespace EduSystemViewer.Tests;

public class DownloadsTests : AppHost
{
    const string teacher = "{\"username\":\"ana\",\"name\":\"Ana\",\"password\":\"1\",\"domain\":\"d\",\"role\":\"teacher\",\"language\":\"English\"}";

    string user => Path.Combine(home, "EduSystemX", "ana");

    /// <summary>
    /// One list entry in the shape that downloads.js holds; its URLs are never fetched by these
    /// tests.
    /// </summary>
    static string lesson(string id) =>
        "{\"id\":\"" + id + "\",\"name\":\"Lesson " + id + "\",\"modified\":\"2026-01-01\",\"key\":\"http://127.0.0.1/k\",\"summary\":\"http://127.0.0.1/s\",\"overview\":\"http://127.0.0.1/o/doc1\",\"url\":\"http://127.0.0.1/l\"}";

    void record(params string[] ids)
    {
        // The downloads folder is created first because the package files are written into it.
        Directory.CreateDirectory(Path.Combine(user, "downloads"));
        File.WriteAllText(Path.Combine(user, "downloads.js"), "[" + string.Join(",", ids.Select(lesson)) + "]");
        foreach (var id in ids) File.WriteAllText(Path.Combine(user, "downloads", id), "package");
    }

    // Enters the teacher's profile to the downloads page, then types the lines there.
    static string openDownloads(params string[] lines)
    {
        return run(new[] { "app://start", "EFV_Login.getCurrentUser() => " + teacher, "http://js-call/load-main=downloads" }.Concat(lines).ToArray());
    }

    [Fact]
    public void downloadsAreListedAndThePageCloses()
    {
        record("l1");

        var output = openDownloads("http://js-call/close-downloads");

        Assert.Contains("load file://" + AppContext.BaseDirectory + "html/Downloads.html", output);
        Assert.Contains("script window.isStudent = false", output);
        Assert.Contains("script window.Downloads.init([" + lesson("l1") + "])", output);
        // Closing the downloads page returns to the profiles page.
        Assert.EndsWith("screen: LoginPage\nend of input\n", output);
    }

    [Fact]
    public void deleteRemovesALessonOnlyWhenConfirmed()
    {
        record("l1", "l2");

        // "Si" equals the alert's accept button, so the first delete is confirmed; "Cancelar" does
        // not, so l2 is kept.
        var output = openDownloads("http://js-call/deleteDownload=l1", "Si", "http://js-call/deleteDownload=l2", "Cancelar");

        Assert.Contains("alert \"Borrar Lección\"", output);
        Assert.Contains("script window.Downloads.downloadDeleted('l1')", output);
        Assert.DoesNotContain("downloadDeleted('l2')", output);
        Assert.False(File.Exists(Path.Combine(user, "downloads", "l1")));
        Assert.True(File.Exists(Path.Combine(user, "downloads", "l2")));
        var downloads = File.ReadAllText(Path.Combine(user, "downloads.js"));
        Assert.DoesNotContain("\"l1\"", downloads);
        Assert.Contains("\"l2\"", downloads);
    }

    [Fact]
    public void documentOpensInThePdfViewer()
    {
        record("l1");
        Directory.CreateDirectory(Path.Combine(user, "overviews"));
        File.WriteAllText(Path.Combine(user, "overviews", "doc1.pdf"), "%PDF-1.4");

        var output = openDownloads("http://js-call/openOverview=doc1");

        // The PDF viewer is expected to be copied into the user data folder before it is loaded.
        var viewer = Path.Combine(home, "EduSystemX", "pdfjs", "web", "viewer.html");
        Assert.True(File.Exists(viewer));
        // The document path goes URI-escaped in the viewer's file parameter; the trailing newline
        // makes sure the printed URL ends there.
        Assert.Contains("load file://" + viewer + "?file=" + Uri.EscapeDataString(Path.Combine(user, "overviews", "doc1.pdf")) + "\n", output);
    }

    [Fact]
    public void lessonOpensFromItsPasswordProtectedPackage()
    {
        record("l1");
        // generatePassword is private and static, so it is reached through reflection; the zip is
        // sealed with the password the app derives from the id "l1".
        var password = (string)typeof(Utils).GetMethod("generatePassword", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { "l1" });
        using (var zip = new ZipOutputStream(File.Create(Path.Combine(user, "downloads", "l1"))) { Password = password })
        {
            zip.PutNextEntry(new ZipEntry("index.html"));
            zip.Write(Encoding.UTF8.GetBytes("<h1>Lesson 1</h1>"));
        }

        var output = openDownloads("http://js-call/openLesson=l1");

        // The package is unpacked into a folder named "_" plus the id, beside the package.
        var index = Path.Combine(user, "downloads", "_l1", "index.html");
        Assert.Equal("<h1>Lesson 1</h1>", File.ReadAllText(index));
        Assert.Contains("load file://" + index + "\n", output);
    }

    [Fact]
    public void packageThatFailsToUnpackIsNotTakenAsUnpacked()
    {
        record("l1");
        // This package holds plain text, not a zip, so unpacking it must fail.
        var package = Path.Combine(user, "downloads", "l1");

        Assert.ThrowsAny<Exception>(() => Utils.unzipLesson(package));
        // The second call must throw too: a failed unpack may leave no "_l1" folder that a later
        // call could take as already unpacked.
        Assert.ThrowsAny<Exception>(() => Utils.unzipLesson(package));
        Assert.False(Directory.Exists(Path.Combine(user, "downloads", "_l1")));
    }
}
