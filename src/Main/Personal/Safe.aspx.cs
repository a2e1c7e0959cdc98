/*
 * Issues a VerityId and binds it for the uncached account-security page.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

using SXCL;

public partial class Main_Personal_Safe : System.Web.UI.Page
{
    protected Main_Master_hucPersonal hucPersonal;

    public string VerityId;

    protected void Page_Load(object sender, EventArgs e)
    {

        Response.Cache.SetNoStore();

        VerityId = Current.VerityId();

        this.DataBind();
    }
}
