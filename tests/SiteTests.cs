/*
 * Checks signing in and out, how the reply to a posted form reaches the page or a script, the
 * storage listing, and the logging of a failed request. Each test uses a fresh Browser against the
 * shared site, and all but the error-log test use the seeded admin account.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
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
        // A wrong password and an unknown name get different messages, and neither signs the
        // browser in.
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
        // SignOut is posted without a token and is still accepted.
        Assert.Contains("当前用户已退出", browser.Post("Command.ashx", new System.Collections.Generic.Dictionary<string, string> { { "Class", "Member" }, { "Command", "SignOut" } }));
        Assert.Contains("您好，游客", browser.Get("Default.aspx"));
    }

    [Fact]
    public void FormPostedFromAPageComesBackToItWithTheMessageOnceAndScriptRequestsGetTheText()
    {
        var browser = new Browser(site);
        Func<string, string, string, HttpResponseMessage> post = (page, command, requestedWith) =>
        {
            // Both commands carry admin's credentials and a fresh token from the given page; only
            // the Referer and the optional X-Requested-With header differ.
            var request = new HttpRequestMessage(HttpMethod.Post, site.Url + "Command.ashx") { Content = new FormUrlEncodedContent(new Dictionary<string, string> { { "VerityId", browser.Token(page) }, { "Class", "Member" }, { "Command", command }, { "Username", "admin" }, { "Password", "admin" } }) };
            request.Headers.Referrer = new Uri(site.Url + page);
            if (requestedWith != null) request.Headers.Add("X-Requested-With", requestedWith);
            return browser.Send(request);
        };
        var back = post("Main/Member/SignIn.aspx?ReturnUrl=x", "SignIn", null);
        // Without X-Requested-With, the reply redirects back to the Referer page, query string
        // included, which is the final request URI after redirects.
        Assert.Equal(site.Url + "Main/Member/SignIn.aspx?ReturnUrl=x", back.RequestMessage.RequestUri.ToString());
        Assert.Contains("<div id=\"result\"><div class=\"success\">登录成功</div></div>", back.Content.ReadAsStringAsync().Result);
        // Reloading the page no longer shows the message, so it is shown only once.
        Assert.DoesNotContain("登录成功", browser.Get("Main/Member/SignIn.aspx"));
        // With X-Requested-With set to XMLHttpRequest, the reply is text carrying the message
        // instead of a redirect.
        Assert.Contains("Message:'当前用户已退出'", post("Default.aspx", "SignOut", "XMLHttpRequest").Content.ReadAsStringAsync().Result);
    }

    [Fact]
    public void HomePageShowsTheSeededStorageAndItsFolder()
    {
        var browser = new Browser(site);
        browser.SignIn("admin", "admin");
        string page = browser.Get("Default.aspx");
        Assert.Contains("默认网络硬盘", page);
        // StorageId 1 and FolderId 0 list the root of the seeded storage, where admin's private
        // folder lies.
        Assert.Contains("admin的资源", browser.Get("Main/Global/Browser/AjaxListItems.aspx?StorageId=1&FolderId=0"));
    }

    [Fact]
    public void AnErrorInARequestLandsInTheLog()
    {
        var browser = new Browser(site);
        // Ordering by a column that does not exist makes the query fail, and the site answers with
        // status 500.
        Assert.Equal(500, (int)browser.GetResponse("Main/Global/Browser/AjaxListItems.aspx?Order=Nothing%20Desc").StatusCode);
        string logs = Path.Combine(site.Root, "Data", "Logs");
        // At least one error_*.xml file in Data/Logs must name SqliteException.
        Assert.Contains(Directory.GetFiles(logs, "error_*.xml"), file => File.ReadAllText(file).Contains("SqliteException"));
    }
}
