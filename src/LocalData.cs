/*
 * Reads and writes the app's local files: saved profiles and per-user download lists stored as
 * JSON text, plus helpers that delete lesson files and strip accents. Most helpers join a relative
 * name to the local application data folder, so callers pass only names such as profiles.js. A
 * download list is extended by splicing JSON text rather than by rebuilding the array.
 */
using System.Diagnostics;
using System.Globalization;
using System.Text;
using Microsoft.Maui.Devices;

namespace EduSystemViewer;

public partial class LocalData
{
    public string _profilesString;
    public string _downloadsString;

    /// <summary>
    /// Checks the MAUI app data directory, a different base from the other helpers here. It runs
    /// synchronously despite returning a Task.
    /// </summary>
    public async Task<bool> isFileAvailable(string filename)
    {
        string dbPath = Path.Combine(FileSystem.AppDataDirectory, filename);
        return File.Exists(dbPath);
    }

    public String LoadText(String filename)
    {
        String dbPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), filename);
        return File.ReadAllText(dbPath);
    }

    public bool FileExists(String filename)
    {
        return File.Exists(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), filename));
    }
    public bool DirectoryExists(String dirname)
    {
        return Directory.Exists(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), dirname));
    }
    /// <summary>
    /// Deletes recursively, contents included, and does nothing when the folder is missing.
    /// </summary>
    public void deleteDirectory(string dirName)
    {
        if (DirectoryExists(dirName))
        {
            Directory.Delete(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), dirName), true);
        }
    }

    public String SaveText(String filename, String text)
    {
        String dbPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), filename);
        File.WriteAllText(dbPath, text);
        return dbPath;
    }

    public void initFolders()
    {
    }

    private void createDirectory(string folderName)
    {
        string documentsFolder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        var folder = Path.Combine(documentsFolder, folderName);
        if (!Directory.Exists(folder))
        {
            Directory.CreateDirectory(folder);
        }
    }

    /// <summary>
    /// A missing file reads as an empty JSON array. Line breaks are stripped so the text can be
    /// embedded in a script.
    /// </summary>
    public string getProfilesString()
    {
        if (!FileExists(Constants.PROFILES_FILENAME)) return "[]";
        return LoadText(Constants.PROFILES_FILENAME).Replace("\r", "").Replace("\n", "");
    }

    public void saveProfiles(List<EduSystemUser> profiles)
    {
        _profilesString = Newtonsoft.Json.JsonConvert.SerializeObject(profiles);
        SaveText(Constants.PROFILES_FILENAME, _profilesString);
    }

    public List<EduSystemUser> getProfiles()
    {
        // A missing file gives an empty list rather than null.
        if (!FileExists(Constants.PROFILES_FILENAME)) return new List<EduSystemUser>();
        var profilesString = LoadText(Constants.PROFILES_FILENAME);
        return Newtonsoft.Json.JsonConvert.DeserializeObject<List<EduSystemUser>>(profilesString); ;
    }

    /// <summary>
    /// Appends one download object to the user's list text after stripping its accents. The closing
    /// bracket is cut, a comma and the object are appended, and a closing bracket is added. For an
    /// empty list the comma lands at index 1 and is removed: [] plus {"a":1} gives [{"a":1}].
    /// </summary>
    public void saveDownload(string username, string download)
    {
        var downloads = new List<string>();
        
        download = removeAccentsForJson(download);
        var downloadsString = getDownloads(username);
        var downloadsJson = Newtonsoft.Json.Linq.JArray.Parse(downloadsString);
        for (int i = 0; i < downloadsJson.Count; i++)
        {
            downloads.Add(((string)downloadsJson[i]["path"]).ToLower().Replace(" ", "-"));
        }
        downloadsString = downloadsString.Substring(0, downloadsString.Length - 1);
        var newString = downloadsString + "," + download;
        if (newString.IndexOf(",") == 1) newString = "[" + newString.Substring(2);
        newString += "]";
        // The user goes into the file name: downloads.js becomes downloads-<username>.js.
        var fileName = Constants.DOWNLOADS_FILENAME.Replace(".js", "-" + username + ".js");
        SaveText(fileName, newString);
    }

    /// <summary>
    /// Treats every property value of the lesson entry as a path under the local app folder and
    /// deletes each one.
    /// </summary>
    private void deleteLessonFiles(Newtonsoft.Json.Linq.JToken lessonItem)
    {
        foreach (Newtonsoft.Json.Linq.JProperty child in lessonItem.Children())
        {
            deleteFile(child.Value.ToString());
        }
    }

    private void deleteFile(string filePath)
    {
        var fullPath = BaseUrl.GetLocalUrl() + "/" + filePath;
        Debug.WriteLine("delete file: " + fullPath);
        if (File.Exists(fullPath))
        {
            File.Delete(fullPath);
        }
        else
        {
            // A missing file is only logged, so deleting a partly downloaded lesson goes on to the
            // rest of its files.
            Debug.WriteLine("FILE NOT FOUND " + filePath);
        }
    }
    string removeAccentsForJson(string value)
    {
        return removeAccents(value);
    }
    
    string replaceHtml(string value)
    {
        var tags = value.Split('<');
        foreach (var tag in tags)
        {
            var htmlTag = "<" + tag + ">";

            if (htmlTag.IndexOf("<") < 0 || htmlTag.IndexOf(">") < 0) continue;
            if (htmlTag.IndexOf(" ") - htmlTag.IndexOf(">") == -1) continue;
            value = value.Replace(htmlTag, "");
        }
        value = value.Replace(">", "");
        return value;
    }

    /// <summary>
    /// Strips accents by decomposing to FormD, dropping non-spacing marks and recomposing, so
    /// lección becomes leccion and ñ becomes n. Letters keep their case.
    /// </summary>
    public string removeAccents(string str)
    {
        string stFormD = str.Normalize(NormalizationForm.FormD);
        StringBuilder sb = new StringBuilder();

        for (int ich = 0; ich < stFormD.Length; ich++)
        {
            this.appendCharPerCharacterCase(sb, stFormD[ich]);
        }            
        return sb.ToString().Normalize(NormalizationForm.FormC);
    }

    private void appendCharPerCharacterCase(StringBuilder sb, char c)
    {
        UnicodeCategory uc = CharUnicodeInfo.GetUnicodeCategory(c);
        if (uc != UnicodeCategory.NonSpacingMark)
        {
            if (uc == UnicodeCategory.LowercaseLetter)
                sb.Append(c);
            else    // UppercaseLetter, TitlecaseLetter and OtherLetter
                sb.Append(c);
        }
        // else: remove the character
    }
}
