// Stand-in for iOS's WebKit (WKWebView): it renders nothing. Loads are printed and then reported
// to the MAUI WebView as navigated; each evaluated script is printed and returns the value that
// the person at the terminal said it returns ("<script> => <value>"), else null.
using Foundation;
using Microsoft.Maui;

namespace WebKit;

public class WKWebView : NSObject, IWebViewDelegate
{
    // What the person said each script returns.
    internal static readonly Dictionary<string, string> scripts = new();

    const string wrapStart = "try{JSON.stringify(eval('", wrapEnd = "'))}catch(e){'null'};";

    readonly IWebView view;

    public WKWebViewConfiguration Configuration { get; } = new WKWebViewConfiguration();
    public NSUrl Url { get; private set; }

    internal WKWebView(IWebView view)
    {
        this.view = view;
    }

    public void LoadRequest(NSUrlRequest request)
    {
        load(request.Url?.AbsoluteString);
    }

    public void LoadUrl(string url)
    {
        load(url);
    }

    public void LoadHtml(string html, string baseUrl)
    {
        load("data:text/html," + html);
    }

    public void Reload()
    {
        if (Url != null) load(Url.AbsoluteString);
    }

    // A link followed on the page: the app may cancel it in Navigating, else it loads.
    internal void navigate(string url)
    {
        if (!view.Navigating(WebNavigationEvent.NewPage, url)) load(url);
    }

    void load(string url)
    {
        if (url == null)
        {
            UIKit.UIApplication.log("load: no such page");
            return;
        }
        if (!url.Contains(':')) url = NSUrl.FromFilename(Path.Combine(NSBundle.MainBundle.BundlePath, url)).AbsoluteString;
        Url = new NSUrl(url);
        var file = url.StartsWith("file://") ? url.Substring(7).Split('?')[0] : null;
        var found = file == null || File.Exists(file);
        UIKit.UIApplication.log((found ? "load " : "load: file missing ") + url);
        view.Navigated(WebNavigationEvent.NewPage, url, found ? WebNavigationResult.Success : WebNavigationResult.Failure);
    }

    internal string evaluateJavaScript(string script)
    {
        if (script.StartsWith(wrapStart) && script.EndsWith(wrapEnd))
        {
            script = script.Substring(wrapStart.Length, script.Length - wrapStart.Length - wrapEnd.Length);
            // What eval() gets: the text of the JavaScript string literal.
            script = System.Text.RegularExpressions.Regex.Replace(script, @"\\(.)", "$1");
        }
        UIKit.UIApplication.log("script " + script);
        return scripts.TryGetValue(script, out var value) ? value : null;
    }
}

public class WKWebViewConfiguration
{
    public bool AllowsInlineMediaPlayback { get; set; }
    public bool RequiresUserActionForMediaPlayback { get; set; }
    public bool MediaPlaybackRequiresUserAction { get; set; }
    public WKPreferences Preferences { get; } = new WKPreferences();
}

public class WKPreferences : NSObject
{
}
