using System;
using System.Drawing;
using System.IO;


namespace AlnoLio
{
    public class BWPersistentImageCache
    {

        private static string _userDir = null;
        /// <summary>
        /// Runs once per process and ensures the cache root exists.
        /// </summary>
        static BWPersistentImageCache()
        {
            // Built with the system's separator: GDI+ reads and writes the image files by the path as
            // given, which no backslash mapping reaches.
            _userDir = Path.Combine(BWRuntime.CacheDir, "ImageCache");
            if (!Directory.Exists(_userDir)) Directory.CreateDirectory(_userDir);
        }

        /// <summary>
        /// Errors are swallowed, so the root may be missing afterwards if the recreate fails.
        /// </summary>
        public static void clear()
        {
            try
            {
                Directory.Delete(_userDir, true);
                Directory.CreateDirectory(_userDir);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// This function called in Session when host identifier returned to Session
        /// The file use the host case-insensitive name as name, and contains another one 
        /// which with version string, if the text in file modified or not exist, all 
        /// picture caches under it will be deleted.
        /// </summary>
        public static void useHostVersion(Uri u, string version)
        {
            // The host folder is named from the authority, so "host:8080" becomes "host_8080".
            string dir = Path.Combine(_userDir, u.Authority.Replace(':', '_'));
            string vpath = Path.Combine(dir, "version");

            if (File.Exists(vpath))
            {
                string ver = File.ReadAllText(vpath);
                // The comparison is exact and case-sensitive; any difference clears the host
                // folder.
                if (!string.Equals(version, ver))
                {
                    try
                    {
                        Directory.Delete(dir, true);
                        Directory.CreateDirectory(dir);
                    }
                    catch (Exception e)
                    {
                        BWLog.warning("New version: '" + version + "' cache clearing failed", e);
                    }
                    // The new version is written even when clearing failed, so the clear is not
                    // retried.
                    File.WriteAllText(vpath, version);
                    // Also drops WinInet cache entries whose URL starts with this address.
                    WinInet.ClearUrlCacheEntries(string.Format("{0}*", u.AbsoluteUri));
                }
            }
            else
            {
                // On a host's first visit the folder is kept, but the WinInet entries are still
                // cleared.
                if (!Directory.Exists(dir)) Directory.CreateDirectory(dir);
                File.WriteAllText(vpath, version);
                WinInet.ClearUrlCacheEntries(string.Format("{0}*", u.AbsoluteUri));
            }
        }

        private static string pathNameFromUri(Uri u)
        {
            return Path.Combine(_userDir, u.Authority.Replace(':', '_')) + u.AbsolutePath.Replace('/', Path.DirectorySeparatorChar);
        }

        public static bool getImage(Uri u, ref Image img)
        {
            if (!BWImageCache.UseCache)
                return false;
            string path = pathNameFromUri(u);
            if (File.Exists(path))
            {
                try
                {
                    // Image.FromFile keeps the file locked until the image is disposed.
                    img = Image.FromFile(path);
                    return true;
                }
                catch (Exception e)
                {
                    BWLog.warning("Delete corrupted cache file: " + path, e);
                    // The unreadable file is removed so that a later putImage can write it again.
                    File.Delete(path);
                }
            }
            return false;
        }

        public static bool putImage(Uri u, Image img)
        {
            if (!BWImageCache.UseCache)
                return false;
            string path = pathNameFromUri(u);
            // An existing file is never overwritten; false is returned instead.
            if (!File.Exists(path))
            {
                string dir = Path.GetDirectoryName(path);
                if (!Directory.Exists(dir)) Directory.CreateDirectory(dir);
                img.Save(path);
                return true;
            }
            return false;
        }
    }
}
