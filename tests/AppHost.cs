using UIKit;

// The app's home folder, HOME and the console are the process's own: one test at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace EduSystemViewer.Tests;

// Each test gets a fresh home folder and starts the app as the start command does.
public abstract class AppHost
{
    protected readonly string home = Directory.CreateTempSubdirectory("edusystem-").FullName;

    protected AppHost()
    {
        Environment.SetEnvironmentVariable("HOME", home);
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", null);
        // Started from the home folder: with no ~/Documents, the old documents path is the data folder.
        Directory.SetCurrentDirectory(home);
    }

    // Starts the app through its AppDelegate, types the lines and returns what the host printed.
    protected static string run(params string[] lines)
    {
        var output = new StringWriter();
        var standardOut = Console.Out;
        Console.SetOut(output);
        Console.SetIn(new StringReader(string.Join("\n", lines)));
        try
        {
            UIApplication.Main(new string[0], null, typeof(AppDelegate));
        }
        finally
        {
            Console.SetOut(standardOut);
        }
        return output.ToString();
    }
}
