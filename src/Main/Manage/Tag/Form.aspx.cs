/*
 * Prepares the add or edit tag form: fills VerityId, loads the tag for the TagId request value,
 * sets Command and rewrites Synonym into a comma list for the markup.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using SXCL;
using SXCL.Core;
using TeldeRen;
using TeldeRen.Db.Manage;

public partial class Main_Manage_Tag_Form : System.Web.UI.Page
{
  public string VerityId;
  public Hash TheTag;
  protected void Page_Load(object sender, EventArgs e)
  {
    Response.Cache.SetNoStore();
    VerityId = Current.VerityId();
    TheTag = Tag.Detail(Base.ToInt(Request.Params["TagId"]));
    // A TagId above zero means the tag exists, so the form edits it; otherwise it adds a new one.
    TheTag["Command"] = TheTag.GetInt("TagId") > 0 ? "Edit" : "Add";
    // Synonyms stored as "(a)(b)(c)" become "(a,b,c)", then "a,b,c" once the brackets are
    // stripped, and the split and join keep that comma list.
    TheTag["Synonym"] = String.Join(",", TheTag.GetString("Synonym").Replace(")(", ",").Replace("(", "").Replace(")", "").Split(Convert.ToChar(",")));
    this.DataBind();
  }
}
