/*
 * Builds a paged, filtered list of resource action logs. Query-string filters are turned into
 * public string fields that the markup reads. One page of log rows is fetched with those filters
 * and bound to the rActions repeater. Every field and the repeater source must be set before
 * DataBind runs.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

using SXCL;
using SXCL.Core;
using Table = SXCL.Core.Table;

using TeldeRen;
using TeldeRen.Db;

public partial class Main_Manage_Action_Default : System.Web.UI.Page
{
    protected Repeater rActions;
    public string PagesHTML;
    public string ResourceType;
    public string ResourceTypeName;
    public string ActionId;
    public string ActionName;
    public string Username;
    public string StartDate;
    public string EndDate;

    protected void Page_Load(object sender, EventArgs e)
    {
        int PageId = Base.ToInt(Request.Params["PageId"], 1);

        ResourceType = Base.ToInt(Request.Params["ResourceType"]).ToString();
        // ResourceType is the string form of an int, so "0" picks the all-resources label, "3" the
        // file label, and any other value, such as "7", the folder label.
        ResourceTypeName = (ResourceType == "0") ? "- 全部资源 -" : ((ResourceType == "3") ? "- 文件 -" : "- 文件夹 -");
        ActionId = Base.ToInt(Request.Params["ActionId"]).ToString();
        ActionName = "- " + ((ActionId == "0") ? "全部操作" : TeldeRen.Db.Manage.Dictionary.Value("ActionType", Base.ToInt(ActionId))) + " -";
        // With no dates given, the range runs from one month ago to today, both formatted
        // yyyy-MM-dd.
        StartDate = (!Base.IsNull(Request.Params["StartDate"])) ? Request.Params["StartDate"] : DateTime.Now.AddMonths(-1).ToString("yyyy-MM-dd");
        EndDate = (!Base.IsNull(Request.Params["EndDate"])) ? Request.Params["EndDate"] : DateTime.Now.ToString("yyyy-MM-dd");

        Hash TheUser = TeldeRen.Db.User.Detail(Base.ToInt(Request.Params["UserId"]));
        // The loaded user's UserId fills the first two arguments, and the page index and a page
        // size of 20 go last.
        Table ActionLogs = TeldeRen.Db.Resource.Log.List(TheUser.GetInt("UserId"), TheUser.GetInt("UserId"), Base.ToInt(ActionId), Base.ToInt(ResourceType), StartDate, EndDate, PageId, 20);

        // A detail without a UserId above 0 shows the all-users label.
        Username = (TheUser.GetInt("UserId") > 0) ? TheUser["Nick"] + "(" + TheUser["Username"] + ")" : "全部用户";

        rActions.DataSource = ActionLogs.ToDataTable("Log");
        PagesHTML = ActionLogs.ToPageHTML("<a {1} class=\"page-previous\">上一页</a>|<a {1} class=\"page-item\">[{0}]</a>|<a {1} class=\"page-next\">下一页</a>", "PageId={0}", false);

        DataBind();
    }
}
