/*
 * Serves the configuration editor: the markup gets the current settings as JSON from
 * Manage.Config.ToJSON, plus a fresh verification id for the form it submits.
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

public partial class Main_Manage_Config_Default : System.Web.UI.Page
{
    public string VerityId;
    public string ConfigJSON;

    protected void Page_Load(object sender, EventArgs e)
    {
        VerityId = Current.VerityId();

        ConfigJSON = Manage.Config.ToJSON();

        DataBind();
    }
}
