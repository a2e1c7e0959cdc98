/*
 * Lists one file's tags: Page_Load fills VerityId and FileId, binds rTags to the tags of that
 * file, then data-binds the page.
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

public partial class Main_Global_Browser_AjaxFileTags : System.Web.UI.Page
{
  protected Repeater rTags;
  public string VerityId;
  public string FileId;
  protected void Page_Load(object sender, EventArgs e)
  {
    Response.Cache.SetNoStore();
    VerityId = Current.VerityId();
    FileId = Base.ToInt(Request.Params["FileId"]).ToString();
    // The string form of FileId is passed, whereas the edit and preview pages call Tags with the
    // int.
    rTags.DataSource = Resource.File.Tags(FileId).ToDataTable("Tags");
    this.DataBind();
  }
}
