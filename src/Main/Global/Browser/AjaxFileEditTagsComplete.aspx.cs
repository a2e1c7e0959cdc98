/*
 * Returns tag suggestions: binds rTags to the first ten tags that Tag.List matches against the
 * Tags request value.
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

public partial class Main_Global_Browser_AjaxFileEditTagsComplete : System.Web.UI.Page
{
  protected Repeater rTags;
  protected void Page_Load(object sender, EventArgs e)
  {
    Response.Cache.SetNoStore();
    // An empty keyword is passed, and the Tags value goes in the slot the other tag pages fill
    // from the code parameter.
    rTags.DataSource = Tag.List("", Request.Params["Tags"], 1, 10).ToDataTable("Tags");
    this.DataBind();
  }
}
