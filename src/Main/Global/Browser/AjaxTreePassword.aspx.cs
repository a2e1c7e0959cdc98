/*
 * Prepares the tree password form: fills VerityId plus integer-form ResourceId and ResourceType
 * for the markup, then data-binds; no database call is made.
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

public partial class Main_Global_Browser_AjaxTreePassword : System.Web.UI.Page
{
  public string VerityId;
  public string ResourceId;
  public string ResourceType;
  protected void Page_Load(object sender, EventArgs e)
  {
    Response.Cache.SetNoStore();
    VerityId = Current.VerityId();
    ResourceId = Base.ToInt(Request.Params["ResourceId"]).ToString();
    // ResourceType is normalised through Base.ToInt like ResourceId.
    ResourceType = Base.ToInt(Request.Params["ResourceType"]).ToString();
    this.DataBind();
  }
}
