/*
 * Prepares the add or edit form for a user extension property. The heading depends on whether an
 * ExtandId parameter was sent, and the record is loaded by that id. The hidden Command is set from
 * the loaded record, and a type dropdown is built from the ExtandType dictionary with the current
 * type preselected.
 */
using System;
using System.Web.UI.WebControls;
using System.Web.UI;
using SXCL;
using TeldeRen.Db.Manage;


public partial class Main_Manage_Extand_Form : System.Web.UI.Page
{
    protected Main_Master_hucManage hucManage;

    public string Guide;
    public string VerityId;
    public string TypeSelect;
    public SXCL.Core.Hash TheExtand;

    protected void Page_Load(object sender, EventArgs e)
    {

        Guide = Base.IsNull(Request.Params["ExtandId"]) ? "添加新用户扩展属性" : "修改用户扩展属性信息";

        VerityId = Current.VerityId();
        TheExtand = TeldeRen.Db.Manage.Extand.Detail(Base.ToInt(Request.Params["ExtandId"]));
        // Command is chosen from the loaded record's ExtandId, not from the request parameter. A
        // loaded id of 0 or less gives "Add".
        TheExtand["Command"] = TheExtand.GetInt("ExtandId") > 0 ? "Edit" : "Add";

        TypeSelect = Dictionary.Select("<select id=\"Type\" name=\"Type\" class=\"required\" title=\"用户扩展属性的输入类型必须选择\"><option value=\"\"> - 类型 - </option>", "ExtandType", TheExtand.GetInt("Type"));


        this.DataBind();
    }

}
