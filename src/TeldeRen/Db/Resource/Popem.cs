/*
 * Checks and edits the access grants kept in TR_POPEM for storages, folders and files. Each row
 * pairs an owner (OwnerType 1 for a user group, 2 for a user, with OwnerId 0 standing for all
 * registered users or for anonymous visitors) with a resource (ResourceId, ResourceType). The
 * Exists and NeedPassword overloads read the resource's owner and Share value and match grant rows
 * against the caller's user id, their group and the groups in Grade.UpRange. AddPopem,
 * RemovePopem, SetShare and Inherit write the rows, reaching children either by path prefix or
 * through the files directly under one storage or folder. Each method that touches the database
 * opens its own SqlProvider, so no connection or transaction is shared between calls.
 */
using System;
using System.IO;
using System.Data;
using System.Data.SqlClient;

using SXCL;
using SXCL.Core;
using SXCL.Data;

using TeldeRen.Db.Manage;

namespace TeldeRen.Db.Resource
{
    /// <summary>
    /// Holds no state; every member is static.
    /// </summary>
    public class Popem
    {
        #region method

        /// 判断资源对个人或用户组拥有某权限
        /// 用户ID
        /// 用户组ID
        /// 权限等级:1.查看；2.下载；3.管理；4.上传；5.新建
        /// 权限要求
        public static bool Exists(int id, int type, int userId, int gradeId, int popem, string item)
        {
            // Branches on popem. At 3 or more, ownership or a Share value other than 2 is enough,
            // and item is ignored. At 2, grant rows, ownership or group ownership of the resource
            // count. At 1, grant rows or ownership count. At 0 or below, only the anonymous row
            // counts. item names the TR_POPEM column that must be above zero in a matching row.
            using (SqlProvider da = new SqlProvider(Global.ConnectionString))
            {
                // Doubling every "]" keeps the whole item text inside the [ ] identifier quoting
                // used below. A null item becomes an empty name.
                string column = (item ?? "").Replace("]", "]]");
                if (popem >= 3)
                {
                    // The table is chosen by type: 1 reads TR_STORAGE, 3 reads TR_FILE, and any
                    // other value reads TR_FOLDER.
                    Hash resource = da.SqlReader("Select OwnerId,OwnerGradeId,Share From " + (type == 1 ? " TR_STORAGE Where StorageId=" + id : type == 3 ? " TR_FILE Where FileId=" + id : " TR_FOLDER Where FolderId=" + id), null);
                    bool isOwner = resource.GetInt("OwnerId") == userId;
                    // Only Share 2 keeps non-owners out here. For example, a resource with Share 1
                    // gives true to a user who does not own it.
                    return isOwner || resource.GetInt("Share") != 2;
                }

                if (popem == 2)
                {
                    Hash upRange = Grade.UpRange(gradeId);
                    Hash subRange = Grade.SubRange(gradeId);
                    Hash resource = da.SqlReader("Select OwnerId,OwnerGradeId,Share From " + (type == 1 ? " TR_STORAGE Where StorageId=" + id : type == 3 ? " TR_FILE Where FileId=" + id : " TR_FOLDER Where FolderId=" + id), null);
                    bool isOwner = resource.GetInt("OwnerId") == userId;
                    // The resource's owner group must lie in [Min, Max) of the caller's SubRange,
                    // be positive, and have Share other than 2. For example, with Min 100 and Max
                    // 200, an OwnerGradeId of 150 passes, while 200 fails.
                    bool isOwnerGrade = resource.GetInt("OwnerGradeId") >= subRange.GetInt("Min")
                        && resource.GetInt("OwnerGradeId") < subRange.GetInt("Max")
                        && resource.GetInt("OwnerGradeId") > 0
                        && resource.GetInt("Share") != 2;
                    // The grant-row count is evaluated first, so it runs even for the owner.
                    // Enclosing groups match only when OwnerId is divisible by Basic. For example,
                    // with Min 1000, Max 2000 and Basic 100, a group row with OwnerId 1100
                    // matches, but one with 1150 does not.
                    return Base.ToInt(da.SqlScalar("Select Count(*) From TR_POPEM Where ResourceId=" + id + " And ResourceType=" + type + " And ( ( (OwnerId=" + userId + " Or OwnerId=0) And OwnerType=2) Or ((OwnerId=" + gradeId + " Or OwnerId=0 Or (OwnerId>=" + upRange.GetInt("Min") + " And OwnerId<" + upRange.GetInt("Max") + " And OwnerId%" + upRange.GetInt("Basic") + "=0)) And OwnerType=1) ) And [" + column + "]>0 ", null)) > 0 || isOwner || isOwnerGrade;
                }
                if (popem == 1)
                {
                    Hash upRange = Grade.UpRange(gradeId);
                    Hash resource = da.SqlReader("Select OwnerId, OwnerGradeId From " + (type == 1 ? " TR_STORAGE Where StorageId=" + id : type == 3 ? " TR_FILE Where FileId=" + id : " TR_FOLDER Where FolderId=" + id), null);
                    bool isOwner = resource.GetInt("OwnerId") == userId;
                    return Base.ToInt(da.SqlScalar("Select Count(*) From TR_POPEM Where ResourceId=" + id + " And ResourceType=" + type + " And ( ( (OwnerId=" + userId + " Or OwnerId=0) And OwnerType=2) Or ((OwnerId=" + gradeId + " Or OwnerId=0 Or (OwnerId>=" + upRange.GetInt("Min") + " And OwnerId<" + upRange.GetInt("Max") + " And OwnerId%" + upRange.GetInt("Basic") + "=0)) And OwnerType=1) ) And [" + column + "]>0 ", null)) > 0 || isOwner;
                }
                // For popem 0 or below, only the anonymous row (OwnerId 0, OwnerType 2) is
                // consulted.
                return Base.ToInt(da.SqlScalar("Select Count(*) From TR_POPEM Where ResourceId=" + id + " And ResourceType=" + type + " And OwnerId=0 And OwnerType=2 And [" + column + "]>0 ", null)) > 0;
            }
        }

        /// 判断资源对个人或用户组是否可见（同快捷访问的检查）
        public static bool Exists(int id, int type, int userId, int gradeId, int popem)
        {
            // The test ResourceId>0 holds for every matching row when id is positive. So this asks
            // whether any grant row applies to the caller at all.
            return Exists(id, type, userId, gradeId, popem, "ResourceId");
        }

        public static bool Exists(int id, int type, int ownerId, int ownerType)
        {
            using (SqlProvider da = new SqlProvider(Global.ConnectionString))
            {
                // Requires an exact owner and resource match, with no OwnerId 0 or group-range
                // widening. AddPopem uses this to choose between UPDATE and INSERT.
                return Base.ToInt(da.SqlScalar("Select Count(*) From TR_POPEM Where OwnerId=" + ownerId + " And OwnerType=" + ownerType + " And ResourceId=" + id + " And ResourceType=" + type, null)) > 0;
            }
        }
        /// 判断资源对个人或用户组是否需要密码
        /// 用户ID
        /// 用户组ID
        /// 权限等级:1.查看；2.下载；3.管理；4.上传；5.新建
        public static bool NeedPassword(int id, int type, int userId, int gradeId, int popem)
        {
            // Reports whether a password prompt applies. Only popem 1 checks the caller's rows;
            // values of 0 or below check only the anonymous row.
            using (SqlProvider da = new SqlProvider(Global.ConnectionString))
            {
                // Levels above 1 never require a password.
                if (popem > 1)
                {
                    return false;
                }

                if (popem == 1)
                {
                    Hash upRange = Grade.UpRange(gradeId);
                    // Type 1 reads TR_STORAGE; every other type reads TR_FOLDER.
                    Hash resource = da.SqlReader("Select OwnerId, OwnerGradeId From " + (type == 1 ? " TR_STORAGE Where StorageId=" + id : " TR_FOLDER Where FolderId=" + id), null);
                    bool isOwner = resource.GetInt("OwnerId") == userId;
                    // Matches the same rows as Exists. Only the first row under OwnerId Desc,
                    // OwnerType Asc is read, so a specific owner outranks the OwnerId 0 rows, and
                    // a group row comes before a user row with the same id. That single row's
                    // Password decides the result. The resource owner never needs a password.
                    return !Base.IsNull(da.SqlScalar("Select Top 1 Password From TR_POPEM Where ResourceId=" + id + " And ResourceType=" + type + " And ( ( (OwnerId=" + userId + " Or OwnerId=0) And OwnerType=2) Or ( (OwnerId=" + gradeId + " Or OwnerId=0 Or (OwnerId>=" + upRange.GetInt("Min") + " And OwnerId<" + upRange.GetInt("Max") + " And OwnerId%" + upRange.GetInt("Basic") + "=0)) And OwnerType=1)) Order By OwnerId Desc, OwnerType Asc", null)) && !isOwner;
                }
                // Only the anonymous row's Password is checked here.
                return !Base.IsNull(da.SqlScalar("Select Password From TR_POPEM Where ResourceId=" + id + " And ResourceType=" + type + " And OwnerId=0 And OwnerType=2", null));
            }
        }

        public static string OwnerName(int ownerId, int ownerType)
        {
            // OwnerId 0 or below names one of the two catch-all owners instead of a stored user or
            // group.
            if (ownerId > 0)
            {
                if (ownerType == 2)
                {
                    Hash user = User.Detail(ownerId);
                    // Users are shown as Nick(Username).
                    return user.GetString("Nick") + "(" + user.GetString("Username") + ")";
                }
                else
                {
                    Hash grade = Grade.Detail(ownerId);
                    return grade.GetString("Name");
                }
            }
            else
            {
                // OwnerType 2 yields "anonymous visitor"; any other type yields "all registered
                // users".
                return ownerType == 2 ? "匿名访客" : "所有注册用户";
            }
        }

        public static Hash Anonymous(int id, int type)
        {
            using (SqlProvider da = new SqlProvider(Global.ConnectionString))
            {
                // Reads only the anonymous row (OwnerId 0, OwnerType 2) of the given resource.
                return da.DoReader("TR_POPEM", "*", true, "ResourceId=" + id, "ResourceType=" + type, "OwnerId=0 And OwnerType=2", "OwnerType Asc");
            }
        }
        /// 返回包括用户名称的拥有者列表
        /// 返回长度
        /// 拥有者列表
        public static Table Owners(string key, int length)
        {
            // Builds a name-prefix search over groups and users, for choosing whom to grant
            // access.
            using (SqlProvider da = new SqlProvider(Global.ConnectionString))
            {
                //only GradeOwner
                string gradeSql = "(SELECT GradeId As OwnerId, Name, 1 As OwnerType FROM TS_GRADE WHERE Name Like @Key + '%')";
                //only UserOwner
                string userSql = "(SELECT UserId As OwnerId, (Nick + '[' + Username+ ']') As Name, 2 As OwnerType FROM TU_USER Where Username Like @Key + '%' Or Nick Like @Key + '%')";
                // length is written into TOP directly, while key travels as a parameter. A null
                // key becomes "", so LIKE '%' matches every name. UNION removes identical rows,
                // and the rows are sorted by display name and then id.
                return da.SqlSelect("SELECT Top " + length + " * FROM (" + gradeSql + " UNION " + userSql + ") As A Order By A.Name Asc, A.OwnerId Asc", new SqlParameter[] { new SqlParameter("@Key", key ?? "") });

            }
        }

        public static Table Owners(int parentId, string parentPath)
        {
            using (SqlProvider da = new SqlProvider(Global.ConnectionString))
            {
                Hash subRange = Grade.SubRange(parentId);
                // When Basic is positive, every occurrence of Basic's text is removed from
                // parentPath. For example, Basic 100 with "1100" gives "1". Otherwise, each "1" is
                // removed and "00" is appended, so "11" gives "00".
                string padding = subRange.GetInt("Basic") > 0 ? parentPath.Replace(subRange.GetString("Basic"), "") : parentPath.Replace("1", "") + "00";
                //only GradeOwner
                string gradeSql = "(SELECT GradeId As OwnerId, Name, 1 As OwnerType, Basic, (Childs + (Select Count(*) From TU_USER Where GradeId=TS_GRADE.GradeId)) As Childs, Replace(@ParentPath, lTrim(Basic), '') As Padding FROM TS_GRADE WHERE GradeId>" + subRange.GetInt("Min") + " And GradeId<" + subRange.GetInt("Max") + " And GradeId%" + subRange.GetInt("Basic") + "=0)";
                //only UserOwner
                string userSql = "(SELECT UserId As OwnerId, (Nick + '[' + Username+ ']') As Name, 2 As OwnerType, " + subRange.GetInt("Basic") + " As Basic, 0 As Childs, @Padding As Padding FROM TU_USER Where GradeId=" + parentId + ")";
                // Returns the groups strictly between Min and Max whose id is divisible by Basic,
                // plus the users whose GradeId is parentId. A group's Childs adds its direct user
                // count, and its Padding is computed in SQL from its own Basic. User rows get
                // Childs 0 and the padding computed above.
                return da.SqlSelect("SELECT * FROM (" + gradeSql + " UNION " + userSql + ") As A ", new SqlParameter[] { new SqlParameter("@ParentPath", parentPath), new SqlParameter("@Padding", padding) });
            }
        }

        /// 返回所有的权限列表
        /// 资源Id:档案室Id；文件夹Id
        /// 资源类型:1.档案室；2.文件夹；3.文件
        public static Table All(int id, int type)
        {
            using (SqlProvider da = new SqlProvider(Global.ConnectionString))
            {
                // Groups come before users, and within each type the OwnerId 0 row sorts first.
                return da.SqlSelect("Select * From TR_POPEM Where ResourceId=" + id + " And ResourceType=" + type + " Order By OwnerType Asc, OwnerId Asc", null);
            }

        }
        /// 继承父文件权限
        /// 资源类型:1.档案室；2.文件夹；3.文件
        /// 父档案室ID
        /// 父文件夹ID
        public static Result Inherit(int storageId, int folderId, int id, int type, string path)
        {
            // Copies every grant row of the parent onto the new resource, replacing ResourceId,
            // ResourceType and ResourcePath. Permissions and passwords are kept.
            using (SqlProvider da = new SqlProvider(Global.ConnectionString))
            {
                string sql = "INSERT INTO TR_POPEM (OwnerId,OwnerType,OwnerName,ResourceId,ResourceType,ResourcePath,[Create],Upload,Manage,Download,Password) ";
                // The parent folder is used when folderId is positive; otherwise the storage is
                // used.
                sql += folderId > 0 ? "Select OwnerId,OwnerType,OwnerName," + id + "," + type + ",@Path,[Create],Upload,Manage,Download,Password From TR_POPEM Where ResourceId=" + folderId + " And ResourceType=2" : "Select OwnerId,OwnerType,OwnerName," + id + "," + type + ",@Path,[Create],Upload,Manage,Download,Password From TR_POPEM Where ResourceId=" + storageId + " And ResourceType=1";
                da.SqlQuery(sql, new SqlParameter[] { new SqlParameter("@Path", path ?? "") });
            }
            // Success is returned even when the parent had no rows to copy.
            return new Result(Result.SUCCESS, "继承上级对象权限成功");
        }
        /// 资源类型:1.档案室；2.文件夹；3.文件
        public static Result SetShare(int share, int id, int type, int setChild)
        {
            using (SqlProvider da = new SqlProvider(Global.ConnectionString))
            {
                // Type 1 is its own storage; other types look up StorageId through
                // Folder.Detail(id).
                int storageId = type == 1 ? id : Folder.Detail(id).GetInt("StorageId");
                // Storage-level files are those with ParentId 0.
                int parentId = type == 1 ? 0 : id;
                // Single quotes are doubled because the path is written inside a LIKE string
                // literal below. A null path becomes "", which would match every row.
                string path = (Resource.SubPath(id, type) ?? "").Replace("'", "''");
                // Only types 1 and 2 update their own Share; type 3 falls through.
                switch (type)
                {
                    case 1:
                        da.DoUpdate("TR_STORAGE", new Hash("Share=" + share), true, "StorageId=" + id);
                        break;
                    case 2:
                        da.DoUpdate("TR_FOLDER", new Hash("Share=" + share), true, "FolderId=" + id);
                        break;
                }
                // With setChild, every folder and file under the path prefix changes. Without it,
                // only the files directly under the storage or folder change.
                if (setChild > 0)
                {
                    da.DoUpdate("TR_FOLDER", new Hash("Share=" + share), true, "Path Like '" + path + "%'");
                    da.DoUpdate("TR_FILE", new Hash("Share=" + share), true, "Path Like '" + path + "%'");
                }
                else
                {
                    da.DoUpdate("TR_FILE", new Hash("Share=" + share), true, "StorageId=" + storageId, "ParentId=" + parentId);
                }
                // Share 2 is the value Exists treats as closed to non-owners, so the matching
                // grant rows are removed too.
                if (share == 2)
                {
                    da.DoDelete("TR_POPEM", true, "ResourceId=" + id, "ResourceType=" + type);
                    if (setChild > 0)
                    {
                        da.DoDelete("TR_POPEM", true, "ResourcePath Like '" + path + "%'");
                    }
                    else
                    {
                        // Removes file grants only for files lying directly under this storage or
                        // folder.
                        da.DoDelete("TR_POPEM", true, "Exists(Select * From TR_FILE Where FileId=TR_POPEM.ResourceId And StorageId=" + storageId + " And ParentId=" + parentId + ")", "ResourceType=3");
                    }
                }
            }
            return new Result(Result.SUCCESS, "设置资源共享权限成功");
        }

        /// 添加权限
        /// 档案室/文件夹/文件ID
        /// 资源类型:1.档案室；2.文件夹；3.文件
        /// 下载权限:0.无；1.只看；2.有
        /// 管理权限:0.无；1.只看；2.有
        /// 上传权限:0.无；1.只看；2.有
        /// 新建权限:0.无；1.只看；2.有
        /// 设置密码:null.无；MD5
        public static Result AddPopem(int id, int type, int ownerId, int ownerType, int setChild, int download, int manage, int upload, int create, string password)
        {
            using (SqlProvider da = new SqlProvider(Global.ConnectionString))
            {
                // Without a password, the literal SQL null is written, so an update clears any
                // stored password.
                string pwd = Base.IsNull(password) ? "null" : "@Password";
                string ownerName = Popem.OwnerName(ownerId, ownerType);
                string upPath = Resource.UpPath(id, type);
                string subPath = Resource.SubPath(id, type);
                // Updates the owner's existing row or inserts a new one. A new row stores UpPath
                // as its ResourcePath.
                string sql = (Popem.Exists(id, type, ownerId, ownerType) ? "Update TR_POPEM Set Download=" + download + ",Manage=" + manage + ",Upload=" + upload + ",[Create]=" + create + ",Password=" + pwd + " Where OwnerId=" + ownerId + " And OwnerType=" + ownerType + " And ResourceId=" + id + " And ResourceType=" + type : "Insert Into TR_POPEM (OwnerId,OwnerType,OwnerName,ResourceId,ResourceType,ResourcePath,Download,Manage,Upload,[Create],Password) Values(" + ownerId + "," + ownerType + ",@OwnerName," + id + "," + type + ",@UpPath," + download + "," + manage + "," + upload + "," + create + "," + pwd + ")");
                // Children are touched only when the main statement changed a row.
                if (da.SqlQuery(sql, PopemParameters(ownerName, upPath, subPath, password)) > 0)
                {
                    if (setChild > 0)
                    {
                        // This batch inserts bare rows for every descendant folder and file
                        // lacking one for this owner, leaving the permission columns to table
                        // defaults. The following UPDATE then overwrites the values on all of this
                        // owner's rows under SubPath, including rows that already existed.
                        sql = "Insert Into TR_POPEM (OwnerId,OwnerType,OwnerName,ResourceId,ResourceType,ResourcePath) " +
                            "Select " + ownerId + "," + ownerType + ",@OwnerName,FolderId,2,Path From TR_FOLDER Where Path Like @SubPath + '%' And Not Exists(" +
                            "Select * From TR_POPEM P Where P.OwnerId=" + ownerId + " And P.OwnerType=" + ownerType + " And P.ResourceId=TR_FOLDER.FolderId And P.ResourceType=2" +
                            ");";
                        sql += "Insert Into TR_POPEM (OwnerId,OwnerType,OwnerName,ResourceId,ResourceType,ResourcePath) " +
                            "Select " + ownerId + "," + ownerType + ",@OwnerName,FileId,3,Path From TR_FILE Where Path Like @SubPath + '%' And Not Exists(" +
                            "Select * From TR_POPEM P Where P.OwnerId=" + ownerId + " And P.OwnerType=" + ownerType + " And P.ResourceId=TR_FILE.FileId And P.ResourceType=3" +
                            ");";
                        sql += "Update TR_POPEM Set Download=" + download + ",Manage=" + manage + ",Upload=" + upload + ",[Create]=" + create + ",Password=" + pwd + " Where OwnerId=" + ownerId + " And OwnerType=" + ownerType + " And ResourcePath Like @SubPath + '%';";
                        da.SqlQuery(sql, PopemParameters(ownerName, upPath, subPath, password));
                    }
                    else
                    {
                        // Without setChild, only the files directly under this storage or folder
                        // are given rows and values.
                        int storageId = type == 1 ? id : Folder.Detail(id).GetInt("StorageId");
                        int parentId = type == 1 ? 0 : id;
                        sql = "Insert Into TR_POPEM (OwnerId,OwnerType,OwnerName,ResourceId,ResourceType,ResourcePath) " +
                            "Select " + ownerId + "," + ownerType + ",@OwnerName,FileId,3,Path From TR_FILE Where StorageId=" + storageId + " And ParentId=" + parentId + " And Not Exists(" +
                            "Select * From TR_POPEM P Where P.OwnerId=" + ownerId + " And P.OwnerType=" + ownerType + " And P.ResourceId=TR_FILE.FileId And P.ResourceType=3" +
                            ");";
                        sql += "Update TR_POPEM Set Download=" + download + ",Manage=" + manage + ",Upload=" + upload + ",[Create]=" + create + ",Password=" + pwd + " Where OwnerId=" + ownerId + " And OwnerType=" + ownerType + " And ResourceType=3 And Exists(Select * From TR_FILE Where FileId=TR_POPEM.ResourceId And StorageId=" + storageId + " And ParentId=" + parentId + ");";
                        da.SqlQuery(sql, PopemParameters(ownerName, upPath, subPath, password));
                    }
                    return new Result(Result.SUCCESS, "添加资源共享成功");
                }
                // FAIL means neither the update nor the insert affected a row.
                return new Result(Result.FAIL, "添加资源共享失败");
            }
        }

        /// <summary>
        /// A fresh array is built for each SqlQuery call, so no SqlParameter instance is handed to
        /// two commands. Null strings become "", and a null password becomes DBNull.Value, since
        /// ADO.NET treats a null Value as not supplied.
        /// </summary>
        private static SqlParameter[] PopemParameters(string ownerName, string upPath, string subPath, string password)
        {
            return new SqlParameter[]
            {
                new SqlParameter("@OwnerName", ownerName ?? ""),
                new SqlParameter("@UpPath", upPath ?? ""),
                new SqlParameter("@SubPath", subPath ?? ""),
                new SqlParameter("@Password", (object)password ?? DBNull.Value)
            };
        }

        /// 删除关于文件的权限
        /// 资源ID
        /// 资源类型:1.档案室；2.文件夹；3.文件
        /// 用户ID
        /// 管理者类型:1.用户组；2.个人
        /// 删除子文件权限
        /// 操作结果
        public static Result RemovePopem(int id, int type, int ownerId, int ownerType, int setChild)
        {
            using (SqlProvider da = new SqlProvider(Global.ConnectionString))
            {
                // The subtree path is read before any deletion, and is used only when setChild is
                // positive.
                string path = Resource.SubPath(id, type);
                string sql = "Delete From TR_POPEM Where OwnerId=" + ownerId + " And OwnerType=" + ownerType + " And ResourceId=" + id + " And ResourceType=" + type;
                // Descendant rows are removed only when this owner had a row on the resource
                // itself; otherwise FAIL is returned and nothing else changes.
                if (da.SqlQuery(sql, null) > 0)
                {
                    if (setChild > 0)
                    {
                        // Deletes the owner's rows on every resource whose ResourcePath starts
                        // with the subtree path.
                        sql = "Delete From TR_POPEM Where OwnerId=" + ownerId + " And OwnerType=" + ownerType + " And ResourcePath Like @Path + '%'";
                        da.SqlQuery(sql, new SqlParameter[] { new SqlParameter("@Path", path ?? "") });
                    }
                    else
                    {
                        int storageId = type == 1 ? id : Folder.Detail(id).GetInt("StorageId");
                        int parentId = type == 1 ? 0 : id;
                        // Deletes the owner's grants only on files lying directly under this
                        // storage or folder.
                        sql = "Delete From TR_POPEM Where OwnerId=" + ownerId + " And OwnerType=" + ownerType + " And ResourceType=3 And Exists(Select * From TR_FILE Where FileId=TR_POPEM.ResourceId And StorageId=" + storageId + " And ParentId=" + parentId + ")";
                        da.SqlQuery(sql, null);
                    }

                    return new Result(Result.SUCCESS, "移除资源共享权限成功");
                }
                return new Result(Result.FAIL, "移除资源共享权限失败");
            }
        }

        #endregion
    }
}
