/*
 * Returns one page of list items: Page_Load reads the filters, asks Resource.Resource.ListItems
 * for up to 30 rows, and sets the total count, a loading row for the next page and, on page 1
 * only, a header row before binding rListItems.
 */
using System;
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
using Resource = TeldeRen.Db.Resource;

public partial class Main_Global_Browser_AjaxListItems : System.Web.UI.Page
{
  protected Repeater rListItems;
  public string ListViewCount;
  public string PageNext;
  public string PageColumn;
  protected void Page_Load(object sender, EventArgs e)
  {
    Response.Cache.SetNoStore();
    int mode = Base.ToInt(Request.Params["Mode"]);
    int type = Base.ToInt(Request.Params["Type"]);
    // PageId defaults to 1, which is also the page that gets the column header row.
    int pageid = Base.ToInt(Request.Params["PageId"], 1);
    int sid = Base.ToInt(Request.Params["StorageId"]);
    int fid = Base.ToInt(Request.Params["FolderId"]);
    string keyword = Base.ToString(Request.Params["Keyword"]);
    string tags = Base.ToString(Request.Params["Tags"]);
    // Without an Order value, items sort by First descending.
    string order = Base.ToString(Request.Params["Order"], "First Desc");
    // The page size of 30 here must match the 30 used to build the loading row below.
    Table tab = Resource.Resource.ListItems(sid, fid, mode, type, keyword, tags, pageid, 30, order);
    this.ListViewCount = tab.ItemCount.ToString();
    // A loading row appears only while more pages remain; with ItemCount 75 and PageCount 3, page
    // 1 points at page 2 with range 30~60, and page 2 shows 60~75 because 90 exceeds the total.
    if (tab.PageCount > pageid) this.PageNext = "<li class=\"loading\" dataOfPageId=\"" + (pageid + 1) + "\">正在读取第 " + (pageid * 30) + "~" + (((pageid + 1) * 30) > tab.ItemCount ? tab.ItemCount : ((pageid + 1) * 30)) + " 个项目，总计 " + (tab.ItemCount) + " 个项目，请等待...</li>";
    // The header row is set only on page 1, so appended pages do not repeat it.
    if (pageid == 1) this.PageColumn = "<li class=\"column\"><span class=\"icon\"></span><span class=\"manage\">管理</span><span class=\"last\">更新时间</span><span class=\"owner\">用户</span><span class=\"title\">名称</span></li>";
    rListItems.DataSource = tab.ToDataTable("ListItems");
    this.DataBind();
  }
}
