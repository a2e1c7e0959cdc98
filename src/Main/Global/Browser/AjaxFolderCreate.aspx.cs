/*
 * Prepares the create-folder form: fills VerityId plus integer-form StorageId and FolderId for the
 * markup, then data-binds; no database call is made.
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

public partial class Main_Global_Browser_AjaxFolderCreate : System.Web.UI.Page
{
  public string VerityId;
  public string StorageId;
  public string FolderId;
  protected void Page_Load(object sender, EventArgs e)
  {
    Response.Cache.SetNoStore();
    VerityId = Current.VerityId();
    StorageId = Base.ToInt(Request.Params["StorageId"]).ToString();
    // FolderId is normalised through Base.ToInt like StorageId.
    FolderId = Base.ToInt(Request.Params["FolderId"]).ToString(); 
    this.DataBind();
  }
}
