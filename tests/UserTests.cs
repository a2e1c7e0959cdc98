/*
 * Exercises the site's user-management pages end to end through signed-in browser sessions,
 * checking both the returned page text and the database rows read through site.Sql. Each test
 * signs in as the admin with Admin(), makes a fresh user with Create and then uses Id to turn the
 * username into the numeric id that the pages take. Create must succeed before Id is called,
 * because Id casts the query result to long and fails when no row exists. Usernames are random,
 * and grade and extra-field rows are inserted with Insert Or Ignore, so repeated runs against the
 * same database keep working.
 */
using System;
using Xunit;

/// <summary>User management: create, find and view, edit, reset password, and its refusals.</summary>
[Collection("Site")]
public class UserTests
{
    private readonly Site site;

    public UserTests(Site site) { this.site = site; }

    private Browser Admin()
    {
        var browser = new Browser(site);
        browser.SignIn("admin", "admin");
        return browser;
    }

    /// <summary>Creates a user through the admin form and returns his name.</summary>
    private static string Create(Browser admin, string popem)
    {
        // The name is "ut" followed by the first 8 hex characters of a GUID, such as "ut3f9a1c02",
        // which keeps each user distinct across tests and runs.
        string name = "ut" + Guid.NewGuid().ToString("N").Substring(0, 8);
        // "Result:0" in the response is the success mark. Popem comes from the caller so each test
        // picks the role, and the email is the name plus "@x" so the detail page can be matched
        // later.
        Assert.Contains("Result:0", admin.Command("Main/User/AjaxCreate.aspx", "User", "Create", "Username", name, "Password", "pw1", "Nick", "新人", "Email", name + "@x", "Sex", "1", "GradeId", "", "Popem", popem, "Status", "0"));
        return name;
    }

    private long Id(string name)
    {
        return (long)site.Sql("Select UserId From TU_USER Where Username=@p0", name);
    }

    [Fact]
    public void AdministratorCreatesAUserAndFindsHim()
    {
        var admin = Admin();
        string name = Create(admin, "1");
        Assert.Contains("<td>" + name + "</td>", admin.Get("Main/User/Default.aspx?Keyword=" + name));
        // A keyword containing a double quote must come back percent-encoded inside the sort links
        // and HTML-encoded as &quot; inside the search box value.
        string quoted = admin.Get("Main/User/Default.aspx?Keyword=" + Uri.EscapeDataString(name + "\"x"));
        Assert.Contains("Keyword=" + name + "%22x&amp;Order=", quoted);
        Assert.Contains("value=\"" + name + "&quot;x\"", quoted);
        Assert.Contains(name + "@x", admin.Get("Main/User/AjaxDetail.aspx?UserId=" + Id(name)));
        // Creating a user also creates a folder that he owns, named from his username.
        Assert.Equal(name + "的资源", site.Sql("Select Name From TR_FOLDER Where OwnerId=@p0", Id(name)));
    }

    [Fact]
    public void AdministratorEditsNickGradeAndAnExtraField()
    {
        // Fixed ids let the grade and the extra field be found by later assertions. Insert Or
        // Ignore leaves a row from an earlier run in place.
        site.Sql("Insert Or Ignore Into TS_GRADE (GradeId, Name, Basic, Capacity) Values (1980000, 'UT分组', 1000000, 0)");
        site.Sql("Insert Or Ignore Into TS_EXTAND (ExtandId, Name, Type, Manager) Values (9701, 'UT工号', 1, 1)");
        var admin = Admin();
        string id = Id(Create(admin, "1")).ToString();
        // Extra fields are posted as "UserExtand." followed by the ExtandId, here 9701.
        Assert.Contains("修改用户资料成功", admin.Command("Main/User/AjaxEdit.aspx?UserId=" + id, "User", "Edit", "UserId", id, "Nick", "改名", "Email", "", "Sex", "2", "GradeId", "1980000", "Popem", "2", "Status", "0", "UserExtand.9701", "A007"));
        string detail = admin.Get("Main/User/AjaxDetail.aspx?UserId=" + id);
        Assert.Contains("改名", detail);
        Assert.Contains("UT分组", detail);
        Assert.Contains("<td>UT工号</td><td>A007</td>", detail);
    }

    [Fact]
    public void AdministratorResetsAPasswordAndTheUserSignsInWithIt()
    {
        var admin = Admin();
        string name = Create(admin, "1");
        string id = Id(name).ToString();
        Assert.Contains("重设用户密码成功", admin.Command("Main/User/AjaxSafe.aspx?UserId=" + id, "User", "Safe", "UserId", id, "Password", "new-pw"));
        var user = new Browser(site);
        // After the reset, the creation password "pw1" must be rejected and only "new-pw"
        // accepted.
        Assert.Contains("您输入的登录密码不正确", user.SignIn(name, "pw1"));
        Assert.Contains("登录成功", user.SignIn(name, "new-pw"));
    }

    [Fact]
    public void GradeManagerIsKeptToHisGradeAndRole()
    {
        site.Sql("Insert Or Ignore Into TS_GRADE (GradeId, Name, Basic, Capacity) Values (1970000, 'UT组管', 1000000, 0)");
        var admin = Admin();
        // name will be a Popem 2 user in grade 1970000. own is an ordinary user moved into that
        // grade, so he is the only target the manager may act on.
        string name = "ut" + Guid.NewGuid().ToString("N").Substring(0, 8), own = Id(Create(admin, "1")).ToString();
        admin.Command("Main/User/AjaxCreate.aspx", "User", "Create", "Username", name, "Password", "pw1", "GradeId", "1970000", "Popem", "2");
        admin.Command("Main/User/AjaxEdit.aspx?UserId=" + own, "User", "Edit", "UserId", own, "GradeId", "1970000");
        var manager = new Browser(site);
        manager.SignIn(name, "pw1");
        string id = Id(name).ToString(), edit = "Main/User/AjaxEdit.aspx?UserId=" + id;
        // Each refusal crosses a limit: the admin with id 1, raising a Popem to 4, moving a user
        // to another grade, creating outside the grade and creating with Popem 4.
        Assert.Contains("您不具备用户管理权限", manager.Command("Main/User/AjaxSafe.aspx?UserId=1", "User", "Safe", "UserId", "1", "Password", "x"));
        Assert.Contains("您不具备用户管理权限", manager.Command(edit, "User", "Edit", "UserId", id, "Popem", "4"));
        Assert.Contains("您不具备用户管理权限", manager.Command(edit, "User", "Edit", "UserId", own, "GradeId", "1000000"));
        Assert.Contains("您不具备用户管理权限", manager.Command("Main/User/AjaxCreate.aspx", "User", "Create", "Username", name + "a", "GradeId", "1000000", "Popem", "1"));
        Assert.Contains("您不具备用户管理权限", manager.Command("Main/User/AjaxCreate.aspx", "User", "Create", "Username", name + "b", "GradeId", "1970000", "Popem", "4"));
        Assert.Contains("重设用户密码成功", manager.Command("Main/User/AjaxSafe.aspx?UserId=" + own, "User", "Safe", "UserId", own, "Password", "x"));
        // The refusals must leave the database unchanged: Popem still 2, neither extra user
        // created and the admin's stored password untouched.
        Assert.Equal("2", site.Sql("Select Popem From TU_USER Where UserId=@p0", id).ToString());
        Assert.Equal(0L, site.Sql("Select Count(*) From TU_USER Where Username In (@p0, @p1)", name + "a", name + "b"));
        Assert.Equal("admin", site.Sql("Select Username From TU_USER Where UserId=1 And Password='pgknV2O3eL2bPQelmeuizg'"));
    }

    [Fact]
    public void TakenNameAndNonManagerAreRefused()
    {
        var admin = Admin();
        string name = Create(admin, "1");
        // The upper-cased name is refused, so the uniqueness check ignores case.
        Assert.Contains("用户名 <label>" + name.ToUpper() + "</label> 已被使用", admin.Command("Main/User/AjaxCreate.aspx", "User", "Create", "Username", name.ToUpper(), "Password", "x"));
        var user = new Browser(site);
        user.SignIn(name, "pw1");
        // Posting the Safe command to a non-user page is still refused for an ordinary user.
        Assert.Contains("您不具备用户管理权限", user.Command("Main/Member/SignIn.aspx", "User", "Safe", "UserId", "1", "Password", "x"));
        Assert.Contains("您不具备用户管理权限", user.Get("Main/User/Default.aspx"));
        Assert.Equal("admin", site.Sql("Select Username From TU_USER Where UserId=1 And Password='pgknV2O3eL2bPQelmeuizg'"));
    }
}
