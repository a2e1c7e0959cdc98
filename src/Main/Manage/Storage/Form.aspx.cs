/*
 * Prepares the add or edit form for a storage record. It picks the heading by whether StorageId
 * was sent, loads the record, and sets Command to "Edit" when the loaded StorageId is above 0,
 * otherwise "Add".
 */
using System;
using System.Web;
using System.Web.UI;
using SXCL;

public partial class Main_Manage_Storage_Form : System.Web.UI.Page
{
    protected Main_Master_hucManage hucManage;

    public string Guide;
    public string VerityId;
    public SXCL.Core.Hash TheStorage;

    protected void Page_Load(object sender, EventArgs e)
    {

        Guide = Base.IsNull(Request.Params["StorageId"]) ? "添加新网络硬盘" : "修改网络硬盘信息";

        VerityId = Current.VerityId();
        TheStorage = TeldeRen.Db.Manage.Storage.Detail(Base.ToInt(Request.Params["StorageId"]));
        TheStorage["Command"] = TheStorage.GetInt("StorageId") > 0 ? "Edit" : "Add";

        this.DataBind();
    }
}
