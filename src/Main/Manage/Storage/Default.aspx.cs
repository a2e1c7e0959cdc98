/*
 * Binds every storage record from Storage.All to the rStorages repeater on the management list
 * page.
 */
using System;
using System.Web;
using System.Web.UI;
using TeldeRen.Db.Manage;

public partial class Main_Manage_Storage_Default : System.Web.UI.Page
{
    protected System.Web.UI.WebControls.Repeater rStorages;
    protected Main_Master_hucManage hucManage;

    protected void Page_Load(object sender, EventArgs e)
    {
        rStorages.DataSource = Storage.All()
                                      .ToDataTable("Storage");

        this.DataBind();
    }
}
