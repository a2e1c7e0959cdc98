/*
 * Loads the extension whose id comes from the ExtensionId request parameter, turns off response
 * storage, issues a fresh VerityId token and binds both into the upload markup.
 */
using System;
using System.Data.SqlClient;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using TeldeRen.Db.Manage;

public partial class Main_Manage_Extension_Upload : System.Web.UI.Page
{
	public string VerityId;
	public SXCL.Core.Hash Extension;

	protected void Page_Load(object sender, System.EventArgs e)
	{	
		Response.Cache.SetNoStore();

		VerityId = SXCL.Current.VerityId ();
		Extension = TeldeRen.Db.Manage.Extension.Detail(SXCL.Base.ToInt(Request.Params["ExtensionId"]));

		DataBind ();
	}
}
