/*
 * Builds the personal home page. It loads the current user's details, adds a DefaultPath link to
 * the user's root folder and a computed Age, and binds the first 10 log entries for the user.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using SXCL;
using SXCL.Core;
using TeldeRen.Db.Resource;
using TeldeRen.Db.Manage;
using TeldeRen.Db;


public partial class Main_Personal_Default : System.Web.UI.Page
{
    protected Repeater rLogs;
    public string VerityId;
    public string HeaderUrl;

    public Hash TheUser;

    protected Main_Master_hucPersonal hucPersonal;


    protected void Page_Load(object sender, EventArgs e)
    {

        Response.Cache.SetNoStore();


        Hash RootFolder = Folder.Detail();

        VerityId = Current.VerityId();
        TheUser = TeldeRen.Db.User.Detail(TeldeRen.Global.GetTicket().GetInt("UserId"));

        // DefaultPath links to the browser page with the root folder as a type-2 resource, and
        // shows the folder's path as the link text.
        this.TheUser["DefaultPath"] = "<a href=\"../../Default.aspx?ResourceId=" + RootFolder.GetInt("FolderId")
                                   + "&ResourceType=2\" target=\"_blank\">" + Resource.NodePath(RootFolder.GetInt("StorageId"), RootFolder.GetInt("FolderId"), "{2}") + "</a>";

        // Age is the difference of calendar years only. For example, a Birthday in December 1990
        // gives 30 in January 2020. A null Birthday shows the unknown label instead.
        this.TheUser["Age"] = this.TheUser.IsNull("Birthday") ? "未知" : (DateTime.Now.Year - this.TheUser.GetDateTime("Birthday").Year).ToString();

        // The end date is tomorrow, so entries from today fall inside the range. The call requests
        // page 1 with 10 rows, and zeros and an empty start date stand for no action, type or
        // start filter.
        rLogs.DataSource = TeldeRen.Db.Resource.Log.List(this.TheUser.GetInt("UserId"), this.TheUser.GetInt("UserId")
                                                         , 0, 0, "", DateTime.Now.AddDays(1).ToString("yyyy-MM-dd"), 1, 10
                                                    ).ToDataTable("Log");

        this.DataBind();
    }
}
