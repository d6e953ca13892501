/*
 * Hosts the downloads web page and connects it to native code. The page signals a request by
 * navigating to a js-call url; the navigation is cancelled and the request goes to the downloader
 * or to local document viewers. Downloader progress, errors and completion come back to the page
 * as JavaScript calls, alerts and a list reload. After each real page load the list is reloaded
 * from LocalData, and progress updates are let through.
 */
namespace EduSystemViewer;

public partial class DownloadsPage : ContentPage
{
    public EduSystemUser _user;
    public static DownloadsPage _instance;
    /// <summary>
    /// False while a real page load is under way. Progress scripts are dropped until Navigated sets
    /// it, so they do not run against a page that is still loading.
    /// </summary>
    private bool _webViewNavComplete = false;
    private Downloader _downloader = new Downloader();

    public DownloadsPage()
    {
        InitializeComponent();
    }
    /// <summary>
    /// Constructor used with a user: it extracts the tools, records itself as the shared instance,
    /// wires the web view and downloader events, then loads the bundled downloads page.
    /// </summary>
    public DownloadsPage(EduSystemUser user)
    {
        InitializeComponent();
        Utils.unzipTools();
        _instance = this;
        _user = user;
        downloadsWebView.Navigating += DownloadsWebView_Navigating;
        downloadsWebView.Navigated += DownloadsWebView_Navigated;
        _downloader.onDownloadProgress += Downloader_onDownloadProgress;
        _downloader.onDownloadError += Downloader_onDownloadError;
        // Completion reloads the list through the dispatcher so the web view is touched on the UI
        // thread.
        _downloader.onFileDownloaded += (sender, e) => Dispatcher.Dispatch(loadDownloads);

        var url = "html/Downloads.html";
        downloadsWebView.Source = url;
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        if (!Utils.hasInternet()) return;
    }
    void DownloadsWebView_Navigating(object sender, WebNavigatingEventArgs e)
    {
        // Bridge urls are cancelled so the page stays loaded, and only real navigations clear the
        // ready flag.
        e.Cancel = handleNavigation(e.Url);
        if (!e.Cancel) _webViewNavComplete = false;
    }

    void DownloadsWebView_Navigated(object sender, WebNavigatedEventArgs e)
    {
        loadDownloads();
        _webViewNavComplete = true;
    }
    private async void downloadsWebView_HandlerChanged(object sender, EventArgs e)
    {
    }

    void backButton_Clicked(object sender, EventArgs e)
    {
        Navigation.PopModalAsync();
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        new OrientationHandler().SetAny();
    }

    public bool handleNavigation(string url)
    {
        if (url.Contains("js-call"))
        {
            url = url.Replace("http://js-call/", "");
            if (url.Contains("downloadLesson"))
            {
                // Everything after the first equals sign is kept, so a lesson url that has its own
                // query survives. Split('=')[1], used below, would cut it short.
                _downloader.downloadFile(url.Substring(url.IndexOf('=') + 1), DownloadTypes.Types.Json);
            }
            else if (url.Contains("cancelDownload"))
            {
                _downloader.cancelDownload();
            }
            else if (url.Contains("loadDownloads"))
            {
                loadDownloads();
            }
            else if (url.Contains("deleteDownload"))
            {
                deleteDownload(url.Split('=')[1]);
            }
            else if (url.Contains("openLesson"))
            {
                openLesson(url.Split('=')[1]);
            }
            else if (url.Contains("openOverview"))
            {
                openCourseOverview(url.Split('=')[1]);
            }
            else if (url.Contains("openSummary"))
            {
                openLessonSummary(url.Split('=')[1]);
            }
            else if (url.Contains("openKey"))
            {
                openLessonKey(url.Split('=')[1]);
            }
            else if (url.Contains("close-downloads"))
            {
                backButton_Clicked(null, null);
            }
            return true;
        }
        return false;
    }

    /// <summary>
    /// The three document viewers build &lt;local url&gt;&lt;username&gt;/&lt;folder&gt;/&lt;id&gt;
    /// and add no extension here.
    /// </summary>
    private async void openCourseOverview(string overviewId)
    {
        var docPath = BaseUrl.GetLocalUrl() + EduSystemUser.currentUser.username + "/overviews/" + overviewId;
        await WebViewHelper.loadFileFromDiskUrl(downloadsWebView, docPath);
    }
    private async void openLessonSummary(string id)
    {
        var docPath = BaseUrl.GetLocalUrl() + EduSystemUser.currentUser.username + "/summaries/" + id;
        await WebViewHelper.loadFileFromDiskUrl(downloadsWebView, docPath);
    }
    private async void openLessonKey(string id)
    {
        var docPath = BaseUrl.GetLocalUrl() + EduSystemUser.currentUser.username + "/keys/" + id;
        await WebViewHelper.loadFileFromDiskUrl(downloadsWebView, docPath);
    }

    /// <summary>
    /// The saved lesson path goes through unzipLesson, and the index.html of the folder it returns
    /// is loaded.
    /// </summary>
    private async void openLesson(string id)
    {
        var lessonPath = Utils.unzipLesson(BaseUrl.GetLocalUrl() + EduSystemUser.currentUser.username + "/downloads/" + id);
        await WebViewHelper.loadFileFromDiskUrl(downloadsWebView, Path.Combine(lessonPath, "index.html"));
    }

    void Downloader_onDownloadProgress(object sender, downloadProgressEventArgs e)
    {
        if (!_webViewNavComplete) return;
        // The title is JSON-serialized, so quotes or accents in it arrive as a valid JavaScript
        // string literal.
        var script = "window.Downloads.downloadProgress(" + Newtonsoft.Json.JsonConvert.SerializeObject(e.title) + ", " + e.percent + ")";
        Dispatcher.Dispatch(() => downloadsWebView.EvaluateJavaScriptAsync(script));
    }

    void Downloader_onDownloadError(object sender, downloadErrorEventArgs e)
    {
        Dispatcher.Dispatch(() => DisplayAlert("Error", e.error, Lang.p("close")));
    }

    /// <summary>
    /// Sets window.isStudent, then passes the user's saved download list to window.Downloads.init
    /// as a literal. Failures are only written to the console.
    /// </summary>
    private async void loadDownloads()
    {
        if (_user == null) return;
        try
        {
            var script = "window.isStudent = " + _user.isStudent.ToString().ToLower();
            await downloadsWebView.EvaluateJavaScriptAsync(script);
            var localData = new LocalData();
            // Line breaks are removed so the list stays one expression inside the script text.
            var downloads = localData.getDownloads(_user.username).Replace("\r", "").Replace("\n", "");
            script = "window.Downloads.init(" + downloads + ")";
            await downloadsWebView.EvaluateJavaScriptAsync(script);
        }
        catch (Exception err)
        {
            Console.WriteLine(err.ToString());
        }
    }

    /// <summary>
    /// Asks for confirmation, deletes through the LocalData from DependencyService, then calls
    /// window.Downloads.downloadDeleted with the id.
    /// </summary>
    private async void deleteDownload(string downloadId)
    {
        if (_user == null) return;
        bool answer = await DisplayAlert("Borrar Lección", "¿Está seguro que desea borrar esta lección: " + downloadId + "?", "Si", "Cancelar");
        if (answer)
        {
            var localData = DependencyService.Get<LocalData>();
            localData.deleteDownload(_user.username, downloadId);

            await downloadsWebView.EvaluateJavaScriptAsync("window.Downloads.downloadDeleted('" + downloadId + "')");
        }
    }

}
