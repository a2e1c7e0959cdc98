/*
 * Prepares the rename form: fills VerityId and an integer-form FileId for the markup and
 * data-binds; nothing is read from the database here.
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

public partial class Main_Global_Browser_AjaxFileRename : System.Web.UI.Page
{
  public string VerityId;
  public string FileId;
  protected void Page_Load(object sender, EventArgs e)
  {
    Response.Cache.SetNoStore();
    VerityId = Current.VerityId();
    // Base.ToInt before ToString keeps FileId in integer form whatever text the request carries.
    FileId = Base.ToInt(Request.Params["FileId"]).ToString();
    this.DataBind();
  }
}
