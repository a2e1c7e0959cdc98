/*
 * Lists owners for a folder: binds rOwners to Resource.Popem.Owners for the ParentId request
 * value, then data-binds.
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

public partial class Main_Global_Browser_AjaxFolderOwners : System.Web.UI.Page
{
  protected Repeater rOwners;
  protected void Page_Load(object sender, EventArgs e)
  {
    Response.Cache.SetNoStore();
    // ParentId is read as an int and passed straight to Owners with a fixed second argument.
    int pid = Base.ToInt(Request.Params["ParentId"]);
    rOwners.DataSource = Resource.Popem.Owners(pid, "100000000").ToDataTable("Owner");
    this.DataBind();
  }
}
