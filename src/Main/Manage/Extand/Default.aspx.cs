/*
 * Binds every extension-property record from Extand.All to the rExtands repeater on the management
 * list page.
 */
using System;
using System.Web;
using System.Web.UI;
using TeldeRen.Db.Manage;

public partial class Main_Manage_Extand_Default : System.Web.UI.Page
{
    protected System.Web.UI.WebControls.Repeater rExtands;
    protected Main_Master_hucManage hucManage;

    protected void Page_Load(object sender, EventArgs e)
    {
        rExtands.DataSource = Extand.All().ToDataTable("Extand");
        this.DataBind();
    }

}
