/*
 * Guards pages that host this control: Page_Load checks the sign-in ticket and either exposes the
 * virtual path and data-binds, or signs the user out, sets a failure message in Global.Result and
 * redirects to the sign-in page with a return URL. The Selected setter records navigation marks in
 * Navigate.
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

public partial class Main_Master_hucPersonal : System.Web.UI.UserControl
{
  public string Virtual;
  public Hash Navigate = new Hash();
  protected void Page_Load(object sender, EventArgs e)
  {
    Hash ticket = Global.GetTicket(false);
    if (ticket.GetInt("UserId") > 0)
    {
      // The session is accepted when either global sign-in flag is set or the user's recorded
      // address matches the current one.
      if (Global.IPSignIn || Global.AnySignIn || Member.SameIP(ticket.GetInt("UserId"), Current.UserAddress))
      {
        Virtual = Current.Virtual;
        this.DataBind();
      }
      else
      {
        // Sign-out happens before the redirect so the ticket is cleared whichever branch rejects
        // the request.
        Member.SignOut();
        Global.Result = new Result(Result.FAIL, "您的帐号在别处登录了");
        Response.Redirect(Current.Virtual + "Default.aspx?ReturnUrl=" + Global.GetReturnUrl());
      }
    }
    else
    {
      Member.SignOut();
      Global.Result = new Result(Result.FAIL, "尚未登录或登录已过期，请重新登录");
      Response.Redirect(Current.Virtual + "Default.aspx?ReturnUrl=" + Global.GetReturnUrl());
    }
  }
  /// <summary>
  /// Setting Selected stores "selected" under that key in Navigate; the property has no getter.
  /// </summary>
  public string Selected { set { Navigate[value.ToString()] = "selected"; } }
}
