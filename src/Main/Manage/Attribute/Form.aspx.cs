/*
 * Prepares the add-or-edit form for a file extension attribute. It loads the attribute named by
 * the AttributeId parameter and marks the form command. It renders the type drop-down with the
 * stored type preselected. It also issues a verification id for the form post.
 */
using System;
using System.Collections.Generic;
using System.Data;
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

public partial class Main_Manage_Attribute_Form : System.Web.UI.Page
{
    public string Guide;
    public string VerityId;
    public string TypeSelect;
    public Hash TheAttribute;

    protected void Page_Load(object sender, EventArgs e)
    {
        Guide = Base.IsNull(Request.Params["AttributeId"]) ? "添加新文件扩展属性" : "修改文件扩展属性信息";

        VerityId = Current.VerityId();

        TheAttribute = TeldeRen.Db.Manage.Attribute.Detail(Base.ToInt(Request.Params["AttributeId"]));
        // A detail whose AttributeId is above 0 is an existing record, so the form posts Edit;
        // otherwise it posts Add.
        TheAttribute["Command"] = (TheAttribute.GetInt("AttributeId") > 0) ? "Edit" : "Add";
        TypeSelect = TeldeRen.Db.Manage.Dictionary.Select("<select id=\"Type\" name=\"Type\" class=\"required\" title=\"文件扩展属性的输入类型必须选择\"><option value=\"\"> - 类型 - </option>", "AttributeType", TheAttribute.GetInt("Type"));

        DataBind();
    }
}
