/*
 * Builds the avatar URL from the virtual root and the ticket's Header, or the nobody icon when
 * none is set. It binds that URL with a VerityId on an uncached page.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using SXCL;
using SXCL.Core;

public partial class Main_Personal_Header : System.Web.UI.Page
{
    public string VerityId;
    public string HeaderUrl;


    protected void Page_Load(object sender, EventArgs e)
    {

        Response.Cache.SetNoStore();

        Hash Ticket =TeldeRen.Global.GetTicket();

        VerityId = Current.VerityId();
        HeaderUrl = Current.Virtual + Ticket.GetString("Header", "Themes/Icons/icon_nobody_x.gif");

        this.DataBind();
    }


}
