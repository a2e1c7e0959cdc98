/*
 * These tests drive the site's browser pages as the signed-in admin, as freshly joined users or as
 * guests, through Browser objects built on the shared Site fixture. Each test checks both the HTML
 * or message that comes back and the database rows read through site.Sql. Helpers create folders
 * through the real folder form, write file rows and files straight into the store with PutFile,
 * and strip a folder's grants with Private. Every name comes from Unique, so tests running against
 * one database never find each other's folders, files or tags.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Text.RegularExpressions;
using Xunit;

/// <summary>Browser jobs: tree and list, search, folders, sharing, unlock, quick access, file details, upload.</summary>
[Collection("Site")]
public class BrowserTests
{
    /// <summary>
    /// This is the path prefix of the browser's Ajax pages. The field shares its name with the
    /// Browser type, and C# resolves each use from context.
    /// </summary>
    private const string Browser = "Main/Global/Browser/";
    private readonly Site site;

    public BrowserTests(Site site) { this.site = site; }

    /// <summary>
    /// The result is the prefix plus the first 8 hex digits of a new GUID, so "bt" gives a
    /// 10-character name. The names differ from run to run even though the database persists.
    /// </summary>
    private static string Unique(string prefix) { return prefix + Guid.NewGuid().ToString("N").Substring(0, 8); }

    /// <summary>
    /// Each call builds a new Browser and signs it in, so every admin session used by a test is its
    /// own.
    /// </summary>
    private Browser Admin()
    {
        var browser = new Browser(site);
        browser.SignIn("admin", "admin");
        return browser;
    }

    /// <summary>A new user joined through the JoinIn form, signed in.</summary>
    private Browser Join(out string name)
    {
        // The username is unique, and the email and nick are built from it. Joining must answer
        // with the success message, or the test stops here.
        name = Unique("bt");
        var browser = new Browser(site);
        Assert.Contains("注册新用户成功", browser.Command("Main/Member/JoinIn.aspx", "Member", "JoinIn", "Username", name, "Password", "pw1", "Email", name + "@x.org", "Nick", "N" + name));
        return browser;
    }

    /// <summary>
    /// The unboxing cast needs Sql to return a boxed long; any other boxed type throws
    /// InvalidCastException.
    /// </summary>
    private long UserId(string name) { return (long)site.Sql("Select UserId From TU_USER Where Username=@p0", name); }

    /// <summary>Creates a folder at the root of storage 1 through the form; returns its id.</summary>
    private string Folder(Browser browser, string name)
    {
        // FolderId 0 means the folder is created at the root of storage 1. The id is then read
        // back by parent 0 and name, and the name is unique only because callers pass a Unique
        // name.
        Assert.Contains("新建文件夹成功", browser.Command(Browser + "AjaxFolderCreate.aspx?StorageId=1&FolderId=0", "Resource.Folder", "Create", "StorageId", "1", "FolderId", "0", "Name", name, "Remark", "说明"));
        return site.Sql("Select FolderId From TR_FOLDER Where StorageId=1 And ParentId=0 And Name=@p0", name).ToString();
    }

    /// <summary>Puts a file's row and the file itself in place (the licence refuses uploads); returns its id.</summary>
    private string PutFile(string folderId, string name, int type)
    {
        // "report.txt" gives ext "TXT" and a stored name "TXT/<guid>.txt". A name without an
        // extension makes Path.GetExtension return "", and Substring(1) on "" throws.
        string ext = Path.GetExtension(name).Substring(1).ToUpper();
        string fileName = ext + "/" + Guid.NewGuid().ToString("N") + "." + ext.ToLower();
        string path = Path.Combine(site.Root, "Data", "Storage", fileName);
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllText(path, "content");
        // Length 7 matches the 7 bytes of "content" as written above. The Path column is "1>" plus
        // the folder id plus "/". Type comes from the caller: these tests pass 4 for text files
        // and 1 for the picture.
        site.Sql("Insert Into TR_FILE (StorageId, ParentId, Name, Remark, OwnerId, OwnerGradeId, Path, FileName, Extension, Type, Share, Length, TreatRemark) Values (1, @p0, @p1, '', 1, 1000000, @p2, @p3, @p4, @p5, 1, 7, '已保存')",
            int.Parse(folderId), name, "1>" + folderId + "/", fileName, ext, type);
        // The id is found by parent and name, so names must be unique within the folder.
        return site.Sql("Select FileId From TR_FILE Where ParentId=@p0 And Name=@p1", int.Parse(folderId), name).ToString();
    }

    /// <summary>Makes a folder private: not shared, without the grants it inherited from its storage.</summary>
    private void Private(string folderId)
    {
        site.Sql("Update TR_FOLDER Set Share=2 Where FolderId=@p0", int.Parse(folderId));
        // ResourceType 2 is the value these tests use for folders; files use 3.
        site.Sql("Delete From TR_POPEM Where ResourceId=@p0 And ResourceType=2", int.Parse(folderId));
    }

    [Fact]
    public void TreeAndListShowAFolderPagedAndSearched()
    {
        var admin = Admin();
        string folder = Folder(admin, Unique("浏览"));
        string word = Unique("kw");
        // 31 text files plus the picture make 32 items. A list page holds 30, so page 2 must hold
        // exactly the other 2, as the next asserts check.
        for (int i = 0; i < 31; i++) PutFile(folder, word + "_" + i + ".txt", 4);
        string picture = PutFile(folder, word + "_pic.jpg", 1);
        string tag = Unique("标签");
        // The tag row carries only a name and TagId 0; the Tags search below must still find the
        // picture by it.
        site.Sql("Insert Into TR_FILE_TAG (FileId, TagId, TagName) Values (@p0, 0, @p1)", int.Parse(picture), tag);

        Assert.Contains("node_" + folder + "_2", admin.Get(Browser + "AjaxTreeNodes.aspx?StorageId=1&FolderId=0"));
        string list = admin.Get(Browser + "AjaxListItems.aspx?StorageId=1&FolderId=" + folder);
        Assert.Contains("dataOfCount=\"32\"", list);
        // Items are counted by their "class=\"item " markup.
        Assert.Equal(30, Regex.Matches(list, "class=\"item ").Count);
        Assert.Contains("dataOfPageId=\"2\"", list);
        Assert.Equal(2, Regex.Matches(admin.Get(Browser + "AjaxListItems.aspx?StorageId=1&FolderId=" + folder + "&PageId=2"), "class=\"item ").Count);

        // The keyword "<word>_pic" matches only the picture among the 32 items.
        Assert.Contains("goItem(" + picture + ",3,1)", admin.Get("Default.aspx?Mode=1&Keyword=" + word + "_pic"));
        // Including ".txt" makes the keyword "<word>_7.txt" match file 7 alone, since "_17.txt"
        // and "_27.txt" do not contain "<word>_7.txt".
        Assert.Contains("共 1 个项目", admin.Get("Default.aspx?Mode=1&Keyword=" + word + "_7.txt"));
        string tagged = admin.Get("Default.aspx?Mode=1&Tags=" + Uri.EscapeDataString(tag));
        Assert.Contains("goItem(" + picture + ",3,1)", tagged);
        Assert.Contains("共 1 个项目", tagged);
        // All 32 items match the keyword, and Type=1 narrows them to the one picture.
        Assert.Contains("共 1 个项目", admin.Get("Default.aspx?Mode=1&Type=1&Keyword=" + word));
    }

    [Fact]
    public void NamesWithMarkupAreListedAndLoggedAsText()
    {
        var admin = Admin();
        string word = Unique("标记");
        // The folder name holds angle brackets. The list must show the name escaped, and exactly
        // one log row for the folder must hold the escaped text.
        string id = Folder(admin, word + " <草稿>");
        string list = admin.Get("Default.aspx?Mode=1&Keyword=" + word);
        Assert.Contains(word + " &lt;草稿&gt;", list);
        Assert.DoesNotContain(word + " <草稿>", list);
        Assert.Equal(1L, site.Sql("Select Count(*) From TR_LOG Where ResourceId=@p0 And ResourceType=2 And Text Like @p1", int.Parse(id), "%&lt;草稿&gt;%"));
    }

    [Fact]
    public void AUserCountsOnlyTheItemsHisListShows()
    {
        string name;
        var user = Join(out name);
        string folder = Folder(Admin(), Unique("计数"));
        PutFile(folder, "hidden.txt", 4);
        string shared = PutFile(folder, "shared.txt", 4);
        // Only "shared.txt" gets a grant row: OwnerId 0, OwnerType 2, ResourceType 3 (a file) and
        // Download 1. "hidden.txt" has none.
        site.Sql("Insert Into TR_POPEM (OwnerId, OwnerType, ResourceId, ResourceType, Download) Values (0, 2, @p0, 3, 1)", int.Parse(shared));
        string list = user.Get(Browser + "AjaxListItems.aspx?StorageId=1&FolderId=" + folder);
        // Both the listed items and dataOfCount must be 1, not 2, so the count follows what the
        // user is allowed to see.
        Assert.Equal(1, Regex.Matches(list, "class=\"item ").Count);
        Assert.Contains("dataOfCount=\"1\"", list);
    }

    [Fact]
    public void TreeOfAFolderShowsOnlyTheStoragesTheUserMaySee()
    {
        string name;
        var user = Join(out name);
        // the user's folder gets a number no storage has, and a private storage of the same number is added
        string folder = (800000 + new Random().Next(100000)).ToString();
        // This renumbers every folder owned by the new user, the join's own folder included, to an
        // id between 800000 and 899999.
        site.Sql("Update TR_FOLDER Set FolderId=@p0 Where OwnerId=@p1", int.Parse(folder), UserId(name));
        string storage = Unique("私有硬盘");
        site.Sql("Insert Into TR_STORAGE (StorageId, Name, Remark, Path, PathA, OwnerId, OwnerGradeId, Capacity, Used, IsDefault, State, Share) Values (@p0, @p1, '', @p2, @p2, 1, 1000000, 1048576, 0, 0, 0, 2)",
            int.Parse(folder), storage, Path.Combine(site.Root, "Data", "Storage") + "/");
        // The finally removes the added storage even when an assertion fails, so later tests do
        // not list it. The renumbered folder is left as it is.
        try
        {
            // The page must show the node of storage 1 but not the private storage whose id equals
            // the folder's.
            string page = user.Get("Default.aspx?ResourceId=" + folder + "&ResourceType=2");
            Assert.Contains("node_1_1", page);
            Assert.DoesNotContain(storage, page);
        }
        finally { site.Sql("Delete From TR_STORAGE Where StorageId=@p0", int.Parse(folder)); }
    }

    [Fact]
    public void AFolderWithoutAccessIsRefused()
    {
        string name;
        var user = Join(out name);
        string folder = Unique("私有");
        Folder(Admin(), folder);
        // The id is read by name alone, which is enough because the name is unique.
        string id = site.Sql("Select FolderId From TR_FOLDER Where Name=@p0", folder).ToString();
        Private(id);
        Assert.Contains("您没有对路径[", user.Get("Default.aspx?ResourceId=" + id + "&ResourceType=2"));
    }

    [Fact]
    public void MyResourcesFolderIsCreated()
    {
        string name;
        var user = Join(out name);
        // Removing all of the user's folders makes the page offer doMyDocument() instead of the
        // "my resources" link.
        site.Sql("Delete From TR_FOLDER Where OwnerId=@p0", UserId(name));
        Assert.Contains("doMyDocument()", user.Get("Default.aspx"));
        Assert.Contains("创建我的资源文件夹成功", user.Command("Default.aspx", "Resource.Folder", "Document"));
        // The created folder is named after the user plus "的资源" and must have Share 2.
        Assert.Equal("2", site.Sql("Select Share From TR_FOLDER Where OwnerId=@p0 And ParentId=0 And Name=@p1", UserId(name), name + "的资源").ToString());
        Assert.Contains("我的资源</font>", user.Get("Default.aspx"));
        // A fresh Browser has not signed in, so the same command is refused.
        Assert.Contains("尚未登录或登录状态已过期", new Browser(site).Command("Default.aspx", "Resource.Folder", "Document"));
    }

    [Fact]
    public void FolderIsCreatedAndEdited()
    {
        var admin = Admin();
        string name = Unique("新建");
        string id = Folder(admin, name);
        Assert.Contains("value=\"" + name + "\"", admin.Get(Browser + "AjaxFolderEdit.aspx?FolderId=" + id));
        Assert.Contains("修改文件夹信息成功", admin.Command(Browser + "AjaxFolderEdit.aspx?FolderId=" + id, "Resource.Folder", "Edit", "FolderId", id, "Name", name + "改", "Remark", "新说明"));
        Assert.Equal("新说明", site.Sql("Select Remark From TR_FOLDER Where FolderId=@p0 And Name=@p1", int.Parse(id), name + "改"));
        // One row is expected for the creation and one for the edit, both with ActionId 1 or 3.
        Assert.Equal(2L, site.Sql("Select Count(*) From TR_LOG Where ResourceId=@p0 And ResourceType=2 And ActionId In (1, 3)", int.Parse(id)));
    }

    [Fact]
    public void FolderNameAlreadyThereOrAMissingFolderIsRefused()
    {
        var admin = Admin();
        string name = Unique("重名"), other = Unique("另一");
        string id = Folder(admin, name);
        Folder(admin, other);
        // Duplicate names are refused on create and on rename. Editing folder 0 reports a missing
        // folder, and the count shows the duplicate was never written.
        Assert.Contains("文件夹[" + name + "]已存在", admin.Command(Browser + "AjaxFolderCreate.aspx?StorageId=1&FolderId=0", "Resource.Folder", "Create", "StorageId", "1", "FolderId", "0", "Name", name));
        Assert.Contains("文件夹[" + other + "]已存在", admin.Command(Browser + "AjaxFolderEdit.aspx?FolderId=" + id, "Resource.Folder", "Edit", "FolderId", id, "Name", other));
        Assert.Contains("要修改信息的文件夹不存在", admin.Command(Browser + "AjaxFolderEdit.aspx?FolderId=0", "Resource.Folder", "Edit", "FolderId", "0", "Name", Unique("x")));
        Assert.Equal(1L, site.Sql("Select Count(*) From TR_FOLDER Where Name=@p0", name));
    }

    [Fact]
    public void FolderIsSharedWithAUserAndTheGrantListed()
    {
        string name;
        Join(out name);
        string user = UserId(name).ToString();
        var admin = Admin();
        string id = Folder(admin, Unique("共享"));
        string page = Browser + "AjaxFolderPopem.aspx?FolderId=" + id;
        // An owner code is "<id>|<type>"; the user must appear in both the keyword completion and
        // his grade's owner list.
        Assert.Contains("dataOfOwner=\"" + user + "|2\"", admin.Get(Browser + "AjaxFolderOwnersComplete.aspx?keyword=" + name));
        Assert.Contains("dataOfOwner=\"" + user + "|2\"", admin.Get(Browser + "AjaxFolderOwners.aspx?ParentId=" + site.Sql("Select GradeId From TU_USER Where UserId=@p0", int.Parse(user))));
        Assert.Contains("设置文件夹共享信息成功", admin.Command(page, "Resource.Folder", "Share", "FolderId", id, "SetChild", "1", "Share", "2"));
        Assert.Equal("2", site.Sql("Select Share From TR_FOLDER Where FolderId=@p0", int.Parse(id)).ToString());
        Assert.Contains("设置文件夹对用户/分组共享成功", admin.Command(page, "Resource.Folder", "PopemAdd", "FolderId", id, "SetChild", "1", "OwnerId", user + "|2"));
        Assert.Contains("设置文件夹的用户/分组共享项目成功", admin.Command(page, "Resource.Folder", "PopemEdit", "FolderId", id, "SetChild", "1", "OwnerId", user, "OwnerType", "2", "Download", "1", "Create", "1", "Password", ""));
        // The admin's listing of the grant must show the nick and username followed by its flag
        // columns.
        Assert.Contains("N" + name + "(" + name + ") | 1 | 0 | 0 | 1 |", admin.Get(page));
        Assert.Contains("name=\"Command\" value=\"PopemEdit\"", admin.Get(page + "&index=0"));
        Assert.Contains("取消文件夹的权限共享项目成功", admin.Command(page, "Resource.Folder", "PopemRemove", "FolderId", id, "SetChild", "1", "OwnerId", user, "OwnerType", "2"));
        Assert.DoesNotContain("(" + name + ")", admin.Get(page));
        // Four sharing commands ran (Share, PopemAdd, PopemEdit, PopemRemove), and 4 log rows with
        // ActionId 8 are expected.
        Assert.Equal(4L, site.Sql("Select Count(*) From TR_LOG Where ResourceId=@p0 And ResourceType=2 And ActionId=8", int.Parse(id)));
    }

    [Fact]
    public void SharingRefusesAGrantTwiceABadOwnerCodeAndAMissingFolder()
    {
        var admin = Admin();
        string id = Folder(admin, Unique("共享拒绝"));
        string page = Browser + "AjaxFolderPopem.aspx?FolderId=" + id;
        // The first grant is not checked; it only sets up the duplicate refusal that follows.
        admin.Command(page, "Resource.Folder", "PopemAdd", "FolderId", id, "OwnerId", "1|2");
        Assert.Contains("文件夹已对此用户/分组共享", admin.Command(page, "Resource.Folder", "PopemAdd", "FolderId", id, "OwnerId", "1|2"));
        // An owner code without the "|<type>" part is refused.
        Assert.Contains("要设置共享的用户/分组代码不正确", admin.Command(page, "Resource.Folder", "PopemAdd", "FolderId", id, "OwnerId", "1"));
        Assert.Contains("要设置共享信息的文件夹不存在", admin.Command(page, "Resource.Folder", "Share", "FolderId", "0", "Share", "1"));
        Assert.Contains("要添加共享权限的文件夹不存在", admin.Command(page, "Resource.Folder", "PopemAdd", "FolderId", "0", "OwnerId", "1|2"));
        Assert.Contains("要设置共享权限的文件夹不存在", admin.Command(page, "Resource.Folder", "PopemEdit", "FolderId", "0", "OwnerId", "1", "OwnerType", "2"));
        Assert.Contains("要取消共享权限的文件夹不存在", admin.Command(page, "Resource.Folder", "PopemRemove", "FolderId", "0", "OwnerId", "1", "OwnerType", "2"));
        // After all the refusals, exactly one grant row must remain for owner 1 of type 2.
        Assert.Equal(1L, site.Sql("Select Count(*) From TR_POPEM Where ResourceId=@p0 And ResourceType=2 And OwnerId=1 And OwnerType=2", int.Parse(id)));
    }

    [Fact]
    public void PasswordProtectedFolderIsUnlockedWithTheRightPasswordOnly()
    {
        var admin = Admin();
        string id = Folder(admin, Unique("加密"));
        string page = Browser + "AjaxFolderPopem.aspx?FolderId=" + id;
        // The grant to owner "0|2" gets Download and the password "secret". The guest below is a
        // fresh Browser that never signed in.
        admin.Command(page, "Resource.Folder", "PopemAdd", "FolderId", id, "OwnerId", "0|2");
        admin.Command(page, "Resource.Folder", "PopemEdit", "FolderId", id, "OwnerId", "0", "OwnerType", "2", "Download", "1", "Password", "secret");
        var guest = new Browser(site);
        string tree = Browser + "AjaxTreeNodes.aspx?StorageId=1&FolderId=0";
        Assert.Contains("node_" + id + "_2\" class=\"share3\"", guest.Get(tree));
        string form = Browser + "AjaxTreePassword.aspx?ResourceId=" + id + "&ResourceType=2";
        Assert.Contains("很抱歉！您提供的访问密码有误", guest.Command(form, "Resource.Resource", "AddPassword", "ResourceId", id, "ResourceType", "2", "Password", "wrong"));
        // A wrong password leaves the node in the "share3" state; only "secret" turns it to
        // "share1".
        Assert.Contains("node_" + id + "_2\" class=\"share3\"", guest.Get(tree));
        Assert.Contains("恭喜您！访问密码正确", guest.Command(form, "Resource.Resource", "AddPassword", "ResourceId", id, "ResourceType", "2", "Password", "secret"));
        Assert.Contains("node_" + id + "_2\" class=\"share1\"", guest.Get(tree));
        // a password set for one user is the one that user gives
        string name;
        var user = Join(out name);
        string userId = UserId(name).ToString();
        // A second grant for the joined user carries its own password, "mine", which unlocks the
        // folder for that user.
        admin.Command(page, "Resource.Folder", "PopemAdd", "FolderId", id, "OwnerId", userId + "|2");
        admin.Command(page, "Resource.Folder", "PopemEdit", "FolderId", id, "OwnerId", userId, "OwnerType", "2", "Download", "1", "Password", "mine");
        Assert.Contains("node_" + id + "_2\" class=\"share3\"", user.Get(tree));
        Assert.Contains("恭喜您！访问密码正确", user.Command(form, "Resource.Resource", "AddPassword", "ResourceId", id, "ResourceType", "2", "Password", "mine"));
        Assert.Contains("node_" + id + "_2\" class=\"share1\"", user.Get(tree));
    }

    [Fact]
    public void QuickAccessJumpsToAFolderByItsNumber()
    {
        var admin = Admin();
        string name = Unique("快捷");
        string id = Folder(admin, name);
        Assert.Contains("name=\"Command\" value=\"Short\"", admin.Get("Default.aspx"));
        // A folder id of 42 is padded to "00000042" and must still resolve. The reply names the
        // storage and folder path and ends with the anchors "#1_1,<id>_2".
        Assert.Contains("立刻跳转至路径[" + site.Sql("Select Name From TR_STORAGE Where StorageId=1") + ">" + name + "/]#1_1," + id + "_2", admin.Command("Default.aspx", "Resource.Resource", "Short", "ResourceId", id.PadLeft(8, '0'), "ResourceType", "2"));
    }

    [Fact]
    public void QuickAccessRefusesAStorageAMissingFolderAndAFolderWithoutAccess()
    {
        var admin = Admin();
        string id = Folder(admin, Unique("快捷拒绝"));
        Private(id);
        // Quick access refuses ResourceType 1 outright. It answers an unknown number and an empty
        // id with different messages, and it refuses a user who has no grant on the private
        // folder.
        Assert.Contains("文件或网络硬盘不能进行快捷访问", admin.Command("Default.aspx", "Resource.Resource", "Short", "ResourceId", "1", "ResourceType", "1"));
        Assert.Contains("要访问的资源不存在或已删除", admin.Command("Default.aspx", "Resource.Resource", "Short", "ResourceId", "99999999", "ResourceType", "2"));
        Assert.Contains("您提供的资源无效", admin.Command("Default.aspx", "Resource.Resource", "Short", "ResourceId", "", "ResourceType", "2"));
        string name;
        Assert.Contains("您没有对资源[", Join(out name).Command("Default.aspx", "Resource.Resource", "Short", "ResourceId", id, "ResourceType", "2"));
    }

    [Fact]
    public void FileDetailsAreEditedWithTagsAndAttributes()
    {
        // "Or Ignore" lets both tests that use attribute 9402 insert it whichever runs first, and
        // lets later runs insert it again.
        site.Sql("Insert Or Ignore Into TS_ATTRIBUTE (AttributeId, Name, Type, Manager) Values (9402, 'BT作者', 1, 0)");
        var admin = Admin();
        string id = PutFile(Folder(admin, Unique("详情")), Unique("f") + ".txt", 4);
        string page = Browser + "AjaxFileEdit.aspx?FileId=" + id;
        Assert.Contains("name=\"FileAttribute.9402\"", admin.Get(page));
        string name = Unique("改名"), tag = Unique("tg");
        // The two tags are sent as one comma-separated value, and the form must show them back the
        // same way.
        Assert.Contains("修改文件信息成功", admin.Command(page, "Resource.File", "Edit", "FileId", id, "Name", name + ".txt", "Remark", "备注", "Tags", tag + "a," + tag + "b", "FileAttribute.9402", "作者甲"));
        Assert.Equal("备注", site.Sql("Select Remark From TR_FILE Where FileId=@p0 And Name=@p1", int.Parse(id), name + ".txt"));
        Assert.Equal("作者甲", site.Sql("Select AttributeValue From TR_FILE_ATTRIBUTE Where FileId=@p0 And AttributeId=9402", int.Parse(id)));
        string edit = admin.Get(page);
        Assert.Contains("value=\"" + tag + "a," + tag + "b\"", edit);
        Assert.Contains("value=\"作者甲\"", edit);
        // Each tag page is queried with its own parameter: the first by the full name of one tag,
        // the second by the shared prefix.
        Assert.Contains("dataOfTag=\"" + tag + "b\"", admin.Get(Browser + "AjaxFileEditTags.aspx?keyword=" + tag + "b"));
        Assert.Contains("dataOfTag=\"" + tag + "a\"", admin.Get(Browser + "AjaxFileEditTagsComplete.aspx?Tags=" + tag));
    }

    [Fact]
    public void FileIsRenamedAttributedAndTagged()
    {
        site.Sql("Insert Or Ignore Into TS_ATTRIBUTE (AttributeId, Name, Type, Manager) Values (9402, 'BT作者', 1, 0)");
        var admin = Admin();
        string id = PutFile(Folder(admin, Unique("批量")), Unique("f") + ".txt", 4);
        string name = Unique("批");
        // Renaming with Numeric 5 turns the name into "<name>(5)", with no extension kept in the
        // Name column.
        Assert.Contains(" 1 个文件重命名成功", admin.Command(Browser + "AjaxFileRename.aspx?FileId=" + id, "Resource.File", "Rename", "FileId", id, "Name", name, "Numeric", "5"));
        Assert.Equal(name + "(5)", site.Sql("Select Name From TR_FILE Where FileId=@p0", int.Parse(id)));
        Assert.Contains("name=\"FileAttribute.9402\"", admin.Get(Browser + "AjaxFileAttribute.aspx?FileId=" + id));
        Assert.Contains("修改 1 个文件扩展信息成功", admin.Command(Browser + "AjaxFileAttribute.aspx?FileId=" + id, "Resource.File", "Attribute", "FileId", id, "FileAttribute.9402", "乙"));
        Assert.Equal("乙", site.Sql("Select AttributeValue From TR_FILE_ATTRIBUTE Where FileId=@p0 And AttributeId=9402", int.Parse(id)));
        string tag = Unique("tg"), tags = Browser + "AjaxFileTags.aspx?FileId=" + id;
        // After a SetTag value ending "_2", the tags form lists the tag ending "_1". After SetTag
        // with "_1", the tag is gone.
        Assert.Contains("设置 1 个标签成功", admin.Command(tags, "Resource.File", "Tags", "FileId", id, "SetTag", tag + "_2"));
        Assert.Contains("value=\"" + tag + "_1\"", admin.Get(tags));
        Assert.Contains("设置 1 个标签成功", admin.Command(tags, "Resource.File", "Tags", "FileId", id, "SetTag", tag + "_1"));
        Assert.DoesNotContain(tag, admin.Get(tags));
        // Four file commands ran (rename, attribute and two tag changes), and 4 log rows with
        // ActionId 5 are expected.
        Assert.Equal(4L, site.Sql("Select Count(*) From TR_LOG Where ResourceId=@p0 And ResourceType=3 And ActionId=5", int.Parse(id)));
    }

    [Fact]
    public void FileEditsRefuseATakenNameAMissingFileAndNothingToDo()
    {
        var admin = Admin();
        string folder = Folder(admin, Unique("拒绝"));
        string taken = Unique("f") + ".txt";
        PutFile(folder, taken, 4);
        string id = PutFile(folder, Unique("f") + ".txt", 4);
        Assert.Contains("文件[" + taken + "]已存在", admin.Command(Browser + "AjaxFileEdit.aspx?FileId=" + id, "Resource.File", "Edit", "FileId", id, "Name", taken));
        Assert.Contains("要修改信息的文件不存在", admin.Command(Browser + "AjaxFileEdit.aspx?FileId=0", "Resource.File", "Edit", "FileId", "0", "Name", Unique("x")));
        Assert.Contains("文件重命名失败", admin.Command(Browser + "AjaxFileRename.aspx?FileId=0", "Resource.File", "Rename", "FileId", "0", "Name", "x"));
        // A SetTag ending "_1" on a file that has no such tag reports a failure.
        Assert.Contains("设置文件标签失败", admin.Command(Browser + "AjaxFileTags.aspx?FileId=" + id, "Resource.File", "Tags", "FileId", id, "SetTag", Unique("tg") + "_1"));
        // The folder still holds just the two files put there, so none of the refusals added a
        // row.
        Assert.Equal(2L, site.Sql("Select Count(*) From TR_FILE Where ParentId=@p0", int.Parse(folder)));
    }

    [Fact]
    public void UploadIsRefusedByTheLicenceAndWritesNothing()
    {
        var admin = Admin();
        string folder = Folder(admin, Unique("上传"));
        string page = Browser + "AjaxFileUpload.aspx?StorageId=1&FolderId=" + folder;
        var form = new MultipartFormDataContent();
        // The VerityId field carries a token the Browser reads for the upload page, sent together
        // with the multipart fields of a Command.ashx post.
        form.Add(new StringContent(admin.Token(page)), "VerityId");
        form.Add(new StringContent("Resource.File"), "Class");
        form.Add(new StringContent("Upload"), "Command");
        form.Add(new StringContent("1"), "StorageId");
        form.Add(new StringContent(folder), "FolderId");
        form.Add(new StringContent("hello.txt"), "Filename");
        form.Add(new ByteArrayContent(System.Text.Encoding.ASCII.GetBytes("hello")), "FileData", "hello.txt");
        // Files under Data/Storage are counted before the post, so the count afterwards proves
        // nothing was written to disk.
        int files = Directory.GetFiles(Path.Combine(site.Root, "Data", "Storage"), "*", SearchOption.AllDirectories).Length;
        string reply = admin.Send(new HttpRequestMessage(HttpMethod.Post, site.Url + "Command.ashx") { Content = form }).Content.ReadAsStringAsync().Result;
        // The licence in this setup grants 0 files, so the upload must be refused with Result:11
        // and the "超出文件许可" message.
        Assert.Contains("Result:11", reply);
        Assert.Contains("超出文件许可", reply);
        Assert.Equal(0L, site.Sql("Select Count(*) From TR_FILE Where ParentId=@p0", int.Parse(folder)));
        Assert.Equal(files, Directory.GetFiles(Path.Combine(site.Root, "Data", "Storage"), "*", SearchOption.AllDirectories).Length);
    }
}
