/*
 * Seeds admin-owned folders and files straight into the database and storage folder, then drives
 * copy, cut, paste, move and delete through Browser and checks rows and stored files afterwards.
 * Folder names carry a random prefix per test instance, so tests can put folders under folder 1
 * without meeting each other's. Copy and Cut only answer at once; Paste, Move and Delete start a
 * background task that Run polls until its status reports the end. Files marked as still being
 * processed check that move and delete leave them and their folders in place.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Xunit;

/// <summary>Cut, copy, paste, move and delete as background tasks: started by Thread.Paste/Move/Delete, read by Thread.Status.</summary>
[Collection("Site")]
public class TaskTests
{
    private readonly Site site;
    /// <summary>
    /// xUnit builds a new instance for each test, so each test gets its own eight-hex-digit prefix.
    /// </summary>
    private readonly string unique = Guid.NewGuid().ToString("N").Substring(0, 8);

    public TaskTests(Site site) { this.site = site; }

    private Browser Admin()
    {
        var browser = new Browser(site);
        browser.SignIn("admin", "admin");
        return browser;
    }

    /// <summary>A folder of admin's in the default storage.</summary>
    private int Folder(string name, int parentId, string path)
    {
        // Rows are owned by user 1 with grade 1000000 in storage 1. The caller passes Path as the
        // parent's path plus the parent id and a slash, e.g. "1>1/" for a folder directly under
        // folder 1. The insert and last_insert_rowid run in one Sql call so they share a
        // connection.
        return Convert.ToInt32(site.Sql("INSERT INTO TR_FOLDER (StorageId,ParentId,Name,OwnerId,OwnerGradeId,Share,Path) VALUES (1,@p0,@p1,1,1000000,1,@p2); SELECT last_insert_rowid()", parentId, unique + name, path));
    }

    /// <summary>A file of admin's: its row and its content in the storage folder; returns the stored file's path.</summary>
    private string File(string name, int parentId, string path, string treatRemark = "")
    {
        // Stored under Data/Storage/TXT with a GUID name, so each call gets a distinct stored
        // file; its content is the file's name.
        string fileName = "TXT/" + Guid.NewGuid().ToString("N") + ".txt";
        string physical = Path.Combine(site.Root, "Data", "Storage", fileName);
        Directory.CreateDirectory(Path.GetDirectoryName(physical));
        System.IO.File.WriteAllText(physical, name);
        // Treat is 1 when no remark is given, otherwise 0 with the remark; the busy-file tests use
        // the second form. Length is always 5, and the file name gets no prefix.
        site.Sql("INSERT INTO TR_FILE (StorageId,ParentId,Name,OwnerId,OwnerGradeId,Path,FileName,Extension,Type,Share,Treat,TreatRemark,Length) VALUES (1,@p0,@p1,1,1000000,@p2,@p3,'TXT',4,1,@p4,@p5,5)", parentId, name, path, fileName, treatRemark == "" ? 1 : 0, treatRemark);
        return physical;
    }

    /// <summary>
    /// Null when no such folder exists under the parent, which lets tests assert that a folder has
    /// left.
    /// </summary>
    private object FolderIn(int parentId, string name) { return site.Sql("SELECT FolderId FROM TR_FOLDER WHERE ParentId=@p0 AND Name=@p1", parentId, unique + name); }

    private long Count(string sql, params object[] values) { return Convert.ToInt64(site.Sql(sql, values)); }

    /// <summary>Starts a task from the browser page and reads its status lines until the last ("…完毕").</summary>
    private string Run(Browser browser, string command, params string[] pairs)
    {
        Assert.Contains("任务已开始", browser.Command("Default.aspx", "Thread", command, pairs));
        string status = "";
        // Polls every 500 ms up to 60 times, about 30 seconds, and returns the last status text.
        for (int i = 0; i < 60 && !status.Contains("完毕"); i++)
        {
            System.Threading.Thread.Sleep(500);
            status = browser.Post("Command.ashx", new Dictionary<string, string> { { "Class", "Thread" }, { "Command", "Status" } });
        }
        // Fails the test if the task did not report its end within that time.
        Assert.Contains("完毕", status);
        return status;
    }

    [Fact]
    public void CopyAndPasteCopiesAFolderWithItsFileAndRenamesOnTheSecondPaste()
    {
        var admin = Admin();
        int source = Folder("src", 1, "1>1/"), target = Folder("dst", 1, "1>1/");
        File("a.txt", source, "1>1/" + source + "/");
        // The clipboard gets the folder as id_2, with folder 1 as the current place; these tests
        // write folders as id_2 and files as id_3.
        Assert.Contains("复制 1 个资源成功", admin.Command("Default.aspx", "Resource.Resource", "Copy", "Resources", source + "_2", "Current", "1_2"));
        // The home page shows what the clipboard holds.
        Assert.Contains("复制 1 个资源", admin.Get("Default.aspx"));
        Assert.Contains("文件夹 [ " + unique + "src ] 粘贴成功", Run(admin, "Paste", "TargetId", target + "_2"));
        int copy = Convert.ToInt32(FolderIn(target, "src"));
        // The copied file row must carry the same stored FileName as the original, so the content
        // is not duplicated on disk.
        Assert.Equal(1L, Count("SELECT Count(*) FROM TR_FILE WHERE ParentId=@p0 AND Name='a.txt' AND FileName=(SELECT FileName FROM TR_FILE WHERE ParentId=@p1)", copy, source));
        // Pasting the same clipboard again goes into the existing copy and renames the clashing
        // file to a(1).txt.
        Run(admin, "Paste", "TargetId", target + "_2");
        Assert.Equal(1L, Count("SELECT Count(*) FROM TR_FILE WHERE ParentId=@p0 AND Name='a(1).txt'", copy));
        // Copying leaves the source in place.
        Assert.NotNull(FolderIn(1, "src"));
    }

    [Fact]
    public void PastingAFileOverItsEarlierCopyKeepsTheStoredFile()
    {
        var admin = Admin();
        int source = Folder("ow", 1, "1>1/"), target = Folder("owdst", 1, "1>1/");
        string physical = File("f.txt", source, "1>1/" + source + "/");
        admin.Command("Default.aspx", "Resource.Resource", "Copy", "Resources", site.Sql("SELECT FileId FROM TR_FILE WHERE ParentId=@p0", source) + "_3", "Current", source + "_2");
        Run(admin, "Paste", "TargetId", target + "_2");
        // IsConvert 1 on the second paste overwrites the earlier copy instead of renaming it.
        Assert.Contains("文件 [ f.txt ] 粘贴成功", Run(admin, "Paste", "TargetId", target + "_2", "IsConvert", "1"));
        Assert.Equal(1L, Count("SELECT Count(*) FROM TR_FILE WHERE ParentId=@p0", target));
        // Original and copy share the stored file, so overwriting must leave it on disk.
        Assert.True(System.IO.File.Exists(physical));
    }

    [Fact]
    public void CutAndPasteMovesAFolder()
    {
        var admin = Admin();
        int source = Folder("cut", 1, "1>1/"), target = Folder("cutdst", 1, "1>1/");
        string physical = File("b.txt", source, "1>1/" + source + "/");
        // Unlike Copy, Cut removes the source from folder 1 once pasted.
        admin.Command("Default.aspx", "Resource.Resource", "Cut", "Resources", source + "_2", "Current", "1_2");
        Run(admin, "Paste", "TargetId", target + "_2");
        Assert.Null(FolderIn(1, "cut"));
        Assert.Equal(1L, Count("SELECT Count(*) FROM TR_FILE WHERE ParentId=@p0 AND Name='b.txt'", FolderIn(target, "cut")));
        // The stored file stays where it was after the move.
        Assert.True(System.IO.File.Exists(physical));
    }

    [Fact]
    public void MoveMovesAFolder()
    {
        var admin = Admin();
        int source = Folder("mov", 1, "1>1/"), target = Folder("movdst", 1, "1>1/");
        File("c.txt", source, "1>1/" + source + "/");
        Assert.Contains("文件夹 [ " + unique + "mov ] 移动成功", Run(admin, "Move", "Resources", source + "_2", "TargetId", target + "_2"));
        Assert.Null(FolderIn(1, "mov"));
        Assert.Equal(1L, Count("SELECT Count(*) FROM TR_FILE WHERE ParentId=@p0 AND Name='c.txt'", FolderIn(target, "mov")));
        // a folder whose file is still being processed stays where it is, with its file
        int busy = Folder("movbusy", 1, "1>1/");
        // The remark makes File store Treat 0 with that text.
        File("busy.txt", busy, "1>1/" + busy + "/", "正在处理..");
        Assert.Contains("文件正在处理中，无法执行移动操作", Run(admin, "Move", "Resources", busy + "_2", "TargetId", target + "_2"));
        // The folder keeps the same id under folder 1 as before the attempt.
        Assert.Equal(busy, Convert.ToInt32(FolderIn(1, "movbusy")));
        Assert.Equal(1L, Count("SELECT Count(*) FROM TR_FILE WHERE ParentId=@p0", busy));
    }

    [Fact]
    public void DeleteRemovesAFolderWithItsFiles()
    {
        var admin = Admin();
        int folder = Folder("del", 1, "1>1/"), sub = Folder("delsub", folder, "1>1/" + folder + "/");
        string physical = File("d.txt", sub, "1>1/" + folder + "/" + sub + "/");
        // Deleting the top folder also takes the subfolder, the file row and the stored file.
        Assert.Contains("资源删除完毕", Run(admin, "Delete", "Resources", folder + "_2"));
        Assert.Equal(0L, Count("SELECT Count(*) FROM TR_FOLDER WHERE FolderId IN (@p0,@p1)", folder, sub));
        Assert.Equal(0L, Count("SELECT Count(*) FROM TR_FILE WHERE ParentId=@p0", sub));
        Assert.False(System.IO.File.Exists(physical));
    }

    [Fact]
    public void DeleteKeepsAFileInProcessingAndTheFoldersAboveIt()
    {
        var admin = Admin();
        int folder = Folder("busy", 1, "1>1/"), sub = Folder("busysub", folder, "1>1/" + folder + "/");
        string physical = File("e.txt", sub, "1>1/" + folder + "/" + sub + "/", "正在处理..");
        Assert.Contains("文件正在处理中，无法执行删除操作", Run(admin, "Delete", "Resources", folder + "_2"));
        // Both the folder holding the busy file and the folder above it stay.
        Assert.Equal(2L, Count("SELECT Count(*) FROM TR_FOLDER WHERE FolderId IN (@p0,@p1)", folder, sub));
        Assert.True(System.IO.File.Exists(physical));
    }

    [Fact]
    public void TasksAreRefusedWithoutATokenOrRightsOnTheTarget()
    {
        // A token that no page handed out is refused before any task starts.
        Assert.Contains("不安全的网页请求", Admin().Post("Command.ashx", new Dictionary<string, string> { { "Class", "Thread" }, { "Command", "Paste" }, { "TargetId", "1_2" }, { "VerityId", "nothing" } }));
        // A fresh account inserted directly; the lines below sign it in with password admin.
        site.Sql("INSERT INTO TU_USER (Username,Password,Nick,Email,Sex,GradeId,Popem,Capacity,Used,State,Status) VALUES (@p0,'pgknV2O3eL2bPQelmeuizg','t',@p1,1,1000000,2,1073741824,0,0,0)", "t" + unique, "t" + unique + "@localhost");
        var user = new Browser(site);
        Assert.Contains("Result:0", user.SignIn("t" + unique, "admin"));
        int source = Folder("ref", 1, "1>1/");
        // This user puts a folder of admin's on the clipboard.
        user.Command("Default.aspx", "Resource.Resource", "Copy", "Resources", source + "_2", "Current", "1_2");
        // Both the paste and the move into folder 1 end with a refusal about creating folders on
        // the target.
        Assert.Contains("粘贴失败，目标路径不允许创建文件夹", Run(user, "Paste", "TargetId", "1_2"));
        Assert.Contains("移动失败，目标路径不允许创建文件夹", Run(user, "Move", "Resources", source + "_2", "TargetId", "1_2"));
        // The folder is still under folder 1 exactly once, so neither task pasted or moved it.
        Assert.Equal(1L, Count("SELECT Count(*) FROM TR_FOLDER WHERE ParentId=1 AND Name=@p0", unique + "ref"));
    }
}
