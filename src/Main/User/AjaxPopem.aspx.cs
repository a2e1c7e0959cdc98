/*
 * Reports the current ticket's Popem number as a string for an AJAX caller, with caching disabled;
 * GetTicket is passed true here, unlike the pages that pass false.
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

public partial class Main_User_AjaxPopem : System.Web.UI.Page
{
    public string Popem;

    protected void Page_Load(object sender, EventArgs e)
    {
        Response.Cache.SetNoStore();
 
        Hash Ticket = Global.GetTicket(true);

        Popem = Ticket.GetInt("Popem").ToString();
    } 
}
