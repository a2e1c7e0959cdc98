// Stand-in for the maker's library SXCL, written from its callers: the request/context helper over HttpContext.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.SessionState;

namespace SXCL
{
    public static class Current
    {
        private const string TokenKey = "SXCL.VerityId";
        private static readonly Dictionary<string, DateTime> processTokens = new Dictionary<string, DateTime>();

        private static HttpContext Context { get { return HttpContext.Current; } }

        private static HttpSessionState SessionState
        {
            get
            {
                try { return Context == null ? null : Context.Session; } catch { return null; }
            }
        }

        /// <summary>The tokens issued to this visitor: kept in the session, else in the request, else in the process.</summary>
        private static Dictionary<string, DateTime> Tokens
        {
            get
            {
                HttpSessionState session = SessionState;
                if (session != null)
                {
                    lock (session.SyncRoot)
                    {
                        Dictionary<string, DateTime> tokens = session[TokenKey] as Dictionary<string, DateTime>;
                        if (tokens == null) session[TokenKey] = tokens = new Dictionary<string, DateTime>();
                        return tokens;
                    }
                }
                if (Context != null)
                {
                    Dictionary<string, DateTime> tokens = Context.Items[TokenKey] as Dictionary<string, DateTime>;
                    if (tokens == null) Context.Items[TokenKey] = tokens = new Dictionary<string, DateTime>();
                    return tokens;
                }
                return processTokens;
            }
        }

        /// <summary>Issues an anti-forgery token (32 hex digits) and keeps it with its issue time; earlier tokens stay valid.</summary>
        public static string VerityId()
        {
            string token = Guid.NewGuid().ToString("N");
            Dictionary<string, DateTime> tokens = Tokens;
            lock (tokens)
            {
                List<string> stale = new List<string>();
                foreach (KeyValuePair<string, DateTime> item in tokens)
                    if (item.Value < DateTime.Now.AddDays(-1)) stale.Add(item.Key);
                foreach (string key in stale) tokens.Remove(key);
                tokens[token] = DateTime.Now;
            }
            return token;
        }

        /// <summary>True when the token was issued to this visitor no more than limit minutes ago.</summary>
        public static bool VerityId(string token, int limit)
        {
            if (string.IsNullOrEmpty(token)) return false;
            Dictionary<string, DateTime> tokens = Tokens;
            DateTime issued;
            lock (tokens)
            {
                if (!tokens.TryGetValue(token, out issued)) return false;
            }
            return issued >= DateTime.Now.AddMinutes(-limit);
        }

        /// <summary>The session value; null when unset or when there is no session.</summary>
        public static object Session(string name)
        {
            HttpSessionState session = SessionState;
            return session == null ? null : session[name];
        }

        /// <summary>Writes the session value; null removes it.</summary>
        public static void Session(string name, object value)
        {
            HttpSessionState session = SessionState;
            if (session == null) return;
            if (value == null) session.Remove(name);
            else session[name] = value;
        }

        /// <summary>The request cookie's value, or null.</summary>
        public static string Cookie(string name)
        {
            if (Context == null) return null;
            HttpCookie cookie = Context.Request.Cookies[name];
            return cookie == null ? null : cookie.Value;
        }

        /// <summary>Sets a response cookie; a past expiry deletes it.</summary>
        public static void Cookie(string name, string value, DateTime expires)
        {
            if (Context == null) return;
            HttpCookie cookie = new HttpCookie(name, value);
            cookie.Expires = expires;
            cookie.Path = "/";
            Context.Response.Cookies.Set(cookie);
        }

        public static object Application(string name)
        {
            if (Context == null) return null;
            return Context.Application[name];
        }

        public static void Application(string name, object value)
        {
            if (Context == null) return;
            HttpApplicationState application = Context.Application;
            application.Lock();
            try { application[name] = value; }
            finally { application.UnLock(); }
        }

        /// <summary>The application root folder with a trailing separator; works without an HttpContext.</summary>
        public static string PhysicalPath
        {
            get
            {
                string path = null;
                try { path = HttpRuntime.AppDomainAppPath; } catch { }
                if (string.IsNullOrEmpty(path)) path = AppDomain.CurrentDomain.BaseDirectory;
                if (!path.EndsWith(Path.DirectorySeparatorChar.ToString()) && !path.EndsWith("/")) path += Path.DirectorySeparatorChar;
                return path;
            }
        }

        /// <summary>The application virtual path, starting and ending with '/'.</summary>
        public static string Virtual
        {
            get
            {
                string path = null;
                try { path = HttpRuntime.AppDomainAppVirtualPath; } catch { }
                path = (path ?? string.Empty).Trim('/');
                return path.Length == 0 ? "/" : "/" + path + "/";
            }
        }

        /// <summary>"http://" or "https://".</summary>
        public static string Http
        {
            get { return Context != null && Context.Request.IsSecureConnection ? "https://" : "http://"; }
        }

        /// <summary>The host name with its port when that is not the scheme's default; no trailing slash.</summary>
        public static string Domain
        {
            get
            {
                if (Context == null) return string.Empty;
                string host = Context.Request.Headers["Host"];
                return string.IsNullOrEmpty(host) ? Context.Request.Url.Authority : host;
            }
        }

        /// <summary>The client's IP address (IPv4-mapped IPv6 addresses given as IPv4).</summary>
        public static string UserAddress
        {
            get
            {
                string address = Context == null ? null : Context.Request.UserHostAddress;
                if (address == null) return string.Empty;
                if (address.StartsWith("::ffff:", StringComparison.OrdinalIgnoreCase) && address.IndexOf('.') > 0) address = address.Substring(7);
                return address;
            }
        }

        private static HttpPostedFile PostedFile(string field)
        {
            if (Context == null) return null;
            try { return Context.Request.Files[field]; } catch { return null; }
        }

        private static string Local(string path)
        {
            return path.Replace('\\', Path.DirectorySeparatorChar).Replace('/', Path.DirectorySeparatorChar);
        }

        /// <summary>Saves the posted file: 0 ok, 1 write failed, 2 no permission on the path, 3 posted file empty.</summary>
        public static int SavePostedFile(string path, bool overwrite, string field)
        {
            HttpPostedFile file = PostedFile(field);
            if (file == null || file.ContentLength <= 0) return 3;
            try
            {
                path = Local(path);
                string folder = Path.GetDirectoryName(path);
                if (!string.IsNullOrEmpty(folder)) Directory.CreateDirectory(folder);
                if (File.Exists(path) && !overwrite) return 1;
                file.SaveAs(path);
                return 0;
            }
            catch (UnauthorizedAccessException) { return 2; }
            catch (System.Security.SecurityException) { return 2; }
            catch { return 1; }
        }

        /// <summary>
        /// One chunk of a chunked upload, written at position into path + ".tmp"; when the whole size is there the
        /// file is moved to path. 0 file complete, 1 chunk stored and more expected, 2 no permission,
        /// 3 posted chunk empty, -1 write failed.
        /// </summary>
        public static int SavePostedFile(string path, bool overwrite, string field, long size, long position, int block)
        {
            HttpPostedFile file = PostedFile(field);
            if (file == null || file.ContentLength <= 0) return 3;
            try
            {
                path = Local(path);
                string temp = path + ".tmp";
                string folder = Path.GetDirectoryName(path);
                if (!string.IsNullOrEmpty(folder)) Directory.CreateDirectory(folder);
                long end;
                using (FileStream stream = new FileStream(temp, FileMode.OpenOrCreate, FileAccess.Write))
                {
                    stream.Seek(position, SeekOrigin.Begin);
                    byte[] buffer = new byte[Math.Max(block, 4096)];
                    Stream input = file.InputStream;
                    int read;
                    while ((read = input.Read(buffer, 0, buffer.Length)) > 0) stream.Write(buffer, 0, read);
                    end = stream.Position;
                }
                if (end < size) return 1;
                if (File.Exists(path))
                {
                    if (!overwrite) return -1;
                    File.Delete(path);
                }
                File.Move(temp, path);
                return 0;
            }
            catch (UnauthorizedAccessException) { return 2; }
            catch (System.Security.SecurityException) { return 2; }
            catch { return -1; }
        }

        /// <summary>Reads the posted file into data: 0 ok, 3 no file or empty file, 1 read failed.</summary>
        public static int SavePostedFile(string field, ref byte[] data)
        {
            HttpPostedFile file = PostedFile(field);
            if (file == null || file.ContentLength <= 0) return 3;
            try
            {
                byte[] content = new byte[file.ContentLength];
                Stream input = file.InputStream;
                input.Position = 0;
                int offset = 0, read;
                while (offset < content.Length && (read = input.Read(content, offset, content.Length - offset)) > 0) offset += read;
                if (offset < content.Length) return 1;
                data = content;
                return 0;
            }
            catch { return 1; }
        }

        /// <summary>An attribute of the posted file: Length, FileName or ContentType; null when there is no such file.</summary>
        public static object AttributePostedFile(string field, string attribute)
        {
            HttpPostedFile file = PostedFile(field);
            if (file == null) return null;
            switch ((attribute ?? string.Empty).ToLowerInvariant())
            {
                case "length": return file.ContentLength;
                case "filename": return file.FileName;
                case "contenttype": return file.ContentType;
                default: return null;
            }
        }

        /// <summary>Streams a file to the response in blocks of chunk bytes, as an attachment or inline.</summary>
        public static void DownloadFile(string path, string fileName, int chunk, bool inline)
        {
            HttpResponse response = Context.Response;
            path = Local(path);
            if (!File.Exists(path))
            {
                response.StatusCode = 404;
                response.Write("File not found");
                return;
            }
            response.Clear();
            response.BufferOutput = false;
            response.ContentType = MimeMapping.GetMimeMapping(fileName);
            response.AddHeader("Content-Disposition", (inline ? "inline" : "attachment") + "; filename=" + fileName);
            using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                response.AddHeader("Content-Length", stream.Length.ToString());
                byte[] buffer = new byte[chunk > 0 ? chunk : 102400];
                int read;
                while (response.IsClientConnected && (read = stream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    response.OutputStream.Write(buffer, 0, read);
                    response.Flush();
                }
            }
        }

        /// <summary>The current request URL (RawUrl) with the named query parameter removed.</summary>
        public static string FilterUrl(string name)
        {
            if (Context == null) return string.Empty;
            string url = Context.Request.RawUrl;
            int mark = url.IndexOf('?');
            if (mark < 0) return url;
            string query = Regex.Replace(url.Substring(mark + 1), "(^|&)" + Regex.Escape(name) + "=[^&]*", string.Empty, RegexOptions.IgnoreCase).TrimStart('&');
            return query.Length == 0 ? url.Substring(0, mark) : url.Substring(0, mark + 1) + query;
        }

        /// <summary>
        /// Captures the current HttpContext into a new Task, keeps it in the application state under name
        /// (so other requests can read its Argument) and runs the callback on a background thread.
        /// </summary>
        public static void GlobalTaskStart(string name, Action<Task> callback)
        {
            HttpContext context = Context;
            if (context != null)
            {
                // Read the request's parameters and items now, while the request lives: the task reads them later.
                _ = context.Request.Params.AllKeys;
                _ = context.Items.Count;
            }
            Task task = new Task(context);
            Application(name, task);
            System.Threading.Thread thread = new System.Threading.Thread(delegate ()
            {
                try { callback(task); } catch { }
            });
            thread.IsBackground = true;
            thread.Start();
        }
    }
}
