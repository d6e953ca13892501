// Stand-in for iOS's UIKit: only the members that the app calls. UIApplication.Main starts the app
// as iOS would, then plays the screen on the terminal: it reads typed lines until end of input
// (see README, "Start"). It renders nothing.
using Foundation;
using Microsoft.Maui;

namespace UIKit;

public class UIApplication
{
    static DateTime lastOutput = DateTime.Now;

    public static UIApplication SharedApplication { get; } = new UIApplication();

    public bool StatusBarHidden { get; set; }
    public UIWindow KeyWindow { get; } = new UIWindow();

    public static void Main(string[] args, string principalClassName, Type delegateClass)
    {
        var appDelegate = (MauiUIApplicationDelegate)Activator.CreateInstance(delegateClass);
        appDelegate.FinishedLaunching(SharedApplication);
        string line = "";
        do
        {
            if (line.Trim() != "") appDelegate.type(line.Trim());
            waitUntilQuiet();
            log("screen: " + appDelegate.CurrentPage?.GetType().Name);
        }
        while ((line = Console.In.ReadLine()) != null);
        log("end of input");
    }

    internal static void log(string text)
    {
        lastOutput = DateTime.Now;
        Console.WriteLine(text);
    }

    // What the app started (loads, downloads) has its time to finish before the next line is read.
    static void waitUntilQuiet()
    {
        do Thread.Sleep(100); while (DateTime.Now - lastOutput < TimeSpan.FromMilliseconds(500));
    }
}

public class UIWindow
{
    public UIViewController RootViewController { get; set; } = new UIViewController();
}

public class UIViewController : NSObject
{
}

public enum UIInterfaceOrientation
{
    Unknown = 0,
    Portrait = 1,
    LandscapeRight = 3
}

public class UIDevice : NSObject
{
    public static UIDevice CurrentDevice { get; } = new UIDevice();
}

// The iOS preview of a document: the host shows which file it previews.
public class UIDocumentInteractionController : NSObject
{
    NSUrl url;

    public UIDocumentInteractionControllerDelegate Delegate { get; set; }

    public static UIDocumentInteractionController FromUrl(NSUrl url)
    {
        return new UIDocumentInteractionController { url = url };
    }

    public bool PresentPreview(bool animated)
    {
        if (Delegate?.ViewControllerForPreview(this) == null) return false;
        UIApplication.log("preview " + url.AbsoluteString);
        return true;
    }
}

public class UIDocumentInteractionControllerDelegate : NSObject
{
    public virtual UIViewController ViewControllerForPreview(UIDocumentInteractionController controller)
    {
        return null;
    }
}
