/*
 * Lists tags for management: Page_Load fetches one 50-row page of tags for the keyword and code
 * filters, keeps encoded copies of those filters and the return URL for the markup, then binds
 * rTags and renders paging links.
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
using TeldeRen.Db.Manage;

public partial class Main_Manage_Tag_Default : System.Web.UI.Page
{
  protected Main_Master_hucManage hucManage;
  protected Repeater rTags;
  public string Keyword;
  public string Code;
  public string ReturnUrl;
  public string PagesHTML;
  protected void Page_Load(object sender, EventArgs e)
  {
    // PageId defaults to 1, and pages hold 50 tags.
    int pageid = Base.ToInt(Request.Params["PageId"], 1);
    Table tab = Tag.List(Request.Params["keyword"], Request.Params["code"], pageid, 50);
    // Code is upper-cased and encoded only for display; Tag.List received the raw value.
    this.Code = HttpUtility.HtmlEncode(Base.ToString(Request.Params["Code"]).ToUpper());
    this.Keyword = HttpUtility.HtmlEncode(Request.Params["Keyword"]);
    this.ReturnUrl = Global.GetReturnUrl();
    this.rTags.DataSource = tab.ToDataTable("Tags");
    // The template holds previous, item and next link formats split by '|', with PageId={0} as the
    // query fragment for each link.
    this.PagesHTML = tab.ToPageHTML("<a {1} class=\"page-previous\">上一页</a>|<a {1} class=\"page-item\">[{0}]</a>|<a {1} class=\"page-next\">下一页</a>", "PageId={0}", false);
    this.DataBind();
  }
}
