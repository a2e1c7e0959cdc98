/*
 * Returns child grades for AJAX tree expansion, limited by the caller's scope taken from the
 * sign-in ticket.
 */
using System;
using System.Collections.Generic;
using System.Data;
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
using Manage = TeldeRen.Db.Manage;

public partial class Main_User_AjaxGrades : System.Web.UI.Page
{
    protected Repeater rGrades;
    protected void Page_Load(object sender, EventArgs e)
    {
        Response.Cache.SetNoStore();
 
        Hash Ticket = Global.GetTicket(true);
        // A ticket with Popem 2 or less is limited to its own grade; higher values use scope 0.
        int Scope = (Ticket.GetInt("Popem") <= 2) ? Ticket.GetInt("GradeId") : 0;

        Hash SubRange = Manage.Grade.SubRange(Scope);

        // The scope's Basic string with "00" appended becomes the range argument, so the child
        // list depends on the caller's scope.
        rGrades.DataSource = Manage.Grade.List(Base.ToInt(Request.Params["ParentId"]), SubRange.GetString("Basic") + "00").ToDataTable("Grades");
        DataBind();
    }
}
