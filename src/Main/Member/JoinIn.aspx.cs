/*
 * Issues a VerityId and binds the extension-property inputs from Member.ExtandInputs for the
 * uncached registration form.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using SXCL;

public partial class Main_Member_JoinIn : System.Web.UI.Page
{
    protected Repeater rExtands;
    public string VerityId;

    protected void Page_Load(object sender, EventArgs e)
    {
        Response.Cache.SetNoStore();

        VerityId = Current.VerityId();
        rExtands.DataSource = TeldeRen.Db.Member.ExtandInputs()
                                                .ToDataTable("Extands");

        this.DataBind();
    }
}
