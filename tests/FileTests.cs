/*
 * Checks web download and preview for files whose rows and bytes are placed directly in the
 * database and storage, signed in as a freshly inserted user who reuses the administrator's
 * password. Image writes a two-colour JPG and its TR_FILE row. Transcode runs Transcoder.exe under
 * mono once over site.Root, so a preview test calls it after Image and again after a rotation
 * before reading the preview. The tests compare bodies, content types, pixel colours and counters
 * in TR_FILE, TR_LOG and TS_ARREST_URL. The referrer test edits App.Config and restores it in a
 * finally block.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Net.Http;
using Xunit;

/// <summary>Download and preview (TeldeRen.Handler), AjaxFilePreview, image rotation carried out by the transcoder stand-in.</summary>
[Collection("Site")]
public class FileTests
{
    private readonly Site site;
    /// <summary>
    /// Eight GUID characters keep the username, the image's display name and the referrer host
    /// distinct for each test instance.
    /// </summary>
    private readonly string unique = Guid.NewGuid().ToString("N").Substring(0, 8);

    public FileTests(Site site) { this.site = site; }

    /// <summary>A registered user (Popem 1, the default grade) whose password is admin's, signed in.</summary>
    private Browser User(out int userId)
    {
        // INSERT and last_insert_rowid run in one call, so the scalar returned is the new row's
        // id; Password is copied from UserId 1.
        userId = Convert.ToInt32(site.Sql("INSERT INTO TU_USER (Username,Password,Nick,Email,GradeId,Popem,Capacity) SELECT @p0,Password,@p0,@p0||'@localhost',1000000,1,1073741824 FROM TU_USER WHERE UserId=1; SELECT last_insert_rowid()", "fx" + unique));
        var browser = new Browser(site);
        // Sign-in is checked here, so later failures can't stem from a browser that never signed
        // in.
        Assert.Contains("Result:0", browser.SignIn("fx" + unique, "admin"));
        return browser;
    }

    /// <summary>A 40×20 JPG, left half red and right half blue, put in place as File.Upload would: its row and its file in the storage.</summary>
    private int Image(int ownerId, out string physical)
    {
        // A fresh GUID per image keeps stored names distinct; JPG/ is both the subfolder under
        // Data/Storage and the prefix of the stored FileName.
        string fileName = "JPG/" + Guid.NewGuid().ToString("N") + ".jpg";
        physical = Path.Combine(site.Root, "Data", "Storage", fileName);
        Directory.CreateDirectory(Path.GetDirectoryName(physical));
        using (var bitmap = new Bitmap(40, 20))
        {
            // Red covers x 0–19 and blue x 20–39 over the full height, so after a left turn blue
            // lies on top and red below.
            using (var g = Graphics.FromImage(bitmap)) { g.Clear(Color.Red); g.FillRectangle(Brushes.Blue, 20, 0, 20, 20); }
            bitmap.Save(physical, ImageFormat.Jpeg);
        }
        // Length is measured from the saved file because the JPEG's size is only known after
        // encoding.
        return Convert.ToInt32(site.Sql("INSERT INTO TR_FILE (StorageId,ParentId,Name,OwnerId,OwnerGradeId,Path,FileName,Extension,Type,Share,Treat,TreatRemark,Length) VALUES (1,0,@p0,@p1,1000000,'1>',@p2,'JPG',1,1,0,'已保存',@p3); SELECT last_insert_rowid()",
            unique + ".jpg", ownerId, fileName, new FileInfo(physical).Length));
    }

    private void Transcode()
    {
        // Quotes around both paths keep any spaces inside a single argument.
        var run = Process.Start(new ProcessStartInfo("mono", "\"" + Path.Combine(Site.Repo, "stubs", "Transcoder", "bin", "Transcoder.exe") + "\" \"" + site.Root + "\" --once") { UseShellExecute = false });
        run.WaitForExit();
        // A nonzero exit code fails the test before any preview is read.
        Assert.Equal(0, run.ExitCode);
    }

    private static Bitmap Picture(HttpResponseMessage response)
    {
        // The content type is checked before decoding, so an error text fails here rather than
        // inside Bitmap.
        Assert.Equal("image/jpeg", response.Content.Headers.ContentType.MediaType);
        return new Bitmap(new MemoryStream(response.Content.ReadAsByteArrayAsync().Result));
    }

    /// <summary>
    /// The thresholds allow for JPEG colour drift: a pixel counts as red with R above 200 and B
    /// below 60, and the reverse for blue.
    /// </summary>
    private static bool Reddish(Color c) { return c.R > 200 && c.B < 60; }
    private static bool Bluish(Color c) { return c.B > 200 && c.R < 60; }

    [Fact]
    public void OwnerDownloadsTheFile()
    {
        int userId;
        var owner = User(out userId);
        string physical;
        int fileId = Image(userId, out physical);
        var response = owner.GetResponse("Download/" + fileId + ".ldd");
        Assert.Equal(File.ReadAllBytes(physical), response.Content.ReadAsByteArrayAsync().Result);
        // One download raises Download to 1 and logs exactly one TR_LOG row with ResourceType 3
        // and ActionId 9 for this user and file.
        Assert.Equal(1L, Convert.ToInt64(site.Sql("SELECT Download FROM TR_FILE WHERE FileId=@p0", fileId)));
        Assert.Equal(1L, Convert.ToInt64(site.Sql("SELECT Count(*) FROM TR_LOG WHERE ResourceId=@p0 AND ResourceType=3 AND ActionId=9 AND UserId=@p1", fileId, userId)));
    }

    [Fact]
    public void AfterTheTranscoderThePreviewPageShowsTheImage()
    {
        int userId;
        var owner = User(out userId);
        string physical;
        int fileId = Image(userId, out physical);
        Transcode();
        // Only the img src up to its "?" is asserted; whatever follows may vary.
        Assert.Contains("<img id=\"previewImage\" src=\"" + site.Url + "Preview/" + fileId + ".ldd?", owner.Get("Main/Global/Browser/AjaxFilePreview.aspx?FileId=" + fileId));
        using (var preview = Picture(owner.GetResponse("Preview/" + fileId + ".ldd")))
            Assert.Equal(new Size(40, 20), preview.Size);
        Assert.Equal(1L, Convert.ToInt64(site.Sql("SELECT Visited FROM TR_FILE WHERE FileId=@p0", fileId)));
    }

    [Fact]
    public void ThePreviewOfAVideoCarriesItsNameEncoded()
    {
        int userId;
        var owner = User(out userId);
        // The video row has a Preview path and a name holding quotes and an ampersand; no file is
        // written to disk for it.
        int fileId = Convert.ToInt32(site.Sql("INSERT INTO TR_FILE (StorageId,ParentId,Name,OwnerId,OwnerGradeId,Path,FileName,Preview,Extension,Type,Share,Treat,TreatRemark,Length) VALUES (1,0,@p0,@p1,1000000,'1>','FLV/x.flv','FLV/pre_x.flv','FLV',3,1,1,'已保存',1); SELECT last_insert_rowid()",
            "say \"hi\" & go.flv", userId));
        string page = owner.Get("Main/Global/Browser/AjaxFilePreview.aspx?FileId=" + fileId);
        // In the player's query string the name is URL-encoded: spaces become +, the quote %22 and
        // the ampersand %26.
        Assert.Contains("&title=say+%22hi%22+%26+go.flv&autostart=true\"", page);
        // In the heading the same name is HTML-encoded instead.
        Assert.Contains("<h3>say &quot;hi&quot; &amp; go.flv</h3>", page);
    }

    [Fact]
    public void RotatedLeftThePreviewIsTurnedAfterTheTranscoder()
    {
        int userId;
        var owner = User(out userId);
        string physical;
        int fileId = Image(userId, out physical);
        Transcode();
        // Resources is sent as the file id followed by "_3".
        Assert.Contains("Result:0", owner.Command("Default.aspx", "Resource.Resource", "TurnLeft", "Resources", fileId + "_3"));
        // The second transcoder run is what changes the preview; the checks below read it only
        // afterwards.
        Transcode();
        using (var preview = Picture(owner.GetResponse("Preview/" + fileId + ".ldd")))
        {
            // A quarter turn left makes 40×20 into 20×40 and moves the blue right half to the top:
            // (10,5) lies in the top half and (10,34) in the bottom.
            Assert.Equal(new Size(20, 40), preview.Size);
            Assert.True(Bluish(preview.GetPixel(10, 5)) && Reddish(preview.GetPixel(10, 34)));
        }
    }

    [Fact]
    public void AGuestAndAMissingFileAreRefused()
    {
        int userId;
        var owner = User(out userId);
        string physical;
        int fileId = Image(userId, out physical);
        var guest = new Browser(site);
        // A Browser that never signed in gets a refusal text instead of the file, for download and
        // preview alike.
        Assert.Equal("您无权下载此文件", guest.Get("Download/" + fileId + ".ldd"));
        Assert.Equal("您无权预览此文件", guest.Get("Preview/" + fileId + ".ldd"));
        // For FileId 99999999 the owner gets texts that differ from the guest's refusals.
        Assert.Equal("要下载的文件不存在或已删除", owner.Get("Download/99999999.ldd"));
        Assert.Equal("要预览的文件不存在或已删除", owner.Get("Preview/99999999.ldd"));
    }

    [Fact]
    public void AnotherSitesReferrerIsLetThroughOrRefusedAsTheSettingAndTheUrlListSay()
    {
        int userId;
        var owner = User(out userId);
        string physical;
        int fileId = Image(userId, out physical);
        string other = "http://fx" + unique + ".example.com";
        // Each call sends a GET through the owner's browser with only the Referer changed.
        Func<string, HttpResponseMessage> download = referrer =>
        {
            var request = new HttpRequestMessage(HttpMethod.Get, site.Url + "Download/" + fileId + ".ldd");
            request.Headers.Referrer = new Uri(referrer);
            return owner.Send(request);
        };
        // Reference on: a new site is listed as allowed and let through; once the manager forbids it, refused.
        Assert.Equal("image/jpeg", download(other + "/page.html").Content.Headers.ContentType.MediaType);
        // The first request from the unlisted site adds it with State 1 and is served the image.
        Assert.Equal(1L, Convert.ToInt64(site.Sql("SELECT State FROM TS_ARREST_URL WHERE Url=@p0", other)));
        var admin = new Browser(site);
        admin.SignIn("admin", "admin");
        Assert.Contains("Result:0", admin.Command("Main/Manage/Arrest/ArrestUrl.aspx", "Manage.Arrest", "WarningUrl", "Url", other));
        // Once refused, the body is a text message in place of the image bytes.
        Assert.Equal("本系统禁止此站点引用资源", download(other + "/page.html").Content.ReadAsStringAsync().Result);
        // Reference off: every other site is refused, the site itself is not.
        string config = Path.Combine(site.Root, "Data", "Config", "App.Config"), settings = File.ReadAllText(config);
        try
        {
            File.WriteAllText(config, settings.Replace("key=\"Reference\" value=\"True\"", "key=\"Reference\" value=\"False\""));
            Assert.Equal("本系统禁止站外引用资源", download("http://other" + unique + ".example.org/").Content.ReadAsStringAsync().Result);
            // A referrer on the site's own URL is still served the JPG.
            Assert.Equal("image/jpeg", download(site.Url + "Default.aspx").Content.Headers.ContentType.MediaType);
        }
        finally { File.WriteAllText(config, settings); }
    }
}
