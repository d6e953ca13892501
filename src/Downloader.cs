/*
 * Downloads a lesson and its companion documents, saves them under the current user's folder, and
 * reports progress, completion and errors through three events. A page calls downloadFile with a
 * JSON url. Client_ProgressCompleted parses the JSON reply into a queue. For non-students the
 * queue holds the key, summary and overview, and the lesson itself is always last. Each queued
 * item is fetched by downloadLesson, and its bytes come back to Client_ProgressCompleted, which
 * saves them and starts the next item; when the queue is empty it raises onFileDownloaded. The
 * steps share the current item, the lesson JSON, the queue and an error string, and a set error
 * string stops the chain.
 */
using Foundation;
using Microsoft.Maui.Devices;
using Newtonsoft.Json.Linq;
using System.Diagnostics;
using System.Net;
using UIKit;


namespace EduSystemViewer;

public class Downloader
{
    /// <summary>
    /// Cached authentication cookie in name=value form, shared by all instances. Once login or
    /// setCookie has set it, getCookie returns it without sending a request.
    /// </summary>
    public static string _cookie;

    public event EventHandler<downloadEventArgs> onFileDownloaded;
    public event EventHandler<downloadProgressEventArgs> onDownloadProgress;
    public event EventHandler<downloadErrorEventArgs> onDownloadError;

    protected DownloadItem _currentDownloadItem;
    protected string _downloadJson;

    private Queue<DownloadItem> _downloadQueue;
    private HttpClientDownloadWithProgress _httpClient;
    private string _error;

    /// <summary>
    /// Returns the cached cookie if there is one. Otherwise it logs in with the current user's
    /// credentials in a blocking request and keeps the first cookie whose name contains
    /// edusystemauthentication. If login throws or gives no such cookie, it falls back to the first
    /// cookie in the shared system store, read before the request, or to an empty string when that
    /// store is empty.
    /// </summary>
    public static string getCookie()
    {
        var obnetecDomain = Utils.getEdufileDomain();
        NSHttpCookie[] cookies;
        if (_cookie != null) return _cookie;
        
        cookies = NSHttpCookieStorage.SharedStorage.Cookies;
        try
        {
            var url = $"https://api-support.{obnetecDomain}/security/login?User={Uri.EscapeDataString(EduSystemUser.currentUser.username)}&Pin={Uri.EscapeDataString(EduSystemUser.currentUser.password)}&Domain={Uri.EscapeDataString(EduSystemUser.currentUser.domain)}";
            var cookieContainer = new CookieContainer();
            using var httpClientHandler = new HttpClientHandler() { CookieContainer = cookieContainer };
            using var httpClient = new HttpClient(httpClientHandler);
            httpClient.DefaultRequestHeaders.Add("User-Agent", "edusystem-viewer");
            // Blocks until the login reply arrives; the cookie container then holds any cookies
            // the reply set.
            var response = httpClient.GetAsync(url).Result;
            var uri = new Uri("https://" + obnetecDomain);
            var cs = cookieContainer.GetCookies(uri);
            foreach (Cookie cookie in cs)
            {
                // The name is lowercased first, so EduSystemAuthentication and other casings all
                // match.
                if (cookie.Name.ToLower().Contains("edusystemauthentication"))
                {
                    _cookie = cookie.Name + "=" + cookie.Value;
                    break;
                }
            }
            if (_cookie != null) return _cookie;
        }
        catch (Exception err)
        {
            Debug.WriteLine(err.ToString());
        }
        if (cookies == null || cookies.Length == 0) return "";
        return cookies[0].Name + "=" + cookies[0].Value;
    }

    public void saveFileToDisk(byte[] data)
    {
        saveFileToDiskIOS(data);
    }

    /// <summary>
    /// Writes the current item's bytes to &lt;local path&gt;/EduSystemX/&lt;username&gt;/&lt;type
    /// folder&gt;/&lt;id&gt;. Key, overview, summary and homework go to their own folders with a
    /// .pdf extension. Json and lesson items go to downloads with no extension.
    /// </summary>
    public void saveFileToDiskIOS(byte[] data)
    {
        EduSystemUser user = EduSystemUser.currentUser;
        string typeFolder = "downloads";
        string fullPath = null;
        bool isPdfExtension = false;
        switch (_currentDownloadItem.downloadType)
        {
            case DownloadTypes.Types.Key:
                typeFolder = "keys";
                isPdfExtension = true;
                break;
            case DownloadTypes.Types.Overview:
                typeFolder = "overviews";
                isPdfExtension = true;
                break;
            case DownloadTypes.Types.Summary:
                typeFolder = "summaries";
                isPdfExtension = true;
                break;
            case DownloadTypes.Types.Homework:
                typeFolder = "homeworks";
                isPdfExtension = true;
                break;
        }
        fullPath = Path.Combine(LocalData.getLocalPath(), user.userFolder, typeFolder);
        // An id such as ../x resolves outside the type folder. The prefix test below refuses it
        // with UnauthorizedAccessException before anything is written.
        var fileName = Path.GetFullPath(Path.Combine(fullPath, _currentDownloadItem.id ?? "") + (isPdfExtension ? ".pdf" : ""));
        // The trailing separator stops a sibling folder such as keys2 from passing the prefix test
        // for keys.
        var baseFolder = Path.GetFullPath(fullPath).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
        if (!fileName.StartsWith(baseFolder, StringComparison.Ordinal))
        {
            throw new UnauthorizedAccessException("Invalid download file name: " + _currentDownloadItem.id);
        }
        if (!Directory.Exists(fullPath))
        {
            Directory.CreateDirectory(fullPath);
        }

        if (!File.Exists(fileName))
        {
            File.WriteAllBytes(fileName, data);
        }
        else
        {
            // A taken name gets digit prefixes until it is free. If abc.pdf exists the next try is
            // 0abc.pdf, then 10abc.pdf, because each prefix is added to the name already prefixed.
            var count = 0;
            while (File.Exists(fileName))
            {
                fileName = Path.Combine(Path.GetDirectoryName(fileName), count++ + Path.GetFileName(fileName));
            }
            File.WriteAllBytes(fileName, data);
        }
        // Homework opens in a preview right after saving, presented from the key window's root
        // view controller.
        if (_currentDownloadItem.downloadType == DownloadTypes.Types.Homework)
        {
            var url = NSUrl.FromFilename(fileName);
            UIDocumentInteractionController dc = UIDocumentInteractionController.FromUrl(url);
            dc.Delegate = new MyInteractionDelegate(UIApplication.SharedApplication.KeyWindow.RootViewController);
            dc.PresentPreview(true);
        }
        // Only the lesson item passes the lesson JSON kept from the Json step to addDownload for
        // the user, so the companion documents get no list entry of their own.
        if (_currentDownloadItem.downloadType == DownloadTypes.Types.Lesson) new LocalData().addDownload(user.username, _downloadJson);
    }

    public static void setCookie(string cookie)
    {
        _cookie = cookie;
    }

    /// <summary>
    /// Starts a download without progress reporting, using the cached or a fresh cookie. fileName
    /// becomes the item's id and name, so error events carry it. As async void, this method cannot
    /// be awaited by callers.
    /// </summary>
    public async void downloadFile(string url, DownloadTypes.Types downloadType, string fileName = "")
    {
        _error = "";
        _currentDownloadItem = new DownloadItem { url = url, downloadType = downloadType, id = fileName, name = fileName };
        byte[] data;
        using (_httpClient = new HttpClientDownloadWithProgress(url, getCookie()))
        {
            // A client error is stored in _error, so the checks below stop here, and it is also
            // raised as onDownloadError.
            _httpClient.ClientError += (e) =>
            {
                _error = e.Message;
                onDownloadError(this, new downloadErrorEventArgs(_error, _currentDownloadItem.id));
            };
            await _httpClient.StartDownload();
            data = _httpClient._data;
        }
        // Missing or empty data ends the call with no further event beyond any error ClientError
        // already raised.
        if (data == null || data.Length == 0) return;
        if (!string.IsNullOrEmpty(_error)) return;
        Client_ProgressCompleted(data);
    }

    /// <summary>
    /// Either expands a lesson JSON into the queue or saves a finished file and moves on. Any
    /// exception, including parse and disk failures, becomes a single error event.
    /// </summary>
    private void Client_ProgressCompleted(byte[] result)
    {
        try
        {
            if (_currentDownloadItem.downloadType == DownloadTypes.Types.Json)
            {
                var jsonString = System.Text.Encoding.UTF8.GetString(result, 0, result.Length);
                // A lesson that lessonExists reports for this user is refused with an error event,
                // and nothing is queued.
                if (new LocalData().lessonExists(EduSystemUser.currentUser.username, jsonString))
                {
                    _error = "Esta leccion ya está descargada.";
                    onDownloadError(this, new downloadErrorEventArgs(_error, _currentDownloadItem.id));
                    return;
                }
                // A fresh queue for each lesson JSON. Only the first array element is used, and
                // its text is kept for the download list.
                _downloadQueue = new Queue<DownloadItem>();
                var json = JArray.Parse(jsonString);
                var token = json[0];
                _downloadJson = token.ToString();
                var lessonId = (string)token["id"];
                var lessonName = (string)token["name"];
                var key = (string)token["key"];
                var summary = (string)token["summary"];
                var overview = (string)token["overview"];

                // Users whose role is not student also get the key, summary and overview. An empty
                // value or the text False means that document is absent.
                if (!EduSystemUser.currentUser.isStudent)
                {
                    if (!string.IsNullOrEmpty(key) && key != "False")
                    {
                        _downloadQueue.Enqueue(new DownloadItem()
                        {
                            id = lessonId,
                            name = lessonName + ": Clave",
                            url = key,
                            downloadType = DownloadTypes.Types.Key,
                        });
                    }
                    if (!string.IsNullOrEmpty(summary) && summary != "False")
                    {
                        _downloadQueue.Enqueue(new DownloadItem()
                        {
                            id = lessonId,
                            name = lessonName + ": Ficha descriptiva",
                            url = summary,
                            downloadType = DownloadTypes.Types.Summary,
                        });
                    }
                    if (!string.IsNullOrEmpty(overview) && overview != "False")
                    {
                        // The overview file is named after the last url segment: .../docs/abc123
                        // gives abc123. Key and summary use the lesson id, but they sit in
                        // separate folders, so they do not clash.
                        var docId = overview.Split('/')[overview.Split('/').Length - 1];
                        _downloadQueue.Enqueue(new DownloadItem()
                        {
                            id = docId,
                            name = lessonName + ": Guía temática",
                            url = overview,
                            downloadType = DownloadTypes.Types.Overview,
                        });
                    }
                }
                // The lesson is queued last, so it is saved after its companion documents.
                _downloadQueue.Enqueue(new DownloadItem()
                {
                    id = lessonId,
                    name = lessonName + ": Lección",
                    url = (string)token["url"],
                    downloadType = DownloadTypes.Types.Lesson,
                });
                downloadNextItemInQueue();
            }
            else
            {
                saveFileToDisk(result);
                // The queue is null or empty for a single-file download or after the last item. In
                // either case completion is raised instead of another fetch.
                if (_downloadQueue != null && _downloadQueue.Count > 0)
                {
                    downloadNextItemInQueue();
                }
                else
                {
                    onFileDownloaded(this, new downloadEventArgs(true));
                }
            }

        }
        catch (Exception err)
        {
            // A match on full anywhere in the exception text is taken as a full disk and shown
            // with the localized memory-full message.
            if (err.ToString().ToLower().Contains("full")) {
                _error = Lang.p("memory_is_full");
            } else {
                _error = err.Message;
            }
            Debug.WriteLine(err.ToString());
            onDownloadError(this, new downloadErrorEventArgs(_error, _currentDownloadItem.id));
        }
    }

    /// <summary>
    /// Fetches _currentDownloadItem, which downloadNextItemInQueue sets before each call, and
    /// reports progress with the item's id and name.
    /// </summary>
    public async void downloadLesson()
    {
        _error = "";
        byte[] data;
        using (_httpClient = new HttpClientDownloadWithProgress(_currentDownloadItem.url, getCookie()))
        {
            _httpClient.ProgressChanged += (totalFileSize, totalBytesDownloaded, progressPercentage) =>
            {            
                
                // Percent uses integer math on byte counts: 5,000 of 20,000 bytes gives 25. The
                // nullable Content-Length is cast to long.
                onDownloadProgress(this, new downloadProgressEventArgs(_currentDownloadItem.id, _currentDownloadItem.name, totalBytesDownloaded, (long)totalFileSize, (int)(totalBytesDownloaded * 100 / totalFileSize)));
                Console.WriteLine($"{progressPercentage}% ({totalBytesDownloaded}/{totalFileSize})");
            };
            _httpClient.ClientError += (e) =>
            {
                _error = e.Message;
                onDownloadError(this, new downloadErrorEventArgs(_error, _currentDownloadItem.id));
            };
            await _httpClient.StartDownload();
            data = _httpClient._data;
        }
        if (data == null || data.Length == 0) return;
        if (!string.IsNullOrEmpty(_error)) return;
        Client_ProgressCompleted(data);
    }

    /// <summary>
    /// Once any error is recorded, the remaining queue is emptied so no more items start. Otherwise
    /// the next item is taken and started without waiting.
    /// </summary>
    private void downloadNextItemInQueue()
    {
        if (!string.IsNullOrEmpty(_error))
        {
            _downloadQueue.Clear();
            return;
        }
        _currentDownloadItem = _downloadQueue.Dequeue();
        downloadLesson();
    }

    /// <summary>
    /// Sets the client's cancel flag, so its read loop stops after the current chunk. Setting
    /// _error means the partial data is not saved and the queue stops.
    /// </summary>
    public void cancelDownload()
    {
        _httpClient.cancel();
        _error = "canceled";
        onDownloadError(this, new downloadErrorEventArgs("canceled", _currentDownloadItem.id));
    }
}

/// <summary>
/// Completion payload, raised with fileSaved true after the last file of a chain is saved.
/// </summary>
public class downloadEventArgs : EventArgs
{
    public bool fileSaved = false;

    public downloadEventArgs(bool fileSaved, string fileName = "")
    {
        this.fileSaved = fileSaved;
    }
}
/// <summary>
/// Progress payload: item id, display title, bytes so far, total bytes and whole-number percent.
/// </summary>
public class downloadProgressEventArgs : EventArgs
{
    public string id = "";
    public string title = "";
    public long progress = 0;
    public long total = 0;
    public int percent = 0;
    public downloadProgressEventArgs(string idValue, string titleValue, long progressValue, long totalValue, int percentValue)
    {
        id = idValue;
        title = titleValue;
        progress = progressValue;
        total = totalValue;
        percent = percentValue;
    }
}

/// <summary>
/// Error payload: the message text and the id of the item being handled when it failed.
/// </summary>
public class downloadErrorEventArgs : EventArgs
{
    public string error;
    public string downloadId;
    public downloadErrorEventArgs(string errorValue, string downloadId)
    {
        error = errorValue;
        this.downloadId = downloadId;
    }
}

/// <summary>
/// Supplies the view controller that presents homework previews.
/// </summary>
public class MyInteractionDelegate : UIDocumentInteractionControllerDelegate
{
    UIViewController parent;

    public MyInteractionDelegate(UIViewController controller)
    {
        parent = controller;
    }

    public override UIViewController ViewControllerForPreview(UIDocumentInteractionController controller)
    {
        return parent;
    }
}

/// <summary>
/// One download: id names the saved file, name is the progress title, url is fetched, and
/// downloadType picks the folder and extension.
/// </summary>
public class DownloadItem
{
    public string id;
    public string name;
    public string url;
    public DownloadTypes.Types downloadType;
}
