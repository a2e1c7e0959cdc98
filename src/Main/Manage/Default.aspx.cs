/*
 * Gathers data for the management home page: the weekly upload table, the system name, the parsed
 * serial details and global statistics, all held in public fields that DataBind reads.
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
using Table = SXCL.Core.Table;
using SXCL.Security;

using TeldeRen;
using TeldeRen.Db;
using Manage = TeldeRen.Db.Manage;

public partial class Main_Manage_Default : System.Web.UI.Page
{
    public string SystemName;
    public Hash Serial;
    public Hash GlobalStat;
    public Table UploadWeek;

    protected void Page_Load(object sender, EventArgs e)
    {
        UploadWeek = Manage.Config.UploadWeek();

        SystemName = Global.Name;
        // The full SXCL.Security.Serial name is required because inside this class the simple name
        // Serial refers to the Hash field.
        Serial = SXCL.Security.Serial.SerialId(Global.SerialId);
        GlobalStat = Manage.Config.Stats();

        DataBind();
    }
}
