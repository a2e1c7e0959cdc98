/*
 * Binds the rows from Extension.All, converted to a DataTable named Extension, to the rExtensions
 * repeater. Unlike the sibling pages, it issues no VerityId token.
 */
using System;
using System.Data.SqlClient;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using TeldeRen.Db.Manage;

public partial class Main_Manage_Extension_Default : System.Web.UI.Page
{
	protected Main_Master_hucManage hucManage;
	protected Repeater rExtensions;

	protected void Page_Load(object sender, System.EventArgs e)
	{	
		rExtensions.DataSource = Extension.All().ToDataTable ("Extension");

		DataBind ();
	}
}
