// Stands in for Salient.SharpZipLib's IsolatedFastZip (SharpZipLib for Silverlight/Windows Phone):
// zips files of the application's isolated store into a zip file in the store, and unzips one
// back into it, with SharpZipLib's ZipOutputStream / ZipInputStream from NuGet.
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using ICSharpCode.SharpZipLib.Core;
using ICSharpCode.SharpZipLib.Zip;

namespace Salient.SharpZipLib.Zip
{
    public class IsolatedFastZip
    {
        public IsolatedFastZip()
        {
        }

        /// <summary>
        /// Writes zipFileName with the files of sourceDirectory ("" is the store root; subfolders
        /// too when recurse) whose names match fileFilter, a regular expression as in FastZip
        /// ("" matches all). The zip file itself is never included.
        /// </summary>
        public void CreateZip(string zipFileName, string sourceDirectory, bool recurse, string fileFilter)
        {
            IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication();
            NameFilter filter = new NameFilter(fileFilter);
            List<string> names = new List<string>();
            collect(store, sourceDirectory, "", recurse, names);

            using (ZipOutputStream zip = new ZipOutputStream(store.CreateFile(zipFileName)))
            {
                foreach (string name in names)
                {
                    string path = combine(sourceDirectory, name);
                    if (path == zipFileName || !filter.IsMatch(name))
                        continue;
                    using (Stream file = store.OpenFile(path, FileMode.Open, FileAccess.Read))
                    {
                        ZipEntry entry = new ZipEntry(ZipEntry.CleanName(name));
                        entry.DateTime = store.GetLastWriteTime(path).LocalDateTime;
                        entry.Size = file.Length;
                        zip.PutNextEntry(entry);
                        file.CopyTo(zip);
                        zip.CloseEntry();
                    }
                }
            }
        }

        /// <summary>
        /// Writes every entry of zipFileName whose name matches fileFilter ("" matches all) under
        /// targetDirectory ("" is the store root), replacing files of the same name.
        /// </summary>
        public void ExtractZip(string zipFileName, string targetDirectory, string fileFilter)
        {
            IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication();
            NameFilter filter = new NameFilter(fileFilter);
            using (ZipInputStream zip = new ZipInputStream(store.OpenFile(zipFileName, FileMode.Open, FileAccess.Read)))
            {
                ZipEntry entry;
                while ((entry = zip.GetNextEntry()) != null)
                {
                    string path = combine(targetDirectory, entry.Name.TrimEnd('/'));
                    if (entry.IsDirectory)
                    {
                        store.CreateDirectory(path);
                        continue;
                    }
                    if (!filter.IsMatch(entry.Name))
                        continue;
                    int slash = path.LastIndexOf('/');
                    if (slash > 0)
                        store.CreateDirectory(path.Substring(0, slash));
                    using (Stream file = store.CreateFile(path))
                        zip.CopyTo(file);
                }
            }
        }

        // Names of the files under dir, relative to the top directory, "/" between folders.
        private static void collect(IsolatedStorageFile store, string top, string sub, bool recurse, List<string> names)
        {
            string dir = combine(top, sub);
            foreach (string file in store.GetFileNames(combine(dir, "*")))
                names.Add(combine(sub, file));
            if (recurse)
                foreach (string folder in store.GetDirectoryNames(combine(dir, "*")))
                    collect(store, top, combine(sub, folder), true, names);
        }

        private static string combine(string dir, string name)
        {
            return string.IsNullOrEmpty(dir) ? name : dir.TrimEnd('/', '\\') + "/" + name;
        }
    }
}
