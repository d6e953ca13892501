// Stand-in for iOS's Foundation framework (Xamarin.iOS bindings): only the members that the app
// calls. This machine has no iOS; see README ("Stand-ins").
namespace Foundation;

[AttributeUsage(AttributeTargets.Class)]
public class RegisterAttribute : Attribute
{
    public RegisterAttribute(string name) { }
}

public class NSObject
{
    protected object value;

    public static NSObject FromObject(object obj)
    {
        return new NSObject { value = obj };
    }

    // Key-value coding: the host has no native object to set, so it shows what was set.
    public void SetValueForKey(NSObject value, NSString key)
    {
        UIKit.UIApplication.log(GetType().Name + "." + key + " = " + value);
    }

    public override string ToString()
    {
        return value?.ToString();
    }
}

public class NSNumber : NSObject
{
    public NSNumber(int number) { value = number; }
}

public class NSString : NSObject
{
    public NSString(string text) { value = text; }
}

public class NSBundle
{
    public static NSBundle MainBundle { get; } = new NSBundle();

    // The app bundle is the build output, which holds the app's web pages.
    public string BundlePath => AppContext.BaseDirectory;

    public NSUrl GetUrlForResource(string name, string extension, string subdirectory)
    {
        var path = Path.Combine(BundlePath, subdirectory ?? "", name + "." + extension.TrimStart('.'));
        return File.Exists(path) ? NSUrl.FromFilename(path) : null;
    }
}

public class NSUrl
{
    public string AbsoluteString { get; private set; }

    public NSUrl(string url) { AbsoluteString = url; }

    public static NSUrl FromFilename(string path)
    {
        return new NSUrl("file://" + path);
    }
}

public class NSUrlRequest
{
    public NSUrl Url { get; private set; }

    public static NSUrlRequest FromUrl(NSUrl url)
    {
        return new NSUrlRequest { Url = url };
    }
}

public class NSHttpCookie
{
    public string Name { get; set; }
    public string Value { get; set; }
}

public class NSHttpCookieStorage
{
    public static NSHttpCookieStorage SharedStorage { get; } = new NSHttpCookieStorage();

    // No web page of this host signs in, so the store holds no cookie.
    public NSHttpCookie[] Cookies => new NSHttpCookie[0];
}
