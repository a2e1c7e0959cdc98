/*
 * Renders a folder's entry list for editing: Page_Load reads the edit index and folder id, turns
 * Global.Result into a status div, loads the folder detail, binds rPopems to the folder's entries
 * and sets which row is in edit mode before binding.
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

public partial class Main_Global_Browser_AjaxFolderPopem : System.Web.UI.Page
{
  protected DataList rPopems;
  public string VerityId;
  public string Result;
  public string SetChild;
  public Hash TheFolder;
  protected void Page_Load(object sender, EventArgs e)
  {
    Response.Cache.SetNoStore();
    // Index defaults to -1, which on a DataList leaves no row in edit mode.
    int index = Base.ToInt(Request.Params["index"], -1);
    int folderId = Base.ToInt(Request.Params["FolderId"]);
    Result result = Global.Result;
    VerityId = Current.VerityId();
    // When Global.Result carries code -11111 nothing is shown; otherwise the message is wrapped in
    // a div with class "success" for code 0 and "failed" for any other code.
    this.Result = result.Code == -11111 ? "" : "<div class=\"" + (result.Code == 0 ? "success" : "failed") + "\">" + result.Message + "</div>";
    // SetChild defaults to 1 when the request lacks it.
    this.SetChild = Base.ToInt(Request.Params["SetChild"], 1).ToString();
    this.TheFolder = Resource.Folder.Detail(folderId);
    this.rPopems.DataSource = Resource.Popem.All(folderId, 2).ToDataTable("Popem");
    // EditItemIndex is set before DataBind so the chosen row renders with its edit template.
    this.rPopems.EditItemIndex = index;
    this.DataBind();
  }
}
