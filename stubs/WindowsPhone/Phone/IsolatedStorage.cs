// Stand-in of the phone's isolated store (System.IO.IsolatedStorage): the BCL's user store for the application, with
// the phone's "\" path separator taken as a folder separator, so "receipts\x.jpg" is the file x.jpg in receipts.
extern alias bcl;
using System;
using System.IO;
using Bcl = bcl::System.IO.IsolatedStorage;

namespace System.IO.IsolatedStorage
{
    public sealed class IsolatedStorageFile : IDisposable
    {
        internal readonly Bcl.IsolatedStorageFile Store;

        IsolatedStorageFile(Bcl.IsolatedStorageFile store) { Store = store; }

        internal static string P(string path) { return path == null ? null : path.Replace('\\', '/'); }

        public static IsolatedStorageFile GetUserStoreForApplication() { return new IsolatedStorageFile(Bcl.IsolatedStorageFile.GetUserStoreForApplication()); }

        public long AvailableFreeSpace { get { return Store.AvailableFreeSpace; } }
        public long Quota { get { return Store.Quota; } }
        public bool IncreaseQuotaTo(long newQuotaSize) { return true; }
        public bool FileExists(string path) { return Store.FileExists(P(path)); }
        public bool DirectoryExists(string path) { return Store.DirectoryExists(P(path)); }
        public void CreateDirectory(string dir) { Store.CreateDirectory(P(dir)); }
        public void DeleteFile(string file) { Store.DeleteFile(P(file)); }
        public void DeleteDirectory(string dir) { Store.DeleteDirectory(P(dir)); }
        public string[] GetFileNames() { return Store.GetFileNames(); }
        public string[] GetFileNames(string searchPattern) { return Store.GetFileNames(P(searchPattern)); }
        public string[] GetDirectoryNames() { return Store.GetDirectoryNames(); }
        public string[] GetDirectoryNames(string searchPattern) { return Store.GetDirectoryNames(P(searchPattern)); }
        public IsolatedStorageFileStream OpenFile(string path, FileMode mode) { return new IsolatedStorageFileStream(path, mode, this); }
        public IsolatedStorageFileStream OpenFile(string path, FileMode mode, FileAccess access) { return new IsolatedStorageFileStream(path, mode, access, this); }
        public IsolatedStorageFileStream OpenFile(string path, FileMode mode, FileAccess access, FileShare share) { return new IsolatedStorageFileStream(path, mode, access, share, this); }
        public IsolatedStorageFileStream CreateFile(string path) { return new IsolatedStorageFileStream(path, FileMode.Create, this); }
        public void MoveFile(string sourceFileName, string destinationFileName) { Store.MoveFile(P(sourceFileName), P(destinationFileName)); }
        public void CopyFile(string sourceFileName, string destinationFileName) { Store.CopyFile(P(sourceFileName), P(destinationFileName)); }
        public void CopyFile(string sourceFileName, string destinationFileName, bool overwrite) { Store.CopyFile(P(sourceFileName), P(destinationFileName), overwrite); }
        public DateTimeOffset GetLastWriteTime(string path) { return Store.GetLastWriteTime(P(path)); }
        public DateTimeOffset GetCreationTime(string path) { return Store.GetCreationTime(P(path)); }
        public void Remove() { Store.Remove(); }
        public void Dispose() { Store.Dispose(); }

        // Where the store's files are on this machine (for the host).
        internal string Root
        {
            get { return (string)typeof(Bcl.IsolatedStorageFile).GetProperty("RootDirectory", Reflection.BindingFlags.Instance | Reflection.BindingFlags.NonPublic | Reflection.BindingFlags.Public).GetValue(Store); }
        }
    }

    public class IsolatedStorageFileStream : Bcl.IsolatedStorageFileStream
    {
        public IsolatedStorageFileStream(string path, FileMode mode, IsolatedStorageFile isf) : base(IsolatedStorageFile.P(path), mode, isf.Store) { }
        public IsolatedStorageFileStream(string path, FileMode mode, FileAccess access, IsolatedStorageFile isf) : base(IsolatedStorageFile.P(path), mode, access, isf.Store) { }
        public IsolatedStorageFileStream(string path, FileMode mode, FileAccess access, FileShare share, IsolatedStorageFile isf) : base(IsolatedStorageFile.P(path), mode, access, share, isf.Store) { }
    }
}
