/*
 * Fills the user bar fragment from the login ticket and the user's own folder. It chooses sign-in
 * and join links by whether SSO is on, and a my-resources or create-folder link by whether the
 * user has a folder. It also chooses management links by the ticket's Popem level. Response
 * caching is disabled so each request reflects the current ticket.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using SXCL;
using SXCL.Core;
using TeldeRen.Db.Resource;

public partial class Main_Global_Ajax_AjaxUserbar : System.Web.UI.Page
{
    public string NodePath;
    public string SignInUrl;
    public string JoinInUrl;
    public string JoinInText;
    public string ManageLinks;
    public string MyFolderLinks;

    public string Virtual;
    public string TicketId;
    public string TicketUsername;
    public string TicketGradeName;
    public string TicketPopemName;
    public string TicketHeader;

    protected void Page_Load(object sender, EventArgs e)
    {
        Response.Cache.SetNoStore();

        Hash Ticket =TeldeRen.Global.GetTicket();
        Hash MyFolder = Folder.Detail();

        Virtual = Current.Virtual;

        TicketId = Ticket.GetInt("UserId").ToString();
        // A ticket without a Header value falls back to the nobody icon.
        TicketHeader = Ticket.GetString("Header", "Themes/icons/icon_nobody.gif");
        // The nickname is preferred, and the username is used when no Nick is present.
        TicketUsername = Ticket.GetString("Nick", Ticket.GetString("Username"));

        TicketGradeName = Ticket.GetString("GradeName");
        TicketPopemName = Ticket.GetString("PopemName");

        SignInUrl = TeldeRen.Global.SSO ? TeldeRen.Global.SSOSignInUrl : "javascript:goSignIn();";
        // The JoinIn flag is lowercased so it reaches the script call as a JavaScript true or
        // false.
        JoinInUrl = TeldeRen.Global.SSO ? TeldeRen.Global.SSOJoinInUrl : "javascript:goJoinIn(" + TeldeRen.Global.JoinIn.ToString().ToLower() + ");";
        JoinInText = TeldeRen.Global.JoinIn ? "注册新用户" : "如何成为注册用户";

        // A FolderId above 0 means the user already has a folder. Otherwise the link offers to
        // create one and NodePath is empty.
        if (MyFolder.GetInt("FolderId") > 0)
        {
            int StorageId = MyFolder.GetInt("StorageId");
            int FolderId = MyFolder.GetInt("FolderId");

            NodePath = Resource.NodePath(StorageId, FolderId);
            // The storage id, folder id and path are inserted into the goMyDocument script call.
            MyFolderLinks = "<a href=\"javascript:goMyDocument(" + StorageId + "," + FolderId + ",'" + NodePath + "');\"><font>我的资源</font></a> ┊ ";
        }
        else
        {
            NodePath = "";
            MyFolderLinks = "<a href=\"javascript:doMyDocument();\"><font>创建我的资源文件夹</font></a> ┊ ";
        }

        // Popem 3 or 4 gets both user-management and configuration links, and 2 gets user
        // management only. Any other value gets just a separator.
        switch (Ticket.GetInt("Popem"))
        {
            case 3:
            case 4:
                ManageLinks = "[ <a href=\"" + Current.Virtual + "Main/User/Default.aspx\" target=\"_blank\" class=\"m1\">用户管理</a> <a href=\"" + Current.Virtual + "Main/Manage/Default.aspx\" target=\"_blank\" class=\"m1\">系统配置</a> ]"; break;
            case 2:
                ManageLinks = "[ <a href=\"" + Current.Virtual + "Main/User/Default.aspx\" target=\"_blank\" class=\"m1\">用户管理</a> ]"; break;
            default:
                ManageLinks = " ┊ "; break;
        }

        this.DataBind();
    }

}
