/*
 * Lists the top-level grades by calling Manage.Grade.List with parent 0 and the fixed "1000000"
 * argument, then binds the rows to rGrades.
 */
using System;
using System.Collections.Generic;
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

public partial class Main_Manage_Grade_Default : System.Web.UI.Page
{
    protected Repeater rGrades;
    protected void Page_Load(object sender, EventArgs e)
    {
        rGrades.DataSource = Manage.Grade.List(0,"1000000").ToDataTable("Grade");
        DataBind();
    }
}
