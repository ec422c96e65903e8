/*
 * Caches downloaded files in the app's local storage folder through PCLStorage. Download names
 * each file by the MD5 hex of its trimmed URL. It returns the local path when the file exists and
 * no download for that path is running; otherwise it starts a download or joins the one already
 * running. downloadTasks, guarded by locker, maps a full path to its running download task, so
 * concurrent callers for the same path share one request, and each entry is removed when its
 * download ends. CheckCache applies the same exists-and-not-downloading test, and GetFile and
 * DeleteFile call it before touching a file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using PCLStorage;
using System.Security.Cryptography;
using System.Text;

namespace Zalraria.Helpers
{
    //A file cache that helps improve performance while loading images

    public static class FileCache
    {
        /// <summary>
        /// Local storage root; every lookup, path and save in this class is relative to it.
        /// </summary>
        private static IFolder folder;
        private static MD5 md5;
        private static object locker;

        /// <summary>
        /// Keyed by full path, as built by Path.Combine(folder.Path, fileName), not by bare file
        /// name.
        /// </summary>
        private static Dictionary<string, Task<bool>> downloadTasks;

        /// <summary>
        /// locker and the dictionary are created before Init, so both exist before any public
        /// method can run.
        /// </summary>
        static FileCache()
        {
            locker = new object();
            downloadTasks = new Dictionary<string, Task<bool>>();
            Init();
        }

        private static void Init()
        {
            md5 = MD5.Create("MD5");
            folder = FileSystem.Current.LocalStorage;
        }

        /// <summary>
        /// Returns null when the file is absent or still downloading; otherwise the caller gets an
        /// open read stream and must dispose it.
        /// </summary>
        public static async Task<Stream> GetFile(string fileName)
        {
            string path = await CheckCache(fileName);

            if (path != "")
            {
                IFile file = await FileSystem.Current.LocalStorage.GetFileAsync(fileName);

                var stream = await file.OpenAsync(PCLStorage.FileAccess.Read);

                return stream;
            }

            return null;
        }

        public static async Task<bool> SaveFile(byte[] data, string fileName)
        {
            await save(fileName, data);

            return true;
        }

        public static async Task<bool> DeleteFile(string fileName)
        {

            var path = await CheckCache(fileName);

            if (string.IsNullOrEmpty(path))
            {
                return false;
            }

            IFile file = await FileSystem.Current.LocalStorage.GetFileAsync(fileName);

            await file.DeleteAsync();

            return true;
        }


        /// <summary>
        /// A non-empty path argument is used as the downloadTasks key as given; when empty, the key
        /// is built from fileName via GetPath.
        /// </summary>
        public static async Task<string> CheckCache(string fileName, string path = "")
        {

            ExistenceCheckResult exists = await folder.CheckExistsAsync(fileName);

            path = path == "" ? await GetPath(fileName) : path;

            if (exists == ExistenceCheckResult.FileExists)
            {
                // A file that exists while its download is still running may be half-written, so
                // it is reported as a miss ("").
                if (!downloadTasks.ContainsKey(path))
                {
                    return path;
                }
            }

            return "";
        }

        private static async Task<string> GetPath(string fileName)
        {
            var exists = await folder.CheckExistsAsync(fileName);

            string filePath = Path.Combine(folder.Path, fileName);

            return filePath;
        }

        /// <summary>
        /// MD5 gives 16 bytes, written as 32 lowercase hex characters; because the URL is trimmed
        /// first, URLs that differ only by surrounding spaces share one cache file.
        /// </summary>
        public static async Task<string> Download(string url)
        {

            var checksum = md5.ComputeHash(Encoding.UTF8.GetBytes(url.Trim()));

            string fileName = string.Join("", checksum.Select(x => x.ToString("x2")));

            return await Download(url, fileName);
        }

        public static async Task<string> Download(string url, string fileName)
        {
            string path = Path.Combine(folder.Path, fileName);

            var exists = await folder.CheckExistsAsync(fileName);

            if (exists == ExistenceCheckResult.FileExists)
            {
                if (!downloadTasks.ContainsKey(path))
                {
                    return path;
                }
            }

            // Awaits either a new download or one already running for this path; a failed request
            // or save surfaces here as an exception.
            bool result = await GetDownload(url, path);

            return result ? path : "";
        }

        private static Task<bool> GetDownload(string url, string fileName)
        {

            // Checking and adding under one lock means two callers for the same path get the same
            // Task rather than two requests.
            lock (locker)
            {
                Task<bool> task;

                if (downloadTasks.TryGetValue(fileName, out task))
                {
                    return task;
                }

                downloadTasks.Add(fileName, task = download(url, fileName));
                return task;
            }
        }

        /// <summary>
        /// Returns true only after the bytes are saved; an HTTP or storage failure throws to every
        /// awaiter of the shared task.
        /// </summary>
        private async static Task<bool> download(string url, string fileName)
        {

            var httpClient = new HttpClient();
            try
            {
                var data = await httpClient.GetByteArrayAsync(url);

                await save(fileName, data);
            }
            finally
            {
                // Removed only after saving or on failure, so CheckCache never returns a path to a
                // half-written file.
                lock (locker)
                {
                    downloadTasks.Remove(fileName);
                }
            }

            return true;
        }

        private async static Task save(string fileName, byte[] data)
        {
            var filenames = fileName.Split('\\');
            fileName = filenames[filenames.Length - 1];

            // ReplaceExisting overwrites any earlier copy with the new bytes.
            IFile file = await FileSystem.Current.LocalStorage.CreateFileAsync(fileName, CreationCollisionOption.ReplaceExisting);

            using (Stream stream = await file.OpenAsync(PCLStorage.FileAccess.ReadAndWrite))
            {
                stream.Write(data, 0, data.Length);
            }
        }
    }
}
