// Stand-in for the maker's library SXCL, written from its callers: a plain HTTP GET client.
using System;
using System.IO;
using System.Net;
using System.Text;

namespace SXCL.Net
{
    public class WebClient
    {
        private HttpWebRequest request;

        /// <summary>GETs the URL and returns the response body (UTF-8 unless the response names a charset).</summary>
        public string Get(string url)
        {
            request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "GET";
            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
            using (Stream stream = response.GetResponseStream())
            {
                Encoding encoding = Encoding.UTF8;
                try
                {
                    if (!string.IsNullOrEmpty(response.CharacterSet)) encoding = Encoding.GetEncoding(response.CharacterSet);
                }
                catch { }
                using (StreamReader reader = new StreamReader(stream, encoding))
                    return reader.ReadToEnd();
            }
        }

        /// <summary>Aborts the request in progress, if any, and lets it go.</summary>
        public void Stop()
        {
            HttpWebRequest current = request;
            request = null;
            if (current != null) current.Abort();
        }
    }
}
