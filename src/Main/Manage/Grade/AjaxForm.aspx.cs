/*
 * Renders the add/edit dialog for the grade named by GradeId, uncached for AJAX loading, with a
 * verification id for its post.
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
using Manage = TeldeRen.Db.Manage;

public partial class Main_Manage_Grade_AjaxForm : System.Web.UI.Page
{
    public string VerityId;
    public Hash TheGrade;

    protected void Page_Load(object sender, EventArgs e)
    {
        Response.Cache.SetNoStore();

        VerityId = Current.VerityId();

        TheGrade = Manage.Grade.Detail(Base.ToInt(Request.Params["GradeId"]));
        TheGrade["Command"] = (TheGrade.GetInt("GradeId") > 0) ? "Edit" : "Add";
        // ParentId always comes from the request rather than the stored record.
        TheGrade["ParentId"] = Request.Params["ParentId"];
        // For a new grade the name is blanked so the form opens empty whatever Detail returned.
        TheGrade["Name"] = (TheGrade.GetInt("GradeId") > 0) ? TheGrade["Name"] : "";

        DataBind();
    }
}
