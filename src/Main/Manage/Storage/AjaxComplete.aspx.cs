/*
 * Binds the owners Popem.Owners returns for the keyword request value, called with 10, into
 * rOwners. Caching is disabled so every request queries again.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using TeldeRen.Db.Resource;
using SXCL;

public partial class Main_Manage_Storage_AjaxComplete : System.Web.UI.Page
{
    protected Repeater rOwners;
    protected void Page_Load(object sender, EventArgs e)
    {
        Response.Cache.SetNoStore();

        rOwners.DataSource = Popem.Owners(Request.Params["keyword"], 10)
                                  .ToDataTable("Owner");

        this.DataBind();
    }

}
