/*
 * Lists tags for the tag picker: Page_Load builds an HTML-encoded, upper-cased Code for display
 * and binds rTags to the first page of matching tags.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using SXCL;
using TeldeRen;
using TeldeRen.Db.Manage;

public partial class Main_Global_Browser_AjaxFileEditTags : System.Web.UI.Page
{
  protected Repeater rTags;
  public string Code;
  protected void Page_Load(object sender, EventArgs e)
  {
    Response.Cache.SetNoStore();
    // Request.Params ignores key case, so this reads the same value that goes raw to Tag.List as
    // "code" below.
    this.Code = HttpUtility.HtmlEncode(Base.ToString(Request.Params["Code"]).ToUpper());
    // Only page 1 is fetched, at 50 tags a page.
    rTags.DataSource = Tag.List(Request.Params["keyword"], Request.Params["code"], 1, 50).ToDataTable("Tags");
    this.DataBind();
  }
}
