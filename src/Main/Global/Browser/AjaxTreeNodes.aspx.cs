/*
 * Returns the child nodes of a tree: binds rTreeNodes to the nodes for the StorageId, FolderId and
 * RequiredId request values, sorted by name then resource id.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using SXCL;
using TeldeRen;
using TeldeRen.Db;
using Resource = TeldeRen.Db.Resource;

public partial class Main_Global_Browser_AjaxTreeNodes : System.Web.UI.Page
{
  protected Repeater rTreeNodes;
  protected void Page_Load(object sender, EventArgs e)
  {
    Response.Cache.SetNoStore();
    int sid = Base.ToInt(Request.Params["StorageId"]);
    int fid = Base.ToInt(Request.Params["FolderId"]);
    int rid = Base.ToInt(Request.Params["RequiredId"]);
    // The second sort key, ResourceId, keeps the order stable when two nodes share a name.
    rTreeNodes.DataSource = Resource.Resource.TreeNodes(sid, fid, rid, "Name Asc, ResourceId Asc").ToDataTable("TreeNodes");
    this.DataBind();
  }
}
