/*
 * Shows one user's details as an uncached AJAX fragment; the extra fields bound to rExtands are
 * fetched by the loaded record's UserId rather than the raw parameter.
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

public partial class Main_User_AjaxDetail : System.Web.UI.Page
{
    protected Repeater rExtands;
    public Hash TheUser;

    protected void Page_Load(object sender, EventArgs e)
    {
        Response.Cache.SetNoStore();

        TheUser = TeldeRen.Db.User.Detail(Base.ToInt(Request.Params["UserId"]));

        rExtands.DataSource = TeldeRen.Db.User.Extands(TheUser.GetInt("UserId")).ToDataTable("Extands");
        DataBind();
    }
}
