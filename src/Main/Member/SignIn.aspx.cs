/*
 * Issues a VerityId for the sign-in form. When anonymous access is off, it shows a message that
 * login is required before browsing.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using SXCL;

public partial class Main_Member_SignIn : System.Web.UI.Page
{
    protected Literal lResult;
    public string VerityId;

    protected void Page_Load(object sender, EventArgs e)
    {
        Response.Cache.SetNoStore();
        VerityId = Current.VerityId();
        if (!TeldeRen.Global.Anonymous)
        {
            lResult.Text = "<label class=\"error\">系统禁止匿名访问，请先登录</label>";
        }

        this.DataBind();
    }
}
