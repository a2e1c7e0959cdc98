/*
 * Loads the current user's ticket and binds that user's extension-property inputs from
 * Personal.Inputs, together with a VerityId, for the uncached profile-edit page.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using SXCL;
using SXCL.Core;

public partial class Main_Personal_Base : System.Web.UI.Page
{
    protected Repeater rExtands;
    protected Main_Master_hucPersonal hucPersonal;
    public string VerityId;
    public Hash Ticket;

    protected void Page_Load(object sender, EventArgs e)
    {
        Response.Cache.SetNoStore();

        VerityId = Current.VerityId();

        Ticket = TeldeRen.Global.GetTicket();
        rExtands.DataSource = TeldeRen.Db.Personal.Inputs(Ticket.GetInt("UserId"))
                                                  .ToDataTable("Extands");

        this.DataBind();
    }

}
