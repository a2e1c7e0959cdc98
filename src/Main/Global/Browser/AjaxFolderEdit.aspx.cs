/*
 * Prepares the folder edit form: fills VerityId and an integer-form FolderId, loads that folder's
 * detail into TheFolder, then data-binds.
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
using TeldeRen;
using TeldeRen.Db;
using Resource = TeldeRen.Db.Resource;

public partial class Main_Global_Browser_AjaxFolderEdit : System.Web.UI.Page
{
  public string VerityId;
  public string FolderId;
  public Hash TheFolder;
  protected void Page_Load(object sender, EventArgs e)
  {
    Response.Cache.SetNoStore();
    VerityId = Current.VerityId();
    FolderId = Base.ToInt(Request.Params["FolderId"]).ToString();
    // Detail receives the id parsed back from the normalised string, so it gets the same value the
    // markup shows.
    TheFolder = Resource.Folder.Detail(Base.ToInt(FolderId));
    this.DataBind();
  }
}
