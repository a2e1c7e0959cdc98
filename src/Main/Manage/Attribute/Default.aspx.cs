/*
 * Binds all attributes returned by Manage.Attribute.All, as a table named "Attribute", to the
 * rAttributes repeater.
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

public partial class Main_Manage_Attribute_Default : System.Web.UI.Page
{
    protected Repeater rAttributes;
    protected void Page_Load(object sender, EventArgs e)
    {
        rAttributes.DataSource = TeldeRen.Db.Manage.Attribute.All().ToDataTable("Attribute");
        DataBind();
    }
}
