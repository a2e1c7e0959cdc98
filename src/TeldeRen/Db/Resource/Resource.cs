/*
 * Builds the browser's resource views over three levels, storages (TR_STORAGE, type 1), folders
 * (TR_FOLDER, type 2) and files (TR_FILE, type 3), and handles small browser actions on them.
 * TreeNodes and ListItems read the caller's ticket and turn it into a permission level. They then
 * build SQL in which visibility and rights come from ownership, Share, the grade ranges from
 * Grade.SubRange and Grade.UpRange, and matching TR_POPEM rows, and they rewrite the returned rows
 * into display fields. Access passwords link several methods through one session Hash under
 * Global.BROWSERPASSWORDSESSION: AddPassword writes keys built by SubPath, AllPassword reads the
 * Hash, and HasPassword tests a row's path against it. Paths are strings such as "1>" for a
 * storage root and "1>101/" for a parent chain, and NodePath turns a folder's parent chain into an
 * id list or display text.
 */
using System;
using System.Web;

namespace TeldeRen.Db.Resource {
	/// <summary>
	/// Static helpers with no fields of their own. Per-user state lives only in the session
	/// (unlocked passwords and clipboard) and in the ticket returned by Global.GetTicket.
	/// </summary>
	public class Resource {
		// 判断资源是否有密码保护
		public static bool HasPassword(int id, int type, string path, string password, SXCL.Core.Hash allPassword) {
			// Returns true only when an unlocked key covers this node and the password stored
			// under that key equals the node's current password. A key covers the node if it
			// equals the node's own sub-path or is a prefix of the node's Path, which happens when
			// an ancestor was unlocked. With no session Hash, nothing counts as unlocked.
			if (allPassword == null) { return false; }
			// Own sub-path, in the same shape AddPassword stores through SubPath: storage 1 gives
			// "1>", and folder 205 with Path "1>101/" gives "1>101/205/".
			string subPath = type == 1 ? id + ">" : path + id + "/";
			foreach (string key in allPassword.Keys) {
				// Ancestor case: unlocking folder 101 in storage 1 stores "1>101/", and a file
				// whose Path is "1>101/205/" starts with that key. The password must also match,
				// so an ancestor unlock covers only descendants with the same password. Storage
				// rows arrive with an empty Path, so for them only the exact key can match.
				if (key == subPath || path.StartsWith(key)) {
					// If several keys cover the node, one match is enough; the loop keeps going
					// past keys whose stored password differs.
					if (password == allPassword.GetString(key)) { return true; }
				}
			}
			return false;
		}


		// 获得节点的父级路径
		public static string UpPath(int id, int type) {
			// Returns the stored Path column, which holds the parent chain without the node's own
			// id. Any type other than 1 or 2 is read from TR_FILE.
			using (SXCL.Data.SqlProvider client = new SXCL.Data.SqlProvider(Global.ConnectionString)) {
				switch (type) {
					// Storages sit at the root, so their parent path is empty; the connection has
					// already been opened even on this branch.
					case 1: return "";
					case 2: // Path: 1>
						return SXCL.Base.ToString(client.DoScalar("TR_FOLDER", "Path", true, "FolderId=" + id));
					default: // Path: 1>101/
						return SXCL.Base.ToString(client.DoScalar("TR_FILE", "Path", true, "FileId=" + id));
				}
			}
		}


		// 获得节点的子级路径
		public static string SubPath(int id, int type) {
			// Extends the stored parent path with the node's own id, giving the prefix that every
			// descendant's Path starts with. Storage 1 gives "1>", folder 101 with Path "1>" gives
			// "1>101/", and file 55 with Path "1>101/" gives "1>101/55/". AddPassword uses this
			// value as the session key.
			using (SXCL.Data.SqlProvider client = new SXCL.Data.SqlProvider(Global.ConnectionString)) {
				switch (type) {
					case 1: return id + ">";
					case 2: // Path: 1>
						return SXCL.Base.ToString(client.DoScalar("TR_FOLDER", "Path", true, "FolderId=" + id)) + id + "/";
					default: // Path: 1>101/
						return SXCL.Base.ToString(client.DoScalar("TR_FILE", "Path", true, "FileId=" + id)) + id + "/";
				}
			}
		}


		// 获得节点路径的ID(0_1,1_2,2_2,...)
		public static string NodePath(int storageId, int folderId) {
			// Produces comma-joined "id_type" pairs from the storage down to folderId, with _1 for
			// the storage and _2 for folders. A storageId that is not positive gives an empty
			// string, and a folderId that is not positive gives just "storageId_1".
			if (storageId <= 0) { return string.Empty; }

			// 递归取当前Folder的各父级Id
			if (folderId <= 0) { return storageId + "_1"; }
			string nodePath = folderId + "_2";
			SXCL.Core.Hash folder = Folder.Detail(folderId);
			// Walks up ParentId until it reaches a folder whose ParentId is not positive,
			// prepending each parent. Example: folder 205 under folder 101, which sits at the
			// storage root, starts as "205_2" and becomes "101_2,205_2"; folder 101 has ParentId
			// 0, so the loop stops there.
			while (folder.GetInt("ParentId") > 0) {
				nodePath = folder.GetInt("ParentId") + "_2," + nodePath;
				folder = Folder.Detail(folder.GetInt("ParentId"));
			}
			// The storage id comes from the topmost folder's StorageId, not from the storageId
			// argument, giving "1_1,101_2,205_2" in the example.
			nodePath = folder.GetInt("StorageId") + "_1," + nodePath;
			return nodePath;
		}


		// 获得节点路径(0,1,2...)
		public static string NodePath(int storageId, int folderId, string template) {
			// Performs the same upward walk but renders each level through template, with
			// {0}=StorageId, {1}=FolderId (0 for the storage) and {2}=Name followed by ">" for the
			// storage or "/" for a folder. With the template "{2}", as Short uses it, storage
			// "Disk" holding folders "A" then "B" gives "Disk>A/B/".
			if (storageId <= 0) { return string.Empty; }

			// 递归取当前Folder的各父级Id
			SXCL.Core.Hash storage;
			if (folderId <= 0) {
				storage = TeldeRen.Db.Manage.Storage.Detail(storageId);
				// Without a folder, only the storage part is returned, with FolderId 0, for
				// example "Disk>" for the template "{2}".
				return string.Format(template, storage.GetInt("StorageId"), 0, storage.GetString("Name")+">");
			}
			SXCL.Core.Hash folder = Folder.Detail(folderId);
			string nodePath = string.Format(template, folder.GetInt("StorageId"), folder.GetInt("FolderId"), folder.GetString("Name")+"/");
			// Each parent is loaded and then formatted and prepended, so the text reads from the
			// root down; the starting folder was formatted before the loop.
			while (folder.GetInt("ParentId") > 0) {
				folder = Folder.Detail(folder.GetInt("ParentId"));
				nodePath = string.Format(template, folder.GetInt("StorageId"), folder.GetInt("FolderId"), folder.GetString("Name") + "/") + nodePath;
			}
			// Unlike the id variant, this version loads the storage part from the storageId
			// argument.
			storage = TeldeRen.Db.Manage.Storage.Detail(storageId);
			nodePath = string.Format(template, storage.GetInt("StorageId"), 0, storage.GetString("Name") + ">") + nodePath;
			return nodePath;
		}





		// 获取访问过且有访问密码的资源
		public static SXCL.Core.Hash AllPassword() {
			// Returns null when nothing is stored or when the session value's runtime type name is
			// not "Hash", so HasPassword and other callers must accept null. The Hash maps SubPath
			// keys to the password the user entered.
			object hash = SXCL.Current.Session(Global.BROWSERPASSWORDSESSION);
			if (hash == null || hash.GetType().Name != "Hash") { return null; }
			return (SXCL.Core.Hash)hash;
		}




		// 获取Tree动态节点 ---------------------------------------------------
		//    节前:Select ~ From、Select ResourceId
		//    节后:Where ~ Order By、(tr.Path + ",") As SubPath、REPLICATE('0',(Len(Path)+2-Len(Replace(Path,'/','')))) As Padding,
		public static SXCL.Core.Table TreeNodes(int storageId, int folderId, int required, string order) {
			// Rejects an order that is not a plain column list before it is spliced into every
			// Order By below. The method returns at most 100 nodes of one tree level: storages
			// when storageId is not positive, otherwise the folders whose ParentId is folderId,
			// where 0 means the storage root.
			order = ToOrder(order);
			SXCL.Core.Hash ticket = Global.GetTicket(true);
			using (SXCL.Data.SqlProvider provider = new SXCL.Data.SqlProvider(Global.ConnectionString)) {

				// 权限当量
				int userId = ticket.GetInt("UserId");
				// Permission level: guests (UserId not positive) get 0, and logged-in users
				// without a positive Popem count as 1; everyone else keeps their Popem. Example:
				// UserId 7 with Popem 0 gives 1. Any level outside 1 to 4 falls to the guest
				// branches of the switches below.
				int popem = userId <= 0 ? 0 : ticket.GetInt("Popem") <= 0 ? 1 : ticket.GetInt("Popem");
				int gradeId = ticket.GetInt("GradeId");

				// 用户身份
				System.Text.StringBuilder sql = new System.Text.StringBuilder();
				// These ranges are used by the member and ordinary-user SQL. SubRange bounds owner
				// grades as [Min, Max), and UpRange bounds grade ids in TR_POPEM as [Min, Max),
				// limited to multiples of Basic.
				SXCL.Core.Hash subRange = TeldeRen.Db.Manage.Grade.SubRange(gradeId);
				SXCL.Core.Hash upRange = TeldeRen.Db.Manage.Grade.UpRange(gradeId);

				// 所有密码
				SXCL.Core.Hash allPassword = AllPassword();
				// Storage level. Every branch yields the same columns, so the loop after the query
				// can treat all rows alike. The storage whose id is required is always included,
				// even where the filter would hide it, and IsDefault Desc puts default storages
				// ahead of the caller's order.
				if (storageId <= 0) {
					switch (popem) {
						case 3: case 4:	// 管理员
							// Administrators see their own storages plus every storage whose Share
							// is not 2. Create and Upload are 1 for exactly those, and CanPassword
							// is empty, so no password is asked.
							sql.AppendLine(" Select Top 100 StorageId As ResourceId,1 As ResourceType,1 As ResourceIcon,Name,'' As IconUrl,'' As SortName,'' As Path,0 As Padding, StorageId,0 As FolderId,Share,IsDefault,'' As CanPassword, ");
							sql.AppendLine("    (Case ");
							sql.AppendLine("        When (OwnerId=" + userId + " Or Share<>2) Then 1 ");
							sql.AppendLine("        Else 0 ");
							sql.AppendLine("    End) As [Create], ");
							sql.AppendLine("    (Case ");
							sql.AppendLine("        When (OwnerId=" + userId + " Or Share<>2) Then 1 ");
							sql.AppendLine("        Else 0 ");
							sql.AppendLine("    End) As [Upload], ");
							// Childs counts the root folders (ParentId 0) of each storage that the
							// admin rule would show.
							sql.AppendLine("    (Select Count(*) From TR_FOLDER F Where F.StorageId=TR_STORAGE.StorageId And F.ParentId=0 And (F.OwnerId=" + userId + " Or F.Share<>2 )) As Childs ");
							sql.AppendLine(" From TR_STORAGE ");
							sql.AppendLine(" Where (StorageId=" + required + ") Or (OwnerId=" + userId + " Or Share<>2) ");
							sql.AppendLine(" Order By IsDefault Desc," + order);
							break;
						case 2:	// 会员
							// Members get Create and Upload of 1 as the owner, or for a storage
							// with Share not 2 whose owner grade lies in SubRange. Otherwise the
							// value counts the TR_POPEM rows granting that flag, so it can exceed
							// 1 and must be tested with > 0. A TR_POPEM row applies when it names
							// this user or everyone (OwnerId 0) with OwnerType 2, or this grade,
							// grade 0 or an UpRange grade with OwnerType 1.
							sql.AppendLine(" Select Top 100 StorageId As ResourceId,1 As ResourceType,1 As ResourceIcon,Name,'' As IconUrl,'' As SortName,'' As Path,0 As Padding,StorageId,0 As FolderId,Share,IsDefault,'' As CanPassword, ");
							sql.AppendLine("    (Case ");
							sql.AppendLine("        When (OwnerId=" + userId + ") Then 1 ");
							sql.AppendLine("        When (OwnerGradeId>=" + subRange.GetInt("Min") + " And OwnerGradeId<" + subRange.GetInt("Max") + " And OwnerGradeId>0 And Share<>2) Then 1 ");
							sql.AppendLine("        Else (Select Count(*) From TR_POPEM Where ResourceId=TR_STORAGE.StorageId And ResourceType=1 And ( ( (OwnerId=" + userId + " Or OwnerId=0) And OwnerType=2) Or ((OwnerId=" + gradeId + " Or OwnerId=0 Or (OwnerId>=" + upRange.GetInt("Min") + " And OwnerId<" + upRange.GetInt("Max") + " And OwnerId%" + upRange.GetInt("Basic") + "=0)) And OwnerType=1) ) And [Create]>0) ");
							sql.AppendLine("    End) As [Create], ");
							sql.AppendLine("    (Case ");
							sql.AppendLine("        When (OwnerId=" + userId + ") Then 1 ");
							sql.AppendLine("        When (OwnerGradeId>=" + subRange.GetInt("Min") + " And OwnerGradeId<" + subRange.GetInt("Max") + " And OwnerGradeId>0 And Share<>2) Then 1 ");
							sql.AppendLine("        Else (Select Count(*) From TR_POPEM Where ResourceId=TR_STORAGE.StorageId And ResourceType=1 And ( ( (OwnerId=" + userId + " Or OwnerId=0) And OwnerType=2) Or ((OwnerId=" + gradeId + " Or OwnerId=0 Or (OwnerId>=" + upRange.GetInt("Min") + " And OwnerId<" + upRange.GetInt("Max") + " And OwnerId%" + upRange.GetInt("Basic") + "=0)) And OwnerType=1) ) And Upload>0) ");
							sql.AppendLine("    End) As Upload, ");
							// Childs counts the storage's root folders that the member visibility
							// rule below would show.
							sql.AppendLine("    (Select Count(*) From TR_FOLDER F Where F.StorageId=TR_STORAGE.StorageId And F.ParentId=0 And ");
							sql.AppendLine("        (F.OwnerId=" + userId + " Or ");
							sql.AppendLine("        (F.Share=1 And ( ");
							sql.AppendLine("            (F.OwnerGradeId>=" + subRange.GetInt("Min") + " And F.OwnerGradeId<" + subRange.GetInt("Max") + " And F.OwnerGradeId>0) Or ");
							sql.AppendLine("            Exists(Select * From TR_POPEM Where ResourceId=F.FolderId And ResourceType=2 And ( ( (OwnerId=" + userId + " Or OwnerId=0) And OwnerType=2) Or ((OwnerId=" + gradeId + " Or OwnerId=0 Or (OwnerId>=" + upRange.GetInt("Min") + " And OwnerId<" + upRange.GetInt("Max") + " And OwnerId%" + upRange.GetInt("Basic") + "=0)) And OwnerType=1) ) ) ");
							sql.AppendLine("        )))) As Childs ");
							sql.AppendLine(" From TR_STORAGE ");
							// Members see a storage they own, or one with Share 1 that is either
							// owned by a SubRange grade or granted by a matching TR_POPEM row.
							sql.AppendLine(" Where (StorageId=" + required + ") Or (OwnerId=" + userId + " Or ");
							sql.AppendLine("       (Share=1 And ( ");
							sql.AppendLine("           (OwnerGradeId>=" + subRange.GetInt("Min") + " And OwnerGradeId<" + subRange.GetInt("Max") + " And OwnerGradeId>0) Or ");
							sql.AppendLine("           Exists(Select * From TR_POPEM Where ResourceId=TR_STORAGE.StorageId And ResourceType=1 And ( ( (OwnerId=" + userId + " Or OwnerId=0) And OwnerType=2) Or ((OwnerId=" + gradeId + " Or OwnerId=0 Or (OwnerId>=" + upRange.GetInt("Min") + " And OwnerId<" + upRange.GetInt("Max") + " And OwnerId%" + upRange.GetInt("Basic") + "=0)) And OwnerType=1) ) ) ) ) ) ");
							sql.AppendLine(" Order By IsDefault Desc," + order);
							break;
						case 1: // 普通用户
							sql.AppendLine(" Select Top 100 StorageId As ResourceId,1 As ResourceType,1 As ResourceIcon,Name,'' As IconUrl,'' As SortName,'' As Path,0 As Padding,StorageId,0 As FolderId,Share,IsDefault, ");
							// Ordinary users get the first password among matching TR_POPEM rows,
							// ordered by OwnerId Desc and then OwnerType Asc. A row naming a
							// positive id therefore wins over a row for everyone (OwnerId 0).
							// Admins and members get an empty CanPassword and are never prompted.
							sql.AppendLine("    (Select Top 1 Password From TR_POPEM Where ResourceId=TR_STORAGE.StorageId And ResourceType=1 And ( ( (OwnerId=" + userId + " Or OwnerId=0) And OwnerType=2) Or ((OwnerId=" + gradeId + " Or OwnerId=0 Or (OwnerId>=" + upRange.GetInt("Min") + " And OwnerId<" + upRange.GetInt("Max") + " And OwnerId%" + upRange.GetInt("Basic") + "=0)) And OwnerType=1)) Order By OwnerId Desc, OwnerType Asc) As CanPassword, ");
							// Ordinary users have no grade shortcut: apart from ownership, Create
							// and Upload come only from TR_POPEM counts.
							sql.AppendLine("    (Case ");
							sql.AppendLine("        When (OwnerId=" + userId + ") Then 1 ");
							sql.AppendLine("        Else (Select Count(*) From TR_POPEM Where ResourceId=TR_STORAGE.StorageId And ResourceType=1 And ( ( (OwnerId=" + userId + " Or OwnerId=0) And OwnerType=2) Or ((OwnerId=" + gradeId + " Or OwnerId=0 Or (OwnerId>=" + upRange.GetInt("Min") + " And OwnerId<" + upRange.GetInt("Max") + " And OwnerId%" + upRange.GetInt("Basic") + "=0)) And OwnerType=1) ) And [Create]>0) ");
							sql.AppendLine("    End) As [Create], ");
							sql.AppendLine("    (Case ");
							sql.AppendLine("        When (OwnerId=" + userId + ") Then 1 ");
							sql.AppendLine("        Else (Select Count(*) From TR_POPEM Where ResourceId=TR_STORAGE.StorageId And ResourceType=1 And ( ( (OwnerId=" + userId + " Or OwnerId=0) And OwnerType=2) Or ((OwnerId=" + gradeId + " Or OwnerId=0 Or (OwnerId>=" + upRange.GetInt("Min") + " And OwnerId<" + upRange.GetInt("Max") + " And OwnerId%" + upRange.GetInt("Basic") + "=0)) And OwnerType=1) ) And Upload>0) ");
							sql.AppendLine("    End) As Upload, ");
							sql.AppendLine("    (Select Count(*) From TR_FOLDER F Where F.StorageId=TR_STORAGE.StorageId And F.ParentId=0 And (");
							sql.AppendLine("        F.OwnerId=" + userId + " Or ");
							sql.AppendLine("        (F.Share=1 And Exists(Select * From TR_POPEM Where ResourceId=F.FolderId And ResourceType=2 And ( ( (OwnerId=" + userId + " Or OwnerId=0) And OwnerType=2) Or ((OwnerId=" + gradeId + " Or OwnerId=0 Or (OwnerId>=" + upRange.GetInt("Min") + " And OwnerId<" + upRange.GetInt("Max") + " And OwnerId%" + upRange.GetInt("Basic") + "=0)) And OwnerType=1) ) ) ) ");
							sql.AppendLine("    )) As Childs ");
							sql.AppendLine(" From TR_STORAGE ");
							// Ordinary users see storages they own, or ones with Share 1 plus a
							// matching TR_POPEM grant.
							sql.AppendLine(" Where (StorageId=" + required + ") Or (OwnerId=" + userId + " Or ");
							sql.AppendLine("       (Share=1 And ");
							sql.AppendLine("            Exists(Select * From TR_POPEM Where ResourceId=TR_STORAGE.StorageId And ResourceType=1 And ( ( (OwnerId=" + userId + " Or OwnerId=0) And OwnerType=2) Or ( (OwnerId=" + gradeId + " Or OwnerId=0 Or (OwnerId>=" + upRange.GetInt("Min") + " And OwnerId<" + upRange.GetInt("Max") + " And OwnerId%" + upRange.GetInt("Basic") + "=0)) And OwnerType=1) ) ) ) )");
							sql.AppendLine(" Order By IsDefault Desc," + order);
							break;
						default: // 游客
							// Guests never create or upload. Their password and visibility come
							// only from the TR_POPEM row for everyone (OwnerId 0, OwnerType 2),
							// and a storage appears only with Share 1 plus that row.
							sql.AppendLine(" Select Top 100 StorageId As ResourceId,1 As ResourceType,1 As ResourceIcon,Name,'' As IconUrl,'' As SortName,'' As Path,0 As Padding,StorageId,0 As FolderId,Share,IsDefault, 0 As [Create], 0 As [Upload], ");
							sql.AppendLine("    (Select Password From TR_POPEM Where ResourceId=TR_STORAGE.StorageId And ResourceType=1 And OwnerId=0 And OwnerType=2 ) As CanPassword,");
							sql.AppendLine("    (Select Count(*) From TR_FOLDER F Where F.StorageId=TR_STORAGE.StorageId And F.ParentId=0 And (F.Share=1 And Exists(Select * From TR_POPEM Where ResourceId=F.FolderId And ResourceType=2 And OwnerId=0 And OwnerType=2 ) ) ) As Childs ");
							sql.AppendLine(" From TR_STORAGE ");
							sql.AppendLine(" Where (StorageId=" + required + ") Or (Share=1 And Exists(Select * From TR_POPEM Where ResourceId=TR_STORAGE.StorageId And ResourceType=1 And OwnerId=0 And OwnerType=2 ) )");
							sql.AppendLine(" Order By IsDefault Desc," + order);
							break;
					}
				} else {
					// Folder level: the same four permission rules apply to TR_FOLDER rows with
					// the matching StorageId and ParentId. The folder whose id is required is
					// always included, and the caller's order is used alone, without IsDefault.
					switch (popem) {
						case 3: case 4:	// 管理员
							// Padding is a string of zeros, one per "/" in Path plus two. Path
							// "1>101/" has one slash, so Len 6 + 2 - 5 gives 3 zeros; storage rows
							// use 0.
							sql.AppendLine(" Select Top 100 FolderId As ResourceId,2 As ResourceType,2 As ResourceIcon,Name,'' As IconUrl,'' As SortName,Path,REPLICATE('0',(Len(Path)+2-Len(Replace(Path,'/','')))) As Padding,StorageId,FolderId,Share,0 As IsDefault,'' As CanPassword, ");
							sql.AppendLine("    (Case ");
							sql.AppendLine("        When (OwnerId=" + userId + " Or Share<>2) Then 1 ");
							sql.AppendLine("        Else 0 ");
							sql.AppendLine("    End) As [Create], ");
							sql.AppendLine("    (Case ");
							sql.AppendLine("        When (OwnerId=" + userId + " Or Share<>2) Then 1 ");
							sql.AppendLine("        Else 0 ");
							sql.AppendLine("    End) As [Upload], ");
							// Childs counts the direct subfolders under each returned folder that
							// this caller could see.
							sql.AppendLine("    (Select Count(*) From TR_FOLDER F Where F.StorageId=TR_FOLDER.StorageId And F.ParentId=TR_FOLDER.FolderId And (F.OwnerId=" + userId + " Or F.Share<>2 )) As Childs ");
							sql.AppendLine(" From TR_FOLDER ");
							// Admins see folders they own, or ones whose Share is not 2, under the
							// given parent.
							sql.AppendLine(" Where (FolderId=" + required + ") Or (StorageId=" + storageId + " And ParentId=" + folderId + " And (OwnerId=" + userId + " Or Share<>2)) ");
							sql.AppendLine(" Order By " + order);
							break;
						case 2: // 会员..
							sql.AppendLine(" Select Top 100 FolderId As ResourceId,2 As ResourceType,2 As ResourceIcon,Name,'' As IconUrl,'' As SortName,Path,REPLICATE('0',(Len(Path)+2-Len(Replace(Path,'/','')))) As Padding,StorageId,FolderId,Share,0 As IsDefault,'' As CanPassword, ");
							sql.AppendLine("    (Case ");
							sql.AppendLine("        When (OwnerId=" + userId + ") Then 1 ");
							sql.AppendLine("        When (OwnerGradeId>=" + subRange.GetInt("Min") + " And OwnerGradeId<" + subRange.GetInt("Max") + " And OwnerGradeId>0 And Share<>2) Then 1 ");
							sql.AppendLine("        Else (Select Count(*) From TR_POPEM Where ResourceId=TR_FOLDER.FolderId And ResourceType=2 And ( ( (OwnerId=" + userId + " Or OwnerId=0) And OwnerType=2) Or ((OwnerId=" + gradeId + " Or OwnerId=0 Or (OwnerId>=" + upRange.GetInt("Min") + " And OwnerId<" + upRange.GetInt("Max") + " And OwnerId%" + upRange.GetInt("Basic") + "=0)) And OwnerType=1) ) And [Create]>0) ");
							sql.AppendLine("    End) As [Create], ");
							sql.AppendLine("    (Case ");
							sql.AppendLine("        When (OwnerId=" + userId + ") Then 1 ");
							sql.AppendLine("        When (OwnerGradeId>=" + subRange.GetInt("Min") + " And OwnerGradeId<" + subRange.GetInt("Max") + " And OwnerGradeId>0 And Share<>2) Then 1 ");
							sql.AppendLine("        Else (Select Count(*) From TR_POPEM Where ResourceId=TR_FOLDER.FolderId And ResourceType=2 And ( ( (OwnerId=" + userId + " Or OwnerId=0) And OwnerType=2) Or ((OwnerId=" + gradeId + " Or OwnerId=0 Or (OwnerId>=" + upRange.GetInt("Min") + " And OwnerId<" + upRange.GetInt("Max") + " And OwnerId%" + upRange.GetInt("Basic") + "=0)) And OwnerType=1) ) And Upload>0) ");
							sql.AppendLine("    End) As Upload, ");
							sql.AppendLine("    (Select Count(*) From TR_FOLDER F Where F.StorageId=TR_FOLDER.StorageId And F.ParentId=TR_FOLDER.FolderId And ");
							sql.AppendLine("        (F.OwnerId=" + userId + " Or ");
							sql.AppendLine("        (F.Share=1 And ( ");
							sql.AppendLine("            (F.OwnerGradeId>=" + subRange.GetInt("Min") + " And F.OwnerGradeId<" + subRange.GetInt("Max") + " And F.OwnerGradeId>0) Or ");
							sql.AppendLine("            Exists(Select * From TR_POPEM Where ResourceId=F.FolderId And ResourceType=2 And ( ( (OwnerId=" + userId + " Or OwnerId=0) And OwnerType=2) Or ((OwnerId=" + gradeId + " Or OwnerId=0 Or (OwnerId>=" + upRange.GetInt("Min") + " And OwnerId<" + upRange.GetInt("Max") + " And OwnerId%" + upRange.GetInt("Basic") + "=0)) And OwnerType=1) ) ) ");
							sql.AppendLine("        )))) As Childs ");
							sql.AppendLine(" From TR_FOLDER ");
							sql.AppendLine(" Where (FolderId=" + required + ") Or ( StorageId=" + storageId + " And ParentId=" + folderId + " And ");
							sql.AppendLine("    (OwnerId=" + userId + " Or ");
							sql.AppendLine("       (Share=1 And ( ");
							sql.AppendLine("           (OwnerGradeId>=" + subRange.GetInt("Min") + " And OwnerGradeId<" + subRange.GetInt("Max") + " And OwnerGradeId>0) Or ");
							sql.AppendLine("           Exists(Select * From TR_POPEM Where ResourceId=TR_FOLDER.FolderId And ResourceType=2 And ( ( (OwnerId=" + userId + " Or OwnerId=0) And OwnerType=2) Or ((OwnerId=" + gradeId + " Or OwnerId=0 Or (OwnerId>=" + upRange.GetInt("Min") + " And OwnerId<" + upRange.GetInt("Max") + " And OwnerId%" + upRange.GetInt("Basic") + "=0)) And OwnerType=1) ) ) ) ) ) )");
							sql.AppendLine(" Order By " + order);
							break;
						case 1: // 普通用户
							sql.AppendLine(" Select Top 100 FolderId As ResourceId,2 As ResourceType,2 As ResourceIcon,Name,'' As IconUrl,'' As SortName,Path,REPLICATE('0',(Len(Path)+2-Len(Replace(Path,'/','')))) As Padding,StorageId,FolderId,Share,0 As IsDefault, ");
							// Folder passwords come only from TR_POPEM rows with ResourceType 2. A
							// storage's password does not appear in this column, so a folder
							// prompts only through its own rows.
							sql.AppendLine("    (Select Top 1 Password From TR_POPEM Where ResourceId=TR_FOLDER.FolderId And ResourceType=2 And ( ( (OwnerId=" + userId + " Or OwnerId=0) And OwnerType=2) Or ((OwnerId=" + gradeId + " Or OwnerId=0 Or (OwnerId>=" + upRange.GetInt("Min") + " And OwnerId<" + upRange.GetInt("Max") + " And OwnerId%" + upRange.GetInt("Basic") + "=0)) And OwnerType=1)) Order By OwnerId Desc, OwnerType Asc) As CanPassword, ");
							sql.AppendLine("    (Case ");
							sql.AppendLine("        When (OwnerId=" + userId + ") Then 1 ");
							sql.AppendLine("        Else (Select Count(*) From TR_POPEM Where ResourceId=TR_FOLDER.FolderId And ResourceType=2 And ( ( (OwnerId=" + userId + " Or OwnerId=0) And OwnerType=2) Or ((OwnerId=" + gradeId + " Or OwnerId=0 Or (OwnerId>=" + upRange.GetInt("Min") + " And OwnerId<" + upRange.GetInt("Max") + " And OwnerId%" + upRange.GetInt("Basic") + "=0)) And OwnerType=1) ) And [Create]>0) ");
							sql.AppendLine("    End) As [Create], ");
							sql.AppendLine("    (Case ");
							sql.AppendLine("        When (OwnerId=" + userId + ") Then 1 ");
							sql.AppendLine("        Else (Select Count(*) From TR_POPEM Where ResourceId=TR_FOLDER.FolderId And ResourceType=2 And ( ( (OwnerId=" + userId + " Or OwnerId=0) And OwnerType=2) Or ((OwnerId=" + gradeId + " Or OwnerId=0 Or (OwnerId>=" + upRange.GetInt("Min") + " And OwnerId<" + upRange.GetInt("Max") + " And OwnerId%" + upRange.GetInt("Basic") + "=0)) And OwnerType=1) ) And Upload>0) ");
							sql.AppendLine("    End) As Upload, ");
							sql.AppendLine("    (Select Count(*) From TR_FOLDER F Where F.StorageId=TR_FOLDER.StorageId And F.ParentId=TR_FOLDER.FolderId And (");
							sql.AppendLine("        F.OwnerId=" + userId + " Or ");
							sql.AppendLine("        (F.Share=1 And Exists(Select * From TR_POPEM Where ResourceId=F.FolderId And ResourceType=2 And ( ( (OwnerId=" + userId + " Or OwnerId=0) And OwnerType=2) Or ((OwnerId=" + gradeId + " Or OwnerId=0 Or (OwnerId>=" + upRange.GetInt("Min") + " And OwnerId<" + upRange.GetInt("Max") + " And OwnerId%" + upRange.GetInt("Basic") + "=0)) And OwnerType=1) ) ) ) ");
							sql.AppendLine("    )) As Childs ");
							sql.AppendLine(" From TR_FOLDER ");
							sql.AppendLine(" Where (FolderId=" + required + ") Or (StorageId=" + storageId + " And ParentId=" + folderId + " And ");
							sql.AppendLine("    (OwnerId=" + userId + " Or ");
							sql.AppendLine("        (Share=1 And ");
							sql.AppendLine("            Exists(Select * From TR_POPEM Where ResourceId=TR_FOLDER.FolderId And ResourceType=2 And ( ( (OwnerId=" + userId + " Or OwnerId=0) And OwnerType=2) Or ( (OwnerId=" + gradeId + " Or OwnerId=0 Or (OwnerId>=" + upRange.GetInt("Min") + " And OwnerId<" + upRange.GetInt("Max") + " And OwnerId%" + upRange.GetInt("Basic") + "=0)) And OwnerType=1) ) ) ) ) )");
							sql.AppendLine(" Order By " + order);
							break;
						default: // 游客
							// Guest folder rows follow the guest storage rule: Share 1 plus a row
							// for everyone, with no create or upload.
							sql.AppendLine(" Select Top 100 FolderId As ResourceId,2 As ResourceType,2 As ResourceIcon,Name,'' As IconUrl,'' As SortName,Path,REPLICATE('0',(Len(Path)+2-Len(Replace(Path,'/','')))) As Padding,StorageId,FolderId,Share,0 As IsDefault, 0 As [Create], 0 As [Upload], ");
							sql.AppendLine("    (Select Password From TR_POPEM Where ResourceId=TR_FOLDER.FolderId And ResourceType=2 And OwnerId=0 And OwnerType=2 ) As CanPassword,");
							sql.AppendLine("    (Select Count(*) From TR_FOLDER F Where F.StorageId=TR_FOLDER.StorageId And F.ParentId=TR_FOLDER.FolderId And (F.Share=1 And Exists(Select * From TR_POPEM Where ResourceId=F.FolderId And ResourceType=2 And OwnerId=0 And OwnerType=2 ) ) ) As Childs ");
							sql.AppendLine(" From TR_FOLDER ");
							sql.AppendLine(" Where (FolderId=" + required + ") Or (StorageId=" + storageId + " And ParentId=" + folderId + " And ");
							sql.AppendLine("    (Share=1 And Exists(Select * From TR_POPEM Where ResourceId=TR_FOLDER.FolderId And ResourceType=2 And OwnerId=0 And OwnerType=2 ) ) )");
							sql.AppendLine(" Order By " + order);
							break;
					}
				}
				
				// The rows are then rewritten in place. SortName is Name cut by SubString to 30,
				// with ".." appended when Length exceeds 30, and IconUrl and CanPassword follow
				// the password state.
				SXCL.Core.Table nodes = provider.SqlSelect(sql.ToString(), null);
				for (int i = 0; i < nodes.Count; i++) {
					int nodeId = nodes[i].GetInt("ResourceId");
					int nodeType = nodes[i].GetInt("ResourceType");
					string canPassword = nodes[i].GetString("CanPassword");
					nodes[i]["SortName"] = SXCL.Base.Length(nodes[i].GetString("Name")) > 30 ? SXCL.Base.SubString(nodes[i].GetString("Name"), 30) + ".." : nodes[i].GetString("Name");
					// Without a password, IconUrl mirrors Share. With a password, the node gets
					// IconUrl 1 and no prompt if the session already unlocked it or a covering
					// ancestor with the same password; otherwise it gets IconUrl 3 and CanPassword
					// "true".
					if (canPassword == null || canPassword.Trim() == "") {
						nodes[i]["IconUrl"] = nodes[i]["Share"];
						nodes[i]["CanPassword"] = "false";
					} else {
						// The row's Path, id and type rebuild the same key that AddPassword
						// stored.
						if (HasPassword(nodeId, nodeType, nodes[i].GetString("Path"), canPassword, allPassword)) {
							nodes[i]["IconUrl"] = 1;
							nodes[i]["CanPassword"] = "false";
						} else {
							nodes[i]["IconUrl"] = 3;
							nodes[i]["CanPassword"] = "true";
						}
					}
					// Default storages are overridden after the password step: Create and Upload
					// are forced to 0 and the icons set to 4 and 2, whatever the query returned.
					if (nodes[i].GetInt("ResourceType") == 1 && nodes[i].GetInt("IsDefault") > 0) { 
						nodes[i]["Create"] = 0;
						nodes[i]["Upload"] = 0;
						nodes[i]["ResourceIcon"] = 4;
						nodes[i]["IconUrl"] = 2;
					}
				}
				return nodes;
			}
		}



		// 获取List内容 -------------------------------------------------------
		public static SXCL.Core.Table ListItems(int storageId, int folderId, int mode, int type, string keyword, string tags, int pageId, int pageSize, string order) {
			// Returns one page of items. With no storage and mode not positive, it lists storages.
			// Otherwise it searches folders and files, by subtree when mode is positive or by
			// direct children otherwise, filtered by type, tags and keyword. The order is checked
			// first because it goes into Order By unquoted.
			order = ToOrder(order);
			SXCL.Core.Hash ticket = Global.GetTicket(true);
			using (SXCL.Data.SqlProvider provider = new SXCL.Data.SqlProvider(Global.ConnectionString)) {

				// 权限当量
				int userId = ticket.GetInt("UserId");
				// Uses the same permission level rule as TreeNodes: 0 for guests, and 1 for
				// logged-in users without a positive Popem.
				int popem = userId <= 0 ? 0 : ticket.GetInt("Popem") <= 0 ? 1 : ticket.GetInt("Popem");
				int gradeId = ticket.GetInt("GradeId");

				// 用户身份
				SXCL.Core.Hash subRange = TeldeRen.Db.Manage.Grade.SubRange(gradeId);
				SXCL.Core.Hash upRange = TeldeRen.Db.Manage.Grade.UpRange(gradeId);

				// 所有密码
				SXCL.Core.Hash allPassword = AllPassword();

				// 用于查询
				System.Text.StringBuilder sql = new System.Text.StringBuilder();
				// countSql repeats each branch's From and Where without Order By, so the paging
				// total matches the rows sql can return.
				System.Text.StringBuilder countSql = new System.Text.StringBuilder();
				System.Text.StringBuilder unionSql = new System.Text.StringBuilder();

				// 若为通配则无视资源位置
				if (storageId <=0 && mode <= 0) {
					switch (popem) {
						case 3: case 4: // 管理权限: Path+IsDefault+OwnerName
							// The storage listing's columns match the union's shape, plus
							// Capacity, Used and OwnerName, so the row loop can fill display
							// fields for every type. OwnerName is the owner's Nick, or Username
							// when Nick is null or blank.
							sql.AppendLine(" Select StorageId As ResourceId,1 As ResourceType,Name,Remark,StorageId,0 As FolderId,0 As Type,0 As ShareIcon,'' As Path,'' As IconUrl,'' As ThumbUrl,'' As Hint,'' As Tooltip,'' As SubName,'' As Manage,Capacity,Used,Share,IsDefault,0 As Visited, 0 As Download,First,Last,0 As CanDownload,0 As CanManage,'' As CanPassword, ");
							sql.AppendLine("    (Select Case When Nick is null Or rTrim(lTrim(Nick))='' Then Username Else Nick END From TU_USER Where UserId=TR_STORAGE.OwnerId) As OwnerName ");
							sql.AppendLine(" From TR_STORAGE ");
							sql.AppendLine(" Where (OwnerId=" + userId + " Or Share<>2) ");
							sql.AppendLine(" Order By " + order);
							countSql.AppendLine(" Select Count(*) From TR_STORAGE ");
							countSql.AppendLine(" Where (OwnerId=" + userId + " Or Share<>2) ");
							break;

						case 2: // 会员权限: Path+IsDefault+OwnerName
							sql.AppendLine(" Select StorageId As ResourceId,1 As ResourceType,Name,Remark,StorageId,0 As FolderId,0 As Type,0 As ShareIcon,'' As Path,'' As IconUrl,'' As ThumbUrl,'' As Hint,'' As Tooltip,'' As SubName,'' As Manage,Capacity,Used,Share,IsDefault,0 As Visited, 0 As Download,First,Last,0 As CanDownload,0 As CanManage,'' As CanPassword, ");
							sql.AppendLine("    (Select Case When Nick is null Or rTrim(lTrim(Nick))='' Then Username Else Nick END From TU_USER Where UserId=TR_STORAGE.OwnerId) As OwnerName ");
							sql.AppendLine(" From TR_STORAGE ");
							// Members see storages they own, ones with Share 1 owned by a SubRange
							// grade, or ones granted through TR_POPEM. Admins above use only
							// ownership or Share not 2.
							sql.AppendLine(" Where (OwnerId=" + userId + " Or ");
							sql.AppendLine("       (Share=1 And ( ");
							sql.AppendLine("           (OwnerGradeId>=" + subRange.GetInt("Min") + " And OwnerGradeId<" + subRange.GetInt("Max") + " And OwnerGradeId>0) Or ");
							sql.AppendLine("           Exists(Select * From TR_POPEM Where ResourceId=TR_STORAGE.StorageId And ResourceType=1 And ( ( (OwnerId=" + userId + " Or OwnerId=0) And OwnerType=2) Or ((OwnerId=" + gradeId + " Or OwnerId=0 Or (OwnerId>=" + upRange.GetInt("Min") + " And OwnerId<" + upRange.GetInt("Max") + " And OwnerId%" + upRange.GetInt("Basic") + "=0)) And OwnerType=1) ) ) ) ) )");
							sql.AppendLine(" Order By " + order);
							countSql.AppendLine(" Select Count(*) From TR_STORAGE ");
							countSql.AppendLine(" Where (OwnerId=" + userId + " Or ");
							countSql.AppendLine("       (Share=1 And ( ");
							countSql.AppendLine("           (OwnerGradeId>=" + subRange.GetInt("Min") + " And OwnerGradeId<" + subRange.GetInt("Max") + " And OwnerGradeId>0) Or ");
							countSql.AppendLine("           Exists(Select * From TR_POPEM Where ResourceId=TR_STORAGE.StorageId And ResourceType=1 And ( ( (OwnerId=" + userId + " Or OwnerId=0) And OwnerType=2) Or ((OwnerId=" + gradeId + " Or OwnerId=0 Or (OwnerId>=" + upRange.GetInt("Min") + " And OwnerId<" + upRange.GetInt("Max") + " And OwnerId%" + upRange.GetInt("Basic") + "=0)) And OwnerType=1) ) ) ) ) )");
							break;
						case 1: // 普通用户: Path+IsDefault+OwnerName+IO
							sql.AppendLine(" Select StorageId As ResourceId,1 As ResourceType,Name,Remark,StorageId,0 As FolderId,0 As Type,0 As ShareIcon,'' As Path,'' As IconUrl,'' As ThumbUrl,'' As Hint,'' As Tooltip,'' As SubName,'' As Manage,Capacity,Used,Share,IsDefault,0 As Visited, 0 As Download,First,Last,0 As CanDownload,0 As CanManage,");
							// This CanPassword uses the same lookup as in TreeNodes, which prefers
							// a row naming a positive id over the row for everyone.
							sql.AppendLine("    (Select Top 1 Password From TR_POPEM Where ResourceId=TR_STORAGE.StorageId And ResourceType=1 And ( ( (OwnerId=" + userId + " Or OwnerId=0) And OwnerType=2) Or ( (OwnerId=" + gradeId + " Or OwnerId=0 Or (OwnerId>=" + upRange.GetInt("Min") + " And OwnerId<" + upRange.GetInt("Max") + " And OwnerId%" + upRange.GetInt("Basic") + "=0)) And OwnerType=1)) Order By OwnerId Desc, OwnerType Asc) As CanPassword,");
							sql.AppendLine("    (Select Case When Nick is null Or rTrim(lTrim(Nick))='' Then Username Else Nick END From TU_USER Where UserId=TR_STORAGE.OwnerId) As OwnerName ");
							sql.AppendLine(" From TR_STORAGE ");
							sql.AppendLine(" Where (OwnerId=" + userId + " Or ");
							sql.AppendLine("       (Share=1 And ");
							sql.AppendLine("            Exists(Select * From TR_POPEM Where ResourceId=TR_STORAGE.StorageId And ResourceType=1 And ( ( (OwnerId=" + userId + " Or OwnerId=0) And OwnerType=2) Or ( (OwnerId=" + gradeId + " Or OwnerId=0 Or (OwnerId>=" + upRange.GetInt("Min") + " And OwnerId<" + upRange.GetInt("Max") + " And OwnerId%" + upRange.GetInt("Basic") + "=0)) And OwnerType=1) ) ) ) )");	
							sql.AppendLine(" Order By " + order);
							countSql.AppendLine(" Select Count(*) From TR_STORAGE ");
							countSql.AppendLine(" Where (OwnerId=" + userId + " Or ");
							countSql.AppendLine("       (Share=1 And ");
							countSql.AppendLine("            Exists(Select * From TR_POPEM Where ResourceId=TR_STORAGE.StorageId And ResourceType=1 And ( ( (OwnerId=" + userId + " Or OwnerId=0) And OwnerType=2) Or ( (OwnerId=" + gradeId + " Or OwnerId=0 Or (OwnerId>=" + upRange.GetInt("Min") + " And OwnerId<" + upRange.GetInt("Max") + " And OwnerId%" + upRange.GetInt("Basic") + "=0)) And OwnerType=1) ) ) ) )");	
							break;
						default: // 游客: Path+IsDefault+OwnerName+IO
							sql.AppendLine(" Select StorageId As ResourceId,1 As ResourceType,Name,Remark,StorageId,0 As FolderId,0 As Type,0 As ShareIcon,'' As Path,'' As IconUrl,'' As ThumbUrl,'' As Hint,'' As Tooltip,'' As SubName,'' As Manage,Capacity,Used,Share,IsDefault,0 As Visited, 0 As Download,First,Last,0 As CanDownload,0 As CanManage,");
							sql.AppendLine("    (Select Password From TR_POPEM Where ResourceId=TR_STORAGE.StorageId And ResourceType=1 And OwnerId=0 And OwnerType=2) As CanPassword,");
							sql.AppendLine("    (Select Case When Nick is null Or rTrim(lTrim(Nick))='' Then Username Else Nick END From TU_USER Where UserId=TR_STORAGE.OwnerId) As OwnerName ");
							sql.AppendLine(" From TR_STORAGE ");
							// Guests see only storages with Share 1 that have a TR_POPEM row for
							// everyone.
							sql.AppendLine(" Where (Share=1 And Exists(Select * From TR_POPEM Where ResourceId=TR_STORAGE.StorageId And ResourceType=1 And OwnerId=0 And OwnerType=2 ) )");
							sql.AppendLine(" Order By " + order);
							countSql.AppendLine(" Select Count(*) From TR_STORAGE ");
							countSql.AppendLine(" Where (Share=1 And Exists(Select * From TR_POPEM Where ResourceId=TR_STORAGE.StorageId And ResourceType=1 And OwnerId=0 And OwnerType=2 ) )");
							break;
					}
				} else {
					// Search branch, reached with a positive storageId, or with a positive mode
					// for any storage.
					string xPath = string.Empty;
					string xKeyword = keyword;
					string ext = string.Empty;
					// Tags may be separated by spaces or commas; empty entries from doubled
					// separators are skipped when the conditions are built.
					string[] xTags = SXCL.Base.ToString(tags).Replace(" ", ",").Split(System.Convert.ToChar(","));
					string[] xKeywords = SXCL.Base.ToStrings(xKeyword);

					// 检测是否输入路径
					if (mode > 0) {
						// Subtree prefix when mode is positive: empty when there is no storage
						// (search everywhere), "1>" for storage 1, or the folder's Path plus its
						// id, so folder 101 with Path "1>" gives "1>101/". Every descendant folder
						// and file has a Path that starts with this prefix.
						xPath = storageId <= 0 ? "" : (folderId <= 0 ? storageId + ">" : Folder.Detail(folderId).GetString("Path")+folderId+"/");
					}

					// 如果Keyword是文件名,限制其后缀
					if (!SXCL.Base.IsNull(keyword)) {
						// A dot after the first character splits the keyword: "report.pdf"
						// searches for "report" in files with Extension "pdf", and "a.tar.gz"
						// gives "a" and "tar.gz". A leading dot causes no split.
						if (xKeyword.IndexOf(".") > 0) {
							xKeyword = xKeyword.Substring(0, xKeyword.IndexOf("."));
							ext = keyword.Substring(keyword.IndexOf(".") + 1);
							xKeywords = SXCL.Base.ToStrings(xKeyword);
						}
					}

					// (Select Fid From T1 Union Select FId From T2) A
					unionSql.AppendLine(" (Select FolderId As ResourceId,2 As ResourceType,");
					unionSql.AppendLine("    StorageId,ParentId,OwnerId,OwnerGradeId,");
					unionSql.AppendLine("    Name,Remark,Path,Thumb,0 As ShareIcon,0 As Length,'' As Extension,0 As Type,");
					unionSql.AppendLine("    0 As Width,0 As Height,'' As Duartion,'' As Company,'' As IconUrl,'' As ThumbUrl,'' As Hint,'' As SubName,'' As Tooltip,'' As Manage,");
					unionSql.AppendLine("    Share,0 As Treat,'' As TreatRemark,0 As Visited,0 As Download,First,Last ");

					// 以路径方式查
					if (mode > 0) {
						// An empty prefix means no location limit; FolderId>0 is there only to
						// open the Where clause that the later conditions extend with And.
						if (xPath.Trim() == "") {
							unionSql.AppendLine(" From TR_FOLDER Where FolderId>0 ");
						} else {
							// The prefix match finds folders at every depth below the chosen node,
							// not only direct children.
							unionSql.AppendLine(" From TR_FOLDER Where Path Like '" + xPath + "%' ");
						}
					} else {
						// Direct children only: folders in this storage whose ParentId is
						// folderId, where 0 means the storage root.
						unionSql.AppendLine(" From TR_FOLDER Where StorageId=" + storageId + " And ParentId=" + folderId + " ");
					}
					// 是否仅选择文件夹
					if (type > 0) {
						// With a type filter or tags, folders are limited to FolderId<0. When
						// folder ids are positive, only the file half, which carries the real type
						// and tag filters, contributes rows.
						unionSql.AppendLine(" And FolderId<0 ");
					}
					// 是否有标签
					if (!SXCL.Base.IsNull(tags)) {
						unionSql.AppendLine(" And FolderId<0 ");
					}
					// 是否有关键字
					if (!SXCL.Base.IsNull(xKeyword) && xKeywords.Length > 0) {
						// Each keyword adds its own condition, so every keyword must appear, each
						// in Name or Remark. Single quotes are doubled so they stay inside the SQL
						// literal.
						for (int i = 0; i < xKeywords.Length; i++) {
							unionSql.AppendLine(" And (Name Like '%" + xKeywords[i].Replace("'", "''") + "%' Or Remark Like '%" + xKeywords[i].Replace("'", "''") + "%') ");
						}
					}

					// UNION removes duplicate rows across the two halves; ResourceType 2 or 3
					// keeps a folder and a file with the same id apart.
					unionSql.AppendLine(" UNION ");

					unionSql.AppendLine(" Select FileId As ResourceId,3 As ResourceType,");
					unionSql.AppendLine("    StorageId,ParentId,OwnerId,OwnerGradeId,");
					unionSql.AppendLine("    Name,Remark,Path,Thumb,0 As ShareIcon,Length,Extension,Type,");
					unionSql.AppendLine("    Width,Height,Duartion,Company,'' As IconUrl,'' As ThumbUrl,'' As Hint,'' As SubName,'' As Tooltip,'' As Manage,");
					unionSql.AppendLine("    Share,Treat,TreatRemark,Visited,Download,First,Last ");

					// 以路径方式查
					if (mode > 0) {
						if (xPath.Trim() == "") {
							unionSql.AppendLine(" From TR_FILE Where FileId>0 ");
						} else {
							unionSql.AppendLine(" From TR_FILE Where Path Like '" + xPath + "%' ");
						}
					} else {
						// Files in direct-children mode use the same StorageId and ParentId test
						// as folders.
						unionSql.AppendLine(" From TR_FILE Where StorageId=" + storageId + " And ParentId=" + folderId + " ");
					}
					// 是否仅选择某类型文件
					if (type > 0) {
						// The type filter tests the files' Type column; folders were already
						// excluded above.
						unionSql.AppendLine(" And Type=" + type + " ");
					}
					// 是否有标签
					if (!SXCL.Base.IsNull(tags) && xTags.Length > 0) {
						// Every non-empty tag adds an Exists condition, so a file must carry all
						// of the tags in TR_FILE_TAG.
						for (int i = 0; i < xTags.Length; i++) {
							if (!SXCL.Base.IsNull(xTags[i])) {
								unionSql.AppendLine(" And Exists(Select * From TR_FILE_TAG Where FileId=TR_FILE.FileId And TagName='" + xTags[i].Trim().Replace("'", "''") + "') ");
							}
						}
					}
					// 是否有关键字
					if (!SXCL.Base.IsNull(xKeyword) && xKeywords.Length > 0) {
						for (int i = 0; i < xKeywords.Length; i++) {
							unionSql.AppendLine(" And (Name Like '%" + xKeywords[i].Replace("'", "''") + "%' Or Remark Like '%" + xKeywords[i].Replace("'", "''") + "%') ");
						}
					}
					// 若存在后缀
					if (!SXCL.Base.IsNull(ext)) {
						// The extension from the split keyword filters files only.
						unionSql.AppendLine(" And Extension='" + ext.Replace("'", "''") + "' ");
					}

					// The union is wrapped as derived table A, so the permission filter and
					// computed columns below use one set of names for folders and files.
					unionSql.AppendLine(" ) A ");

					// 加入Join
					switch (popem) {
						case 3: case 4: // 管理权限:	Path+ShareIcon+IsDefault+OwnerName+IO权限	
							// Administrators may download and manage every item they can see,
							// which means their own items or any whose Share is not 2.
							sql.AppendLine(" Select A.*,1 As CanDownload,1 As CanManage,'' As CanPassword, ");
							sql.AppendLine("    (Select IsDefault From TR_STORAGE Where StorageID=A.StorageId) As IsDefault, ");
							sql.AppendLine("    (Select Case When Nick is null Or rTrim(lTrim(Nick))='' Then Username Else Nick END From TU_USER Where UserId=A.OwnerId) As OwnerName ");
							sql.AppendLine(" From ");
							sql.AppendLine(unionSql.ToString());
							sql.AppendLine(" Where (OwnerId=" + userId + " Or Share<>2) ");
							sql.AppendLine(" Order By " + order);
							countSql.AppendLine("Select Count(*) From ");
							countSql.AppendLine(unionSql.ToString());
							countSql.AppendLine("Where (OwnerId=" + userId + " Or Share<>2) ");
							break;
						case 2: // 会员权限:	Path+ShareIcon+IsDefault+OwnerName+IO权限	
							sql.AppendLine(" Select A.*, ");
							// Download and manage rights use the item's own TR_POPEM rows, matched
							// by both ResourceId and ResourceType, so folder 5 and file 5 never
							// share grants. As in TreeNodes, the fallback is a count, which is
							// tested with > 0 after the query.
							sql.AppendLine("    (Case ");
							sql.AppendLine("        When (A.OwnerId=" + userId + ") Then 1 ");
							sql.AppendLine("        When (A.OwnerGradeId>=" + subRange.GetInt("Min") + " And A.OwnerGradeId<" + subRange.GetInt("Max") + " And A.OwnerGradeId>0 And A.Share<>2) Then 1 ");
							sql.AppendLine("        Else (Select Count(*) From TR_POPEM Where ResourceId=A.ResourceId And ResourceType=A.ResourceType And ( ( (OwnerId=" + userId + " Or OwnerId=0) And OwnerType=2) Or ((OwnerId=" + gradeId + " Or OwnerId=0 Or (OwnerId>=" + upRange.GetInt("Min") + " And OwnerId<" + upRange.GetInt("Max") + " And OwnerId%" + upRange.GetInt("Basic") + "=0)) And OwnerType=1) ) And Download>0) ");
							sql.AppendLine("    End) As CanDownload, ");
							sql.AppendLine("    (Case ");
							sql.AppendLine("        When (A.OwnerId=" + userId + ") Then 1 ");
							sql.AppendLine("        When (A.OwnerGradeId>=" + subRange.GetInt("Min") + " And A.OwnerGradeId<" + subRange.GetInt("Max") + " And A.OwnerGradeId>0 And A.Share<>2) Then 1 ");
							sql.AppendLine("        Else (Select Count(*) From TR_POPEM Where ResourceId=A.ResourceId And ResourceType=A.ResourceType And ( ( (OwnerId=" + userId + " Or OwnerId=0) And OwnerType=2) Or ((OwnerId=" + gradeId + " Or OwnerId=0 Or (OwnerId>=" + upRange.GetInt("Min") + " And OwnerId<" + upRange.GetInt("Max") + " And OwnerId%" + upRange.GetInt("Basic") + "=0)) And OwnerType=1) ) And Manage>0) ");
							sql.AppendLine("    End) As CanManage,'' As CanPassword, ");
							sql.AppendLine("    (Select IsDefault From TR_STORAGE Where StorageID=A.StorageId) As IsDefault, ");
							sql.AppendLine("    (Select Case When Nick is null Or rTrim(lTrim(Nick))='' Then Username Else Nick END From TU_USER Where UserId=A.OwnerId) As OwnerName ");
							sql.AppendLine(" From ");
							sql.AppendLine(unionSql.ToString());
							// Visibility mirrors the member rule in TreeNodes: the item is owned,
							// or has Share 1 with either a SubRange owner grade or a matching
							// TR_POPEM row for this exact item.
							sql.AppendLine(" Where (A.OwnerId=" + userId + " Or ");
							sql.AppendLine("       (A.Share=1 And ( ");
							sql.AppendLine("           (A.OwnerGradeId>=" + subRange.GetInt("Min") + " And A.OwnerGradeId<" + subRange.GetInt("Max") + " And A.OwnerGradeId>0) Or ");
							sql.AppendLine("           Exists(Select * From TR_POPEM Where ResourceId=A.ResourceId And ResourceType=A.ResourceType And ( ( (OwnerId=" + userId + " Or OwnerId=0) And OwnerType=2) Or ((OwnerId=" + gradeId + " Or OwnerId=0 Or (OwnerId>=" + upRange.GetInt("Min") + " And OwnerId<" + upRange.GetInt("Max") + " And OwnerId%" + upRange.GetInt("Basic") + "=0)) And OwnerType=1) ) ) ) ) )");	
							sql.AppendLine(" Order By " + order);
							countSql.AppendLine(" Select Count(*) From ");
							countSql.AppendLine(unionSql.ToString());
							countSql.AppendLine(" Where (A.OwnerId=" + userId + " Or ");
							countSql.AppendLine("       (A.Share=1 And ( ");
							countSql.AppendLine("           (A.OwnerGradeId>=" + subRange.GetInt("Min") + " And A.OwnerGradeId<" + subRange.GetInt("Max") + " And A.OwnerGradeId>0) Or ");
							countSql.AppendLine("           Exists(Select * From TR_POPEM Where ResourceId=A.ResourceId And ResourceType=A.ResourceType And ( ( (OwnerId=" + userId + " Or OwnerId=0) And OwnerType=2) Or ((OwnerId=" + gradeId + " Or OwnerId=0 Or (OwnerId>=" + upRange.GetInt("Min") + " And OwnerId<" + upRange.GetInt("Max") + " And OwnerId%" + upRange.GetInt("Basic") + "=0)) And OwnerType=1) ) ) ) ) )");	
							break;
						case 1: // 普通权限:	Path+ShareIcon+IsDefault+OwnerName+IO权限+CanPassword
							sql.AppendLine(" Select A.*, ");
							sql.AppendLine("    (Case ");
							sql.AppendLine("        When (A.OwnerId=" + userId + ") Then 1 ");
							sql.AppendLine("        Else (Select Count(*) From TR_POPEM Where ResourceId=A.ResourceId And ResourceType=A.ResourceType And ( ( (OwnerId=" + userId + " Or OwnerId=0) And OwnerType=2) Or ((OwnerId=" + gradeId + " Or OwnerId=0 Or (OwnerId>=" + upRange.GetInt("Min") + " And OwnerId<" + upRange.GetInt("Max") + " And OwnerId%" + upRange.GetInt("Basic") + "=0)) And OwnerType=1) ) And Download>0) ");
							sql.AppendLine("    End) As CanDownload, ");
							sql.AppendLine("    (Case ");
							sql.AppendLine("        When (A.OwnerId=" + userId + ") Then 1 ");
							sql.AppendLine("        Else (Select Count(*) From TR_POPEM Where ResourceId=A.ResourceId And ResourceType=A.ResourceType And ( ( (OwnerId=" + userId + " Or OwnerId=0) And OwnerType=2) Or ((OwnerId=" + gradeId + " Or OwnerId=0 Or (OwnerId>=" + upRange.GetInt("Min") + " And OwnerId<" + upRange.GetInt("Max") + " And OwnerId%" + upRange.GetInt("Basic") + "=0)) And OwnerType=1) ) And Manage>0) ");
							sql.AppendLine("    End) As CanManage,");
							// Each item's password comes from its own rows only, with the same
							// preference order as the storage lookup.
							sql.AppendLine("    (Select Top 1 Password From TR_POPEM Where ResourceId=A.ResourceId And ResourceType=A.ResourceType And ( ( (OwnerId=" + userId + " Or OwnerId=0) And OwnerType=2) Or ( (OwnerId=" + gradeId + " Or OwnerId=0 Or (OwnerId>=" + upRange.GetInt("Min") + " And OwnerId<" + upRange.GetInt("Max") + " And OwnerId%" + upRange.GetInt("Basic") + "=0)) And OwnerType=1)) Order By OwnerId Desc, OwnerType Asc) As CanPassword,");
							sql.AppendLine("    (Select IsDefault From TR_STORAGE Where StorageID=A.StorageId) As IsDefault, ");
							sql.AppendLine("    (Select Case When Nick is null Or rTrim(lTrim(Nick))='' Then Username Else Nick END From TU_USER Where UserId=A.OwnerId) As OwnerName ");
							sql.AppendLine(" From ");
							sql.AppendLine(unionSql.ToString());
							sql.AppendLine(" Where (A.OwnerId=" + userId + " Or ");
							sql.AppendLine("       (A.Share=1 And ");
							sql.AppendLine("            Exists(Select * From TR_POPEM Where ResourceId=A.ResourceId And ResourceType=A.ResourceType And ( ( (OwnerId=" + userId + " Or OwnerId=0) And OwnerType=2) Or ( (OwnerId=" + gradeId + " Or OwnerId=0 Or (OwnerId>=" + upRange.GetInt("Min") + " And OwnerId<" + upRange.GetInt("Max") + " And OwnerId%" + upRange.GetInt("Basic") + "=0)) And OwnerType=1) ) ) ) )");	
							sql.AppendLine(" Order By " + order);
							countSql.AppendLine(" Select Count(*) From ");
							countSql.AppendLine(unionSql.ToString());
							countSql.AppendLine(" Where (A.OwnerId=" + userId + " Or ");
							countSql.AppendLine("       (A.Share=1 And ");
							countSql.AppendLine("            Exists(Select * From TR_POPEM Where ResourceId=A.ResourceId And ResourceType=A.ResourceType And ( ( (OwnerId=" + userId + " Or OwnerId=0) And OwnerType=2) Or ( (OwnerId=" + gradeId + " Or OwnerId=0 Or (OwnerId>=" + upRange.GetInt("Min") + " And OwnerId<" + upRange.GetInt("Max") + " And OwnerId%" + upRange.GetInt("Basic") + "=0)) And OwnerType=1) ) ) ) )");	
							break;
						default:
							// 强制权限:	Path+ShareIcon+IsDefault+OwnerName+IO权限+CanPassword
							sql.AppendLine(" Select A.*, ");
							// Guests may download only when the row for everyone allows it, can
							// never manage, and see only Share 1 items that have such a row.
							sql.AppendLine("    (Select Count(*) From TR_POPEM Where ResourceId=A.ResourceId And ResourceType=A.ResourceType And OwnerId=0 And OwnerType=2 And Download>0) As CanDownload, 0 As CanManage, ");
							sql.AppendLine("    (Select Password From TR_POPEM Where ResourceId=A.ResourceId And ResourceType=A.ResourceType And OwnerId=0 And OwnerType=2) As CanPassword, ");
							sql.AppendLine("    (Select IsDefault From TR_STORAGE Where StorageID=A.StorageId) As IsDefault, ");
							sql.AppendLine("    (Select Case When Nick is null Or rTrim(lTrim(Nick))='' Then Username Else Nick END From TU_USER Where UserId=A.OwnerId) As OwnerName ");
							sql.AppendLine(" From ");
							sql.AppendLine(unionSql.ToString());
							sql.AppendLine(" Where (A.Share=1 And Exists(Select * From TR_POPEM Where ResourceId=A.ResourceId And ResourceType=A.ResourceType And OwnerId=0 And OwnerType=2 ) )");
							sql.AppendLine(" Order By " + order);	
							countSql.AppendLine(" Select Count(*) From ");
							countSql.AppendLine(unionSql.ToString());
							countSql.AppendLine(" Where (A.Share=1 And Exists(Select * From TR_POPEM Where ResourceId=A.ResourceId And ResourceType=A.ResourceType And OwnerId=0 And OwnerType=2 ) )");
							break;
					}
				}
				// 执行查询
				SXCL.Core.Table items = provider.SqlSelect(sql.ToString(), countSql.ToString(), pageId, pageSize, null);
				for (int i = 0; i < items.Count; i++) {

					int nodeId = items[i].GetInt("ResourceId");
					int nodeType = items[i].GetInt("ResourceType");
					// For folders and files, IsDefault comes from the item's storage, so items in
					// a default storage are recognised below.
					int isDefault = items[i].GetInt("IsDefault");
					string canPassword = items[i].GetString("CanPassword");

					// 节点
					if (nodeType == 1) {
						// Storage icons use 4 for default storages and 1 otherwise. User text is
						// HTML-encoded because these fields are built as markup with tags such as
						// <br />.
						string icon = items[i].GetInt("IsDefault") > 0 ? "4" : "1";
						items[i]["IconUrl"] = "Themes/Icons/icon_browser_" + icon + ".gif";
						items[i]["ThumbUrl"] = "Themes/Icons/icon_browser_" + icon + "_x.gif";
						items[i]["Tooltip"] = HttpUtility.HtmlEncode(items[i].GetString("OwnerName")) + " <img src=\"themes/icons/icon_arrow_white.gif\" />";
						items[i]["Hint"] = "名称：" + HttpUtility.HtmlEncode(items[i].GetString("Name")) + "<br />用户：" + HttpUtility.HtmlEncode(items[i].GetString("OwnerName")) + "<br />空间：" + SXCL.Base.ToSize(items[i].GetLong("Capacity")) + "<br />已用：" + SXCL.Base.ToSize(items[i].GetLong("Used")) + "<br />说明：" + HttpUtility.HtmlEncode(items[i].GetString("Remark"));
						items[i]["SubName"] = HttpUtility.HtmlEncode(items[i].GetString("Name"));
					} else if (nodeType == 2) {
						items[i]["IconUrl"] = "Themes/Icons/icon_browser_2.gif";
						items[i]["ThumbUrl"] = "Themes/Icons/icon_browser_2_x.gif";
						// The folder tooltip shows the id zero-padded to 8 digits, so 101 becomes
						// "00000101", the same number shown in SubName.
						items[i]["Tooltip"] = "快捷:" + nodeId.ToString().PadLeft(8, System.Convert.ToChar("0"));
						items[i]["Hint"] = "名称：" + HttpUtility.HtmlEncode(items[i].GetString("Name")) + "<br />用户：" + HttpUtility.HtmlEncode(items[i].GetString("OwnerName")) + "<br />说明：" + HttpUtility.HtmlEncode(items[i].GetString("Remark"));
						// Top-level folders of a default storage never get edit links: CanManage
						// is cleared before the check below, so only the removal link can be set,
						// and only when the name carries the deleted-user mark.
						if (isDefault > 0 && items[i].GetInt("ParentId") == 0) {	// 桌面目录
							if (items[i].GetString("Name").IndexOf("(用户已删除)") >= 0) {	// 可能因删除用户带来的
								items[i]["Manage"] = "<a href=\"javascript:doResourceRemove(" + nodeId + ");\" title=\"删除此用户私人文件夹\"><img src=\"themes/icons/icon_folder_remove.gif\" /></a>";
							}
							items[i]["CanManage"] = 0;
						}
						// When CanManage is positive, permission and edit links are added; the
						// value may be a count above 1.
						if (items[i].GetInt("CanManage") > 0) {	// 需要修改
							items[i]["Manage"] = "<a href=\"javascript:doResourcePopem(" + nodeId + ", 1, -1);\" title=\"权限设置\"><img src=\"themes/icons/icon_folder_share.gif\" /></a><a href=\"javascript:goResourceEdit(" + nodeId + ",2);\" title=\"修改信息\"><img src=\"themes/icons/icon_folder_edit.gif\" /></a>";
						}
						items[i]["SubName"] = "<span class=\"other\">[" + nodeId.ToString().PadLeft(8, System.Convert.ToChar("0")) + "]</span> " + HttpUtility.HtmlEncode(items[i].GetString("Name"));
					} else {

						int fileType = items[i].GetInt("Type");
						items[i]["IconUrl"] = "Data/Extension/Icon_" + items[i].GetString("Extension") + ".jpg";
						// Uses Thumb, with the extension thumbnail as GetString's default, and
						// appends Last as a query string so the URL changes whenever Last changes.
						items[i]["ThumbUrl"] = items[i].GetString("Thumb", "Data/Extension/Thumb_" + items[i].GetString("Extension") + ".jpg") + "?" + items[i].GetString("Last");
						// A Height of "正在处理.." replaces the type-specific tooltip. Otherwise type
						// 1 shows Width * Height, types 2 and 3 show Duartion, type 5 shows
						// Company, and any other type shows the formatted Length.
						if (items[i].GetString("Height") == "正在处理..") { 
							items[i]["Tooltip"] = "正在处理..";
						} else {
							if (fileType == 1) {
								items[i]["Tooltip"] = "尺寸:" + items[i].GetString("Width") + " * " + items[i].GetString("Height");
							}
							else if (fileType == 2 || fileType == 3) {
								items[i]["Tooltip"] = "长度:" + items[i].GetString("Duartion");
							} else if (fileType == 5) {
								items[i]["Tooltip"] = "公司:" + items[i].GetString("Company");
							} else {
								items[i]["Tooltip"] = SXCL.Base.ToSize(items[i].GetLong("Length"));
							}
						}
						items[i]["Hint"] = "名称：" + HttpUtility.HtmlEncode(items[i].GetString("Name")) + "<br />用户：" + HttpUtility.HtmlEncode(items[i].GetString("OwnerName")) + "<br />状态：" + items[i].GetString("TreatRemark");
						if (items[i].GetInt("CanManage") > 0) {	// 需要修改
							items[i]["Manage"] = "<a href=\"javascript:goResourceEdit(" + nodeId + ",3);\" title=\"修改信息\"><img src=\"themes/icons/icon_file_edit.gif\" /></a>";
						}
						// The file's SubName appends its formatted Length after the encoded name.
						items[i]["SubName"] = HttpUtility.HtmlEncode(items[i].GetString("Name")) + " <span class=\"other\">(" + SXCL.Base.ToSize(items[i].GetLong("Length")) + ")</span>";
					}

					// Set ShareIcon
					if (nodeType == 3) {
						items[i]["ShareIcon"] = 2;	// 文件始终为私有
					} else if (nodeType == 1 && isDefault > 0) {
						items[i]["ShareIcon"] = 2;	// 网络硬盘为私有
					} else if (canPassword == null || canPassword.Trim() == "") {
						items[i]["ShareIcon"] = items[i]["Share"];
					} else {
                        items[i]["ShareIcon"] = HasPassword(nodeId, nodeType, items[i].GetString("Path"), canPassword, allPassword) ? 1 : 3;
					}
				}
				return items;
			}
		}



		// 提供资源访问的密码 -------------------------------------------------
		public static SXCL.Core.Result AddPassword(SXCL.Core.Hash querys) {
			// Every action here must pass VerityId first; a failed check returns code 1 with the
			// same message and changes nothing.
			if (SXCL.Current.VerityId(querys.GetString("VerityId"), 60)) {
				int resourceId = querys.GetInt("ResourceId");
				int resourceType = querys.GetInt("ResourceType");
				SXCL.Core.Hash ticket = Global.GetTicket(true);
				SXCL.Core.Hash upRange = TeldeRen.Db.Manage.Grade.UpRange(ticket.GetInt("GradeId"));
				using (SXCL.Data.SqlProvider client = new SXCL.Data.SqlProvider(Global.ConnectionString)) {
					// 与列表的 CanPassword 相同：登录用户取适用于其本人或分组的第一条密码，游客取访客密码
					string pass = SXCL.Base.ToString(client.SqlScalar(ticket.GetInt("UserId") > 0
						? "Select Top 1 Password From TR_POPEM Where ResourceId=" + resourceId + " And ResourceType=" + resourceType + " And ( ( (OwnerId=" + ticket.GetInt("UserId") + " Or OwnerId=0) And OwnerType=2) Or ( (OwnerId=" + ticket.GetInt("GradeId") + " Or OwnerId=0 Or (OwnerId>=" + upRange.GetInt("Min") + " And OwnerId<" + upRange.GetInt("Max") + " And OwnerId%" + upRange.GetInt("Basic") + "=0)) And OwnerType=1)) Order By OwnerId Desc, OwnerType Asc"
						: "Select Password From TR_POPEM Where ResourceId=" + resourceId + " And ResourceType=" + resourceType + " And OwnerId=0 And OwnerType=2", null));
					// On a match, the entered password is stored under the node's SubPath key. The
					// session Hash is created when it is absent or not a Hash. Example: folder 205
					// with Path "1>101/" is stored under "1>101/205/", and HasPassword then treats
					// it, and descendants with the same password, as unlocked.
					if (pass == querys.GetString("Password")) {
						string path = SubPath(resourceId, resourceType);
						object hash = SXCL.Current.Session(Global.BROWSERPASSWORDSESSION);
						SXCL.Core.Hash allPassword;
						if (hash == null || hash.GetType().Name != "Hash") { 
							allPassword = new SXCL.Core.Hash();
						} else {
							allPassword = (SXCL.Core.Hash)hash;
						}
						allPassword[path] = querys.GetString("Password");
						// Writing the Hash back keeps it in the session, including when it was
						// newly created above.
						SXCL.Current.Session(Global.BROWSERPASSWORDSESSION, allPassword);
						return new SXCL.Core.Result(0, "恭喜您！访问密码正确");
					}
					return new SXCL.Core.Result(1, "很抱歉！您提供的访问密码有误");
                }
			}
			return new SXCL.Core.Result(1, "不安全的网页请求，请返回上一页重试");
		}


		// 剪切资源 -----------------------------------------------------------
		public static SXCL.Core.Result Cut(SXCL.Core.Hash querys) {
			if (SXCL.Current.VerityId(querys.GetString("VerityId"), 60)) {
				// Cut and Copy share one clipboard session value, "mode#Current#Resources", with
				// mode 1 for cut and 2 for copy; each call replaces the previous value. No
				// resource is checked here, and the count is the length of what ToStrings returns
				// for Resources.
				string[] items = SXCL.Base.ToStrings(querys.GetString("Resources"));
				SXCL.Current.Session(Global.BROWSERCLIPBOARD, "1#" + querys.GetString("Current") + "#" + querys.GetString("Resources"));
				return new SXCL.Core.Result(0, "剪切 " + items.Length + " 个资源成功");
			}
			return new SXCL.Core.Result(1, "不安全的网页请求，请返回上一页重试");
		}


		// 复制资源 -----------------------------------------------------------
		public static SXCL.Core.Result Copy(SXCL.Core.Hash querys) {
			if (SXCL.Current.VerityId(querys.GetString("VerityId"), 60)) {
				string[] items = SXCL.Base.ToStrings(querys.GetString("Resources"));
				// Same as Cut, except for the leading 2.
				SXCL.Current.Session(Global.BROWSERCLIPBOARD, "2#" + querys.GetString("Current") + "#" + querys.GetString("Resources"));
				return new SXCL.Core.Result(0, "复制 " + items.Length + " 个资源成功");
			}
			return new SXCL.Core.Result(1, "不安全的网页请求，请返回上一页重试");
		}


		// 快捷访问 -----------------------------------------------------------
		public static SXCL.Core.Result Short(SXCL.Core.Hash querys) {
			if (SXCL.Current.VerityId(querys.GetString("VerityId"), 60)) {
				int resourceId = querys.GetInt("ResourceId");
				int resourceType = querys.GetInt("ResourceType");
				// Only folders can be reached this way: types 1 and 3 are refused, and any other
				// type is looked up as a folder id.
				if (resourceId > 0) {
					SXCL.Core.Hash ticket = Global.GetTicket(true);
					if (resourceType == 3 || resourceType == 1) {
						return new SXCL.Core.Result(1, "文件或网络硬盘不能进行快捷访问");
					}
					SXCL.Core.Hash node = Folder.Detail(resourceId);
					// A missing folder shows up as a Detail row without a positive FolderId.
					if (node.GetInt("FolderId") > 0) {
						int storageId = node.GetInt("StorageId");
						int folderId = node.GetInt("FolderId");
						// Success messages end with "#" followed by the id chain from NodePath,
						// for example "...[Disk>A/]#1_1,101_2". Both access outcomes return code 0
						// and differ only in their text. The check passes the raw ticket Popem,
						// not the adjusted level the listings use.
						if (Popem.Exists(resourceId, resourceType, ticket.GetInt("UserId"), ticket.GetInt("GradeId"), ticket.GetInt("Popem"), "ResourceId")) {
							if (Popem.NeedPassword(resourceId, resourceType, ticket.GetInt("UserId"), ticket.GetInt("GradeId"), ticket.GetInt("Popem"))) {
								return new SXCL.Core.Result(0, "访问路径[" + NodePath(storageId, folderId, "{2}") + "]需要提供密码#" + NodePath(storageId, folderId));
							} else {
								return new SXCL.Core.Result(0, "立刻跳转至路径[" + NodePath(storageId, folderId, "{2}") + "]#" + NodePath(storageId, folderId));
							}
						} else {
							return new SXCL.Core.Result(1, "您没有对资源[" + NodePath(storageId, folderId, "{2}") + "]的访问权限");
						}
					} else {
						return new SXCL.Core.Result(1, "要访问的资源不存在或已删除");
					}
				}
				return new SXCL.Core.Result(1, "您提供的资源无效");
			}
			return new SXCL.Core.Result(1, "不安全的网页请求，请返回上一页重试");
		}


		// 逆时针 -------------------------------------------------------------
		public static SXCL.Core.Result TurnLeft(SXCL.Core.Hash querys) {
			if (SXCL.Current.VerityId(querys.GetString("VerityId"), 60)) {
				using (SXCL.Data.SqlProvider client = new SXCL.Data.SqlProvider(Global.ConnectionString)) {
					// Queues a rotation by resetting Treat to 0 and setting TreatRemark on the
					// selected files, skipping files whose remark says they are being processed.
					// The call succeeds only when at least one row changed, and ToIdList keeps
					// only file ids.
					if (client.SqlQuery("Update TR_FILE Set Treat=0,TreatRemark='等待左旋转' Where FileId In (" + ToIdList(querys.GetString("Resources")) + ") And TreatRemark<>'正在处理..'", null) > 0) {
						return new SXCL.Core.Result(0, "提交左旋转图片命令成功，后台转码服务会自动对图片进行旋转操作");
					}
					return new SXCL.Core.Result(1, "提交左旋转图片命令失败");
				}
			}
			return new SXCL.Core.Result(1, "不安全的网页请求，请返回上一页重试");
		}


		// 顺时针 -------------------------------------------------------------
		public static SXCL.Core.Result TurnRight(SXCL.Core.Hash querys) {
			if (SXCL.Current.VerityId(querys.GetString("VerityId"), 60)) {
				using (SXCL.Data.SqlProvider client = new SXCL.Data.SqlProvider(Global.ConnectionString)) {
					// Same as TurnLeft, with the right-rotation remark.
					if (client.SqlQuery("Update TR_FILE Set Treat=0,TreatRemark='等待右旋转' Where FileId In (" + ToIdList(querys.GetString("Resources")) + ") And TreatRemark<>'正在处理..'", null) > 0) {
						return new SXCL.Core.Result(0, "提交右旋转图片命令成功，后台转码服务会自动对图片进行旋转操作");
					}
					return new SXCL.Core.Result(1, "提交右旋转图片命令失败");
				}
			}
			return new SXCL.Core.Result(1, "不安全的网页请求，请返回上一页重试");
		}


		// 排序须为列名列表(可带Asc/Desc)
		private static string ToOrder(string order) {
			// Each comma part must be one column name made of word characters, dots or brackets,
			// optionally followed by Asc or Desc in any case. "Name Asc, [First] Desc" passes,
			// while "Name Asc Desc" or "Len(Name)" throws ArgumentException. An empty string
			// splits into one empty part, which fails, so callers must pass a sort.
			foreach (string part in SXCL.Base.ToString(order).Split(',')) {
				if (!System.Text.RegularExpressions.Regex.IsMatch(part, @"^\s*[\w\.\[\]]+(\s+(Asc|Desc))?\s*$", System.Text.RegularExpressions.RegexOptions.IgnoreCase)) {
					throw new ArgumentException("Invalid order", "order");
				}
			}
			// The string is returned unchanged, so the validation does not normalise spacing or
			// case.
			return order;
		}


		// 仅保留数字ID（浏览器所选为 "id_type"，只取文件 "id_3"）
		private static string ToIdList(string resources) {
			// Keeps bare numbers and "id_3" items, drops other types and non-numeric ids, and
			// rebuilds the list from the parsed integers. Example: "55_3,101_2,77,x_3" gives
			// "55,77". An item like "9_3_1" passes because only the second part is checked.
			System.Collections.Generic.List<string> ids = new System.Collections.Generic.List<string>();
			foreach (string item in SXCL.Base.ToStrings(resources)) {
				int id; string[] pair = item.Split('_');
				if ((pair.Length == 1 || pair[1] == "3") && int.TryParse(pair[0], out id)) { ids.Add(id.ToString()); }
			}
			return string.Join(",", ids.ToArray());
		}
	}
}
