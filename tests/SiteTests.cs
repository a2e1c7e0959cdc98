using System.IO;
using System.Linq;
using Xunit;

/// <summary>Sign in and out, the browser home page, the error log.</summary>
[Collection("Site")]
public class SiteTests
{
    private readonly Site site;

    public SiteTests(Site site) { this.site = site; }

    [Fact]
    public void WrongPasswordIsRefused()
    {
        var browser = new Browser(site);
        Assert.Contains("您输入的登录密码不正确", browser.SignIn("admin", "wrong"));
        Assert.Contains("您输入的用户名或电子邮箱不存在", browser.SignIn("nobody", "admin"));
        Assert.Contains("您好，游客", browser.Get("Default.aspx"));
    }

    [Fact]
    public void AdministratorSignsInAndOut()
    {
        var browser = new Browser(site);
        Assert.Contains("Result:0", browser.SignIn("admin", "admin"));
        string page = browser.Get("Default.aspx");
        Assert.Contains("管理员", page);
        Assert.Contains("注册用户", page);
        Assert.Contains("超级管理员", page);
        Assert.Contains("当前用户已退出", browser.Post("Command.ashx", new System.Collections.Generic.Dictionary<string, string> { { "Class", "Member" }, { "Command", "SignOut" } }));
        Assert.Contains("您好，游客", browser.Get("Default.aspx"));
    }

    [Fact]
    public void HomePageShowsTheSeededStorageAndItsFolder()
    {
        var browser = new Browser(site);
        browser.SignIn("admin", "admin");
        string page = browser.Get("Default.aspx");
        Assert.Contains("默认网络硬盘", page);
        Assert.Contains("admin的资源", browser.Get("Main/Global/Broswer/AjaxListItems.aspx?StorageId=1&FolderId=0"));
    }

    [Fact]
    public void AnErrorInARequestLandsInTheLog()
    {
        var browser = new Browser(site);
        Assert.Equal(500, (int)browser.GetResponse("Main/Global/Broswer/AjaxListItems.aspx?Order=Nothing%20Desc").StatusCode);
        string logs = Path.Combine(site.Root, "Data", "Logs");
        Assert.Contains(Directory.GetFiles(logs, "error_*.xml"), file => File.ReadAllText(file).Contains("SqliteException"));
    }
}
