/*
 * Reads and changes folder rows in TR_FOLDER and the sharing permissions attached to them. The
 * command methods take the merged request Hash and validate its VerityId with Current.VerityId
 * (60) before anything else, and each returns a Result. They use Exists to block duplicate names
 * among siblings and Detail to load the target or parent. Permission rows are handled by
 * Db.Resource.Popem, and each success is written through Db.Resource.Log. A folder's Path holds
 * the storage id and then the ids of its ancestor folders; Create builds it from the parent and
 * passes it to Popem.Inherit.
 */
using System.Data.SqlClient;
using SXCL;
using SXCL.Core;
using SXCL.Data;

namespace TeldeRen.Db.Resource
{
    /// <summary>
    /// Every member is static and opens its own SqlProvider per call; no state is kept between
    /// calls.
    /// </summary>
    public class Folder
    {
        /// <summary>
        /// 检查目标路径下是否已有指定名称的文件夹
        /// </summary>
        /// <param name="folderId">指定上层文件夹，为0表示根目录</param>
        /// <param name="id">编辑时原要修改的编号，此编号不参与检测</param>
        /// <param name="name">文件夹的名称，此名称不能为空</param>
        /// <returns>true 表示已有指定名称的文件夹, false 表示没有指定名称的文件夹</returns>
        public static bool Exists(int storageId, int folderId, int id, string name)
        {
            using (SqlProvider dc = new SqlProvider(Global.ConnectionString))
            {
                // Counts folders with the same storage, parent and name, leaving out row id, so an
                // edit that keeps its own name is not a clash. The name goes through
                // Base.SqlFilter before it is quoted into the condition.
                return Base.ToInt(dc.DoScalar("TR_FOLDER", "Count(*)", true, "StorageId=" + storageId, "ParentId=" + folderId, "FolderId<>" + id, "Name='" + Base.SqlFilter(name) + "'")) > 0;
            }
        }

        /// <summary>
        /// 检查目标路径下是否已有指定名称的文件夹
        /// </summary>
        /// <param name="folderId">指定上层文件夹，为0表示根目录</param>
        /// <param name="name">文件夹的名称，此名称不能为空</param>
        /// <returns>true 表示已有指定名称的文件夹, false 表示没有指定名称的文件夹</returns>
        public static bool Exists(int storageId, int folderId, string name)
        {
            using (SqlProvider dc = new SqlProvider(Global.ConnectionString))
            {
                // Without an id to exclude, any same-named sibling counts; Create uses this form.
                return Base.ToInt(dc.DoScalar("TR_FOLDER", "Count(*)", true, "StorageId=" + storageId, "ParentId=" + folderId, "Name='" + Base.SqlFilter(name) + "'")) > 0;
            }
        }

        /// <summary>
        /// 获取用户的网络硬盘，主页中使用
        /// </summary>
        /// <returns>用户的硬盘对象，如果无效则返回空</returns>
        public static Hash Detail()
        {
            Hash userTicket = Global.GetTicket(true);
            //必须是已登录的用户
            if (userTicket.GetInt("UserId") > 0)
            {
                using (SqlProvider dc = new SqlProvider(Global.ConnectionString))
                {
                    // Finds the user's root folder in the default storage by the same name
                    // Document gives it, ParentId 0; Childs counts its direct subfolders. Until
                    // Document has run, no row matches.
                    return dc.DoReader("TR_FOLDER", "*,(Select Count(*) From TR_FOLDER F Where F.StorageId=TR_FOLDER.StorageId And F.ParentId=TR_Folder.FolderId) As Childs", true, "StorageId=" + Db.Manage.Storage.DefaultId(), "ParentId=0", "Name='" + Base.SqlFilter(userTicket.GetString("Username")) + "的资源'");
                }
            }
            else
            {
                // Anonymous visitors get an empty Hash, not null.
                return new Hash();
            }
        }

        /// <summary>
        /// 文件夹信息详情
        /// </summary>
        /// <param name="id">文件夹的编号（ID）</param>
        /// <returns>一个派生自Hashtable的具有文件夹信息的所有键的强类型哈希表，失败返回空哈希表</returns>
        public static Hash Detail(int id)
        {
            using (SqlProvider dc = new SqlProvider(Global.ConnectionString))
            {
                // ShareName is the TS_DICTIONARY value with Prefix FileShare whose Id equals the
                // folder's Share. OwnerName falls back to Username when Nick is null or only
                // spaces.
                return dc.DoReader("TR_FOLDER", "*, (Select Value From TS_DICTIONARY Where Id=TR_FOLDER.Share And Prefix='FileShare') As ShareName, (Select Case When Nick is null Or rTrim(lTrim(Nick))='' Then Username Else Nick END From TU_USER Where UserId=TR_FOLDER.OwnerId) As OwnerName", true, "FolderId=" + id);
            }
        }

        /// <summary>
        /// 创建我的资源文件夹
        /// </summary>
        public static Result Document(Hash querys)
        {
            //在此检测上传数据的合法性
            if (Current.VerityId(querys.GetString("VerityId"), 60))
            {
                //获取用户票据
                Hash userTicket = Global.GetTicket(true);
                //必须已登录，否则无权创建文件夹
                if (userTicket.GetInt("UserId") > 0)
                {
                    //提取默认的硬盘
                    int storageId = Db.Manage.Storage.DefaultId();
                    // A non-positive id means there is no default storage, so nothing is inserted.
                    if (storageId > 0)
                    {
                        Hash folderParams = new Hash();
                        folderParams["StorageId"] = storageId; folderParams["ParentId"] = 0;
                        // The name must equal the one Detail() looks up, or the root folder is not
                        // found again; user "demo" gets "demo的资源".
                        folderParams["Name"] = userTicket.GetString("Username") + "的资源"; folderParams["Remark"] = userTicket.GetString("Username") + "的私人存储空间";
                        folderParams["OwnerId"] = userTicket.GetInt("UserId"); folderParams["OwnerGradeId"] = userTicket.GetInt("GradeId");
                        // Share 2 is the value that Share logs as not shared. Path is the storage
                        // id plus '>', e.g. "4>" for storage 4, the same Path Create gives a
                        // top-level folder.
                        folderParams["Share"] = 2; folderParams["Path"] = storageId.ToString() + ">";
                        using (SqlProvider dc = new SqlProvider(Global.ConnectionString))
                        {
                            //如果操作成功
                            if (dc.DoInsert("TR_FOLDER", folderParams) > 0)
                            {
                                return new Result(Result.SUCCESS, "创建我的资源文件夹成功");
                            }
                            else
                            {
                                return new Result(Result.FAIL, "创建我的资源文件夹失败");
                            }
                        }
                    }
                    else
                    {
                        return new Result(Result.FAIL, "没有默认网络硬盘，无法创建");
                    }
                }
                else
                {
                    return new Result(Result.FAIL, "尚未登录或登录状态已过期");
                }
            }
            else
            {
                return new Result(Result.FAIL, "不安全的网页请求，请返回上一页重试");
            }
        }

        /// <summary>
        /// 创建一个新文件夹
        /// </summary>
        /// <param name="querys">创建文件夹时需要的参数键值对集合</param>
        /// <returns>封装结果的Result对象，Code为0表示成功，Context为信息描述</returns>
        public static Result Create(Hash querys)
        {
            //在此检测上传数据的合法性
            if (Current.VerityId(querys.GetString("VerityId"), 60))
            {
                // FolderId is the parent; 0 or below places the new folder at the storage root.
                int storageId = querys.GetInt("StorageId");
                int folderId = querys.GetInt("FolderId");
                //如果有重名的不允许新建
                if (Exists(storageId, folderId, querys.GetString("Name")))
                {
                    return new Result(Result.FAIL, "新建文件夹失败，文件夹[" + querys.GetString("Name") + "]已存在");
                }
                else
                {
                    //获取用户票据
                    Hash userTicket = Global.GetTicket(true);
                    //上级文件夹（如果是根文件夹则按存储库默认参数）
                    Hash folder = (folderId <= 0) ? Db.Manage.Storage.Detail(storageId) : Folder.Detail(folderId);
                    Hash folderParams = new Hash();
                    folderParams["StorageId"] = storageId; folderParams["ParentId"] = folderId;
                    folderParams["Name"] = querys.GetString("Name"); folderParams["Remark"] = querys.GetString("Remark");
                    folderParams["OwnerId"] = userTicket.GetInt("UserId"); folderParams["OwnerGradeId"] = userTicket.GetInt("GradeId");
                    // Share is copied from the parent folder, or from the storage record at the
                    // root. Path: at the root of storage 4 it is "4>"; under folder 12 (Path "4>")
                    // it is "4>12/"; under folder 30 (Path "4>12/") it is "4>12/30/". The folder's
                    // own id is never part of its Path.
                    folderParams["Share"] = folder.GetInt("Share"); folderParams["Path"] = folderId > 0 ? folder.GetString("Path") + folderId.ToString() + "/" : storageId.ToString() + ">";
                    using (SqlProvider dc = new SqlProvider(Global.ConnectionString))
                    {
                        //如果操作成功
                        if (dc.DoInsert("TR_FOLDER", folderParams) > 0)
                        {
                            //执行更新操作
                            dc.SqlQuery("Update TR_STORAGE Set Last=GetDate() Where StorageId=" + storageId, null);
                            // With folderId 0 this update matches only a row whose FolderId is 0.
                            // Next, the new id is read back as the largest FolderId with this
                            // storage, parent and name, and passed with the Path to Popem.Inherit.
                            dc.SqlQuery("Update TR_FOLDER Set Last=GetDate() Where FolderId=" + folderId, null);
                            //创建成功之后
                            int newId = Base.ToInt(dc.SqlScalar("Select Max(FolderId) From TR_FOLDER Where StorageId=" + storageId + " And ParentId=" + folderId + " And Name=@Name", new SqlParameter[] { new SqlParameter("@Name", querys.GetString("Name")) }));
                            //继承上级共享权限
                            Db.Resource.Popem.Inherit(storageId, folderId, newId, 2, folderParams.GetString("Path"));
                            //记录日志
                            Db.Resource.Log.Append("创建新文件夹(<label>" + System.Web.HttpUtility.HtmlEncode(querys.GetString("Name")) + "</label>)", newId, 2, userTicket.GetInt("UserId"), userTicket.GetInt("UserId"), 1);
                            //返回操作
                            return new Result(Result.SUCCESS, "新建文件夹成功");
                        }
                        else
                        {
                            return new Result(Result.FAIL, "新建文件夹失败");
                        }
                    }
                }
            }
            else
            {
                return new Result(Result.FAIL, "不安全的网页请求，请返回上一页重试");
            }
        }

        /// <summary>
        /// 编辑文件夹信息
        /// </summary>
        /// <param name="querys">编辑文件夹时需要的参数键值对集合</param>
        /// <returns>封装结果的Result对象，Code为0表示成功，Context为信息描述</returns>
        public static Result Edit(Hash querys)
        {
            //在此检测上传数据的合法性
            if (Current.VerityId(querys.GetString("VerityId"), 60))
            {
                int id = querys.GetInt("FolderId");
                //获取用户票据
                Hash userTicket = Global.GetTicket(true);
                //要编辑的文件夹的信息
                Hash folder = Folder.Detail(id);
                // A missing folder gives a non-positive FolderId. The duplicate check uses the
                // stored storage and parent plus the folder's own id, so saving under the current
                // name passes.
                if (folder.GetInt("FolderId") > 0)
                {
                    //如果有重名的不允许修改
                    if (Exists(folder.GetInt("StorageId"), folder.GetInt("ParentId"), id, querys.GetString("Name")))
                    {
                        return new Result(Result.FAIL, "修改文件夹信息失败，文件夹[" + querys.GetString("Name") + "]已存在");
                    }
                    else
                    {
                        // Only Name, Remark and Last are written, so an edit never changes
                        // storage, parent, owner, Path or Share. Last here comes from the web
                        // server clock, while the storage and parent rows use SQL GetDate().
                        Hash folderParams = new Hash();
                        folderParams["Name"] = querys.GetString("Name"); folderParams["Remark"] = querys.GetString("Remark"); folderParams["Last"] = System.DateTime.Now.ToString();
                        using (SqlProvider dc = new SqlProvider(Global.ConnectionString))
                        {
                            //如果操作成功
                            if (dc.DoUpdate("TR_FOLDER", folderParams, true, "FolderId=" + folder.GetInt("FolderId")) > 0)
                            {
                                //执行更新操作
                                dc.SqlQuery("Update TR_STORAGE Set Last=GetDate() Where StorageId=" + folder.GetInt("StorageId"), null);
                                // For a top-level folder ParentId is 0. The log entry names the
                                // folder's stored owner, not the editor.
                                dc.SqlQuery("Update TR_FOLDER Set Last=GetDate() Where FolderId=" + folder.GetInt("ParentId"), null);
                                //操作成功之后记录日志
                                Db.Resource.Log.Append("修改文件夹(<label>" + System.Web.HttpUtility.HtmlEncode(querys.GetString("Name")) + "</label>)信息", folder.GetInt("FolderId"), 2, folder.GetInt("OwnerId"), userTicket.GetInt("UserId"), 3);
                                return new Result(Result.SUCCESS, "修改文件夹信息成功");
                            }
                            else
                            {
                                return new Result(Result.FAIL, "修改文件夹信息失败");
                            }
                        }
                    }
                }
                else
                {
                    return new Result(Result.FAIL, "修改文件夹信息失败，要修改信息的文件夹不存在");
                }
            }
            else
            {
                return new Result(Result.FAIL, "不安全的网页请求，请返回上一页重试");
            }
        }

        /// <summary>
        /// 设置文件夹共享状态
        /// </summary>
        /// <param name="querys">设置文件夹时需要的参数键值对集合</param>
        /// <returns>封装结果的Result对象，Code为0表示成功，Context为信息描述</returns>
        public static Result Share(Hash querys)
        {
            //在此检测上传数据的合法性
            if (Current.VerityId(querys.GetString("VerityId"), 60))
            {
                //获取用户票据
                Hash userTicket = Global.GetTicket(true);
                //要设置共享信息的文件夹信息
                Hash folder = Folder.Detail(querys.GetInt("FolderId"));
                if (folder.GetInt("FolderId") > 0)
                {
                    using (SqlProvider dc = new SqlProvider(Global.ConnectionString))
                    {
                        // Share defaults to 1 when absent, and SetChild is passed on unchanged.
                        // The log reads Share without a default and calls only 2 not shared, so an
                        // absent value logs as shared, which matches the default of 1.
                        if (Db.Resource.Popem.SetShare(querys.GetInt("Share", 1), folder.GetInt("FolderId"), 2, querys.GetInt("SetChild")).Code == Result.SUCCESS)
                        {
                            Db.Resource.Log.Append(@"设置文件夹(<label>" + System.Web.HttpUtility.HtmlEncode(folder.GetString("Name")) + @"</label>)为" + ((querys.GetInt("Share") == 2) ? "不共享" : "共享"), folder.GetInt("FolderId"), 2, folder.GetInt("OwnerId"), userTicket.GetInt("UserId"), 8);
                            return new Result(Result.SUCCESS, "设置文件夹共享信息成功");
                        }
                        else
                        {
                            return new Result(Result.FAIL, "设置文件夹共享信息失败");
                        }
                    }
                }
                else
                {
                    return new Result(Result.FAIL, "要设置共享信息的文件夹不存在");
                }
            }
            else
            {
                return new Result(Result.FAIL, "不安全的网页请求，请返回上一页重试");
            }
        }

        /// <summary>
        /// 对指定文件夹添加或编辑共享权限
        /// </summary>
        /// <param name="querys">设置文件夹共享时需要的参数键值对集合</param>
        /// <returns>封装结果的Result对象，Code为0表示成功，Context为信息描述</returns>
        public static Result PopemAdd(Hash querys)
        {
            //在此检测上传数据的合法性
            if (Current.VerityId(querys.GetString("VerityId"), 60))
            {
                //获取用户票据
                Hash userTicket = Global.GetTicket(true);
                //要设置共享信息的文件夹信息
                Hash folder = Folder.Detail(querys.GetInt("FolderId"));
                if (folder.GetInt("FolderId") > 0)
                {
                    // OwnerId arrives as "id|type": "7|2" gives id 7 and type 2. Any value that
                    // does not split into exactly two parts is refused.
                    string[] arrPopemOwners = querys.GetString("OwnerId").Split(System.Convert.ToChar("|"));
                    if (arrPopemOwners.Length == 2)
                    {
                        // An existing entry for the same id and type on this folder refuses the
                        // add.
                        if (Db.Resource.Popem.Exists(folder.GetInt("FolderId"), 2, Base.ToInt(arrPopemOwners[0]), Base.ToInt(arrPopemOwners[1])))
                        {
                            return new Result(Result.FAIL, "文件夹已对此用户/分组共享");
                        }
                        // The folder is set to shared (1) before the entry is added, and stays so
                        // even if AddPopem fails.
                        Db.Resource.Popem.SetShare(1, folder.GetInt("FolderId"), 2, querys.GetInt("SetChild"));
                        // The new entry gets 0 for all four rights and a null password; PopemEdit
                        // passes submitted values in the same argument positions.
                        if (Db.Resource.Popem.AddPopem(folder.GetInt("FolderId"), 2, Base.ToInt(arrPopemOwners[0]), Base.ToInt(arrPopemOwners[1]), querys.GetInt("SetChild"), 0, 0, 0, 0, null).Code == Result.SUCCESS)
                        {
                            // Type 2 is logged as a user, as Nick[Username], or as anonymous
                            // visitor when no user row is found. Any other type is looked up as a
                            // grade, and grade 0 is shown as all registered users.
                            if (Base.ToInt(arrPopemOwners[1]) == 2)
                            {
                                Hash userInfo = User.Detail(Base.ToInt(arrPopemOwners[0]));
                                Db.Resource.Log.Append(@"设置文件夹(<label>" + System.Web.HttpUtility.HtmlEncode(folder.GetString("Name")) + @"</label>)对用户(<label>" + ((userInfo.GetInt("UserId") == 0) ? "匿名访客" : userInfo.GetString("Nick") + "[" + userInfo.GetString("Username") + "]") + @"</label>)的共享权限", folder.GetInt("FolderId"), 2, folder.GetInt("OwnerId"), userTicket.GetInt("UserId"), 8);
                            }
                            else
                            {
                                Hash gradeInfo = Db.Manage.Grade.Detail(Base.ToInt(arrPopemOwners[0]));
                                Db.Resource.Log.Append(@"设置文件夹(<label>" + System.Web.HttpUtility.HtmlEncode(folder.GetString("Name")) + @"</label>)对分组(<label>" + ((gradeInfo.GetInt("GradeId") == 0) ? "所有注册用户" : gradeInfo.GetString("Name")) + @"</label>)的共享权限", folder.GetInt("FolderId"), 2, folder.GetInt("OwnerId"), userTicket.GetInt("UserId"), 8);
                            }
                            return new Result(Result.SUCCESS, "设置文件夹对用户/分组共享成功");
                        }
                        else
                        {
                            return new Result(Result.FAIL, "设置文件夹对用户/分组共享失败");
                        }
                    }
                    else
                    {
                        return new Result(Result.FAIL, "要设置共享的用户/分组代码不正确");
                    }
                }
                else
                {
                    return new Result(Result.FAIL, "要添加共享权限的文件夹不存在");
                }
            }
            else
            {
                return new Result(Result.FAIL, "不安全的网页请求，请返回上一页重试");
            }
        }

        /// <summary>
        /// 对指定文件夹添加或编辑共享权限
        /// </summary>
        /// <param name="querys">设置文件夹共享时需要的参数键值对集合</param>
        /// <returns>封装结果的Result对象，Code为0表示成功，Context为信息描述</returns>
        public static Result PopemEdit(Hash querys)
        {
            //在此检测上传数据的合法性
            if (Current.VerityId(querys.GetString("VerityId"), 60))
            {
                //获取用户票据
                Hash userTicket = Global.GetTicket(true);
                //要设置共享信息的文件夹信息
                Hash folder = Folder.Detail(querys.GetInt("FolderId"));
                if (folder.GetInt("FolderId") > 0)
                {
                    // As in PopemAdd the folder is set shared first. Here there is no duplicate
                    // check, owner id and type come as separate fields, and the submitted
                    // Download, Manage, Upload, Create and Password values go to AddPopem.
                    Db.Resource.Popem.SetShare(1, folder.GetInt("FolderId"), 2, querys.GetInt("SetChild"));
                    if (Db.Resource.Popem.AddPopem(folder.GetInt("FolderId"), 2, querys.GetInt("OwnerId"), querys.GetInt("OwnerType"), querys.GetInt("SetChild"), querys.GetInt("Download"), querys.GetInt("Manage"), querys.GetInt("Upload"), querys.GetInt("Create"), querys.GetString("Password")).Code == Result.SUCCESS)
                    {
                        // Same rule as in PopemAdd: type 2 is a user, any other value is a grade.
                        if (querys.GetInt("OwnerType") == 2)
                        {
                            Hash userInfo = User.Detail(querys.GetInt("OwnerId"));
                            Db.Resource.Log.Append(@"设置文件夹(<label>" + System.Web.HttpUtility.HtmlEncode(folder.GetString("Name")) + @"</label>)对用户(<label>" + ((userInfo.GetInt("UserId") == 0) ? "匿名访客" : userInfo.GetString("Nick") + "[" + userInfo.GetString("Username") + "]") + @"</label>)可共享的权限项目", folder.GetInt("FolderId"), 2, folder.GetInt("OwnerId"), userTicket.GetInt("UserId"), 8);
                        }
                        else
                        {
                            Hash gradeInfo = Db.Manage.Grade.Detail(querys.GetInt("OwnerId"));
                            Db.Resource.Log.Append(@"设置文件夹(<label>" + System.Web.HttpUtility.HtmlEncode(folder.GetString("Name")) + @"</label>)对分组(<label>" + ((gradeInfo.GetInt("GradeId") == 0) ? "所有注册用户" : gradeInfo.GetString("Name")) + @"</label>)可共享的权限项目", folder.GetInt("FolderId"), 2, folder.GetInt("OwnerId"), userTicket.GetInt("UserId"), 8);
                        }
                        return new Result(Result.SUCCESS, "设置文件夹的用户/分组共享项目成功");
                    }
                    else
                    {
                        return new Result(Result.FAIL, "设置文件夹的用户/分组共享项目失败");
                    }
                }
                else
                {
                    return new Result(Result.FAIL, "要设置共享权限的文件夹不存在");
                }
            }
            else
            {
                return new Result(Result.FAIL, "不安全的网页请求，请返回上一页重试");
            }
        }

        /// <summary>
        /// 对指定文件夹移除共享权限
        /// </summary>
        /// <param name="querys">设置文件夹共享时需要的参数键值对集合</param>
        /// <returns>封装结果的Result对象，Code为0表示成功，Context为信息描述</returns>
        public static Result PopemRemove(Hash querys)
        {
            //在此检测上传数据的合法性
            if (Current.VerityId(querys.GetString("VerityId"), 60))
            {
                //获取用户票据
                Hash userTicket = Global.GetTicket(true);
                //要设置共享信息的文件夹信息
                Hash folder = Folder.Detail(querys.GetInt("FolderId"));
                if (folder.GetInt("FolderId") > 0)
                {
                    // Removing an entry also sets the folder to shared (1) first; SetChild goes to
                    // both calls.
                    Db.Resource.Popem.SetShare(1, folder.GetInt("FolderId"), 2, querys.GetInt("SetChild"));
                    if (Db.Resource.Popem.RemovePopem(folder.GetInt("FolderId"), 2, querys.GetInt("OwnerId"), querys.GetInt("OwnerType"), querys.GetInt("SetChild")).Code == Result.SUCCESS)
                    {
                        // Type 2 is logged as a user, any other type as a grade, as in PopemAdd.
                        if (querys.GetInt("OwnerType") == 2)
                        {
                            Hash userInfo = User.Detail(querys.GetInt("OwnerId"));
                            Db.Resource.Log.Append(@"取消文件夹(<label>" + System.Web.HttpUtility.HtmlEncode(folder.GetString("Name")) + @"</label>)对用户(<label>" + ((userInfo.GetInt("UserId") == 0) ? "匿名访客" : userInfo.GetString("Nick") + "[" + userInfo.GetString("Username") + "]") + @"</label>)的共享权限", folder.GetInt("FolderId"), 2, folder.GetInt("OwnerId"), userTicket.GetInt("UserId"), 8);
                        }
                        else
                        {
                            Hash gradeInfo = Db.Manage.Grade.Detail(querys.GetInt("OwnerId"));
                            Db.Resource.Log.Append(@"取消文件夹(<label>" + System.Web.HttpUtility.HtmlEncode(folder.GetString("Name")) + @"</label>)对分组(<label>" + ((gradeInfo.GetInt("GradeId") == 0) ? "所有注册用户" : gradeInfo.GetString("Name")) + @"</label>)的共享权限", folder.GetInt("FolderId"), 2, folder.GetInt("OwnerId"), userTicket.GetInt("UserId"), 8);
                        }
                        return new Result(Result.SUCCESS, "取消文件夹的权限共享项目成功");
                    }
                    else
                    {
                        return new Result(Result.FAIL, "取消文件夹的权限共享项目失败");
                    }
                }
                else 
                {
                    return new Result(Result.FAIL, "要取消共享权限的文件夹不存在");
                }
            }
            else
            {
                return new Result(Result.FAIL, "不安全的网页请求，请返回上一页重试");
            }
        }
    }
}
