/*
 * Prepares on-disk content for the viewer. It copies the bundled pdf.js archive out of the
 * assembly and extracts it once under the local data folder. It also extracts password-protected
 * lesson archives beside their source file. unzipTools runs at the start of every unzipLesson
 * call, so the PDF viewer is in place before any lesson content is opened. Both extraction paths
 * delete their target folder on failure, so a later call starts over instead of reusing partial
 * output.
 */
using ICSharpCode.SharpZipLib.Zip;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Networking;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace EduSystemViewer
{
    class Utils
    {
        /// <summary>
        /// Prefix of the embedded resource names; the archive file name is appended to form the
        /// full manifest name.
        /// </summary>
        private static string resourcePrefix = "EduSystemViewer.Resources.";

        /// <summary>
        /// Extracts into &lt;local&gt;/EduSystemX/pdfjs. The method is declared async but has no
        /// await, so the whole body runs before control returns to the caller.
        /// </summary>
        public async static void unzipTools()
        {
            string unzipFolderPath = LocalData.getLocalPath();
            unzipFolderPath = Path.Combine(unzipFolderPath, "EduSystemX");
            string pdfJsPath = Path.Combine(unzipFolderPath, "pdfjs");

            // A web subfolder marks a finished extraction. Without it, including after a failed
            // attempt, the method extracts again.
            if(Directory.Exists(Path.Combine(pdfJsPath,"web"))) return;

            if (!Directory.Exists(pdfJsPath))
            {
                Directory.CreateDirectory(pdfJsPath);
            }
           

            var assembly = typeof(Utils).GetTypeInfo().Assembly;
            using Stream stream = assembly.GetManifestResourceStream(resourcePrefix +  "pdfjs_3.3.122_legacy_dist.zip");

            // The resource is first written to EduSystemX as a file so FastZip can extract it by
            // path. The copy is deleted once extraction succeeds.
            String zipFilePath = saveStreamAsFile(unzipFolderPath, stream, "pdfjs_3.3.122_legacy_dist.zip");
            try
            {
                FastZip fastZip = new FastZip();
                string fileFilter = null;
                fastZip.ExtractZip(zipFilePath, pdfJsPath, fileFilter);
                File.Delete(zipFilePath);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
                // Deleting the whole pdfjs folder removes the web marker, so the next call retries
                // from scratch.
                Directory.Delete(pdfJsPath, true);
            }
        }

        /// <summary>
        /// Extracts a lesson archive into a sibling folder whose name has a leading underscore,
        /// e.g. /data/L1.zip gives /data/_L1.zip, and returns that folder's path. An existing
        /// folder is returned as it is, without checking its contents, so any earlier extraction is
        /// reused.
        /// </summary>
        public static string unzipLesson(string lessonPath)
        {
            unzipTools();
            
            string newLessonPath = "";
            string lessonFolder = Path.GetDirectoryName(lessonPath);
            string unzipFolderPath = Path.Combine(lessonFolder, "_" + new DirectoryInfo(lessonPath).Name);

            try
            {
                // Errors while creating the folder are only logged, and extraction is still
                // attempted afterwards.
                if (Directory.Exists(unzipFolderPath)) return unzipFolderPath;
                Directory.CreateDirectory(unzipFolderPath);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
            }

            string zipFilename = Path.GetFileName(lessonPath);
            // The password depends only on the archive's file name, including its extension.
            string password = generatePassword(zipFilename);

            FastZip fastZip = new FastZip();
            fastZip.Password = password;
            try
            {
                fastZip.ExtractZip(lessonPath, unzipFolderPath, null);
            }
            catch
            {
                // The half-filled folder must be removed, because otherwise the exists check above
                // would return it on the next call. The original exception is then rethrown.
                Directory.Delete(unzipFolderPath, true);
                throw;
            }

            newLessonPath = unzipFolderPath;

            return newLessonPath;
        }

        /// <summary>
        /// Builds the password as the uppercase hex SHA-256 of a fixed prefix plus the code, 64
        /// characters once BitConverter's dashes are removed. Every code that parses as a GUID is
        /// replaced by the same fixed code, so all such archives share one password.
        /// </summary>
        private static string generatePassword(string code)
        {
            var s = "";
            if (Guid.TryParse(code, out _))
            {
                code = "C000G00U00L00";
            }
            s = "<LESSON_PASSWORD_SALT>" + code;

            using (var sha = System.Security.Cryptography.SHA256.Create())
            {
                var sb = BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes(s))).Replace("-", "");
                return sb;
            }
        }

        /// <summary>
        /// Streams entries one at a time from a possibly encrypted archive into outputFolder and
        /// keeps each entry's relative path. Directory entries, which have no file name, are
        /// skipped, as is any entry whose name contains ".ini" anywhere. The archive is deleted
        /// afterwards only when deleteZipFile is true.
        /// </summary>
        public static void UnZipFiles(string zipPathAndFile, string outputFolder, string password, bool deleteZipFile = false)
        {

            using ZipInputStream? s = new ZipInputStream(File.OpenRead(zipPathAndFile));
            // A null or empty password leaves the stream's password unset.
            if (password != null && password != String.Empty) s.Password = password;
            ZipEntry? entry;
            String sDirectory = String.Empty;
            while ((entry = s.GetNextEntry()) != null)
            {
                string directoryName = outputFolder;
                string fileName = Path.GetFileName(entry.Name);

                //生成解压目录
                if (directoryName != "")
                {
                    Directory.CreateDirectory(directoryName);
                }
                //解压文件到指定的目录
                if (fileName != String.Empty)
                {
                    if (entry.Name.IndexOf(".ini") < 0)
                    {
                        string fullPath = Path.GetFullPath(Path.Combine(directoryName, entry.Name));
                        // An entry whose resolved path does not start with the output folder plus
                        // a separator, such as one using ../, is skipped and never written.
                        if (!fullPath.StartsWith(Path.GetFullPath(directoryName).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar, StringComparison.Ordinal)) continue;

                        string fullDirPath = Path.GetDirectoryName(fullPath);
                        if (!Directory.Exists(fullDirPath)) Directory.CreateDirectory(fullDirPath);

                        using FileStream streamWriter = System.IO.File.Create(fullPath);

                        int size;
                        byte[] data = new byte[2048];

                        // Copies the current entry in 2048-byte chunks. Read returns 0 at the end
                        // of this entry, not at the end of the archive.
                        while ((size = s.Read(data, 0, data.Length)) > 0)
                        {
                            streamWriter.Write(data, 0, size);
                        }
                        streamWriter.Close();
                        streamWriter.Dispose();

                    }

                }
            }
            s.Close();
            s.Dispose();
            entry = null;
            if (deleteZipFile) File.Delete(zipPathAndFile);
        }

        /// <summary>
        /// Creates filePath if needed and copies inputStream from its current position into
        /// filePath/fileName. Any existing file is overwritten, and the combined path is returned.
        /// </summary>
        public static string saveStreamAsFile(string filePath, Stream inputStream, string fileName)
        {
            DirectoryInfo directoryInfo = new DirectoryInfo(filePath);
            if (!directoryInfo.Exists)
            {
                directoryInfo.Create();
            }

            string pp = Path.Combine(filePath, fileName);
            using (FileStream outputStream = new FileStream(pp, FileMode.Create))
            {
                inputStream.CopyTo(outputStream);
            }

            return pp;
                
        }

        /// <summary>
        /// Returns true only when MAUI Connectivity reports internet access; any exception gives
        /// false.
        /// </summary>
        public static bool hasInternet()
        {
            bool rs = false;
            try
            {
                using (var client = new HttpClient())
                {
                    var t = Connectivity.NetworkAccess;
                    if (t == NetworkAccess.Internet)
                    {
                        rs = true;
                    }
                }
            }
            catch
            {
                rs = false;
            }
            return rs;
        }

        public static string getEdufileDomain()
        {
          
            return "content-host.example";
        }
    }
}
