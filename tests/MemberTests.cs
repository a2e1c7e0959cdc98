/*
 * Exercises joining, the contact page, password recovery and the personal area against the one
 * shared site. Most tests post forms through Browser, then check the reply text or rows read back
 * with Site.Sql. Most tests join their own user with a random "mt" name, so accounts made by one
 * test are not reused by another. WithConfig rewrites App.Config on disk for a while, and Smtp
 * stands in for a mail server so the recovery mail can be captured and decoded. Png builds upload
 * input by hand and JpegSize reads the stored avatar's size, so no imaging library is needed here.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

/// <summary>Member jobs (join, contact, forgotten password) and the personal area (profile, password, avatar, own log).</summary>
[Collection("Site")]
public class MemberTests
{
    /// <summary>
    /// The fixture shared by every class in the "Site" collection. xUnit runs the tests of one
    /// collection one after another, which is what lets WithConfig edit the shared config file.
    /// </summary>
    private readonly Site site;

    public MemberTests(Site site) { this.site = site; }

    /// <summary>Joins a new user through the JoinIn form (password pw1) and returns his browser, signed in.</summary>
    private Browser Join(out string name)
    {
        // "mt" plus the first 8 hex digits of a GUID, e.g. mt3f9a0c12, so users made by different
        // tests do not clash on the unique username or email.
        name = "mt" + Guid.NewGuid().ToString("N").Substring(0, 8);
        var browser = new Browser(site);
        // Tests later compare against the derived email and the nick "N" + name;
        // PersonalProfileRefusesAnEmailInUseAndAGuest expects that nick to be unchanged.
        Assert.Contains("注册新用户成功", browser.Command("Main/Member/JoinIn.aspx", "Member", "JoinIn", "Username", name, "Password", "pw1", "Email", name + "@x.org", "Nick", "N" + name, "Sex", "2"));
        return browser;
    }

    /// <summary>
    /// SQLite returns integers as Int64, hence the cast to long.
    /// </summary>
    private long Id(string name) { return (long)site.Sql("Select UserId From TU_USER Where Username=@p0", name); }

    /// <summary>Runs the action with one App.Config setting replaced, restoring the file after.</summary>
    private void WithConfig(string from, string to, Action action)
    {
        string file = Path.Combine(site.Root, "Data", "Config", "App.Config");
        string text = File.ReadAllText(file);
        // Checking first makes the test fail outright when the setting text is absent, instead of
        // running against an unchanged file.
        Assert.Contains(from, text);
        // Replace changes every occurrence of the text, not just the first.
        File.WriteAllText(file, text.Replace(from, to));
        // The finally restores the original text even when an assertion inside the action fails,
        // so later tests see the original setting.
        try { action(); } finally { File.WriteAllText(file, text); }
    }

    /// <summary>A one-mail SMTP listener on a free loopback port; the thread puts the message as received in mail[0].</summary>
    private static Thread Smtp(out int port, string[] mail)
    {
        // Port 0 lets the system choose a free port; it is read back and handed to the caller to
        // put into the config.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        port = ((IPEndPoint)listener.LocalEndpoint).Port;
        var thread = new Thread(() =>
        {
            // Only one connection is accepted. If the site never connects, the thread stays
            // blocked here, which is why callers wait with a timeout.
            using (TcpClient client = listener.AcceptTcpClient())
            using (var reader = new StreamReader(client.GetStream(), Encoding.ASCII))
            using (var writer = new StreamWriter(client.GetStream(), Encoding.ASCII) { AutoFlush = true, NewLine = "\r\n" })
            {
                var data = new StringBuilder();
                // Replies follow SMTP's shape: a 220 greeting, 250 for every ordinary command, 354
                // after DATA and 221 on QUIT.
                writer.WriteLine("220 test");
                for (string line; (line = reader.ReadLine()) != null;)
                {
                    if (line.StartsWith("DATA", StringComparison.OrdinalIgnoreCase))
                    {
                        writer.WriteLine("354 go");
                        // Lines up to the lone "." terminator are kept with CRLF restored, so
                        // mail[0] holds the headers, the blank line and the body as sent.
                        for (string body; (body = reader.ReadLine()) != null && body != ".";) data.Append(body).Append("\r\n");
                        writer.WriteLine("250 ok");
                    }
                    else if (line.StartsWith("QUIT", StringComparison.OrdinalIgnoreCase)) { writer.WriteLine("221 bye"); break; }
                    else writer.WriteLine("250 ok");
                }
                // The listener is stopped and the result stored only after QUIT or the end of the
                // stream, so the caller must Join the thread before reading mail[0].
                listener.Stop();
                mail[0] = data.ToString();
            }
        });
        thread.Start();
        return thread;
    }

    /// <summary>Width and height of a JPEG from its SOF marker.</summary>
    private static int[] JpegSize(byte[] data)
    {
        // Starts at offset 2, just past the start-of-image marker, and walks segment by segment.
        // The test i + 9 < length guarantees that bytes up to data[i + 8] exist.
        for (int i = 2; i + 9 < data.Length;)
        {
            // The two length bytes are big-endian and count themselves but not the FF and marker
            // bytes, hence the step of 2 + length below.
            int marker = data[i + 1], length = data[i + 2] * 256 + data[i + 3];
            // SOF0 to SOF3 hold the precision at i + 4, then height and width, each two bytes
            // big-endian. The array is returned as width then height, e.g. bytes 00 78 00 78 give
            // { 120, 120 }.
            if (marker >= 0xC0 && marker <= 0xC3) return new[] { data[i + 7] * 256 + data[i + 8], data[i + 5] * 256 + data[i + 6] };
            i += 2 + length;
        }
        // An empty array when no frame header is found, which never equals an expected size.
        return new int[0];
    }

    /// <summary>A small valid PNG (red, w×h).</summary>
    private static byte[] Png(int w, int h)
    {
        var raw = new MemoryStream();
        // Each scanline is filter byte 0 followed by w RGB triples of 255, 0, 0, so a 300 × 200
        // image is 200 × 901 = 180200 raw bytes.
        for (int y = 0; y < h; y++) { raw.WriteByte(0); for (int x = 0; x < w; x++) raw.Write(new byte[] { 255, 0, 0 }, 0, 3); }
        var z = new MemoryStream();
        // A zlib header goes ahead of the raw deflate data, because PNG's IDAT carries a zlib
        // stream rather than bare deflate.
        z.Write(new byte[] { 0x78, 0x01 }, 0, 2);
        // leaveOpen is true so z stays writable after the using block flushes and closes the
        // deflater, which must happen before the checksum is appended.
        using (var deflate = new System.IO.Compression.DeflateStream(z, System.IO.Compression.CompressionMode.Compress, true)) raw.WriteTo(deflate);
        uint a = 1, b = 0;
        // Adler-32 of the uncompressed bytes: a starts at 1 and b at 0, both taken modulo 65521,
        // packed with b in the high 16 bits and a in the low 16.
        foreach (byte c in raw.ToArray()) { a = (a + c) % 65521; b = (b + a) % 65521; }
        z.Write(Big((b << 16) | a), 0, 4);
        var png = new MemoryStream();
        // The fixed eight-byte PNG signature.
        png.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A }, 0, 8);
        var header = new MemoryStream();
        // IHDR holds width and height, then bit depth 8, colour type 2 (truecolour RGB), and
        // compression, filter and interlace methods all 0.
        header.Write(Big((uint)w), 0, 4); header.Write(Big((uint)h), 0, 4); header.Write(new byte[] { 8, 2, 0, 0, 0 }, 0, 5);
        Chunk(png, "IHDR", header.ToArray()); Chunk(png, "IDAT", z.ToArray()); Chunk(png, "IEND", new byte[0]);
        return png.ToArray();
    }

    /// <summary>
    /// Four big-endian bytes, as PNG and zlib store integers; e.g. 300 gives 00 00 01 2C.
    /// </summary>
    private static byte[] Big(uint v) { return new[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v }; }

    private static void Chunk(Stream png, string type, byte[] data)
    {
        byte[] td = new byte[data.Length + 4];
        Encoding.ASCII.GetBytes(type).CopyTo(td, 0); data.CopyTo(td, 4);
        uint crc = 0xFFFFFFFF;
        // The standard CRC-32 (reflected polynomial 0xEDB88320, start all ones, final complement)
        // over type and data only, as PNG requires; the length field is not covered.
        foreach (byte c in td) { crc ^= c; for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1; }
        png.Write(Big((uint)data.Length), 0, 4); png.Write(td, 0, td.Length); png.Write(Big(~crc), 0, 4);
    }

    /// <summary>
    /// Posts the avatar form as multipart data. It sends the token from the header page, a fixed
    /// offset of 10 and 20, and the image as a file part named Header, and returns the reply body
    /// whatever the status code.
    /// </summary>
    private string PostHeader(Browser browser, byte[] image)
    {
        var form = new MultipartFormDataContent();
        form.Add(new StringContent(browser.Token("Main/Personal/Header.aspx")), "VerityId");
        form.Add(new StringContent("Personal"), "Class");
        form.Add(new StringContent("SetHeader"), "Command");
        form.Add(new StringContent("10"), "HeaderTop");
        form.Add(new StringContent("20"), "HeaderLeft");
        // With null, no file part is sent at all, which the refusal test relies on.
        if (image != null) form.Add(new ByteArrayContent(image), "Header", "header.png");
        return browser.Send(new HttpRequestMessage(HttpMethod.Post, site.Url + "Command.ashx") { Content = form }).Content.ReadAsStringAsync().Result;
    }

    [Fact]
    public void JoinInMakesASignedInUserInTheDefaultGradeWithAPrivateFolder()
    {
        // Insert Or Ignore lets more than one test add this extra field without a key clash.
        // JoinIn 1 is what should put its input on the join form, as the next assertion expects.
        site.Sql("Insert Or Ignore Into TS_EXTAND (ExtandId, Name, Type, JoinIn, Manager) Values (9401, 'MT电话', 1, 1, 0)");
        string name = "mt" + Guid.NewGuid().ToString("N").Substring(0, 8);
        var browser = new Browser(site);
        Assert.Contains("name=\"UserExtand.9401\"", browser.Get("Main/Member/JoinIn.aspx"));
        Assert.Contains("注册新用户成功", browser.Command("Main/Member/JoinIn.aspx", "Member", "JoinIn", "Username", name, "Password", "pw1", "Email", name + "@x.org", "Nick", "新会员" + name, "Sex", "2", "UserExtand.9401", "5551234"));
        long id = Id(name);
        // Both sides come from the database, so the test holds for whichever grade is marked
        // IsDefault.
        Assert.Equal(site.Sql("Select GradeId From TS_GRADE Where IsDefault=1"), site.Sql("Select GradeId From TU_USER Where UserId=@p0", id));
        Assert.Equal("5551234", site.Sql("Select ExtandValue From TU_EXTAND Where UserId=@p0 And ExtandId=9401", id));
        // The private folder is a root folder (ParentId 0) with Share 2, named after the user.
        Assert.Equal(name + "的资源", site.Sql("Select Name From TR_FOLDER Where OwnerId=@p0 And ParentId=0 And Share=2", id));
        // Seeing the nick on the home page shows the join also left this browser signed in.
        Assert.Contains("新会员" + name, browser.Get("Default.aspx"));
    }

    [Fact]
    public void JoinInRefusesATakenNameOrEmailAndAnUnsafeRequest()
    {
        string name;
        Join(out name);
        var other = new Browser(site);
        // A second browser with no session, so the refusals come from the name and email checks
        // rather than from a signed-in state.
        Assert.Contains("用户名 <label>" + name + "</label> 已被使用", other.Command("Main/Member/JoinIn.aspx", "Member", "JoinIn", "Username", name, "Password", "x", "Email", "new" + name + "@x.org"));
        Assert.Contains("电子邮箱 <label>" + name + "@x.org</label> 已被使用", other.Command("Main/Member/JoinIn.aspx", "Member", "JoinIn", "Username", "new" + name, "Password", "x", "Email", name + "@x.org"));
        // Posted straight to Command.ashx without a VerityId token, which the join command
        // refuses.
        Assert.Contains("不安全的注册请求", other.Post("Command.ashx", new Dictionary<string, string> { { "Class", "Member" }, { "Command", "JoinIn" }, { "Username", "z" + name }, { "Password", "x" } }));
        // Neither refused request may have created a row: the taken-email attempt used "new" +
        // name and the tokenless one "z" + name.
        Assert.Equal(0L, site.Sql("Select Count(*) From TU_USER Where Username In (@p0, @p1)", "new" + name, "z" + name));
    }

    [Fact]
    public void JoinInAndProfileWriteOnlyTheirFormsFields()
    {
        string name = "mt" + Guid.NewGuid().ToString("N").Substring(0, 8);
        var browser = new Browser(site);
        // Status is not among the join form's fields; the fresh sign-in below expects it not to
        // have changed the account's state.
        Assert.Contains("注册新用户成功", browser.Command("Main/Member/JoinIn.aspx", "Member", "JoinIn", "Username", name, "Password", "pw1", "Email", name + "@x.org", "Status", "2"));
        // Likewise Header is sent to the profile command, and the column must stay null
        // afterwards.
        Assert.Contains("修改基础资料成功", browser.Command("Main/Personal/Base.aspx", "Personal", "SetBase", "Nick", "n", "Email", name + "@x.org", "Header", "Themes/Icons/icon_nobody_x.gif"));
        Assert.Contains("登录成功", new Browser(site).SignIn(name, "pw1"));
        Assert.IsType<DBNull>(site.Sql("Select Header From TU_USER Where Username=@p0", name));
    }

    [Fact]
    public void ContactShowsTheContactTextWhenJoinInIsOff()
    {
        // The match text must appear in App.Config exactly as written, quotes included, or
        // WithConfig fails before the action runs.
        WithConfig("key=\"JoinIn\" value=\"True\"", "key=\"JoinIn\" value=\"False\"", () =>
        {
            var guest = new Browser(site);
            Assert.Contains("goJoinIn(false)", guest.Get("Default.aspx"));
            string page = guest.Get("Main/Member/Contact.aspx");
            // The page must carry the whole of Contact.txt from the copied web root, trimmed of
            // surrounding whitespace.
            Assert.Contains(File.ReadAllText(Path.Combine(site.Root, "Data", "Include", "Contact.txt")).Trim(), page);
            // No link to the join page may remain when joining is off.
            Assert.DoesNotContain("JoinIn.aspx\">", page);
        });
    }

    [Fact]
    public void ForgottenPasswordIsMailedToTheUser()
    {
        string name;
        Join(out name);
        int port;
        // A one-slot array lets the listener thread hand the message back to this method.
        string[] mail = new string[1];
        Thread smtp = Smtp(out port, mail);
        WithConfig("value=\"127.0.0.1:2525\"", "value=\"127.0.0.1:" + port + "\"", () =>
            Assert.Contains("找回丢失的密码成功", new Browser(site).Command("Main/Member/Forget.aspx", "Member", "Forget", "Username", name, "Email", name + "@x.org")));
        // Waits up to 10 seconds for the thread to finish the exchange; only then is mail[0] set.
        Assert.True(smtp.Join(10000));
        string message = mail[0];
        Assert.Contains("To: " + name + "@x.org", message);
        // The body follows the first blank line. Its lines are joined because the base64 text is
        // wrapped over several lines, then it is decoded as UTF-8.
        string body = message.Substring(message.IndexOf("\r\n\r\n") + 4).Replace("\r\n", "").Trim();
        Assert.Contains("登录密码：pw1", Encoding.UTF8.GetString(Convert.FromBase64String(body)));
    }

    [Fact]
    public void ForgottenPasswordRefusesAWrongEmailOrNameAndReportsAFailedMail()
    {
        string name;
        Join(out name);
        var guest = new Browser(site);
        Assert.Contains("您输入的电子邮箱不正确", guest.Command("Main/Member/Forget.aspx", "Member", "Forget", "Username", name, "Email", "wrong@x.org"));
        Assert.Contains("您输入的用户名不存在", guest.Command("Main/Member/Forget.aspx", "Member", "Forget", "Username", "no" + name, "Email", name + "@x.org"));
        // A port is taken and released at once, so nothing listens on it and the site's connection
        // attempt fails.
        var closed = new TcpListener(IPAddress.Loopback, 0);
        closed.Start();
        int port = ((IPEndPoint)closed.LocalEndpoint).Port;
        closed.Stop();
        // The same config switch as the success test, but aimed at the closed port, so the reply
        // must report the failed mail.
        WithConfig("value=\"127.0.0.1:2525\"", "value=\"127.0.0.1:" + port + "\"", () =>
            Assert.Contains("发送找回密码邮件失败", guest.Command("Main/Member/Forget.aspx", "Member", "Forget", "Username", name, "Email", name + "@x.org")));
    }

    [Fact]
    public void PersonalProfileAndExtraFieldsAreSaved()
    {
        // The same extra field as in the join test; Insert Or Ignore keeps whichever test runs
        // second from failing.
        site.Sql("Insert Or Ignore Into TS_EXTAND (ExtandId, Name, Type, JoinIn, Manager) Values (9401, 'MT电话', 1, 1, 0)");
        string name;
        var browser = Join(out name);
        Assert.Contains("name=\"UserExtand.9401\"", browser.Get("Main/Personal/Base.aspx"));
        Assert.Contains("修改基础资料成功", browser.Command("Main/Personal/Base.aspx", "Personal", "SetBase", "Nick", "改名" + name, "Email", name + "@y.org", "Sex", "1", "Birthday", "1990-05-06", "UserExtand.9401", "777"));
        Assert.Equal("777", site.Sql("Select ExtandValue From TU_EXTAND Where UserId=@p0 And ExtandId=9401", Id(name)));
        string home = browser.Get("Main/Personal/Default.aspx");
        Assert.Contains("改名" + name, home);
        Assert.Contains(name + "@y.org", home);
        // The expected age is plain year subtraction from 1990.
        Assert.Contains("年龄：" + (DateTime.Now.Year - 1990), home);
        // The personal home page also links the private folder made at joining.
        Assert.Contains(name + "的资源/</a>", home);
    }

    [Fact]
    public void PersonalProfileRefusesAnEmailInUseAndAGuest()
    {
        string name;
        var browser = Join(out name);
        // admin@localhost is already used by another account, so the change is refused and the
        // address is echoed back.
        Assert.Contains("您输入的电子邮箱[admin@localhost]已被使用", browser.Command("Main/Personal/Base.aspx", "Personal", "SetBase", "Nick", "x", "Email", "admin@localhost"));
        // A new browser has no session, so the same command is refused as coming from a guest.
        Assert.Contains("尚未登录", new Browser(site).Command("Main/Personal/Base.aspx", "Personal", "SetBase", "Nick", "x", "Email", ""));
        // Neither attempt may have touched the nick set at joining.
        Assert.Equal("N" + name, site.Sql("Select Nick From TU_USER Where Username=@p0", name));
    }

    [Fact]
    public void PersonalPasswordIsChanged()
    {
        string name;
        var browser = Join(out name);
        // The old password must match before the new one is stored; signing in from a fresh
        // browser proves the new one works.
        Assert.Contains("修改用户密码安全信息成功", browser.Command("Main/Personal/Safe.aspx", "Personal", "SetSafe", "OldPassword", "pw1", "Password", "pw2"));
        Assert.Contains("登录成功", new Browser(site).SignIn(name, "pw2"));
    }

    [Fact]
    public void PersonalPasswordRefusesAWrongOldPassword()
    {
        string name;
        var browser = Join(out name);
        // After a refused change, the original pw1 must still sign in.
        Assert.Contains("您输入的旧密码不正确", browser.Command("Main/Personal/Safe.aspx", "Personal", "SetSafe", "OldPassword", "bad", "Password", "pw2"));
        Assert.Contains("登录成功", new Browser(site).SignIn(name, "pw1"));
    }

    [Fact]
    public void AvatarIsUploadedCroppedAndRemoved()
    {
        string name;
        var browser = Join(out name);
        // A 300 × 200 PNG is uploaded, and the stored result is expected to be a 120 × 120 JPEG.
        Assert.Contains("修改用户头像图片成功", PostHeader(browser, Png(300, 200)));
        string header = (string)site.Sql("Select Header From TU_USER Where Username=@p0", name);
        // Header holds a path relative to the site root.
        string file = Path.Combine(site.Root, header);
        Assert.Equal(new[] { 120, 120 }, JpegSize(File.ReadAllBytes(file)));
        // The page shows the stored image by that path, closed by a quote.
        Assert.Contains("/" + header + "\"", browser.Get("Main/Personal/Header.aspx"));
        Assert.Contains("取消头像图片成功", browser.Command("Main/Personal/Header.aspx", "Personal", "RemoveHeader"));
        // Removal deletes the stored file and clears the column.
        Assert.False(File.Exists(file));
        Assert.IsType<DBNull>(site.Sql("Select Header From TU_USER Where Username=@p0", name));
    }

    [Fact]
    public void AvatarRemovalDeletesOnlyInTheHeaderFolder()
    {
        string name;
        var browser = Join(out name);
        // Points the avatar at a theme icon outside the upload folder; removing the avatar must
        // clear it without deleting that shared file.
        site.Sql("Update TU_USER Set Header='Themes/Icons/icon_nobody_x.gif' Where Username=@p0", name);
        Assert.Contains("取消头像图片成功", browser.Command("Main/Personal/Header.aspx", "Personal", "RemoveHeader"));
        Assert.True(File.Exists(Path.Combine(site.Root, "Themes", "Icons", "icon_nobody_x.gif")));
    }

    [Fact]
    public void AvatarRefusesABigOrMissingImage()
    {
        string name;
        var browser = Join(out name);
        // 600000 zero bytes is larger than 500 KB (512000 bytes at 1024 per KB), so the size limit
        // is what refuses it.
        Assert.Contains("提交的头像图片不能大于 500 KB", PostHeader(browser, new byte[600000]));
        // No file part at all gives the damaged-image reply.
        Assert.Contains("提交的头像图片已损坏", PostHeader(browser, null));
        // Neither refusal may set an avatar.
        Assert.IsType<DBNull>(site.Sql("Select Header From TU_USER Where Username=@p0", name));
    }

    [Fact]
    public void OwnActionLogIsListed()
    {
        string name;
        var browser = Join(out name);
        // Reads the first folder owned by the new user, the private one made at joining, and below
        // its storage.
        string folder = site.Sql("Select FolderId From TR_FOLDER Where OwnerId=@p0", Id(name)).ToString();
        string storage = site.Sql("Select StorageId From TR_FOLDER Where OwnerId=@p0", Id(name)).ToString();
        // The ajax page's query string carries the same storage and folder as the form fields. The
        // new subfolder's name includes the user name, so this test's log entry can be told apart.
        Assert.Contains("新建文件夹成功", browser.Command("Main/Global/Browser/AjaxFolderCreate.aspx?StorageId=" + storage + "&FolderId=" + folder, "Resource.Folder", "Create", "StorageId", storage, "FolderId", folder, "Name", "日志" + name));
        // Both the log page and the personal home page must list the new action.
        Assert.Contains("创建新文件夹(<label>日志" + name + "</label>)", browser.Get("Main/Personal/Log.aspx"));
        Assert.Contains("创建新文件夹(<label>日志" + name + "</label>)", browser.Get("Main/Personal/Default.aspx"));
        // Filtered to ActionId 3, the list must not include the entry.
        Assert.DoesNotContain("日志" + name, browser.Get("Main/Personal/Log.aspx?ActionId=3"));
    }
}
