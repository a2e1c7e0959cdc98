/*
 * Prepares the extension form: it tells caches not to store the response, then issues a VerityId
 * token and binds it into the markup.
 */
using System;
using System.Data.SqlClient;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using TeldeRen.Db.Manage;

public partial class Main_Manage_Extension_Form : System.Web.UI.Page
{
	public string VerityId;

	protected void Page_Load(object sender, System.EventArgs e)
	{	
		Response.Cache.SetNoStore();

		VerityId = SXCL.Current.VerityId ();

		DataBind ();
	}
}
