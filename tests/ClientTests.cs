/*
 * Exercises the desktop-client commands of Command.ashx against the shared Site, through a Browser
 * that posts form fields and returns the reply body as text. The constructor copies the
 * administrator row into a freshly named user, and every test checks replies against that user's
 * id and name. After each command, the tests read rows back through site.Sql or look at files
 * under site.Root to confirm what the command changed. Upload alone goes through a hand-built
 * multipart form, because it carries file bytes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using Xunit;

/// <summary>The desktop client's protocol (Class=Client on Command.ashx): plain-text replies, the user named by UserId.</summary>
[Collection("Site")]
public class ClientTests
{
    private readonly Site site;
    private readonly Browser browser;
    /// <summary>
    /// Ten hex characters of a new GUID after "cl" make a per-instance username that also serves as
    /// folder name, e-mail local part and storage file stem, so tests sharing the database don't
    /// collide.
    /// </summary>
    private readonly string name = "cl" + Guid.NewGuid().ToString("N").Substring(0, 10);
    private readonly long userId;

    public ClientTests(Site site)
    {
        this.site = site;
        browser = new Browser(site);
        // A user of its own, with the seeded administrator's password ("admin") and a header, Popem 1.
        site.Sql("Insert Into TU_USER(Username,Password,Nick,Email,Header,GradeId,Popem,Capacity) Select @p0,Password,@p0,@p1,'Data/Header/c.jpg',GradeId,1,Capacity From TU_USER Where UserId=1", name, name + "@localhost");
        // The direct (long) cast needs the boxed scalar to be a long; any other boxed type would
        // throw InvalidCastException.
        userId = (long)site.Sql("Select UserId From TU_USER Where Username=@p0", name);
    }

    private string Client(string command, params string[] pairs)
    {
        // Class and Command go in first, so a pair with the same key would overwrite them.
        var fields = new Dictionary<string, string> { { "Class", "Client" }, { "Command", command } };
        // Pairs are read as key, value, key, value; the i + 1 < Length bound drops a trailing
        // unpaired key instead of throwing, so five strings yield two fields.
        for (int i = 0; i + 1 < pairs.Length; i += 2) fields[pairs[i]] = pairs[i + 1];
        return browser.Post("Command.ashx", fields);
    }

    /// <summary>
    /// Convert.ToString turns whatever scalar type the query returns into text, so assertions can
    /// compare with strings such as "1".
    /// </summary>
    private string Text(string sql, params object[] values) { return Convert.ToString(site.Sql(sql, values)); }

    private string Post(MultipartFormDataContent form)
    {
        return browser.Send(new HttpRequestMessage(HttpMethod.Post, site.Url + "Command.ashx") { Content = form }).Content.ReadAsStringAsync().Result;
    }

    [Fact]
    public void SignInAnswersUserIdAndHeader()
    {
        // The reply joins the user's id and the header path set in the constructor with a comma.
        Assert.Equal(userId + ",Data/Header/c.jpg", Client("SignIn", "Username", name, "Password", "admin"));
        // Signing in also sets State to 1.
        Assert.Equal("1", Text("Select State From TU_USER Where UserId=@p0", userId));
    }

    [Fact]
    public void StateIsSet()
    {
        // State is reset to 0 first, so the 1 read afterwards can only come from the State
        // command.
        site.Sql("Update TU_USER Set State=0 Where UserId=@p0", userId);
        Assert.Equal("1", Client("State", "UserId", userId.ToString(), "State", "1"));
        Assert.Equal("1", Text("Select State From TU_USER Where UserId=@p0", userId));
    }

    [Fact]
    public void FolderIsCreatedAndListedForUpload()
    {
        // UploadCreate replies with the new folder's id as text.
        string id = Client("UploadCreate", "UserId", userId.ToString(), "StorageId", "1", "FolderId", "0", "Name", name, "Remark", "r");
        Assert.Equal(userId.ToString(), Text("Select OwnerId From TR_FOLDER Where FolderId=@p0 And Name=@p1", id, name));
        // The listing is newline-terminated lines; only this whole line is asserted, so no single
        // field's meaning is pinned down here.
        Assert.Contains(id + "," + name + ",1," + id + ",默认网络硬盘>,0,0\n", Client("UploadQuery", "UserId", userId.ToString(), "StorageId", "1", "FolderId", "0", "IsFolder", "1"));
    }

    [Fact]
    public void FolderIsListedAndAFileFetchedInTwoRanges()
    {
        // The folder row is written directly rather than through UploadCreate.
        site.Sql("Insert Into TR_FOLDER(StorageId,ParentId,Name,OwnerId,OwnerGradeId,Share,Path) Values(1,0,@p0,@p1,1000000,1,'1>')", name, userId);
        object folderId = site.Sql("Select FolderId From TR_FOLDER Where Name=@p0", name);
        // FileName is relative to Data/Storage and matches the file written below; Length 21 is
        // the character count of "Hello client, ranges!".
        site.Sql("Insert Into TR_FILE(StorageId,ParentId,Name,OwnerId,OwnerGradeId,Path,FileName,Extension,Type,Length) Values(1,@p0,'客户端.txt',@p1,1000000,@p2,@p3,'TXT',4,21)", folderId, userId, "1>" + folderId + "/", "TXT/" + name + ".txt");
        // ParentId alone finds the file because the new folder holds only this row.
        object fileId = site.Sql("Select FileId From TR_FILE Where ParentId=@p0", folderId);
        Directory.CreateDirectory(Path.Combine(site.Root, "Data", "Storage", "TXT"));
        File.WriteAllText(Path.Combine(site.Root, "Data", "Storage", "TXT", name + ".txt"), "Hello client, ranges!");
        string at = "默认网络硬盘>" + name + "/";
        // T=3 here matches the TypeId passed to DownloadFile next, while the inserted Type is 4.
        Assert.Equal("I=" + fileId + ",T=3,N=客户端.txt,S=21,P=" + at + "\n", Client("DownloadFolder", "UserId", userId.ToString(), "ResourceId", folderId.ToString()));
        Assert.Equal("N=客户端.txt,S=21,P=" + at, Client("DownloadFile", "UserId", userId.ToString(), "FileId", fileId.ToString(), "TypeId", "3"));
        // DownloadFile alone raises Download to 1, before any bytes are fetched.
        Assert.Equal("1", Text("Select Download From TR_FILE Where FileId=@p0", fileId));
        // Download returns Block characters from Position: 0 and 10 give "Hello clie".
        Assert.Equal("Hello clie", Client("Download", "UserId", userId.ToString(), "FileId", fileId.ToString(), "Position", "0", "Block", "10"));
        // Position 10 with Block 100 runs past the 21-character end, so only the last 11
        // characters come back.
        Assert.Equal("nt, ranges!", Client("Download", "UserId", userId.ToString(), "FileId", fileId.ToString(), "Position", "10", "Block", "100"));
        // Without UserId the same request gets an empty reply.
        Assert.Equal("", Client("Download", "FileId", fileId.ToString(), "Position", "0", "Block", "10"));
    }

    [Fact]
    public void UploadCancelRemovesTheTemporaryFile()
    {
        string temp = Path.Combine(site.Root, "Data", "Storage", "TXT", name + ".txt.tmp");
        Directory.CreateDirectory(Path.GetDirectoryName(temp));
        File.WriteAllText(temp, "part");
        // UploadCancel builds the .tmp name from FileId and Extension, replies "0" and deletes the
        // file; no UserId is sent.
        Assert.Equal("0", Client("UploadCancel", "StorageId", "1", "FileId", name, "Extension", ".txt"));
        Assert.False(File.Exists(temp));
    }

    [Fact]
    public void WrongUsersPasswordsAndNamesAreRefused()
    {
        // An unknown username gives -1 and a wrong password gives -2, so the two cases can be told
        // apart.
        Assert.Equal("-1", Client("SignIn", "Username", name + "x", "Password", "admin"));
        Assert.Equal("-2", Client("SignIn", "Username", name, "Password", "wrong"));
        Assert.Equal("0", Client("State", "UserId", "999999", "State", "1"));
        string id = Client("UploadCreate", "UserId", userId.ToString(), "StorageId", "1", "FolderId", "0", "Name", name);
        // A second folder with the same name and parent is refused: the reply is the existing
        // folder's id, a comma and a message.
        Assert.Equal(id + ",同名文件夹已经存在", Client("UploadCreate", "UserId", userId.ToString(), "StorageId", "1", "FolderId", "0", "Name", name));
        Assert.Equal("", Client("Download", "FileId", "999999", "Position", "0", "Block", "10"));
    }

    [Fact]
    public void TheLicenceRefusesUploadsAndClients()
    {
        var form = new MultipartFormDataContent();
        // Each field becomes its own StringContent part named by its key; FileId carries the
        // per-test name that the count below searches for.
        foreach (var field in new Dictionary<string, string> { { "Class", "Client" }, { "Command", "Upload" }, { "UserId", userId.ToString() }, { "StorageId", "1" }, { "FolderId", "0" }, { "Size", "5" }, { "Position", "0" }, { "Block", "5" }, { "FileId", name } })
            form.Add(new StringContent(field.Value), field.Key);
        // Five bytes, matching Size and Block, go in the part named FileData.
        form.Add(new ByteArrayContent(new byte[] { 1, 2, 3, 4, 5 }), "FileData", "up.txt");
        Assert.Equal("12", Post(form));
        // No TR_FILE row names the uploaded file after the refusal.
        Assert.Equal("0", Text("Select Count(*) From TR_FILE Where FileName Like @p0", "%" + name + "%"));
        Assert.Contains("客户端同时连接数不能超过 0 个", Client("Clients"));
    }
}
