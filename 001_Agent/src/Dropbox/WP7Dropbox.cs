using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using HelperClasses;

namespace Dropbox
{
    /// <summary>
    /// Dropbox API v0 client: login with e-mail and password, upload, folder listing and
    /// download, over plain http. Every request is signed OAuth 1.0 HMAC-SHA1 with the app key
    /// and secret and, once it is set, the user token; the OAuth values travel in the query
    /// string. Events are raised on the thread the response arrives on.
    /// </summary>
    public class WP7Dropbox
    {
        private const string api = "http://api.dropbox.com/0/";
        private const string content = "http://api-content.dropbox.com/0/";

        private string appKey;
        private string appSecret;

        public Token userToken { get; set; }

        public event Action<Token> TokenComplete;
        public event Action Failed;
        public event Action<bool> fileUploadedGeneric;
        public event Action<FolderMetadata> MetadataComplete;

        public WP7Dropbox(string appKey, string appSecret)
        {
            this.appKey = appKey;
            this.appSecret = appSecret;
        }

        /// <summary>
        /// Asks for a user token; raises TokenComplete, or Failed on a wrong login or any error.
        /// </summary>
        public void token(string email, string password)
        {
            string url = sign("GET", api + "token", new Dictionary<string, string> { { "email", email }, { "password", password } });
            get(url, json =>
            {
                Token t = null;
                try { t = Helper.Deserialize<Token>(json); } catch { }
                if (t != null && t.token != null)
                {
                    if (TokenComplete != null) TokenComplete(t);
                }
                else if (Failed != null) Failed();
            });
        }

        /// <summary>
        /// Uploads the stream (multipart, key "file|" + name) as folder/fileName and raises
        /// fileUploadedGeneric with the outcome, false on any error. The stream is left open.
        /// </summary>
        public void postFile(Stream file, string folder, string fileName)
        {
            postFile(file, folder, fileName, ok =>
            {
                if (fileUploadedGeneric != null) fileUploadedGeneric(ok);
            });
        }

        public void postFile(Stream file, string folder, string fileName, Action<bool> done)
        {
            string boundary = "---------------------------" + DateTime.Now.Ticks.ToString("x");
            string url = sign("POST", content + "files/dropbox/" + escape(folder), new Dictionary<string, string> { { "file", fileName } });
            try
            {
                Helper.HttpWebRequestPost(r =>
                {
                    try
                    {
                        HttpWebRequest request = (HttpWebRequest)r.AsyncState;
                        request.ContentType = "multipart/form-data; boundary=" + boundary;
                        using (Stream body = request.EndGetRequestStream(r))
                        {
                            new DataContractMultiPartSerializer(boundary).WriteObject(body,
                                new Dictionary<string, object> { { "file|" + fileName, file } });
                        }
                        request.BeginGetResponse(r2 =>
                        {
                            bool ok = read(r2) != null;
                            done(ok);
                        }, request);
                    }
                    catch
                    {
                        done(false);
                    }
                }, url);
            }
            catch
            {
                done(false);
            }
        }

        /// <summary>
        /// Lists path (given without a leading "/") and raises MetadataComplete, or Failed on any
        /// error. A folder that does not exist yet is listed empty.
        /// </summary>
        public void metadata(string path, string hash, bool list, int fileLimit)
        {
            Dictionary<string, string> args = new Dictionary<string, string> { { "list", list ? "true" : "false" } };
            if (hash != null) args.Add("hash", hash);
            if (fileLimit > 0) args.Add("file_limit", fileLimit.ToString());
            string url = sign("GET", api + "metadata/dropbox/" + escape(path), args);
            get(url, json =>
            {
                FolderMetadata m = null;
                try { m = Helper.Deserialize<FolderMetadata>(json); } catch { }
                if (m != null)
                {
                    if (MetadataComplete != null) MetadataComplete(m);
                }
                else if (Failed != null) Failed();
            }, "{\"contents\":[]}");
        }

        /// <summary>
        /// Downloads a file through WebClient: the handlers get its events, e.Result is the
        /// file's bytes.
        /// </summary>
        public void filesget(string path, DownloadProgressChangedEventHandler progress, OpenReadCompletedEventHandler completed)
        {
            WebClient client = new BufferedWebClient();
            client.DownloadProgressChanged += progress;
            client.OpenReadCompleted += completed;
            client.OpenReadAsync(new Uri(sign("GET", content + "files/dropbox/" + escape(path), new Dictionary<string, string>())));
        }

        // As the phone's WebClient: e.Result is the whole answer read into memory, so Length works.
        private class BufferedWebClient : WebClient
        {
            protected override WebRequest GetWebRequest(Uri address)
            {
                HttpWebRequest request = (HttpWebRequest)base.GetWebRequest(address);
                request.AllowReadStreamBuffering = true;
                return request;
            }
        }

        // GET, then the answer's text, or null on any error (notFound when the path does not exist).
        private void get(string url, Action<string> done, string notFound = null)
        {
            try
            {
                Helper.HttpWebRequestGet(r => done(read(r, notFound)), url);
            }
            catch
            {
                done(null);
            }
        }

        private static string read(IAsyncResult r, string notFound = null)
        {
            try
            {
                HttpWebRequest request = (HttpWebRequest)r.AsyncState;
                using (WebResponse response = request.EndGetResponse(r))
                using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                    return reader.ReadToEnd();
            }
            catch (WebException e) when (e.Response is HttpWebResponse h && h.StatusCode == HttpStatusCode.NotFound)
            {
                return notFound;
            }
            catch
            {
                return null;
            }
        }

        // Dropbox paths: no leading "/", each segment escaped.
        private static string escape(string path)
        {
            string[] parts = path.Trim('/').Split('/');
            for (int i = 0; i < parts.Length; i++)
                parts[i] = Uri.EscapeDataString(parts[i]);
            return string.Join("/", parts);
        }

        // The url with its arguments and the OAuth 1.0 values and HMAC-SHA1 signature as query string.
        private string sign(string method, string url, Dictionary<string, string> args)
        {
            args.Add("oauth_consumer_key", appKey);
            args.Add("oauth_nonce", Guid.NewGuid().ToString("N"));
            args.Add("oauth_signature_method", "HMAC-SHA1");
            args.Add("oauth_timestamp", ((long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds).ToString());
            args.Add("oauth_version", "1.0");
            if (userToken != null)
                args.Add("oauth_token", userToken.token);

            SortedDictionary<string, string> sorted = new SortedDictionary<string, string>(StringComparer.Ordinal);
            foreach (KeyValuePair<string, string> a in args)
                sorted.Add(Uri.EscapeDataString(a.Key), Uri.EscapeDataString(a.Value ?? ""));
            StringBuilder normalized = new StringBuilder();
            foreach (KeyValuePair<string, string> a in sorted)
                normalized.Append(normalized.Length == 0 ? "" : "&").Append(a.Key).Append("=").Append(a.Value);

            string baseString = method + "&" + Uri.EscapeDataString(url) + "&" + Uri.EscapeDataString(normalized.ToString());
            string key = Uri.EscapeDataString(appSecret) + "&" + Uri.EscapeDataString(userToken == null ? "" : userToken.secret ?? "");
            using (HMACSHA1 hmac = new HMACSHA1(Encoding.UTF8.GetBytes(key)))
                sorted.Add("oauth_signature", Uri.EscapeDataString(Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(baseString)))));

            Dictionary<string, string> query = new Dictionary<string, string>(sorted);
            MemoryStream ms = new MemoryStream();
            new DataContractQueryStringSerializer().WriteObject(ms, query);
            return url + "?" + Encoding.UTF8.GetString(ms.ToArray()).TrimEnd('&');
        }
    }
}
