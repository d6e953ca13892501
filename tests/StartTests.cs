namespace EduSystemViewer.Tests;

public class StartTests : AppHost
{
    [Fact]
    public void startShowsMainPageWithIndexThenProfilesPage()
    {
        var output = run("app://start");

        Assert.Contains(AppContext.BaseDirectory + "index.html", output);
        Assert.Contains("screen: MainPage\nload app://start\nscreen: LoginPage", output);
    }
}
