/*
 * Shows the permission rows of one storage in an editable DataList. The optional index parameter
 * chooses which row is in edit mode, and SetChild is passed through to the markup.
 */
using System;
using System.Web;
using System.Web.UI;
using TeldeRen.Db.Resource;
using SXCL;
using SXCL.Core;

public partial class Main_Manage_Storage_Popem : System.Web.UI.Page
{
    protected System.Web.UI.WebControls.DataList rPopems;
    public string VerityId;
    public string SetChild;
    public Hash TheStorage;

    protected Main_Master_hucManage hucManage;

    protected void Page_Load(object sender, EventArgs e)
    {
        // A missing index gives -1, which leaves no DataList row in edit mode.
        int index = Base.ToInt(Request.Params["index"], -1);
        int StorageId = Base.ToInt(Request.Params["StorageId"]);

        VerityId = Current.VerityId();
        // SetChild defaults to 1 when the parameter is absent.
        SetChild = Base.ToInt(Request.Params["SetChild"], 1).ToString();
        this.TheStorage = TeldeRen.Db.Manage.Storage.Detail(StorageId);

        rPopems.DataSource = Popem.All(StorageId, 1).ToDataTable("Popem");
        // EditItemIndex is set after the data source and before DataBind, so the chosen row
        // renders with its edit template.
        rPopems.EditItemIndex = index;

        this.DataBind();
    }

}
