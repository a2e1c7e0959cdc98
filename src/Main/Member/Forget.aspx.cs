/*
 * Issues a VerityId for the password-recovery form and binds it with caching disabled.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using SXCL;

public partial class Main_Member_Forget : System.Web.UI.Page
{
    public string VerityId;

    protected void Page_Load(object sender, EventArgs e)
    {
        Response.Cache.SetNoStore();

        VerityId = Current.VerityId();
        this.DataBind();
    }
}
