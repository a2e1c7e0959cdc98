/*
 * Exposes the machine id from Serial.MachineId only to a signed-in ticket whose Popem value
 * exceeds 2; any other caller gets an empty string, and no-store keeps the response out of caches.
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
using SXCL.Security;

using TeldeRen;
using TeldeRen.Db;

public partial class Main_Manage_Config_MachineId : System.Web.UI.Page
{
    public string MachineId;

    protected void Page_Load(object sender, EventArgs e)
    {
        Response.Cache.SetNoStore();

        Hash Ticket = Global.GetTicket(false);

        MachineId = String.Empty;

        if (Ticket.GetInt("UserId") > 0)
        {
            // Both checks must pass; for example, Popem 2 leaves MachineId empty.
            if (Ticket.GetInt("Popem") > 2)
            { 
                MachineId = Serial.MachineId();
            }
        }
        DataBind();
    }
}
