/*
 * Tests the app's Downloader against a small HTTP server on the loopback address. The constructor
 * starts that server and fills `files` with one lesson list and its documents, so every test can
 * download without a network. `download` drives a Downloader directly and waits for its first done
 * or error event. The teacher test instead starts the whole app and types the lines a person
 * would, then checks the files saved under the user's folder.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace EduSystemViewer.Tests;

public class DownloaderTests : AppHost, IDisposable
{
    /// <summary>
    /// The value typed as what EFV_Login.getCurrentUser() returns, which makes "ana" a teacher when
    /// the app enters her profile.
    /// </summary>
    const string teacher = "{\"username\":\"ana\",\"name\":\"Ana\",\"password\":\"1\",\"domain\":\"d\",\"role\":\"teacher\",\"language\":\"English\"}";

    readonly HttpListener server = new HttpListener();
    readonly string site;
    readonly Dictionary<string, string> files = new();

    /// <summary>
    /// Every file downloaded for user "ana" is expected under this folder in the test's fresh home.
    /// </summary>
    string user => Path.Combine(home, "EduSystemX", "ana");

    // A content server on 127.0.0.1 serving the files the test puts in `files`.
    public DownloaderTests()
    {
        // HttpListener needs a fixed port in its prefix, so a TcpListener on port 0 lets the
        // system pick a free one; it is stopped before HttpListener binds that same port.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        site = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/";
        listener.Stop();
        server.Prefixes.Add(site);
        server.Start();
        Task.Run(async () =>
        {
            while (server.IsListening)
            {
                var context = await server.GetContextAsync();
                // The leading slash is trimmed so "/guides/doc9" finds the key "guides/doc9"; a
                // path with no entry gets 404 and an empty body.
                var found = files.TryGetValue(context.Request.Url.AbsolutePath.TrimStart('/'), out var text);
                context.Response.StatusCode = found ? 200 : 404;
                var body = Encoding.UTF8.GetBytes(text ?? "");
                context.Response.ContentLength64 = body.Length;
                context.Response.OutputStream.Write(body);
                context.Response.Close();
            }
        });
        // One lesson whose key, summary, overview and package URLs all point back at this server;
        // the overview URL has no extension, and the tests expect it saved as doc9.pdf.
        files["lesson.json"] = "[{\"id\":\"l9\",\"name\":\"Lesson 9\",\"modified\":\"2026-12-01\",\"key\":\"" + site + "key.pdf\",\"summary\":\"" + site + "summary.pdf\",\"overview\":\"" + site + "guides/doc9\",\"url\":\"" + site + "l9.zip\"}]";
        files["key.pdf"] = "%PDF key";
        files["summary.pdf"] = "%PDF summary";
        files["guides/doc9"] = "%PDF overview";
        files["l9.zip"] = "package";
        Downloader.setCookie("EduSystemAuthentication=test");
    }

    public void Dispose() => server.Stop();

    // Downloads with the app's Downloader as the given user; answers "done" or the error reported.
    string download(string role, string file, DownloadTypes.Types type, string name = "")
    {
        // Spanish is set as the user's language, so an error comes back in Spanish, as the second
        // download in the student test expects.
        EduSystemUser.currentUser = new EduSystemUser { username = "ana", role = role, language = "Spanish" };
        var result = new TaskCompletionSource<string>();
        var downloader = new Downloader();
        downloader.onDownloadProgress += (sender, e) => { };
        // TrySetResult keeps only the first event, so a later error or done after the result is
        // set changes nothing.
        downloader.onDownloadError += (sender, e) => result.TrySetResult(e.error);
        downloader.onFileDownloaded += (sender, e) => result.TrySetResult("done");
        downloader.downloadFile(site + file, type, name);
        // A download that never reports fails here after 20 seconds instead of hanging the run.
        Assert.True(result.Task.Wait(TimeSpan.FromSeconds(20)));
        return result.Task.Result;
    }

    [Fact]
    public void teacherDownloadsALessonFromTheDownloadsPage()
    {
        // The lines open the start page, make the teacher current, open the downloads page and
        // then follow a link asking for the lesson list.
        var output = run("app://start", "EFV_Login.getCurrentUser() => " + teacher, "http://js-call/load-main=downloads",
            "http://js-call/downloadLesson=" + site + "lesson.json");

        Assert.Contains("script window.Downloads.downloadProgress(\"Lesson 9: Lección\", 100)", output);
        Assert.Equal("%PDF key", File.ReadAllText(Path.Combine(user, "keys", "l9.pdf")));
        Assert.Equal("%PDF summary", File.ReadAllText(Path.Combine(user, "summaries", "l9.pdf")));
        Assert.Equal("%PDF overview", File.ReadAllText(Path.Combine(user, "overviews", "doc9.pdf")));
        // The package is saved under downloads by the lesson id, with no extension.
        Assert.Equal("package", File.ReadAllText(Path.Combine(user, "downloads", "l9")));
        Assert.Contains("\"id\": \"l9\"", new LocalData().getDownloads("ana"));
        // After the download the page gets the new list, written as indented JSON.
        Assert.Contains("script window.Downloads.init([{  \"id\": \"l9\"", output);
    }

    [Fact]
    public void studentGetsTheLessonAloneAndOnlyOnce()
    {
        Assert.Equal("done", download("student", "lesson.json", DownloadTypes.Types.Json));

        // A student's download fetches only the package: key, summary and overview folders are
        // never created.
        Assert.Equal(new[] { "downloads" }, Directory.GetDirectories(user).Select(Path.GetFileName));
        Assert.True(File.Exists(Path.Combine(user, "downloads", "l9")));
        // A second download of the same lesson id is refused with this message instead of being
        // fetched again.
        Assert.Equal("Esta leccion ya está descargada.", download("student", "lesson.json", DownloadTypes.Types.Json));
    }

    [Fact]
    public void serverErrorIsReported()
    {
        Assert.Contains("404", download("teacher", "missing.json", DownloadTypes.Types.Json));
        // When the list itself fails with 404, no downloads folder is created.
        Assert.False(Directory.Exists(Path.Combine(user, "downloads")));
    }

    [Fact]
    public void homeworkIsSavedAsAPdf()
    {
        // A homework download is saved under homeworks with the given name plus ".pdf".
        Assert.Equal("done", download("student", "key.pdf", DownloadTypes.Types.Homework, "hw1"));

        Assert.Equal("%PDF key", File.ReadAllText(Path.Combine(user, "homeworks", "hw1.pdf")));
    }

    [Fact]
    public void phrasesFollowTheUsersLanguage()
    {
        // Lang.p picks its phrase by the current user's language.
        EduSystemUser.currentUser = new EduSystemUser { language = "Spanish" };
        Assert.Equal("Cancelar", Lang.p("cancel"));
        EduSystemUser.currentUser = new EduSystemUser { language = "English" };
        Assert.Equal("Cancel", Lang.p("cancel"));
    }
}
