/*
 * Loads the storage record named by the StorageId parameter and a fresh VerityId, then binds them
 * for the physical-settings page.
 */
using System;
using System.Web;
using System.Web.UI;
using SXCL;

public partial class Main_Manage_Storage_Physical : System.Web.UI.Page
{
    protected Main_Master_hucManage hucManage;

    public string VerityId;
    public SXCL.Core.Hash TheStorage;


    protected void Page_Load(object sender, EventArgs e)
    {
        VerityId = Current.VerityId();
        TheStorage = TeldeRen.Db.Manage.Storage.Detail(Base.ToInt(Request.Params["StorageId"]));

        this.DataBind();
    }

}
