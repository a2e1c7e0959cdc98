/*
 * Guards management pages. The control binds its navigation only for a ticket with a positive
 * UserId, an allowed sign-in location and a Popem above 2. Each failure sets a message on
 * Global.Result and redirects to Default.aspx with GetReturnUrl.
 */
using System;
using System.Data.SqlClient;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

public partial class Main_Master_hucManage : System.Web.UI.UserControl
{
	public SXCL.Core.Hash Navigate = new SXCL.Core.Hash ();
	public string Virtual;

	protected void Page_Load(object sender, System.EventArgs e)
	{	
 		SXCL.Core.Hash ticket = TeldeRen.Global.GetTicket (false);

		if (ticket.GetInt ("UserId") > 0) 
		{
			// The same-IP check runs only when neither IPSignIn nor AnySignIn is set. Failing it
			// signs the user out with the signed-in-elsewhere message.
			if (TeldeRen.Global.IPSignIn || TeldeRen.Global.AnySignIn || TeldeRen.Db.Member.SameIP(ticket.GetInt("UserId"), SXCL.Current.UserAddress)) 
			{	

				if (ticket.GetInt("Popem") > 2) 
				{
					Virtual = SXCL.Current.Virtual;
					DataBind ();
				}
				else 
				{
					// The message is stored before Response.Redirect, because the redirect ends
					// the response and nothing after it runs.
					TeldeRen.Global.Result = new SXCL.Core.Result (1, "您不具备系统配置操作权限");
					Response.Redirect (SXCL.Current.Virtual + "Default.aspx?ReturnUrl=" + TeldeRen.Global.GetReturnUrl ());
				}
			}
			else
			{
				TeldeRen.Db.Member.SignOut();
				TeldeRen.Global.Result = new SXCL.Core.Result (1, "您的帐号在别处登录了");
				Response.Redirect (SXCL.Current.Virtual + "Default.aspx?ReturnUrl=" + TeldeRen.Global.GetReturnUrl ());
			}
		}
		else 
		{
			TeldeRen.Db.Member.SignOut();
			TeldeRen.Global.Result = new SXCL.Core.Result (1, "尚未登录或登录已过期，请重新登录");
			Response.Redirect (SXCL.Current.Virtual + "Default.aspx?ReturnUrl=" + TeldeRen.Global.GetReturnUrl ());
		}
	}

	/// <summary>
	/// Write-only: assigning a value stores the text selected under that key in Navigate.
	/// </summary>
	public string Selected { set { Navigate[value.ToString()] = "selected"; } }
}
