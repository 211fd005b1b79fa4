using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.Serialization;

namespace Dropbox
{
    /// <summary>
    /// A folder listing of the Dropbox API v0 (/metadata with list=true): the entries of the
    /// folder.
    /// </summary>
    [DataContract]
    public class FolderMetadata
    {
        [DataMember(Name = "contents")]
        public List<FileMetadata> Contents = new List<FileMetadata>();
    }

    /// <summary>
    /// One entry of a listing: its path with a leading "/" and when it was last changed.
    /// </summary>
    [DataContract]
    public class FileMetadata
    {
        [DataMember(Name = "path")]
        public string path;

        // v0 writes dates as "Tue, 19 Jul 2011 21:55:38 +0000".
        [DataMember(Name = "modified")]
        private string modifiedText { get; set; }

        public DateTime modified
        {
            get { return DateTimeOffset.Parse(modifiedText, CultureInfo.InvariantCulture).UtcDateTime; }
        }
    }

    /// <summary>
    /// The quota part of the v0 account info, in bytes.
    /// </summary>
    public class QuotaInfoResponse
    {
        public long shared;
        public long quota;
        public long normal;
    }
}
