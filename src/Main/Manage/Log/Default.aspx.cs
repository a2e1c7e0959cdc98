/*
 * Shows one page of the log, filtered by the UserId, StartDate and EndDate request parameters. It
 * also builds the pager HTML and a label saying which user is shown.
 */
using System;
using System.Data.SqlClient;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using TeldeRen.Db.Manage;

public partial class Main_Manage_Log_Default : System.Web.UI.Page
{
	protected Main_Master_hucManage hucManage;
	protected Repeater rLogs;

	public string PagesHTML;
	public string Username;
	
	public string StartDate;
	public string EndDate;

	protected void Page_Load(object sender, System.EventArgs e)
	{	
		// Missing dates default to the last month: the start is one month before now and the end
		// is today, both as yyyy-MM-dd text.
		StartDate = SXCL.Base.IsNull(Request.Params["StartDate"]) ? System.DateTime.Now.AddMonths(-1).ToString("yyyy-MM-dd") : Request.Params["StartDate"];
		EndDate = SXCL.Base.IsNull(Request.Params["EndDate"]) ? System.DateTime.Now.ToString("yyyy-MM-dd") : Request.Params["EndDate"];

		SXCL.Core.Hash user = TeldeRen.Db.User.Detail (SXCL.Base.ToInt(Request.Params["UserId"]));
		SXCL.Core.Table logs = Log.List(SXCL.Base.ToInt(Request.Params["UserId"]), StartDate, EndDate, SXCL.Base.ToInt(Request.Params["PageId"], 1), 20);

		// A UserId of zero or less gets the all-users label; otherwise the label is Nick with
		// Username in brackets, e.g. A and a1 give A(a1).
		Username = user.GetInt("UserId") <= 0 ? "全部用户" : user["Nick"] + "(" + user["Username"] + ")";
		
		rLogs.DataSource = logs.ToDataTable("Log");
		// The pipe-separated templates are for the previous, numbered and next links, and
		// PageId={0} is the query fragment.
		PagesHTML = logs.ToPageHTML ("<a {1} class=\"page-previous\">上一页</a>|<a {1} class=\"page-item\">[{0}]</a>|<a {1} class=\"page-next\">下一页</a>", "PageId={0}");

		DataBind ();
	}
}
