/*
 * Binds the owners Popem.Owners returns for the ParentId request value and the string "100000000"
 * into rOwners. Caching is disabled so every request is rebuilt.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using SXCL;
using TeldeRen.Db.Resource;

public partial class Main_Manage_Storage_AjaxOwner : System.Web.UI.Page
{
    protected Repeater rOwners;
    protected void Page_Load(object sender, EventArgs e)
    {
        Response.Cache.SetNoStore();

        rOwners.DataSource = Popem.Owners(Base.ToInt(Request.Params["ParentId"]), "100000000")
                                  .ToDataTable("Owner");
       
        this.DataBind();
    }

}
