using System;
using System.IO;
using System.Text;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace EduSystemViewer
{
    partial class LocalData
    {
     
        public static string getLocalPath()
        {
            return System.Environment.GetFolderPath(System.Environment.SpecialFolder.UserProfile);
        }

        public void fixOldMacOSDataPath()
        {
            string old_macos_data_path = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments), "EduSystemX");
            string data_path = Path.Combine(getLocalPath(), "EduSystemX");

            if (Directory.Exists(old_macos_data_path) && Path.GetFullPath(old_macos_data_path) != Path.GetFullPath(data_path))
            {
                try
                {
                    if (Directory.Exists(data_path)) Directory.Delete(data_path,true);
                    Directory.Move(old_macos_data_path, data_path);
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.ToString());
                }
            }
        }

        public string getProfilesJson()
        {
            fixOldMacOSDataPath();

            string profilesJson = "[]";
            string data_path = Path.Combine(getLocalPath(), "EduSystemX");
            if (!Directory.Exists(data_path)) Directory.CreateDirectory(data_path);

            string profilesFile = Path.Combine(data_path,"profiles.js");

            Console.WriteLine("PROFILES: "+profilesFile);

            if (!File.Exists(profilesFile)) File.WriteAllText(profilesFile, profilesJson, Encoding.UTF8);
            return File.ReadAllText(profilesFile, Encoding.UTF8);
        }

        public void saveProfiles(string profilesJson)
        {
         
            string data_path = Path.Combine(getLocalPath(), "EduSystemX");
            string profilesFile = Path.Combine(data_path, "profiles.js");

            File.WriteAllText(profilesFile, profilesJson, Encoding.UTF8);

        }

        public string deleteProfile(string username, bool eraseDownloads =false)
        {
            string profilesJson = getProfilesJson();
            JArray profiles = JArray.Parse(profilesJson);
            JArray newprofiles = JArray.Parse("[]");
            foreach(JToken token in profiles)
            {
                if (((string)token["username"]) == username)
                {
                    continue;
                }
                else
                {
                    newprofiles.Add(token);
                }
            }

            if (eraseDownloads)
            {
                try
                {
                    string data_path = Path.Combine(getLocalPath(), "EduSystemX");
                    string user_data_path = Path.Combine( getLocalPath(), "EduSystemX",username);
                    if(isInsideFolder(data_path, user_data_path) && Directory.Exists(user_data_path)) Directory.Delete(user_data_path, true);
                    saveProfilesJson(newprofiles.ToString());
                }
                catch
                {

                }
            }

            return newprofiles.ToString();

        }

        private static bool isInsideFolder(string baseFolder, string path)
        {
            string basePath = Path.GetFullPath(baseFolder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(path);
            return fullPath.StartsWith(basePath, StringComparison.Ordinal);
        }

        private void saveProfilesJson(string json)
        {
           
            string data_path = Path.Combine(getLocalPath(), "EduSystemX");    

            string profilesFile = Path.Combine(data_path, "profiles.js");
            if (!File.Exists(profilesFile)) File.WriteAllText(profilesFile, "[]", Encoding.UTF8);
            File.WriteAllText(profilesFile, json.Replace("\n","").Replace("\r",""), Encoding.UTF8);

        }

        public string getDownloads(string username)
        {

            string os = "";

            string data = "[]";

            string user_data_path = Path.Combine(getLocalPath(), "EduSystemX", username);

            if (!Directory.Exists(user_data_path)) Directory.CreateDirectory(user_data_path);
            string downloadsFile = Path.Combine(user_data_path,"downloads.js");

            if (!File.Exists(downloadsFile))
            {
                File.WriteAllText(downloadsFile, data, Encoding.UTF8);
                return data;
            }
            else
            {
                os = File.ReadAllText(downloadsFile, Encoding.UTF8).Replace("\\\"", "'");
            }

            if (os == data)
            {
                return os;
            }
            else if (!os.Contains("modified"))
            {
                File.WriteAllText(downloadsFile, data, Encoding.UTF8);
                return data;
            }
            else
            {
                return os;
            }


            
        }

        public bool lessonExists(string username, string lessonJson)
        {
            bool os = false;

            string downloadsJson = getDownloads(username);
            JArray lesson = JArray.Parse(lessonJson);
            string lessonId = ((string)lesson[0]["id"]);
            JArray downloads = JArray.Parse(downloadsJson);
            foreach (JToken token in downloads)
            {
                if((string)token["id"] == lessonId)
                {
                    os = true;
                    break;
                }
            }

            return os;
        }

        public string getDownloadsCodesJson(string username)
        {
            List<string> sList = new List<string>();

            JArray downloads = JArray.Parse(getDownloads(username));

            foreach(JToken token in downloads)
            {
                sList.Add($"{{ id: \"{((string)token["id"])}\", hash: \"{((string)token["hash"])}\"}}");
            }

            return "[" + string.Join(", ", sList) + "]";

        }

        public void addDownload(string username, string jsonString)
        {
            jsonString = jsonString.Replace("\\\"", "'");

            string user_data_path = Path.Combine(getLocalPath(), "EduSystemX", username);
            string downloadsFile = Path.Combine(user_data_path, "downloads.js");

            string downloadsString = getDownloads(username);
            
            downloadsString = downloadsString.Substring(0, downloadsString.Length - 1);
            if (downloadsString.Length > 1) downloadsString += ", ";
            downloadsString = downloadsString + jsonString + "]";

            File.WriteAllText(downloadsFile, downloadsString, Encoding.UTF8);

        }

        public void deleteDownload(string username, string downloadId)
        {
            string user_data_path = Path.Combine(getLocalPath(), "EduSystemX", username);
            string downloadsFile = Path.Combine(user_data_path, "downloads.js");
            string json = File.ReadAllText(downloadsFile, Encoding.UTF8);
            

            JArray downloads = JArray.Parse(json);
            int index = -1;
            for (int i = 0; i < downloads.Count; i++)
            {
                JToken lesson = downloads[i];
                if(lesson["id"].ToString() == downloadId)
                {
                    index = i; break;
                }
            }

            if (index < 0) return;

            downloads.RemoveAt(index);

            File.WriteAllText(downloadsFile, downloads.ToString(), Encoding.UTF8);
            string data_path = Path.Combine(getLocalPath(), "EduSystemX");
            string downloads_folder = Path.Combine(getLocalPath(), "EduSystemX", username, "downloads");
            string download_path = Path.Combine(getLocalPath(), "EduSystemX", username, "downloads", downloadId);
            if (!isInsideFolder(data_path, downloads_folder) || !isInsideFolder(downloads_folder, download_path)) return;
            try
            {
                File.Delete(download_path);
                Directory.Delete(Path.Combine(Path.GetDirectoryName(download_path), "_" + Path.GetFileName(download_path)), true);
            }
            catch(Exception e)
            {
                Console.WriteLine(e.ToString());
            }


        }

        JToken getDownload( string username, string downloadId)
        {
            string user_data_path = Path.Combine(getLocalPath(), "EduSystemX", username);
            string downloadsFile = Path.Combine(user_data_path, "downloads.js");
            string json = File.ReadAllText(downloadsFile, Encoding.UTF8);

            JArray downloads = JArray.Parse(json);
            JToken match = null;
            for (int i = 0; i < downloads.Count; i++)
            {
                JToken lesson = downloads[i];
                if (lesson["id"].ToString() == downloadId)
                {
                    match = lesson; break;
                }
            }

            return match;
        }

        void saveDownload(string username, JToken download)
        {
            string user_data_path = Path.Combine(getLocalPath(), "EduSystemX", username);
            string downloadsFile = Path.Combine(user_data_path, "downloads.js");
            string json = File.ReadAllText(downloadsFile, Encoding.UTF8);

            JArray downloads = JArray.Parse(json);

            string downloadId = download["id"].ToString();
            for (int i = 0; i < downloads.Count; i++)
            {
                JToken lesson = downloads[i];
                if (lesson["id"].ToString() == downloadId)
                {
                    downloads[i] = download;
                    break;
                }
            }
            
            File.WriteAllText(downloadsFile, downloads.ToString(), Encoding.UTF8);
        }

        #region BOOKMARKS/NOTES
        public void addBookmark(string username, string downloadId, Bookmark bookmark)
        {
            string tag = "bookmarks";

            JToken download = getDownload(username, downloadId);

            if (download[tag] == null)
            {
                download[tag] = new JArray(); 
            }

            JArray bookmarks = (JArray)download[tag];

            bookmarks.Add(JToken.Parse(Newtonsoft.Json.JsonConvert.SerializeObject(bookmark)));

            saveDownload(username, download);
        }

        public void deleteBookmark(string username, string downloadId,string bookmarkId)
        {
            JToken download = getDownload(username, downloadId);

            if (download["bookmarks"] == null) return;

            JArray bookmarks = (JArray)download["bookmarks"];

            int index = -1;

            for(int i = 0; i < bookmarks.Count;i++)
            {
                if (bookmarks[i]["id"].ToString() == bookmarkId)
                {
                    index = i;
                    break;
                }
            }

            if (index < 0) return;

            bookmarks.RemoveAt(index);

            saveDownload(username, download);
        }

        internal List<Bookmark> getBookmarks(string username, string downloadId)
        {
            JToken download = getDownload(username, downloadId);

            JToken bookmarksToken = download["bookmarks"];

            if(bookmarksToken == null) return new List<Bookmark>();

            return bookmarksToken.Value<JArray>().ToObject<List<Bookmark>>();

        }

        internal void saveNotes(string username, string downloadId, string notes)
        {
            string tag = "notes";
            JToken download = getDownload(username, downloadId);

            download[tag] = notes;

            saveDownload(username,download);
        }

        internal string getNotes(string username, string downloadId)
        {
            JToken download = getDownload(username, downloadId);
            return download["notes"] == null ? "" : (string)download["notes"];
        }

        #endregion
        
    }
}
