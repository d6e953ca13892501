/*
 * Works with the native WKWebView behind a MAUI WebView. loadAssetUrl turns on inline media
 * autoplay and file-URL access, then loads an HTML page bundled with the app. loadFileFromDiskUrl
 * points PDF-like lesson paths at the pdf.js viewer that Utils extracts under the local data
 * folder. getUrl reads the current address back. loadAssetUrl and getUrl take the native view from
 * the handler, so the WebView must already have one.
 */
using Microsoft.Maui.Devices;
using WebKit;
using Microsoft.Maui.Controls;
using Foundation;

namespace EduSystemViewer
{
    internal class WebViewHelper
    {
        public async static void loadAssetUrl(WebView mauiWebView, string url, string applicationPath)
        {
            var webView = mauiWebView.Handler?.PlatformView as WKWebView;

            var config = webView.Configuration;
            config.AllowsInlineMediaPlayback = true;
            config.RequiresUserActionForMediaPlayback = false;
            config.MediaPlaybackRequiresUserAction = false;

            config.Preferences.SetValueForKey(NSObject.FromObject(true), new NSString("allowFileAccessFromFileURLs"));

            // The url is cut down to its name and extension and looked up in the bundle's html
            // subfolder, so any directory part of url is ignored.
            NSUrl fileURL = NSBundle.MainBundle.GetUrlForResource(Path.GetFileNameWithoutExtension(url), Path.GetExtension(url), "html");
            webView.LoadRequest(NSUrlRequest.FromUrl(fileURL));
        }

        /// <summary>
        /// Returns the resolved on-disk PDF path when the url matches the first branch. For a url
        /// that matches neither branch, it returns an empty string and the url is loaded unchanged.
        /// </summary>
        public async static Task<string> loadFileFromDiskUrl(WebView mauiWebView, string url)
        {
            string resultUrl = "";
            var filePath = url;
            var fileName = Path.GetFileName(filePath);
            var content = NSUrl.FromFilename(filePath.Replace(fileName, ""));
            var webView = mauiWebView.Handler?.PlatformView as WKWebView;
          
            mauiWebView.Source = new UrlWebViewSource { Url = "about:blank" };

            System.Environment.SpecialFolder folder = DevicePlatform.MacCatalyst == Microsoft.Maui.Devices.DeviceInfo.Platform? Environment.SpecialFolder.UserProfile : Environment.SpecialFolder.Personal;
             
            if ((url.Contains("summaries") || url.Contains("guides") || url.Contains("overviews") || url.Contains("keys")) || url.ToLower().EndsWith("pdf"))
            {
                // Matching urls are taken as relative to the signed-in user's folder, e.g. keys/u3
                // becomes <local>/EduSystemX/<username>/keys/u3. ".pdf" is appended when that
                // exact path does not exist.
                url = Path.Combine(LocalData.getLocalPath(), "EduSystemX",EduSystemUser.currentUser.username , url);
                if (!File.Exists(url)) url = url + ".pdf";
                resultUrl = url;

                // The file path is escaped so that it survives intact as the viewer's file query
                // parameter.
                url = "file://" + Path.Combine(LocalData.getLocalPath(), "EduSystemX", "pdfjs/web/viewer.html?file=" + Uri.EscapeDataString(url));
            }
            else if (url.Contains("downloads/") && url.ToLower().EndsWith(".pdf"))
            {
                url = "file://" + Path.Combine(LocalData.getLocalPath(), "EduSystemX", "pdfjs/web/viewer.html?file=" + url);
                resultUrl = url;
            }

            mauiWebView.Source =  url;

            return resultUrl;
            
        }

        public static void openAndroidPDF(string url)
        {

        }

        public static string getUrl(WebView mauiWebView)
        {
            string url = "";
            var webView = mauiWebView.Handler?.PlatformView as WKWebView;
            // Reads the address the native view currently shows, not the MAUI Source value.
            url = webView.Url.AbsoluteString;
            return url;
        }
    }
}
