/*
 * Lists the current user's activity log 20 rows per page. Filters for resource type, action and
 * date range come from request parameters, and the page also produces the pager HTML and the
 * labels shown for the active filters. Invalid or missing dates fall back to the last month up to
 * today.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using SXCL;
using SXCL.Core;
using TeldeRen.Db.Resource;
using TeldeRen.Db.Manage;

public partial class Main_Personal_Log : System.Web.UI.Page
{
    protected Repeater rLogs;
    public string PagesHTML;
    public string ResourceType;
    public string ResourceTypeName;
    public string ActionId;
    public string ActionName;
    public string StartDate;
    public string EndDate;

    protected void Page_Load(object sender, EventArgs e)
    {
        int PageId = Base.ToInt(Request.Params["PageId"], 1);

        ResourceType = Base.ToInt(Request.Params["ResourceType"]).ToString();
        // ResourceType 0 is labelled all resources and 3 is labelled file. Any other value, such
        // as 2, is labelled folder.
        ResourceTypeName = ResourceType == "0" ? "- 全部资源 -" : (ResourceType == "3" ? "- 文件 -" : "- 文件夹 -");

        ActionId = Base.ToInt(Request.Params["ActionId"]).ToString();
        // A non-zero ActionId is looked up in the ActionType dictionary for its display name.
        ActionName = "- " + (ActionId == "0" ? "全部操作" : Dictionary.Value("ActionType", Base.ToInt(ActionId))) + " -";

        // The default range runs from one month ago to today, in yyyy-MM-dd format.
        StartDate = DateParam(Request.Params["StartDate"], DateTime.Now.AddMonths(-1).ToString("yyyy-MM-dd"));
        EndDate = DateParam(Request.Params["EndDate"], DateTime.Now.ToString("yyyy-MM-dd"));

        Hash Ticket = TeldeRen.Global.GetTicket();
        int UserId = Ticket.GetInt("UserId");

        SXCL.Core.Table Pages = TeldeRen.Db.Resource.Log.List(UserId, UserId, Base.ToInt(ActionId), Base.ToInt(ResourceType), StartDate, EndDate, PageId, 20);

        rLogs.DataSource = Pages.ToDataTable("Log");
        // The template holds three '|'-separated parts: previous, page item and next. {0} is the
        // page number and {1} receives the link attribute built from "PageId={0}".
        PagesHTML = Pages.ToPageHTML("<a {1} class=\"page-previous\">上一页</a>|<a {1} class=\"page-item\">[{0}]</a>|<a {1} class=\"page-next\">下一页</a>", "PageId={0}");

        this.DataBind();
    }

    /// <summary>
    /// Returns the raw value only when it is non-empty and parses as a date. For example,
    /// "2020-13-40" returns the fallback, and the original text is passed through unchanged, not
    /// reformatted.
    /// </summary>
    private static string DateParam(string value, string fallback)
    {
        DateTime parsed;
        return !Base.IsNull(value) && DateTime.TryParse(value, out parsed) ? value : fallback;
    }

}
