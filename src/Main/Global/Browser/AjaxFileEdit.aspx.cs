/*
 * Loads one file for editing: Page_Load reads FileId, fetches the file's detail into TheFile, adds
 * its tags to that Hash, binds rAttributes to the attribute inputs for the file, then data-binds
 * the page.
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

public partial class Main_Global_Browser_AjaxFileEdit : System.Web.UI.Page
{
  protected Repeater rAttributes;
  public string VerityId;
  public string FileId;
  public Hash TheFile;
  protected void Page_Load(object sender, EventArgs e)
  {
    Response.Cache.SetNoStore();
    VerityId = Current.VerityId();
    // Round-tripping through Base.ToInt means the later Base.ToInt(this.FileId) calls parse a
    // string already in integer form.
    this.FileId = Base.ToInt(Request.Params["FileId"]).ToString();
    this.TheFile = Resource.File.Detail(Base.ToInt(this.FileId));
    // Tags go into the Hash returned by Detail, so Detail must run first.
    this.TheFile["Tags"] = Resource.File.Tags(Base.ToInt(this.FileId));
    // Unlike the upload and attribute pages, this overload takes the file id, so the inputs are
    // fetched for this file.
    rAttributes.DataSource = Resource.File.AttributeInputs(Base.ToInt(this.FileId)).ToDataTable("Attributes");
    this.DataBind();
  }
}
