/*
 * Returns owner suggestions: binds rOwners to at most the number of owners given by the limit of
 * 10 that match the keyword request value.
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
using TeldeRen.Db;
using Resource = TeldeRen.Db.Resource;

public partial class Main_Global_Browser_AjaxFolderOwnersComplete : System.Web.UI.Page
{
  protected Repeater rOwners;
  protected void Page_Load(object sender, EventArgs e)
  {
    Response.Cache.SetNoStore();
    // The raw keyword is passed to Owners without normalisation, with 10 as the second argument.
    rOwners.DataSource = Resource.Popem.Owners(Request.Params["keyword"], 10).ToDataTable("Owner");
    this.DataBind();
  }
}
