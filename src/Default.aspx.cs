/*
 * Builds the main resource browser page from request parameters, a list-order cookie and the
 * session clipboard. Blocked IPs are redirected before any of that work is done. When a node is
 * requested, the page checks the caller's rights on it and either records its path or sets an
 * access-denied result on Global.Result. It then loads the storage tree and the first page of list
 * items into two repeaters, and fills the public strings the markup reads when DataBind runs.
 */
using System;
using System.Data.SqlClient;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using TeldeRen.Db.Resource;

public partial class _Default : System.Web.UI.Page
{
	protected Repeater rTreeNodes;
	protected Repeater rListItems;

	public bool Anonymous;
	public bool Treat;

	public string PageNext;

	public string ClipNodeId;
	public string ClipCount;
	public string ClipMode;

	public string RootNode;
	public string RootNodeChilds;

	public string NodePath;

	public string ListViewMode;
	public string ListViewCount;

	protected void Page_Load(object sender, System.EventArgs e)
	{	
		SXCL.Core.Hash ticket = TeldeRen.Global.GetTicket ();
		// Response.Redirect followed by return stops Page_Load here, so nothing below runs for a
		// flagged address.
		if (TeldeRen.Db.Manage.Arrest.IsWarningIP(SXCL.Current.UserAddress)) 
		{ 
			Response.Redirect(SXCL.Current.Virtual + "Main/Global/Errors/Disabled_IP.htm"); return;
		}

		int Mode = SXCL.Base.ToInt(Request.Params["Mode"]);
		int CatalogType = SXCL.Base.ToInt(Request.Params["Type"]);
		int NodeId = SXCL.Base.ToInt(Request.Params["ResourceId"]);
		int NodeType = SXCL.Base.ToInt(Request.Params["ResourceType"]);
		// RequiredId stays 0 when no ResourceId is given, and the branch below rewrites it for a
		// requested node.
		int RequiredId = NodeId;
		string Keyword = SXCL.Base.ToString(Request.Params["Keyword"]);
		string Tags = SXCL.Base.ToString(Request.Params["Tags"]);
		// The list order falls back to "First Desc" when the LISTVIEWORDER cookie is empty.
		string OrderBy = SXCL.Base.ToString(Server.UrlDecode(SXCL.Current.Cookie("LISTVIEWORDER")), "First Desc");
		// The clipboard is read as three '#'-separated parts: mode, node id, and a comma list of
		// ids. For example, "1#5#7,8,9" gives ClipMode "1", ClipNodeId "5" and ClipCount "3".
		string[] Clipboard = SXCL.Base.ToString(SXCL.Current.Session(TeldeRen.Global.BROWSERCLIPBOARD)).Split(Convert.ToChar("#"));

		Anonymous = TeldeRen.Global.Anonymous;

		if (NodeId > 0) 
		{
			int StorageId = 0;
			int ParentId = 0;

			// Type 1 treats the node itself as the storage, and type 2 looks up the folder's
			// storage and uses the folder as parent. Any other type leaves both ids at 0.
			if (NodeType == 1) { StorageId = NodeId; ParentId = 0; }
			if (NodeType == 2) { StorageId = TeldeRen.Db.Resource.Folder.Detail(NodeId).GetInt("StorageId"); ParentId = NodeId; }

			if (TeldeRen.Db.Resource.Popem.Exists(NodeId, NodeType, ticket.GetInt("UserId"), ticket.GetInt("GradeId"), ticket.GetInt("Popem")))
			{
				NodePath = TeldeRen.Db.Resource.Resource.NodePath(StorageId, ParentId);
				RequiredId = StorageId; // TreeNodes(0,0,required) lists storages: required is the storage id
			}
			else 
			{
				// On denial the tree is loaded with no required node, so nothing is expanded
				// toward the refused path.
				RequiredId = 0;
				TeldeRen.Global.Result = new SXCL.Core.Result (1, "您没有对路径[" + TeldeRen.Db.Resource.Resource.NodePath(StorageId, ParentId, "{2}") + "]的访问权限");
			}
		}

		SXCL.Core.Table trees = TeldeRen.Db.Resource.Resource.TreeNodes (0, 0, RequiredId, "Name Asc, ResourceId Asc");
		// Only page 1 with 30 items is loaded here. Further pages are requested through the
		// PageNext marker, which carries dataOfPageId 2.
		SXCL.Core.Table items = TeldeRen.Db.Resource.Resource.ListItems (0, 0, Mode, CatalogType, Keyword, Tags, 1, 30, OrderBy);

		ListViewMode = SXCL.Base.ToInt(SXCL.Current.Cookie("LISTVIEWMODE"), 1).ToString();
		ListViewCount = items.ItemCount.ToString ();
		ClipMode = Clipboard.Length == 3 ? Clipboard[0] : "0";
		ClipCount = Clipboard.Length == 3 ? Clipboard[2].Split(Convert.ToChar(",")).Length.ToString() : "0";
		ClipNodeId = Clipboard.Length == 3 ? Clipboard[1] : "";

		// The root shows a minus icon when it has children and a spacer icon when the tree is
		// empty.
		RootNode = trees.Count > 0 ? "<img src=\"themes/icons/icon_tree_minus.gif\" class=\"ui-tree-node-expand\" />" : "<img src=\"themes/icons/icon_tree_space.gif\" class=\"ui-tree-node-expand\" />";
		RootNodeChilds = trees.Count.ToString();
		PageNext = items.PageCount > 1 ? ("<li class=\"loading\" dataOfPageId=\"2\">正在读取数据，请等待...</li>") : "";
		
		rTreeNodes.DataSource = trees.ToDataTable("TreeNodes");
		rListItems.DataSource = items.ToDataTable ("ListItems");

		// DataBind runs last because the markup reads the public fields set above.
		DataBind ();
	}
}
