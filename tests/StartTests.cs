namespace EduSystemViewer.Tests;

public class StartTests : AppHost
{
    [Fact]
    public void startShowsMainPageWithIndexThenProfilesPage()
    {
        var output = run("app://start");

        Assert.Contains("load file://" + AppContext.BaseDirectory + "index.html", output);
        Assert.Contains("screen: MainPage\nload app://start\n", output);
        Assert.Contains("load file://" + AppContext.BaseDirectory + "html/login.html\nscreen: LoginPage", output);
    }

    [Fact]
    public void startPageBridgeSavesAndLoadsItsProfiles()
    {
        var output = run("http://js-call/storage-available",
            "http://js-call/saveProfiles=[{\"username\":\"ana\"}]",
            "http://js-call/storage-available",
            "http://js-call/getSavedProfiles");

        Assert.Contains("script window.onFileStorageAvailable(false)", output);
        Assert.Contains("script window.onFileStorageAvailable(true)", output);
        Assert.Contains("script window.loadSavedProfiles([{\"username\":\"ana\"}])", output);
    }
}
