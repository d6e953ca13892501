/*
 * Runs the login screen as a WebView page: once the handler is attached it loads login.html, and
 * the page sends commands by navigating to URLs with keywords, which webView_Navigating catches,
 * cancels and answers through LocalData and injected JavaScript. The load-main command stores its
 * URL in _mainUrl. showMain reads and clears _mainUrl, rebuilds the current user from page script,
 * and then opens either the downloads page or the main page. On WinUI a timer in OnAppearing polls
 * _mainUrl instead of opening it from inside the navigation event.
 */
using System;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Controls;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices;

namespace EduSystemViewer;

public partial class LoginPage : ContentPage
{


    public delegate void permissionResult(bool result);
    private string _mainUrl = "";
    
    /// <summary>
    /// Static, so every LoginPage instance reuses one MainPage; showMain creates it only while it
    /// is still null.
    /// </summary>
    private static MainPage _page = null;

	public LoginPage()
	{
		InitializeComponent();

        checkAndRequestNetworkPermission();

       
    }

    protected override void OnAppearing()
    {
        webView.Reload();

        if(DeviceInfo.Platform == DevicePlatform.WinUI)
        {
            // Polls once a second; returning false stops the timer after showMain runs, and true
            // keeps waiting. Each OnAppearing starts a new timer.
            Dispatcher.StartTimer(TimeSpan.FromMilliseconds(1000), () =>
            {
                if (_mainUrl != "")
                {
                    showMain();
                    return false;
                }


                return true;
            });
        }

    }

    public async void checkAndRequestNetworkPermission()
    {
        PermissionStatus status = await Permissions.CheckStatusAsync<Permissions.NetworkState>();

        if (status == PermissionStatus.Granted) return;

        if (Permissions.ShouldShowRationale<Permissions.NetworkState>()) //che indica que la primera vez el usuario hace tap en dont allow, asi que la siguiente vez hay q mostrar una explicacion de por que se requiere
        {
           await DisplayAlert("Network Permission", "Network permission is necessary in order to access de catalog.", "Ok");
        }
        
        status = await Permissions.RequestAsync<Permissions.NetworkState>();


    }

    private async void WebView_HandlerChanged(object sender, EventArgs e)
    {
        if (webView.Handler != null) WebViewHelper.loadAssetUrl(webView, "html/login.html", BaseUrl.GetEmbededUrl());
    }


    public void testLoadLesson()
    {
    }
    private void webView_Navigating(object sender, WebNavigatingEventArgs e)
    {
        // Keywords are matched with Contains in this order, so the first matching keyword wins;
        // setting Cancel stops the WebView from actually navigating to the command URL.
        if (e.Url.Contains("load-profiles"))
        {
            loadProfiles();
            e.Cancel = true;
        }
        else if (e.Url.Contains("save-profiles"))
        {
            saveProfiles(e.Url.Contains("no-update"));
            e.Cancel = true;
        }
        else if (e.Url.Contains("load-main"))
        {
            _mainUrl = e.Url;
            if(DeviceInfo.Platform != DevicePlatform.WinUI)  //para winui se usa el timer en OnAppearing, cuando el webview ya deberia haber navegado y cargado
            {
                showMain();
            }
            e.Cancel = true;
        }
        else if (e.Url.Contains("delete-profile"))
        {
            // The username is the text after the first '=' and before any second one, so
            // "delete-profile?u=x" gives "x"; passing true also deletes that user's data folder.
            new LocalData().deleteProfile(e.Url.Split('=')[1], true);
            loadProfiles();
            e.Cancel = true;
        }
    }

    private void webView_Navigated(object sender, WebNavigatedEventArgs e)
    {
    }
    private void loadProfiles()
    {
        string profilesJson = new LocalData().getProfilesJson();
        // Single quotes are escaped so the JSON survives inside the single-quoted JavaScript
        // string argument.
        webView.EvaluateJavaScriptAsync($"EFV_Login.loadProfiles('{profilesJson.Replace("'", "\\'")}')");
    }

    private async void saveProfiles(bool noUpdateJson = false)
    {
        string profilesJson = await webView.EvaluateJavaScriptAsync("EFV_Profile.getProfileData()");

        // The script result comes back with escaped quotes; removing every backslash turns it into
        // plain JSON text.
        profilesJson = profilesJson.Replace("\\","");

        if(profilesJson.StartsWith("\""))
        {
            profilesJson = profilesJson.Substring(1, profilesJson.Length-1);
        }

        new LocalData().saveProfiles(profilesJson);

        if(!noUpdateJson)
        {
            loadProfiles();
            await webView.EvaluateJavaScriptAsync("EFV_Profile.hideDialog()");
        }
    }

    private async void showMain()
    {
        string url = _mainUrl;
        // Cleared before any await so that the WinUI timer, which checks for a non-empty _mainUrl,
        // cannot open the main page twice.
        _mainUrl = "";
        string mainPage = url.Split('=')[1];
        string currentUserJson = await webView.EvaluateJavaScriptAsync("EFV_Login.getCurrentUser()");

        currentUserJson = currentUserJson.Replace("\\", "");

        Newtonsoft.Json.Linq.JToken u = Newtonsoft.Json.Linq.JToken.Parse(currentUserJson);

        EduSystemUser.currentUser = new EduSystemUser() { 
            domain = u["domain"].ToString(), 
            username = u["username"].ToString(), 
            fullName = u["name"].ToString(), 
            password = u["password"].ToString(), 
            role = u["role"].ToString(),
            language = u["language"].ToString(),
        };

        // The "downloads" target opens a modal page for the user; any other value pushes the
        // shared MainPage wrapped in a new NavigationPage.
        if (mainPage == "downloads")
        {
            await Navigation.PushModalAsync(new DownloadsPage(EduSystemUser.currentUser));
            return;
        }

        if (!(_page is MainPage))
        {
            _page = new MainPage();
        }

        await Navigation.PushAsync(new NavigationPage(_page));
       
        

    }
}
