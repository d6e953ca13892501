using System.Diagnostics;
using UIKit;

namespace EduSystemViewer;

public partial class MainPage : ContentPage
{
    private const int _windowWidth = 1280;
    private const int _windowHeight = 900;
    WebView navigator;

    public MainPage()
    {
        InitializeComponent();
        navigator = new WebView()
        {
            WidthRequest = 1,
            HeightRequest = 1,
            HorizontalOptions = LayoutOptions.End,
            VerticalOptions = LayoutOptions.End,
            Source = "index.html"
        };
        navigator.Navigating += Navigator_Navigating;
        navigator.Navigated += Navigator_Navigated;
        this.Content = navigator;
        if (DeviceInfo.Current.Platform == DevicePlatform.iOS) UIApplication.SharedApplication.StatusBarHidden = true;
    }

    /// <summary>
    /// Returning true swallows the hardware back button, so this page cannot be left that way.
    /// </summary>
    protected override bool OnBackButtonPressed()
    {
        return true;
    }

    void Navigator_Navigated(object sender, WebNavigatedEventArgs e)
    {
    }

    private async void Navigator_Navigating(object sender, WebNavigatingEventArgs e)
    {
        // Cancel is set before the await, so the web view sees it when the handler first yields.
        e.Cancel = e.Url.Contains("js-call") || e.Url == "app://start";
        await handleUrl(e.Url);
    }

    public async Task<bool> handleUrl(string url)
    {
        Debug.WriteLine("URL=" + url);
        if (url.Contains("js-call"))
        {
            url = url.Replace("http://js-call", "");
            if (url.Contains("storage-available"))
            {
                var localData = DependencyService.Get<LocalData>();
                bool exists = localData.FileExists(Constants.PROFILES_FILENAME);
                await this.navigator.EvaluateJavaScriptAsync("window.onFileStorageAvailable(" + exists.ToString().ToLower() + ")");
            }
            else if (url.Contains("saveProfiles"))
            {
                var localData = DependencyService.Get<LocalData>();
                // The profile JSON follows the first equals sign, percent-encoded, and is decoded
                // before it is written.
                localData.SaveText(Constants.PROFILES_FILENAME, Uri.UnescapeDataString(url.Substring(url.IndexOf('=') + 1)));

            }
            else if (url.Contains("getSavedProfiles"))
            {
                var localData = DependencyService.Get<LocalData>();
                // Line breaks are removed so the JSON passes as one literal in the script call.
                var profiles = localData.LoadText(Constants.PROFILES_FILENAME).Replace("\r", "").Replace("\n", "");
                await this.navigator.EvaluateJavaScriptAsync("window.loadSavedProfiles(" + profiles + ")");
            }
        }
        else if (url == "app://start")
        {
            await Dispatcher.DispatchAsync(() =>
            {
                {
                    var profilesPage = new LoginPage();
                    Microsoft.Maui.Controls.Application.Current.MainPage = new NavigationPage(profilesPage);
                }
            });
            return false;
        }
        return false;
    }
}
