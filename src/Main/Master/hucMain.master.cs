/*
 * Master page that gathers site settings, the signed-in ticket and the user's folder into public
 * string fields, then binds them into the layout. Settings come from TeldeRen.Global and user
 * values from the ticket hash. The folder and the ticket's Popem value decide which links appear.
 * The fields are filled before the single DataBind at the end, so the layout's binding expressions
 * see them.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

public partial class Main_Master_hucMain : System.Web.UI.MasterPage
{
	protected ContentPlaceHolder cphBody;

	public string CalendarYearsSelect;
	public string CalendarMonthsSelect;

	public string SignInUrl;
	public string JoinInUrl;
	public string JoinInText;
	public string HelpKey;
	public string ManageLinks;
	public string MyFolderLinks;
	public string ReturnUrl;
	public string VerityId;

	public string Title;
	public string Theme;
	public string Robots;
	public string Domain;
	public string Virtual;
	public string Anonymous;

	public string Result;

	public string TicketId;
	public string TicketUsername;
	public string TicketGradeName;
	public string TicketPopemName;
	public string TicketHeader;

	protected void Page_Load(object sender, System.EventArgs e)
	{	
 		SXCL.Core.Hash ticket = TeldeRen.Global.GetTicket();
		SXCL.Core.Hash folder = TeldeRen.Db.Resource.Folder.Detail();

		Title = TeldeRen.Global.Name;
		Theme = TeldeRen.Global.Theme;
		// A true Robots setting gives the meta value none; false gives all.
		Robots = TeldeRen.Global.Robots ? "none" : "all";
		Domain = SXCL.Current.Http + SXCL.Current.Domain + SXCL.Current.Virtual;
		Virtual = SXCL.Current.Virtual;
		// Lowercased so script code gets true or false rather than True or False.
		Anonymous = TeldeRen.Global.Anonymous.ToString().ToLower ();

		TicketId = ticket.GetInt("UserId").ToString ();
		TicketHeader = ticket.GetString ("Header", "Themes/icons/icon_nobody.gif");
		// Nick is read with the Username value passed as its fallback argument.
		TicketUsername = ticket.GetString ("Nick", ticket.GetString ("Username"));
		TicketGradeName = ticket.GetString ("GradeName");
		TicketPopemName = ticket.GetString ("PopemName");

		// With SSO on, the sign-in and join links go to the configured URLs. Otherwise they call
		// page script, and the join call gets the lowercased JoinIn flag, e.g. goJoinIn(false);.
		SignInUrl = TeldeRen.Global.SSO ? TeldeRen.Global.SSOSignInUrl : "javascript:goSignIn();";
		JoinInUrl = TeldeRen.Global.SSO ? TeldeRen.Global.SSOJoinInUrl : "javascript:goJoinIn(" + TeldeRen.Global.JoinIn.ToString().ToLower () + ");";
		JoinInText = TeldeRen.Global.JoinIn ? "注册新用户" : "如何成为注册用户";

		HelpKey = this.Request.RawUrl;
		ReturnUrl = this.Request.Params["ReturnUrl"];
		VerityId = SXCL.Current.VerityId ();

		// A positive FolderId gives a link that opens that folder, passing its storage id, folder
		// id and NodePath. Otherwise the link offers to create the folder.
		if (folder.GetInt("FolderId") > 0) {
			int StorageId = folder.GetInt("StorageId");
			int FolderId = folder.GetInt("FolderId");
			MyFolderLinks = "<a href=\"javascript:goMyDocument(" + StorageId + "," + FolderId + ",'" + TeldeRen.Db.Resource.Resource.NodePath(StorageId,FolderId) + "');\"><font>我的资源</font></a> ┊ ";
		} else {
			MyFolderLinks = "<a href=\"javascript:doMyDocument();\"><font>创建我的资源文件夹</font></a> ┊ ";
		}

		// Popem 3 and 4 share the branch with both the user-management and system-config links.
		// Popem 2 gets only the user link, and any other value gets just a separator.
		switch (ticket.GetInt("Popem")) {
			case 3:
				case 4: ManageLinks = "[ <a href=\"" + SXCL.Current.Virtual + "Main/User/Default.aspx\" target=\"_blank\" class=\"m1\">用户管理</a> <a href=\"" + SXCL.Current.Virtual + "Main/Manage/Default.aspx\" target=\"_blank\" class=\"m1\">系统配置</a> ]"; break;
			case 2:
				ManageLinks = "[ <a href=\"" + SXCL.Current.Virtual + "Main/User/Default.aspx\" target=\"_blank\" class=\"m1\">用户管理</a> ]"; break;
			default : 
				ManageLinks = " ┊ "; break;
		}

		SXCL.Core.Result result = TeldeRen.Global.Result;
		// Any code other than -11111 renders the message in a div: class success for code 0,
		// failed for anything else. -11111 renders nothing.
		Result = result.Code != -11111 ? ("<div class=\"" + (result.Code == 0 ? "success" : "failed") + "\">" + result.Message + "</div>"): "";

		DataBind ();
	}
}
