// Stands in for the Dropbox API v0 (http://api.dropbox.com/0/..., http://api-content.dropbox.com/0/...):
// the accounts the server is started with; GET /0/token gives a token per login (kept in
// dropbox/tokens.txt); uploads (POST /0/files/dropbox/<folder>?file=<name>, multipart) are stored
// under dropbox/<account>/; GET /0/metadata/dropbox/<path> lists the stored files; GET
// /0/files/dropbox/<path> returns a file. Each call names its token in oauth_token; the OAuth
// signature is not checked.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;

namespace torroFen.Server
{
    internal class DropboxService
    {
        private Dictionary<string, string> passwords = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private Dictionary<string, string> tokens = new Dictionary<string, string>();  // token -> account
        private string root;
        private string tokensFile;

        public DropboxService(string dataDir, string[] accounts)
        {
            root = Path.Combine(dataDir, "dropbox");
            tokensFile = Path.Combine(root, "tokens.txt");
            foreach (string a in accounts ?? new string[0])
            {
                int colon = a.IndexOf(':');
                passwords[a.Substring(0, colon)] = a.Substring(colon + 1);
            }
            if (File.Exists(tokensFile))
                foreach (string line in File.ReadAllLines(tokensFile))
                {
                    string[] t = line.Split(' ');
                    if (t.Length == 3)
                        tokens[t[0]] = t[2];
                }
        }

        public Task Handle(HttpContext c, string path)
        {
            if (path == "/0/token")
                return Token(c);

            string account;
            lock (tokens)
                tokens.TryGetValue(c.Request.Query["oauth_token"].ToString(), out account);
            if (account == null)
                return Json(c, 401, new { error = "Invalid or missing OAuth token." });
            // The account's own spelling, as the server was started with.
            account = passwords.Keys.FirstOrDefault(k => string.Equals(k, account, StringComparison.OrdinalIgnoreCase)) ?? account;

            // Each call is routed by its path alone, so metadata and file calls both work on
            // either host, whereas Dropbox itself splits them between api.dropbox.com for metadata
            // and api-content.dropbox.com for file contents.
            if (path.StartsWith("/0/metadata/dropbox"))
                return Metadata(c, account, path.Substring("/0/metadata/dropbox".Length).Trim('/'));
            if (path.StartsWith("/0/files/dropbox") && c.Request.Method == "POST")
                return Upload(c, account, path.Substring("/0/files/dropbox".Length).Trim('/'));
            if (path.StartsWith("/0/files/dropbox"))
                return Download(c, account, path.Substring("/0/files/dropbox".Length).Trim('/'));
            return Json(c, 404, new { error = "Unknown call " + path });
        }

        private Task Token(HttpContext c)
        {
            string email = c.Request.Query["email"].ToString();
            string password;
            if (!passwords.TryGetValue(email, out password) || password != c.Request.Query["password"].ToString())
                return Json(c, 401, new { error = "Unauthorized: wrong e-mail or password." });
            string token = Guid.NewGuid().ToString("N").Substring(0, 15);
            string secret = Guid.NewGuid().ToString("N").Substring(0, 15);
            lock (tokens)
            {
                tokens[token] = email;
                Directory.CreateDirectory(root);
                File.AppendAllText(tokensFile, token + " " + secret + " " + email + "\n");
            }
            return Json(c, 200, new { token = token, secret = secret });
        }

        private Task Metadata(HttpContext c, string account, string path)
        {
            string file = Local(account, path);
            if (File.Exists(file))
                return Json(c, 200, Entry(path, file));
            if (!Directory.Exists(file))
                return Json(c, 404, new { error = "Path '/" + path + "' not found" });
            List<object> contents = new List<object>();
            foreach (string d in Directory.GetDirectories(file).OrderBy(x => x, StringComparer.Ordinal))
                contents.Add(Entry(Combine(path, Path.GetFileName(d)), d));
            foreach (string f in Directory.GetFiles(file).OrderBy(x => x, StringComparer.Ordinal))
                contents.Add(Entry(Combine(path, Path.GetFileName(f)), f));
            return Json(c, 200, new
            {
                path = "/" + path,
                modified = Modified(file),
                is_dir = true,
                bytes = 0,
                contents = contents
            });
        }

        private Task Upload(HttpContext c, string account, string folder)
        {
            MemoryStream ms = new MemoryStream();
            c.Request.Body.CopyTo(ms);
            string name;
            byte[] data = Part(ms.ToArray(), c.Request.ContentType, out name);
            string query = c.Request.Query["file"].ToString();
            if (query.Length > 0)
                name = query;
            if (data == null || string.IsNullOrEmpty(name))
                return Json(c, 400, new { error = "Expected a multipart file upload." });
            string dir = Local(account, folder);
            Directory.CreateDirectory(dir);
            File.WriteAllBytes(Path.Combine(dir, name), data);
            return Json(c, 200, new { result = "winner!" });
        }

        private Task Download(HttpContext c, string account, string path)
        {
            string file = Local(account, path);
            if (!File.Exists(file))
                return Json(c, 404, new { error = "File not found" });
            byte[] data = File.ReadAllBytes(file);
            c.Response.ContentType = "application/octet-stream";
            return c.Response.Body.WriteAsync(data, 0, data.Length);
        }

        // The first file part of a multipart/form-data body. Line ends may be CRLF or LF alone
        // (the phone code writes its parts with WriteLine); a part's Content-Length header, when
        // present, gives its size.
        private static byte[] Part(byte[] body, string contentType, out string fileName)
        {
            fileName = null;
            int b = (contentType ?? "").IndexOf("boundary=");
            if (b < 0)
                return null;
            string boundary = "--" + contentType.Substring(b + "boundary=".Length).Trim('"');
            string text = Encoding.Latin1.GetString(body);  // one char per byte: indexes match
            int pos = text.IndexOf(boundary);
            if (pos < 0)
                return null;
            pos = text.IndexOf('\n', pos) + 1;
            long length = -1;
            while (pos > 0 && pos < text.Length)
            {
                int end = text.IndexOf('\n', pos);
                if (end < 0)
                    return null;
                string line = text.Substring(pos, end - pos).TrimEnd('\r');
                pos = end + 1;
                if (line.Length == 0)
                    break;
                if (line.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase))
                    length = long.Parse(line.Substring("Content-Length:".Length).Trim());
                int f = line.IndexOf("filename=\"");
                if (f >= 0)
                    fileName = line.Substring(f + 10, line.IndexOf('"', f + 10) - f - 10);
            }
            if (length < 0)
            {
                int next = text.IndexOf(boundary, pos);
                if (next < 0)
                    return null;
                length = next - pos;
                if (length > 0 && text[pos + (int)length - 1] == '\n') length--;
                if (length > 0 && text[pos + (int)length - 1] == '\r') length--;
            }
            byte[] data = new byte[length];
            Array.Copy(body, pos, data, 0, length);
            return data;
        }

        /// <summary>
        /// Each entry carries only path, modified, is_dir and bytes, unlike Dropbox, whose metadata
        /// also gives fields such as size, icon, root and thumb_exists.
        /// </summary>
        private object Entry(string path, string local)
        {
            bool dir = Directory.Exists(local);
            return new
            {
                path = "/" + path,
                modified = Modified(local),
                is_dir = dir,
                bytes = dir ? 0 : new FileInfo(local).Length
            };
        }

        private static string Modified(string local)
        {
            return File.GetLastWriteTimeUtc(local).ToString("ddd, dd MMM yyyy HH:mm:ss '+0000'", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Paths are matched by the host's file system, so letter case may matter here, while
        /// Dropbox matches paths without regard to case.
        /// </summary>
        private string Local(string account, string path)
        {
            string local = Path.Combine(root, account);
            foreach (string part in path.Split('/'))
                if (part.Length > 0)
                    local = Path.Combine(local, part);
            return local;
        }

        private static string Combine(string path, string name)
        {
            return path.Length == 0 ? name : path + "/" + name;
        }

        private static Task Json(HttpContext c, int status, object value)
        {
            c.Response.StatusCode = status;
            c.Response.ContentType = "application/json";
            return c.Response.WriteAsync(JsonSerializer.Serialize(value));
        }
    }
}
