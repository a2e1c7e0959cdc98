/*
 * Starts the site once per test run. It copies the source web root to a fresh temporary folder,
 * launches run.sh serve on a free port, and waits until the server answers. Every test class in
 * the "Site" collection gets this one instance through xUnit's collection fixture. Browser wraps
 * an HttpClient with its own cookies for each simulated user. Sql reads and writes the site's
 * SQLite database directly, so tests can seed rows and check results, and Dispose stops the server
 * and deletes the copy.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using Mono.Data.Sqlite;
using Xunit;

/// <summary>The site, started once for all tests with the README's serve command on a fresh copy of the web root and seeded database.</summary>
public class Site : IDisposable
{
    /// <summary>
    /// The folder two levels above the test binaries is taken as the repository root holding src
    /// and run.sh.
    /// </summary>
    public static readonly string Repo = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", ".."));
    public readonly string Root;
    public readonly string Url;
    private readonly Process server;

    public Site()
    {
        // A unique temporary root per run, so files written by tests never touch the source tree.
        Root = Path.Combine(Path.GetTempPath(), "site-" + Guid.NewGuid().ToString("N"));
        Copy(Path.Combine(Repo, "src"), Root);
        int port = FreePort();
        Url = "http://127.0.0.1:" + port + "/";
        // bash runs the serve command with the root and port as arguments; both paths are quoted
        // for spaces.
        server = Process.Start(new ProcessStartInfo("bash", "\"" + Path.Combine(Repo, "run.sh") + "\" serve \"" + Root + "\" " + port) { UseShellExecute = false });
        // Polls up to 240 times, 500 ms apart, for about two minutes. The loop ends once both the
        // port and port + 1 accept a connection; otherwise it runs out without an error.
        for (int i = 0; i < 240; i++)
        {
            try { using (var c = new TcpClient("127.0.0.1", port + 1)) using (var d = new TcpClient("127.0.0.1", port)) break; }
            catch (SocketException) { Thread.Sleep(500); }
        }
    }

    private static void Copy(string from, string to)
    {
        Directory.CreateDirectory(to);
        // obj folders are left out of the copy.
        foreach (string dir in Directory.GetDirectories(from))
            if (Path.GetFileName(dir) != "obj") Copy(dir, Path.Combine(to, Path.GetFileName(dir)));
        foreach (string file in Directory.GetFiles(from))
            if (!file.EndsWith(".db")) File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
    }

    private static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        // A port of 60000 or more is retried so that port + 1, which the constructor also waits
        // on, stays in range; e.g. 59999 is kept and gives 60000.
        return port < 60000 ? port : FreePort();
    }

    /// <summary>Runs SQL on the site's database; returns the first column of the first row.</summary>
    public object Sql(string sql, params object[] values)
    {
        // Opens a new connection per call; nothing stays open between calls.
        using (var connection = new SqliteConnection("Data Source=" + Path.Combine(Root, "Data", "TeldeRen.db")))
        {
            connection.Open();
            using (var command = connection.CreateCommand())
            {
                command.CommandText = sql;
                // Values bind by position as @p0, @p1, and so on, so the SQL text must use those
                // names.
                for (int i = 0; i < values.Length; i++) command.Parameters.AddWithValue("@p" + i, values[i]);
                // Returns only the first column of the first row, or null when there are no rows,
                // which FolderIn relies on. Statements chained with ";" in one call share a
                // connection, which last_insert_rowid needs.
                return command.ExecuteScalar();
            }
        }
    }

    public void Dispose()
    {
        // Sends TERM with kill, then waits up to 10 seconds. Failures are ignored so cleanup
        // continues.
        try { if (server.Id > 1) Process.Start("kill", "-TERM " + server.Id).WaitForExit(); server.WaitForExit(10000); } catch { }
        try { Directory.Delete(Root, true); } catch { }
    }
}

/// <summary>
/// Binds the "Site" collection name used by the test classes to one shared Site instance.
/// </summary>
[CollectionDefinition("Site")]
public class SiteCollection : ICollectionFixture<Site> { }

/// <summary>One browser: its own cookie container.</summary>
public class Browser
{
    private readonly Site site;
    private readonly HttpClient http;
    public readonly CookieContainer Cookies = new CookieContainer();

    public Browser(Site site)
    {
        this.site = site;
        // Redirects are followed, so a reply that redirects back to a page yields that page's
        // HTML.
        http = new HttpClient(new HttpClientHandler { CookieContainer = Cookies, AllowAutoRedirect = true }) { Timeout = TimeSpan.FromMinutes(3) };
    }

    /// <summary>
    /// Blocks on the task and returns the response whatever its status.
    /// </summary>
    public HttpResponseMessage Send(HttpRequestMessage request) { return http.SendAsync(request).Result; }

    public string Get(string path)
    {
        // GetStringAsync throws on a non-success status; use GetResponse when a failure status is
        // expected.
        return http.GetStringAsync(site.Url + path).Result;
    }

    public HttpResponseMessage GetResponse(string path) { return http.GetAsync(site.Url + path).Result; }

    public string Post(string path, IDictionary<string, string> fields)
    {
        return http.PostAsync(site.Url + path, new FormUrlEncodedContent(fields)).Result.Content.ReadAsStringAsync().Result;
    }

    /// <summary>The form token a page hands out.</summary>
    public string Token(string page)
    {
        // Finds the VerityId input whose value attribute follows the name attribute; when nothing
        // matches, the result is an empty string.
        return Regex.Match(Get(page), "name=\"VerityId\"[^>]*value=\"([^\"]*)\"").Groups[1].Value;
    }

    /// <summary>Posts a command as the page's form does: the page's token, the class and command, the fields.</summary>
    public string Command(string page, string type, string command, params string[] pairs)
    {
        // Each Command costs two requests: a GET of the page for a fresh token, then the POST.
        var fields = new Dictionary<string, string> { { "VerityId", Token(page) }, { "Class", type }, { "Command", command } };
        // Pairs are read two at a time. A trailing odd key is ignored, and a later key overwrites
        // an earlier one, including VerityId, Class or Command.
        for (int i = 0; i + 1 < pairs.Length; i += 2) fields[pairs[i]] = pairs[i + 1];
        return Post("Command.ashx", fields);
    }

    public string SignIn(string username, string password)
    {
        return Command("Main/Member/SignIn.aspx", "Member", "SignIn", "Username", username, "Password", password);
    }
}
