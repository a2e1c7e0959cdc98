// Stand-in for the maker's library SXCL, written from its callers: sends one mail through SMTP (System.Net.Mail).
using System;
using System.Net.Mail;
using System.Text;

namespace SXCL.Net
{
    public class WebMail
    {
        private readonly string server;
        private readonly string account;
        private readonly string password;

        /// <summary>server is "host" or "host:port" (port 25 by default).</summary>
        public WebMail(string server, string account, string password)
        {
            this.server = server ?? string.Empty;
            this.account = account;
            this.password = password;
        }

        /// <summary>Sends the mail; false on any failure.</summary>
        public bool Send(string from, string name, string to, string subject, string body)
        {
            try
            {
                string host = server.Trim();
                int port = 25;
                int colon = host.LastIndexOf(':');
                if (colon > 0)
                {
                    port = int.Parse(host.Substring(colon + 1));
                    host = host.Substring(0, colon);
                }
                using (MailMessage message = new MailMessage(new MailAddress(from, name, Encoding.UTF8), new MailAddress(to)))
                using (SmtpClient client = new SmtpClient(host, port))
                {
                    message.Subject = subject ?? string.Empty;
                    message.Body = body ?? string.Empty;
                    message.SubjectEncoding = Encoding.UTF8;
                    message.BodyEncoding = Encoding.UTF8;
                    message.IsBodyHtml = true;
                    if (!string.IsNullOrEmpty(account)) client.Credentials = new System.Net.NetworkCredential(account, password);
                    client.Send(message);
                }
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
