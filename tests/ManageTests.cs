/*
 * Drives the site's administration pages end to end as a signed-in administrator, posting commands
 * and reading pages over HTTP, then checking the outcome both in the reply text and directly in
 * the database or in files on disk through the shared Site fixture. Tests build names with Unique
 * so the rows they add do not collide with existing data, and several restore shared state in
 * finally blocks: the config file, the default storage and grade, and the blocked IP range.
 * FieldsJob and FieldsRefusals run one scenario for both extra user fields and file attributes.
 * Refusal tests check the error text for duplicate, missing (id 0) or out-of-range input.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using Xunit;

/// <summary>Administration jobs: dashboard, settings, storages, grades, file types, extra fields, attributes, tags, blocked IPs and URLs, logs.</summary>
[Collection("Site")]
public class ManageTests
{
    private readonly Site site;

    public ManageTests(Site site) { this.site = site; }

    /// <summary>
    /// Opens a fresh Browser and signs in with the built-in administrator account; the reply must
    /// carry Result:0, so every test that starts here fails early if sign-in breaks. Each call
    /// yields an independent session, which lets the concurrent log test give each thread its own.
    /// </summary>
    private Browser Admin()
    {
        var browser = new Browser(site);
        Assert.Contains("Result:0", browser.SignIn("admin", "admin"));
        return browser;
    }

    /// <summary>
    /// The "N" format has 32 hex digits and no hyphens, and the first 8 are kept, so
    /// Unique("m5week") gives something like m5week3f2a9c1b.
    /// </summary>
    private static string Unique(string prefix) { return prefix + Guid.NewGuid().ToString("N").Substring(0, 8); }

    /// <summary>
    /// A query that finds no row returns null, which becomes 0 through the ?? operator; otherwise
    /// Convert turns the integer or string result into a long.
    /// </summary>
    private long Long(string sql, params object[] values) { return Convert.ToInt64(site.Sql(sql, values) ?? 0L); }

    /// <summary>Posts a multipart form (files as name → (file name, bytes)) to the command handler.</summary>
    private static string Multipart(Browser browser, Site site, Dictionary<string, string> fields, Dictionary<string, Tuple<string, byte[]>> files)
    {
        // Each text field becomes a plain string part and each file becomes a byte part that
        // carries its file name. Nothing is added here, so the caller must put VerityId, Class and
        // Command among the fields. The request goes straight to Command.ashx, and .Result blocks
        // until the reply text has been read.
        var content = new MultipartFormDataContent();
        foreach (var field in fields) content.Add(new StringContent(field.Value), field.Key);
        foreach (var file in files) content.Add(new ByteArrayContent(file.Value.Item2), file.Key, file.Value.Item1);
        return browser.Send(new HttpRequestMessage(HttpMethod.Post, site.Url + "Command.ashx") { Content = content }).Content.ReadAsStringAsync().Result;
    }

    /// <summary>
    /// Fixed image bytes decoded from base64, used as the uploaded icon and thumbnail content.
    /// </summary>
    private static byte[] Gif() { return Convert.FromBase64String("R0lGODlhAQABAIAAAP///wAAACH5BAEAAAAALAAAAAABAAEAAAICRAEAOw=="); }

    /// <summary>The width in a JPEG file's SOF0 header.</summary>
    private static int JpegWidth(string file)
    {
        byte[] data = File.ReadAllBytes(file);
        // Starts at offset 2, past the start-of-image marker, and looks for FF C0. In that segment
        // the width is stored big-endian at marker+7 and marker+8, so the bytes 0x00 0x20 give
        // 0*256+32 = 32. The bound i + 8 < Length keeps both width bytes inside the array, and 0
        // is returned when no marker is found.
        for (int i = 2; i + 8 < data.Length; i++)
            if (data[i] == 0xFF && data[i + 1] == 0xC0) return data[i + 7] * 256 + data[i + 8];
        return 0;
    }

    [Fact]
    public void DashboardShowsNameLicenceCountsAndTheWeeksUploads()
    {
        var admin = Admin();
        string name = Unique("m5week");
        // Inserts a jpg row stamped two days back in local time, so it falls inside the
        // dashboard's last-seven-days upload list; the finally removes it by its unique name.
        site.Sql("Insert Into TR_FILE (StorageId, Name, Extension, Type, First) Values (1, @p0, 'jpg', 1, datetime('now','localtime','-2 days'))", name);
        try
        {
            string page = admin.Get("Main/Manage/Default.aspx");
            string config = File.ReadAllText(Path.Combine(site.Root, "Data", "Config", "App.Config"));
            // The heading must echo the site Name held in App.Config. The regex captures the value
            // attribute that follows key="Name", so the check follows whatever name the config
            // currently holds.
            Assert.Contains("系统信息 - " + System.Text.RegularExpressions.Regex.Match(config, "key=\"Name\" value=\"([^\"]*)\"").Groups[1].Value + "</h2>", page);
            Assert.Contains("<td>授权文件数</td><td>0</td>", page);
            // The user count shown must equal a live count of TU_USER taken at assert time.
            Assert.Contains("<td>用户</td><td>" + Long("Select Count(*) From TU_USER") + "</td>", page);
            // Only the text from the seven-day upload heading onward is searched, so the date must
            // be found in that table and not elsewhere on the page.
            string week = page.Substring(page.IndexOf("最近七天上传"));
            // In a custom format, "/" is the current culture's date separator.
            Assert.Contains("<td>" + DateTime.Now.AddDays(-2).ToString("MM/dd/yyyy") + "</td>", week);
        }
        finally { site.Sql("Delete From TR_FILE Where Name=@p0", name); }
    }

    [Fact]
    public void SettingsAreWrittenToAppConfigAndReadBackAndReset()
    {
        var admin = Admin();
        string file = Path.Combine(site.Root, "Data", "Config", "App.Config");
        // The full config text is kept so the finally can write it back whatever the asserts do.
        string original = File.ReadAllText(file);
        string name = Unique("站点");
        // Posts the whole settings form with fixed values and only Name varying, so each call
        // rewrites every setting at once.
        Func<string, string> set = value => admin.Command("Main/Manage/Config/Default.aspx", "Manage.Config", "Set", "Name", value, "Theme", "Default",
            "JoinIn", "True", "Ananyone", "True", "Robots", "True", "Reference", "True", "AnySignIn", "True", "IPSignIn", "False",
            "Smtp", "127.0.0.1:2525", "Email", "webmaster@localhost");
        try
        {
            Assert.Contains("修改系统配置信息成功", set(name));
            // The new name has to appear in three places: the config file, the settings page data
            // as a "Name":"…" pair, and the home page title.
            Assert.Contains("value=\"" + name + "\"", File.ReadAllText(file));
            Assert.Contains("\"Name\":\"" + name + "\"", admin.Get("Main/Manage/Config/Default.aspx"));
            Assert.Contains("<title>" + name, admin.Get("Default.aspx"));
            // The name is given a trailing double quote and backslash. The settings page must show
            // each of these characters inside the quoted Name value with a backslash in front,
            // i.e. name\" then \\.
            Assert.Contains("修改系统配置信息成功", set(name + "\"\\"));
            Assert.Contains("\"Name\":\"" + name + "\\\"\\\\\"", admin.Get("Main/Manage/Config/Default.aspx"));
            Assert.Contains("恢复默认系统配置信息成功", admin.Command("Main/Manage/Config/Default.aspx", "Manage.Config", "Reset"));
            // Reset must remove the custom name from App.Config altogether.
            Assert.DoesNotContain(name, File.ReadAllText(file));
            // The machine id page must show at least eight lowercase hex digits after its label.
            Assert.Matches("机器码：[0-9a-f]{8,}", admin.Get("Main/Manage/Config/MachineId.aspx"));
        }
        finally { File.WriteAllText(file, original); }
    }

    [Fact]
    public void StorageIsAddedEditedMovedSharedMadeDefaultAndDeleted()
    {
        var admin = Admin();
        // Both folders end in "/", and the stored Path is later compared with the exact string
        // given, trailing slash included.
        string name = Unique("m5盘"), first = Path.Combine(site.Root, "Data", name + "a") + "/", second = Path.Combine(site.Root, "Data", name + "b") + "/";
        Directory.CreateDirectory(first);
        Directory.CreateDirectory(second);
        Assert.Contains("添加新的网络硬盘成功", admin.Command("Main/Manage/Storage/Form.aspx", "Manage.Storage", "Add", "Name", name, "Remark", "r", "Path", first, "Capacity", "100", "Share", "1"));
        long id = Long("Select StorageId From TR_STORAGE Where Name=@p0", name);
        // Capacity is entered in megabytes and stored in bytes: 100 × 1,048,576 = 104,857,600.
        Assert.Equal(100L * 1048576, Long("Select Capacity From TR_STORAGE Where StorageId=@p0", id));
        Assert.Contains("value=\"100\"", admin.Get("Main/Manage/Storage/Form.aspx?StorageId=" + id));
        Assert.Contains("修改网络硬盘信息成功", admin.Command("Main/Manage/Storage/Form.aspx?StorageId=" + id, "Manage.Storage", "Edit", "StorageId", id.ToString(), "Name", name + "改", "Remark", "r2", "Capacity", "200", "Share", "1", "SetChild", "1"));
        // Physical.aspx changes the path and the capacity together; afterwards the capacity is 300
        // × 1,048,576 = 314,572,800 bytes.
        Assert.Contains("修改网络硬盘物理路径成功", admin.Command("Main/Manage/Storage/Physical.aspx?StorageId=" + id, "Manage.Storage", "Path", "StorageId", id.ToString(), "Path", second, "Capacity", "300"));
        Assert.Equal(second, site.Sql("Select Path From TR_STORAGE Where StorageId=@p0", id));
        Assert.Equal(300L * 1048576, Long("Select Capacity From TR_STORAGE Where StorageId=@p0", id));
        string popem = "Main/Manage/Storage/Popem.aspx?StorageId=" + id;
        Assert.Contains("设置网络硬盘共享信息成功", admin.Command(popem, "Manage.Storage", "Share", "StorageId", id.ToString(), "Share", "2", "SetChild", "1"));
        Assert.Equal(2L, Long("Select Share From TR_STORAGE Where StorageId=@p0", id));
        // OwnerId is sent as "1|2". The edit, the query and the removal below then address the
        // same share as OwnerId 1 with OwnerType 2, and a bare "1" is refused in StorageRefusals
        // with an owner-code error.
        Assert.Contains("共享成功", admin.Command(popem, "Manage.Storage", "PopemAdd", "StorageId", id.ToString(), "SetChild", "1", "OwnerId", "1|2"));
        // The edit grants Download and sets a password; the query checks that both land on the
        // TR_POPEM row for this storage, which uses ResourceType 1.
        Assert.Contains("共享项目成功", admin.Command(popem, "Manage.Storage", "PopemEdit", "StorageId", id.ToString(), "SetChild", "1", "OwnerId", "1", "OwnerType", "2", "Download", "1", "Password", "m5pw"));
        Assert.Equal(1L, Long("Select Download From TR_POPEM Where ResourceId=@p0 And ResourceType=1 And OwnerId=1 And OwnerType=2 And Password='m5pw'", id));
        // The share page lists the owner by display name with the username in brackets.
        Assert.Contains("管理员(admin)", admin.Get(popem));
        Assert.Contains("取消网络硬盘的权限共享项目成功", admin.Command(popem, "Manage.Storage", "PopemRemove", "StorageId", id.ToString(), "SetChild", "1", "OwnerId", "1", "OwnerType", "2"));
        Assert.Equal(0L, Long("Select Count(*) From TR_POPEM Where ResourceId=@p0 And ResourceType=1 And OwnerType=2", id));
        // The finally moves the default back to storage 1 even when the asserts fail, and the
        // check after it confirms this before the new storage is deleted.
        try
        {
            Assert.Contains("设置网络硬盘为默认成功", admin.Command("Main/Manage/Storage/Default.aspx", "Manage.Storage", "SetDefault", "StorageId", id.ToString()));
            Assert.Equal(id, Long("Select StorageId From TR_STORAGE Where IsDefault=1"));
        }
        finally { admin.Command("Main/Manage/Storage/Default.aspx", "Manage.Storage", "SetDefault", "StorageId", "1"); }
        Assert.Equal(1L, Long("Select StorageId From TR_STORAGE Where IsDefault=1"));
        Assert.Contains(name + "改", admin.Get("Main/Manage/Storage/Default.aspx"));
        // The new storage was never given files, so the delete must succeed and leave no row.
        Assert.Contains("删除网络硬盘成功", admin.Command("Main/Manage/Storage/Default.aspx", "Manage.Storage", "Delete", "StorageId", id.ToString()));
        Assert.Equal(0L, Long("Select Count(*) From TR_STORAGE Where StorageId=@p0", id));
    }

    [Fact]
    public void StorageRefusals()
    {
        var admin = Admin();
        string name = Unique("m5盘"), path = Path.Combine(site.Root, "Data", name) + "/";
        Directory.CreateDirectory(path);
        // A path that does not exist is refused, and so is the name of the built-in default
        // storage.
        Assert.Contains("不存在或无法访问", admin.Command("Main/Manage/Storage/Form.aspx", "Manage.Storage", "Add", "Name", name, "Path", path + "missing/", "Capacity", "10"));
        Assert.Contains("已存在", admin.Command("Main/Manage/Storage/Form.aspx", "Manage.Storage", "Add", "Name", "默认网络硬盘", "Path", path, "Capacity", "10"));
        Assert.Contains("添加新的网络硬盘成功", admin.Command("Main/Manage/Storage/Form.aspx", "Manage.Storage", "Add", "Name", name, "Path", path, "Capacity", "10"));
        string id = site.Sql("Select StorageId From TR_STORAGE Where Name=@p0", name).ToString();
        // Used is set to 5 MB directly, so a new capacity of 1 MB (1,048,576 bytes) falls below it
        // and the edit is refused. The same non-zero Used also blocks deletion, as though files
        // remained.
        site.Sql("Update TR_STORAGE Set Used=@p0 Where StorageId=@p1", 5L * 1048576, id);
        Assert.Contains("不能小于已用空间", admin.Command("Main/Manage/Storage/Form.aspx?StorageId=" + id, "Manage.Storage", "Edit", "StorageId", id, "Name", name, "Capacity", "1"));
        Assert.Contains("网络硬盘下还有文件不能删除", admin.Command("Main/Manage/Storage/Default.aspx", "Manage.Storage", "Delete", "StorageId", id));
        // A bare OwnerId with no "|" part is refused as a wrong user or group code.
        Assert.Contains("用户/分组代码不正确", admin.Command("Main/Manage/Storage/Popem.aspx?StorageId=" + id, "Manage.Storage", "PopemAdd", "StorageId", id, "OwnerId", "1"));
        // Posts to Command.ashx itself with VerityId "nothing" instead of a token read from a
        // page, and the handler must refuse it as an unsafe request.
        Assert.Contains("不安全的网页请求", admin.Post("Command.ashx", new Dictionary<string, string> { { "Class", "Manage.Storage" }, { "Command", "Delete" }, { "StorageId", id }, { "VerityId", "nothing" } }));
        // Used goes back to 0 so the final delete can succeed and the row does not remain.
        site.Sql("Update TR_STORAGE Set Used=0 Where StorageId=@p0", id);
        Assert.Contains("删除网络硬盘成功", admin.Command("Main/Manage/Storage/Default.aspx", "Manage.Storage", "Delete", "StorageId", id));
    }

    [Fact]
    public void GradeIsAddedWithASubGradeEditedMadeDefaultAndDeleted()
    {
        var admin = Admin();
        string name = Unique("m5组");
        Assert.Contains("添加新用户分组成功", admin.Command("Main/Manage/Grade/AjaxForm.aspx?ParentId=0", "Manage.Grade", "Add", "ParentId", "0", "Name", name, "Capacity", "50"));
        long id = Long("Select GradeId From TS_GRADE Where Name=@p0", name);
        // A capacity of 50 MB is stored as 50 × 1,048,576 = 52,428,800 bytes.
        Assert.Equal(50L * 1048576, Long("Select Capacity From TS_GRADE Where GradeId=@p0", id));
        Assert.Contains("添加新用户分组成功", admin.Command("Main/Manage/Grade/AjaxForm.aspx?ParentId=" + id, "Manage.Grade", "Add", "ParentId", id.ToString(), "Name", name + "子", "Capacity", "20"));
        long sub = Long("Select GradeId From TS_GRADE Where Name=@p0", name + "子");
        // The child's id is expected to be above its parent's and below parent + 1,000,000, i.e.
        // inside the parent's id range.
        Assert.True(sub > id && sub < id + 1000000);
        // A grade is inserted straight into the table at parent + 610,000, with no parent column.
        // The user list for it must still link back to the parent's GradeId, so the site is
        // expected to work out ancestry from the id range. Deleting the parent later must remove
        // this row as well.
        site.Sql("Insert Into TS_GRADE (GradeId, Name, Basic, Capacity) Values (@p0, @p1, 10000, 0)", id + 610000, name + "六十一");
        Assert.Contains("?GradeId=" + id + "&Keyword=", admin.Get("Main/User/Default.aspx?GradeId=" + (id + 610000)));
        // The child's edit form must show its stored capacity back in megabytes, as 20.
        Assert.Contains("value=\"20\"", admin.Get("Main/Manage/Grade/AjaxForm.aspx?GradeId=" + sub + "&ParentId=" + id));
        Assert.Contains("修改用户分组信息成功", admin.Command("Main/Manage/Grade/AjaxForm.aspx?GradeId=" + sub, "Manage.Grade", "Edit", "ParentId", id.ToString(), "GradeId", sub.ToString(), "Name", name + "子改", "Capacity", "30"));
        Assert.Contains(name + "子改", admin.Get("Main/Manage/Grade/AjaxGrades.aspx?ParentId=" + id));
        Assert.Contains(name, admin.Get("Main/Manage/Grade/Default.aspx"));
        // The current default grade is saved so the finally can give it back.
        long before = Long("Select GradeId From TS_GRADE Where IsDefault=1");
        try
        {
            Assert.Contains("设为默认分组成功", admin.Command("Main/Manage/Grade/Default.aspx", "Manage.Grade", "SetDefault", "GradeId", id.ToString()));
            Assert.Equal(id, Long("Select GradeId From TS_GRADE Where IsDefault=1"));
        }
        finally { admin.Command("Main/Manage/Grade/Default.aspx", "Manage.Grade", "SetDefault", "GradeId", before.ToString()); }
        // Deleting the top grade with ParentId 0 must also remove its child and the directly
        // inserted row, all checked by a single count.
        Assert.Contains("删除用户分组成功", admin.Command("Main/Manage/Grade/Default.aspx", "Manage.Grade", "Delete", "GradeId", id.ToString(), "ParentId", "0"));
        Assert.Equal(0L, Long("Select Count(*) From TS_GRADE Where GradeId In (@p0, @p1, @p2)", id, sub, id + 610000));
    }

    [Fact]
    public void GradeRefusals()
    {
        var admin = Admin();
        string form = "Main/Manage/Grade/AjaxForm.aspx?ParentId=0";
        // A name that matches an existing grade is refused.
        Assert.Contains("已存在", admin.Command(form, "Manage.Grade", "Add", "ParentId", "0", "Name", "注册用户", "Capacity", "1"));
        string quoted = Unique("m5'");
        // A name containing an apostrophe is added once and then added again. The refusal comes
        // back inside a single-quoted Message, so the apostrophe must arrive escaped as \'.
        admin.Command(form, "Manage.Grade", "Add", "ParentId", "0", "Name", quoted, "Capacity", "1");
        Assert.Contains("Message:'添加新用户分组失败，用户分组[" + quoted.Replace("'", "\\'") + "]已存在'", admin.Command(form, "Manage.Grade", "Add", "ParentId", "0", "Name", quoted, "Capacity", "1"));
        admin.Command("Main/Manage/Grade/Default.aspx", "Manage.Grade", "Delete", "GradeId", Long("Select GradeId From TS_GRADE Where Name=@p0", quoted).ToString(), "ParentId", "0");
        // ParentId 55 is expected not to be a valid parent path.
        Assert.Contains("上级路径不正确", admin.Command(form, "Manage.Grade", "Add", "ParentId", "55", "Name", Unique("m5"), "Capacity", "1"));
        // Id 0 stands for a grade that does not exist, for edit, delete and set-default alike.
        Assert.Contains("要修改的用户分组不存在", admin.Command(form, "Manage.Grade", "Edit", "GradeId", "0", "Name", Unique("m5")));
        Assert.Contains("要删除的用户分组不存在", admin.Command("Main/Manage/Grade/Default.aspx", "Manage.Grade", "Delete", "GradeId", "0"));
        Assert.Contains("要设定的用户分组不存在", admin.Command("Main/Manage/Grade/Default.aspx", "Manage.Grade", "SetDefault", "GradeId", "0"));
    }

    [Fact]
    public void FileTypeIsAddedGivenIconsMarkedDangerousResetAndDeleted()
    {
        var admin = Admin();
        // Upper-casing matches how the extension is looked up in TS_EXTENSION below.
        string ext = Unique("Q").ToUpper();
        // One Add takes a comma list. ".xxx" with a leading dot and lower case, and "XXX2", both
        // end up as upper-case rows without the dot, as the lookups by ext and ext + "2" show.
        Assert.Contains("添加新的文件类型成功", admin.Command("Main/Manage/Extension/Form.aspx", "Manage.Extension", "Add", "Extension", "." + ext.ToLower() + "," + ext + "2", "Name", "m5类型", "State", "1"));
        string id = site.Sql("Select ExtensionId From TS_EXTENSION Where Extension=@p0", ext).ToString();
        Assert.Equal(1L, Long("Select Count(*) From TS_EXTENSION Where Extension=@p0", ext + "2"));
        string icon = Path.Combine(site.Root, "Data", "Extension", "Icon_" + ext + ".jpg"), thumb = Path.Combine(site.Root, "Data", "Extension", "Thumb_" + ext + ".jpg");
        // Adding a type must already create its icon and thumbnail JPEG files under
        // Data/Extension.
        Assert.True(File.Exists(icon) && File.Exists(thumb));
        // The edit carries files, so it goes through Multipart, with a VerityId taken from the
        // upload page.
        string result = Multipart(admin, site, new Dictionary<string, string> { { "VerityId", admin.Token("Main/Manage/Extension/Upload.aspx?ExtensionId=" + id) }, { "Class", "Manage.Extension" }, { "Command", "Edit" }, { "ExtensionId", id }, { "Name", "m5改名" } },
            new Dictionary<string, Tuple<string, byte[]>> { { "Icon", Tuple.Create("i.gif", Gif()) }, { "Thumb", Tuple.Create("t.gif", Gif()) } });
        Assert.Contains("修改文件类型信息成功", result);
        // Whatever image was uploaded, the stored files are expected to be JPEGs 16 and 32 pixels
        // wide.
        Assert.Equal(16, JpegWidth(icon));
        Assert.Equal(32, JpegWidth(thumb));
        Assert.Contains("m5改名", admin.Get("Main/Manage/Extension/Default.aspx"));
        // Builds an upload of a three-byte file with the new extension into storage 1, folder 0;
        // it is called only while the type is banned, so no file is left behind.
        Func<string> upload = () => Multipart(admin, site, new Dictionary<string, string> { { "VerityId", admin.Token("Main/Global/Browser/AjaxFileUpload.aspx?StorageId=1&FolderId=0") }, { "Class", "Resource.File" }, { "Command", "Upload" }, { "StorageId", "1" }, { "FolderId", "0" }, { "Filename", "m5." + ext.ToLower() } },
            new Dictionary<string, Tuple<string, byte[]>> { { "FileData", Tuple.Create("m5." + ext.ToLower(), new byte[] { 1, 2, 3 }) } });
        // Warning sets State to 2, the list then shows the type as banned, and an upload answers
        // Result:11 instead of success.
        Assert.Contains("禁止文件类型上传成功", admin.Command("Main/Manage/Extension/Default.aspx", "Manage.Extension", "Warning", "ExtensionId", id));
        Assert.Equal(2L, Long("Select State From TS_EXTENSION Where ExtensionId=@p0", id));
        Assert.Contains("<td>禁止上传</td>", admin.Get("Main/Manage/Extension/Default.aspx"));
        Assert.Contains("Result:11", upload());
        Assert.Contains("恢复文件类型上传成功", admin.Command("Main/Manage/Extension/Default.aspx", "Manage.Extension", "Reset", "ExtensionId", id));
        Assert.Equal(1L, Long("Select State From TS_EXTENSION Where ExtensionId=@p0", id));
        Assert.Contains("删除文件类型成功", admin.Command("Main/Manage/Extension/Default.aspx", "Manage.Extension", "Delete", "ExtensionId", id));
        // Deleting the type must also remove both of its image files.
        Assert.False(File.Exists(icon) || File.Exists(thumb));
        // The second extension from the comma list is removed straight from the table.
        site.Sql("Delete From TS_EXTENSION Where Extension=@p0", ext + "2");
    }

    [Fact]
    public void FileTypeRefusals()
    {
        var admin = Admin();
        string ext = Unique("Z").ToUpper();
        admin.Command("Main/Manage/Extension/Form.aspx", "Manage.Extension", "Add", "Extension", ext, "State", "1");
        string id = site.Sql("Select ExtensionId From TS_EXTENSION Where Extension=@p0", ext).ToString();
        // 101 × 1024 = 103,424 bytes, just over the 100 KB limit named in the reply.
        var big = new byte[101 * 1024];
        Assert.Contains("不能大于 100 KB", Multipart(admin, site, new Dictionary<string, string> { { "VerityId", admin.Token("Main/Manage/Extension/Upload.aspx?ExtensionId=" + id) }, { "Class", "Manage.Extension" }, { "Command", "Edit" }, { "ExtensionId", id }, { "Name", "x" } },
            new Dictionary<string, Tuple<string, byte[]>> { { "Icon", Tuple.Create("i.png", big) } }));
        // Id 0 is missing for every command; each command returns its own not-found text.
        Assert.Contains("要删除的文件类型不存在", admin.Command("Main/Manage/Extension/Upload.aspx?ExtensionId=0", "Manage.Extension", "Edit", "ExtensionId", "0"));
        Assert.Contains("要禁止的文件类型不存在", admin.Command("Main/Manage/Extension/Default.aspx", "Manage.Extension", "Warning", "ExtensionId", "0"));
        Assert.Contains("要恢复的文件类型不存在", admin.Command("Main/Manage/Extension/Default.aspx", "Manage.Extension", "Reset", "ExtensionId", "0"));
        Assert.Contains("要删除的文件类型不存在", admin.Command("Main/Manage/Extension/Default.aspx", "Manage.Extension", "Delete", "ExtensionId", "0"));
        // An extension containing "/" is refused.
        Assert.Contains("文件类型失败", admin.Command("Main/Manage/Extension/Form.aspx", "Manage.Extension", "Add", "Extension", "a/b", "State", "1"));
        admin.Command("Main/Manage/Extension/Default.aspx", "Manage.Extension", "Delete", "ExtensionId", id);
    }

    /// <summary>Add two, edit one, move it up and back down, see it on the form, delete both: extra user fields (Extand) or file attributes (Attribute).</summary>
    private void FieldsJob(string kind, string key, string form, string list, string shownOn, string inputPrefix)
    {
        var admin = Admin();
        // TS_EXTAND holds extra user fields and TS_ATTRIBUTE holds file attributes; apart from the
        // key, the queries below use the same column names for both.
        string table = kind == "Extand" ? "TS_EXTAND" : "TS_ATTRIBUTE", a = Unique("m5甲"), b = Unique("m5乙");
        foreach (string name in new[] { a, b })
            Assert.Contains("成功", admin.Command(form, "Manage." + kind, "Add", key, "0", "Name", name, "Remark", "说明", "Type", "1", "Required", "0", "Values", "x y，z", "Default", "d", "JoinIn", "1", "Manager", "0"));
        long idB = Long("Select " + key + " From " + table + " Where Name=@p0", b);
        Assert.Equal("x,y,z", site.Sql("Select [Values] From " + table + " Where Name=@p0", b));
        // The edit switches to Type 3, which is rendered as a select in the markup checked later,
        // makes the field required, and sets values p q with default q.
        Assert.Contains("信息成功", admin.Command(form + "?" + key + "=" + idB, "Manage." + kind, "Edit", key, idB.ToString(), "Name", b + "改", "Remark", "说明2", "Type", "3", "Required", "1", "Values", "p q", "Default", "q", "JoinIn", "1", "Manager", "0"));
        // Moving up is expected to give the row a smaller key, so order is held by the key itself.
        // Moving the same row down must give back its old key idB, which the later form markup
        // relies on.
        Assert.Contains("向上移动成功", admin.Command(list, "Manage." + kind, "Up", key, idB.ToString()));
        long up = Long("Select " + key + " From " + table + " Where Name=@p0", b + "改");
        Assert.True(up < idB);
        Assert.Contains("向下移动成功", admin.Command(list, "Manage." + kind, "Down", key, up.ToString()));
        Assert.Equal(idB, Long("Select " + key + " From " + table + " Where Name=@p0", b + "改"));
        Assert.Contains(b + "改", admin.Get(list));
        // Expected markup: a select named inputPrefix plus the key, with a required class and
        // title, an empty first option, then p and q with the default q selected.
        Assert.Contains(b + "改：<select name=\"" + inputPrefix + idB + "\" class=\"required\" title=\"" + b + "改必须填写\"><option value=\"\"></option><option value=\"p\">p</option><option value=\"q\" selected=\"selected\">q</option></select>", admin.Get(shownOn));
        foreach (string name in new[] { a, b + "改" })
            Assert.Contains("删除", admin.Command(list, "Manage." + kind, "Delete", key, site.Sql("Select " + key + " From " + table + " Where Name=@p0", name).ToString()));
        Assert.Equal(0L, Long("Select Count(*) From " + table + " Where Name In (@p0, @p1)", a, b + "改"));
    }

    private void FieldsRefusals(string kind, string key, string form, string list)
    {
        var admin = Admin();
        string table = kind == "Extand" ? "TS_EXTAND" : "TS_ATTRIBUTE", name = Unique("m5丙");
        // Add is sent with no key field at all.
        Assert.Contains("添加", admin.Command(form, "Manage." + kind, "Add", "Name", name, "Type", "1"));
        Assert.Contains("[" + name + "]已存在", admin.Command(form, "Manage." + kind, "Add", "Name", name, "Type", "1"));
        // Up on the smallest key in the whole table and Down on the largest are refused as already
        // at the top and the bottom.
        Assert.Contains("已经位于最顶端了", admin.Command(list, "Manage." + kind, "Up", key, site.Sql("Select Min(" + key + ") From " + table).ToString()));
        Assert.Contains("已经位于最底端了", admin.Command(list, "Manage." + kind, "Down", key, site.Sql("Select Max(" + key + ") From " + table).ToString()));
        // Key 0 is missing for edit, move and delete alike.
        Assert.Contains("不存在", admin.Command(form, "Manage." + kind, "Edit", key, "0", "Name", Unique("m5")));
        Assert.Contains("不存在", admin.Command(list, "Manage." + kind, "Up", key, "0"));
        Assert.Contains("不存在", admin.Command(list, "Manage." + kind, "Delete", key, "0"));
        admin.Command(list, "Manage." + kind, "Delete", key, site.Sql("Select " + key + " From " + table + " Where Name=@p0", name).ToString());
    }

    [Fact]
    public void ExtraUserFieldIsAddedEditedMovedShownOnJoinInAndDeleted()
    {
        // Extra user fields appear on the join-in form under input names that start with
        // "UserExtand.".
        FieldsJob("Extand", "ExtandId", "Main/Manage/Extand/Form.aspx", "Main/Manage/Extand/Default.aspx", "Main/Member/JoinIn.aspx", "UserExtand.");
    }

    [Fact]
    public void ExtraUserFieldRefusals()
    {
        FieldsRefusals("Extand", "ExtandId", "Main/Manage/Extand/Form.aspx", "Main/Manage/Extand/Default.aspx");
    }

    [Fact]
    public void FileAttributeIsAddedEditedMovedShownOnUploadAndDeleted()
    {
        // File attributes appear on the upload page under input names that start with
        // "FileAttribute.".
        FieldsJob("Attribute", "AttributeId", "Main/Manage/Attribute/Form.aspx", "Main/Manage/Attribute/Default.aspx", "Main/Global/Browser/AjaxFileUpload.aspx?StorageId=1&FolderId=0", "FileAttribute.");
    }

    [Fact]
    public void FileAttributeRefusals()
    {
        FieldsRefusals("Attribute", "AttributeId", "Main/Manage/Attribute/Form.aspx", "Main/Manage/Attribute/Default.aspx");
    }

    [Fact]
    public void TagsAreAddedGivenSynonymsFilteredByInitialAndDeleted()
    {
        var admin = Admin();
        string a = Unique("Qm5"), b = Unique("Rm5");
        // The name list a,b,a repeats a, and only one row for it may result.
        Assert.Contains("添加新的标签成功", admin.Command("Main/Manage/Tag/Form.aspx", "Manage.Tag", "Add", "Name", a + "," + b + "," + a));
        Assert.Equal(1L, Long("Select Count(*) From TS_TAG Where Name=@p0", a));
        string idA = site.Sql("Select TagId From TS_TAG Where Name=@p0", a).ToString(), idB = site.Sql("Select TagId From TS_TAG Where Name=@p0", b).ToString();
        // Synonyms are sent comma separated, stored with each one wrapped in brackets, for example
        // (ax)(ay), and shown comma separated again on the form.
        Assert.Contains("修改标签信息成功", admin.Command("Main/Manage/Tag/Form.aspx?TagId=" + idA, "Manage.Tag", "Edit", "TagId", idA, "Synonym", a + "x," + a + "y"));
        Assert.Equal("(" + a + "x)(" + a + "y)", site.Sql("Select Synonym From TS_TAG Where TagId=@p0", idA));
        Assert.Contains("value=\"" + a + "x," + a + "y\"", admin.Get("Main/Manage/Tag/Form.aspx?TagId=" + idA));
        // Code=Q filters by initial letter: a begins with Q and b with R, so only a may appear.
        string q = admin.Get("Main/Manage/Tag/Default.aspx?Code=Q");
        Assert.Contains("<td>" + a + "</td>", q);
        Assert.DoesNotContain(b, q);
        // b.Substring(3) drops the "Rm5" prefix and leaves the 8 hex digits, which must still find
        // b by keyword.
        Assert.Contains("<td>" + b + "</td>", admin.Get("Main/Manage/Tag/Default.aspx?Keyword=" + b.Substring(3)));
        // TagId takes a comma list, and the reply reports how many tags were deleted, here 2.
        Assert.Contains("删除 2 个标签成功", admin.Command("Main/Manage/Tag/Default.aspx", "Manage.Tag", "Delete", "TagId", idA + "," + idB));
        Assert.Equal(0L, Long("Select Count(*) From TS_TAG Where TagId In (@p0, @p1)", idA, idB));
    }

    [Fact]
    public void TagRefusals()
    {
        var admin = Admin();
        string a = Unique("m5");
        admin.Command("Main/Manage/Tag/Form.aspx", "Manage.Tag", "Add", "Name", a);
        string id = site.Sql("Select TagId From TS_TAG Where Name=@p0", a).ToString();
        admin.Command("Main/Manage/Tag/Form.aspx?TagId=" + id, "Manage.Tag", "Edit", "TagId", id, "Synonym", a + "syn");
        // A name already used, either as a tag name or as another tag's synonym, cannot be added
        // again.
        Assert.Contains("添加新的标签失败", admin.Command("Main/Manage/Tag/Form.aspx", "Manage.Tag", "Add", "Name", a));
        Assert.Contains("添加新的标签失败", admin.Command("Main/Manage/Tag/Form.aspx", "Manage.Tag", "Add", "Name", a + "syn"));
        Assert.Contains("标签不存在或已删除", admin.Command("Main/Manage/Tag/Form.aspx", "Manage.Tag", "Edit", "TagId", "0", "Synonym", "x"));
        // A delete with no TagId is refused as nothing selected.
        Assert.Contains("没有选择任何标签", admin.Command("Main/Manage/Tag/Default.aspx", "Manage.Tag", "Delete"));
        Assert.Contains("删除 1 个标签成功", admin.Command("Main/Manage/Tag/Default.aspx", "Manage.Tag", "Delete", "TagId", id));
        // Deleting the same id a second time fails.
        Assert.Contains("删除标签失败", admin.Command("Main/Manage/Tag/Default.aspx", "Manage.Tag", "Delete", "TagId", id));
    }

    [Fact]
    public void BlockedIPRangeSendsTheHomePageAwayUntilDeleted()
    {
        var admin = Admin();
        string page = "Main/Manage/Arrest/ArrestIP.aspx";
        try
        {
            Assert.Contains("添加新的限制访问 IP 段/地址成功", admin.Command(page, "Manage.Arrest", "AddIP", "StartIP", "127.0.0.1", "EndIP", "127.0.0.9"));
            Assert.EndsWith("Main/Global/Errors/Disabled_IP.htm", new Browser(site).GetResponse("Default.aspx").RequestMessage.RequestUri.AbsolutePath);
        }
        finally
        {
            // Deletion names the range by its first three octets plus the Min and Max of the last
            // one. It sits in the finally so the block is lifted even when the redirect check
            // fails; otherwise later requests from this client would still be turned away.
            Assert.Contains("删除限制访问 IP 段/地址成功", admin.Command(page, "Manage.Arrest", "DeleteIP", "IPArea", "127.0.0", "Min", "1", "Max", "9"));
        }
        // With the range gone, the home page is served normally again.
        Assert.EndsWith("/Default.aspx", new Browser(site).GetResponse("Default.aspx").RequestMessage.RequestUri.AbsolutePath);
    }

    [Fact]
    public void BlockedIPRefusals()
    {
        var admin = Admin();
        string page = "Main/Manage/Arrest/ArrestIP.aspx";
        Assert.Contains("必须位于同一 IP 段", admin.Command(page, "Manage.Arrest", "AddIP", "StartIP", "10.9.8.1", "EndIP", "10.9.7.9"));
        Assert.Contains("成功", admin.Command(page, "Manage.Arrest", "AddIP", "StartIP", "10.9.8.1", "EndIP", "10.9.8.100"));
        Assert.Contains("<td>10.9.8.100</td>", admin.Get(page));
        Assert.Contains("已存在", admin.Command(page, "Manage.Arrest", "AddIP", "StartIP", "10.9.8.5", "EndIP", "10.9.8.50"));
        // Deletion needs the exact stored bounds: Min 2 against a stored 1 fails, while Min 1
        // succeeds.
        Assert.Contains("删除限制访问 IP 段/地址失败", admin.Command(page, "Manage.Arrest", "DeleteIP", "IPArea", "10.9.8", "Min", "2", "Max", "100"));
        Assert.Contains("删除限制访问 IP 段/地址成功", admin.Command(page, "Manage.Arrest", "DeleteIP", "IPArea", "10.9.8", "Min", "1", "Max", "100"));
    }

    [Fact]
    public void ReferrerIsAddedBlockedResetAndDeleted()
    {
        var admin = Admin();
        string page = "Main/Manage/Arrest/ArrestUrl.aspx", url = "http://" + Unique("m5") + ".example.org";
        // The URL is sent with a trailing slash but is found below without it.
        Assert.Contains("添加新的外链 Url 地址成功", admin.Command(page, "Manage.Arrest", "AddUrl", "Url", url + "/", "State", "1"));
        Assert.Equal(1L, Long("Select State From TS_ARREST_URL Where Url=@p0", url));
        Assert.Contains("禁止 Url 外链地址成功", admin.Command(page, "Manage.Arrest", "WarningUrl", "Url", url));
        Assert.Equal(2L, Long("Select State From TS_ARREST_URL Where Url=@p0", url));
        // Carriage returns are stripped so the adjacent-cell check holds with either line ending.
        Assert.Contains("<td>" + url + "</td>\n<td>禁止</td>", admin.Get(page).Replace("\r", ""));
        Assert.Contains("解除禁止 Url 外链地址成功", admin.Command(page, "Manage.Arrest", "ResetUrl", "Url", url));
        Assert.Equal(1L, Long("Select State From TS_ARREST_URL Where Url=@p0", url));
        Assert.Contains("删除 Url 外链地址成功", admin.Command(page, "Manage.Arrest", "DeleteUrl", "Url", url));
        Assert.Equal(0L, Long("Select Count(*) From TS_ARREST_URL Where Url=@p0", url));
    }

    [Fact]
    public void ReferrerRefusals()
    {
        var admin = Admin();
        string page = "Main/Manage/Arrest/ArrestUrl.aspx", url = "http://" + Unique("m5") + ".example.org";
        admin.Command(page, "Manage.Arrest", "AddUrl", "Url", url);
        // The same URL with a trailing slash counts as the existing entry.
        Assert.Contains("已存在", admin.Command(page, "Manage.Arrest", "AddUrl", "Url", url + "/"));
        admin.Command(page, "Manage.Arrest", "DeleteUrl", "Url", url);
        // Once the URL is deleted, warning, reset and delete all fail for it.
        Assert.Contains("禁止 Url 外链地址失败", admin.Command(page, "Manage.Arrest", "WarningUrl", "Url", url));
        Assert.Contains("解除禁止 Url 外链地址失败", admin.Command(page, "Manage.Arrest", "ResetUrl", "Url", url));
        Assert.Contains("删除 Url 外链地址失败", admin.Command(page, "Manage.Arrest", "DeleteUrl", "Url", url));
    }

    [Fact]
    public void SystemAndActionLogsListByUserAndDatesPageAndClear()
    {
        var admin = Admin();
        var member = new Browser(site);
        string username = Unique("m5log");
        Assert.Contains("Result:0", member.Command("Main/Member/JoinIn.aspx", "Member", "JoinIn", "Username", username, "Password", "pw123456", "Email", username + "@example.org", "Nick", "日志"));
        long userId = Long("Select UserId From TU_USER Where Username=@p0", username);
        // 25 rows in each log table give one full page of 20 and 5 more on page 2.
        for (int i = 0; i < 25; i++)
        {
            site.Sql("Insert Into TS_LOG (UserId, Text) Values (@p0, @p1)", userId, "m5系统" + i);
            site.Sql("Insert Into TR_LOG (ResourceId, ResourceType, OwnerId, UserId, ActionId, Text) Values (1, 2, @p0, @p0, 1, @p1)", userId, "m5操作" + i);
        }
        foreach (string list in new[] { "Main/Manage/Log/Default.aspx", "Main/Manage/Action/Default.aspx" })
        {
            string first = admin.Get(list + "?UserId=" + userId);
            Assert.Contains("日志(" + username + ")", first);
            // Splitting on "<td>m5" yields one more piece than there are matches, hence the - 1.
            Assert.Equal(20, first.Split(new[] { "<td>m5" }, StringSplitOptions.None).Length - 1);
            Assert.Contains("PageId=2", first);
            Assert.Equal(5, admin.Get(list + "?UserId=" + userId + "&PageId=2").Split(new[] { "<td>m5" }, StringSplitOptions.None).Length - 1);
            // The inserted rows carry no explicit date, and the 2000 range is expected to exclude
            // them all.
            Assert.DoesNotContain("<td>m5", admin.Get(list + "?UserId=" + userId + "&StartDate=2000-01-01&EndDate=2000-01-31"));
        }
        // Clearing the action log empties TR_LOG entirely, including rows written by other tests.
        Assert.Contains("清空操作日志成功", admin.Command("Main/Manage/Action/Default.aspx", "Resource.Log", "Clear"));
        Assert.Equal(0L, Long("Select Count(*) From TR_LOG"));
        Assert.Contains("清空系统日志成功", admin.Command("Main/Manage/Log/Default.aspx", "Manage.Log", "Clear"));
        // After the system log is cleared, the only entry left is the one recording that clear.
        Assert.Equal("清空系统日志", site.Sql("Select Group_Concat(Text) From TS_LOG"));
    }

    [Fact]
    public void LogFilesKeepEveryEntryOfRequestsAtTheSameTime()
    {
        // Log files are kept per day as manage_ and error_ followed by yyyy_MM_dd.xml.
        string run = Unique("m5par"), day = DateTime.Now.ToString("yyyy_MM_dd") + ".xml";
        var threads = new System.Threading.Thread[12];
        var replies = new string[threads.Length];
        for (int i = 0; i < threads.Length; i++)
        {
            // n copies i so each thread's lambda keeps its own index instead of the shared loop
            // variable.
            int n = i;
            // Each thread gets its own signed-in browser, created on this thread before any thread
            // starts.
            var admin = Admin();
            threads[n] = new System.Threading.Thread(() =>
            {
                // Each thread adds a distinct referrer URL, which should go to the manage log,
                // then requests a page that does not exist, which should go to the error log.
                replies[n] = admin.Command("Main/Manage/Arrest/ArrestUrl.aspx", "Manage.Arrest", "AddUrl", "Url", "http://" + run + n + ".example.org");
                admin.GetResponse("Main/" + run + n + ".aspx");
            });
        }
        // All threads start before any is joined, so the requests overlap in time.
        foreach (var thread in threads) thread.Start();
        foreach (var thread in threads) thread.Join();
        string manage = File.ReadAllText(Path.Combine(site.Root, "Data", "Logs", "manage_" + day)), error = File.ReadAllText(Path.Combine(site.Root, "Data", "Logs", "error_" + day));
        // Every reply must report success, and every URL and missing page name must be found in
        // the files, so no entry written at the same time is lost.
        for (int i = 0; i < threads.Length; i++)
        {
            Assert.Contains("成功", replies[i]);
            Assert.Contains(run + i + ".example.org", manage);
            Assert.Contains(run + i + ".aspx", error);
        }
    }

    [Fact]
    public void NonAdministratorIsTurnedAwayFromPagesAndCommands()
    {
        var member = new Browser(site);
        string username = Unique("m5u");
        Assert.Contains("Result:0", member.Command("Main/Member/JoinIn.aspx", "Member", "JoinIn", "Username", username, "Password", "pw123456", "Email", username + "@example.org", "Nick", "普通"));
        // Every management page is tried with the plain member's session.
        foreach (string page in new[] { "Default", "Config/Default", "Storage/Default", "Storage/Form", "Storage/AjaxOwner", "Storage/AjaxComplete", "Grade/Default", "Grade/AjaxGrades", "Grade/AjaxForm",
            "Extension/Default", "Extension/Form", "Extension/Upload", "Extand/Default", "Extand/Form", "Attribute/Default", "Attribute/Form", "Tag/Default", "Tag/Form",
            "Arrest/ArrestIP", "Arrest/ArrestUrl", "Log/Default", "Action/Default" })
        {
            var response = member.GetResponse("Main/Manage/" + page + ".aspx");
            // The page name passed to the assert labels which page failed.
            Assert.True(response.RequestMessage.RequestUri.AbsolutePath == "/Default.aspx", page);
            Assert.Contains("您不具备系统配置操作权限", response.Content.ReadAsStringAsync().Result);
        }
        // The machine id page still answers a member, but with nothing between the label and </p>.
        Assert.Matches("机器码：</p>", member.Get("Main/Manage/Config/MachineId.aspx"));
        // Commands are refused as well, and the tag the member tried to add must not exist
        // afterwards.
        Assert.Contains("您不具备系统配置操作权限", member.Command("Main/Manage/Tag/Default.aspx", "Manage.Tag", "Add", "Name", username));
        Assert.Contains("您不具备系统配置操作权限", member.Command("Main/Manage/Action/Default.aspx", "Resource.Log", "Clear"));
        Assert.Equal(0L, Long("Select Count(*) From TS_TAG Where Name=@p0", username));
    }
}
