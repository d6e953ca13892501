/*
 * Tests the app's first screens and the bridge that the start page uses to save and load profiles
 * through js-call links.
 */
namespace EduSystemViewer.Tests;

public class StartTests : AppHost
{
    [Fact]
    public void startShowsMainPageWithIndexThenProfilesPage()
    {
        var output = run("app://start");

        Assert.Contains("load file://" + AppContext.BaseDirectory + "index.html", output);
        Assert.DoesNotContain("load app://start", output);
        Assert.Contains("load file://" + AppContext.BaseDirectory + "html/login.html\nscreen: LoginPage", output);
    }

    [Fact]
    public void startPageBridgeSavesAndLoadsItsProfiles()
    {
        // Storage reports false before any save and true after it; the saved profiles come back
        // with the URL escapes decoded, so "a%3Db" becomes "a=b".
        var output = run("http://js-call/storage-available",
            "http://js-call/saveProfiles=%5B%7B%22username%22%3A%22ana%22%2C%22password%22%3A%22a%3Db%22%7D%5D",
            "http://js-call/storage-available",
            "http://js-call/getSavedProfiles");

        Assert.Contains("script window.onFileStorageAvailable(false)", output);
        Assert.Contains("script window.onFileStorageAvailable(true)", output);
        Assert.Contains("script window.loadSavedProfiles([{\"username\":\"ana\",\"password\":\"a=b\"}])", output);
        // js-call links are handled by the app and never loaded as pages.
        Assert.DoesNotContain("load http://js-call", output);
    }
}
