/*
 * Manages the disk records kept in TR_STORAGE: counting, lookup, listing, adding, editing,
 * changing the path, choosing a default, deleting, and granting or removing sharing entries
 * through Popem. Each method opens its own SqlProvider on Global.ConnectionString inside a using
 * block, so no connection is shared between calls, and helpers such as Detail, Exists, Count and
 * All each open a separate one. Every write method first checks the request's VerityId, then loads
 * or validates the row, writes the change and appends a Log entry. Add, Edit, Path and Delete also
 * call Capacity so the summed disk capacity is copied into TU_USER. Failures come back as Result
 * objects holding Result.FAIL and a message.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using SXCL;
using SXCL.Core;
using SXCL.Data;
using SXCL.IO;
using TeldeRen.Db;
using TeldeRen.Db.Resource;
using Global = TeldeRen.Global;

namespace TeldeRen.Db.Manage
{
    /// <summary>
    /// 网络硬盘管理
    /// </summary>
    public class Storage
    {
        /// <summary>
        /// 指定条件的网络硬盘数
        /// </summary>
        /// <returns>总数</returns>
        public static Int32 Count()
        {
            using (SqlProvider hSP = new SqlProvider(Global.ConnectionString))
            {
                // Only rows with IsDefault<=0 are counted, so the default disk is left out of this
                // number.
                return Base.ToInt(hSP.DoScalar("TR_STORAGE", "Count(*)", true, "IsDefault<=0"));
            }
        }

        /// <summary>
        /// 默认的网络硬盘标识码
        /// </summary>
        public static Int32 DefaultId()
        {
            using (SqlProvider hSP = new SqlProvider(Global.ConnectionString))
            {
                return Base.ToInt(hSP.DoScalar("TR_STORAGE", "StorageId", true, "IsDefault>0"));
            }
        }

        /// <summary>
        /// 指定条件的网络硬盘是否存在
        /// </summary>
        /// <param name="id">网盘标识码</param>
        /// <param name="name">网盘名称</param>
        /// <param name="path">网盘路径</param>
        /// <returns>网络硬盘是否存在</returns>
        public static bool Exists(Int32 id, String name, String path)
        {
            using (SqlProvider hSP = new SqlProvider(Global.ConnectionString))
            {
                // Counts rows other than the given id whose Name or Path matches. Callers pass 0
                // as id when nothing should be excluded, and an empty string for whichever of name
                // or path they are not checking.
                return Base.ToInt(hSP.DoScalar("TR_STORAGE", "Count(*)", true, "StorageId<>" + id, "Name='" + Base.SqlFilter(name) + "' Or Path='" + Base.SqlFilter(path) + "'")) > 0;
            }
        }

        /// <summary>
        /// 重新计算网络硬盘的总容量
        /// </summary>
        public static Boolean Capacity()
        {
            using (SqlProvider hSP = new SqlProvider(Global.ConnectionString))
            {
                // Sums Capacity over every row with StorageId>0 into a Hash keyed "Capacity". That
                // key is the column name in TU_USER, so the Hash can be passed straight to
                // DoUpdate as the values to set.
                Hash hCapacity = hSP.DoReader("TR_STORAGE", "Sum(Capacity) As Capacity", true, "StorageId>0");
                // Writes the total to each TU_USER row with Popem>=4. It returns true only if at
                // least one user row changed, but the callers in this class ignore the result.
                return hSP.DoUpdate("TU_USER", hCapacity, true, "Popem>=4") > 0;
            }
        }

        /// <summary>
        /// 指定标识码的网络硬盘详情
        /// </summary>
        /// <param name="id">网盘标识码</param>
        /// <returns>网络硬盘详情</returns>
        public static Hash Detail(Int32 id)
        {
            using (SqlProvider hSP = new SqlProvider(Global.ConnectionString))
            {
                // Returns the whole row plus two looked-up columns. ShareName is the TS_DICTIONARY
                // value for the row's Share id under prefix 'FileShare'. OwnerName is the owner's
                // Nick, or Username when Nick is null or blank. Callers treat a StorageId <= 0 in
                // the returned Hash as "not found".
                return hSP.DoReader("TR_STORAGE", "*, (Select Value From TS_DICTIONARY Where Id=TR_STORAGE.Share And Prefix='FileShare') As ShareName, (Select Case When Nick is null Or rTrim(lTrim(Nick))='' Then Username Else Nick END From TU_USER Where UserId=TR_STORAGE.OwnerId) As OwnerName", true, "StorageId=" + id);
            }
        }

        /// <summary>
        /// 获取所有的网络硬盘
        /// </summary>
        /// <returns>网络硬盘集</returns>
        public static Table All()
        {
            using (SqlProvider hSP = new SqlProvider(Global.ConnectionString))
            {
                // Builds the same ShareName and OwnerName columns as Detail, but for every row.
                String hSQL = "Select *, ";
                hSQL += "    (Select Value From TS_DICTIONARY Where Id=TR_STORAGE.Share And Prefix='FileShare') As ShareName,";
                hSQL += "    (Select CASE WHEN Nick is null Or rTrim(lTrim(Nick))='' THEN Username Else Nick END From TU_USER Where UserId=TR_STORAGE.OwnerId) As OwnerName ";
                // The default disk sorts first, and the rest follow by name.
                hSQL += "From TR_STORAGE Order By IsDefault Desc,Name Asc";
                return hSP.SqlSelect(hSQL, null);
            }
        }

        /// <summary>
        /// 添加网络硬盘
        /// </summary>
        /// <param name="querys">请求参数</param>
        /// <returns>调用结果</returns>
        public static Result Add(Hash querys)
        {
            // Current.VerityId is called with the submitted VerityId and 60. The request stops
            // here unless it passes, and every write method begins with this same check.
            if (!Current.VerityId(querys.GetString("VerityId"), 60))
            {
                return new Result(Result.FAIL, "不安全的网页请求，请返回上一页重试");
            }

            // Name and path are checked in separate calls so the message can say which one is
            // already taken. An id of 0 excludes no existing row.
            if (Exists(0, querys.GetString("Name"), ""))
            {
                return new Result(Result.FAIL, "网络硬盘名称[" + querys.GetString("Name") + "]已存在");
            }

            if (Exists(0, "", querys.GetString("Path")))
            {
                return new Result(Result.FAIL, "网络硬盘路径[" + querys.GetString("Path") + "]已存在");
            }

            // Because Count leaves out the default disk, the limit is reached once 100 non-default
            // rows exist. The table can therefore hold 101 rows including the default.
            if (Count() >= 100)
            {
                return new Result(Result.FAIL, "系统支持最大网络硬盘数量为 100 个");
            }

            using (SqlProvider hSP = new SqlProvider(Global.ConnectionString))
            {
                Hash hTicket = Global.GetTicket(true);
                // PathA is stored as a copy of the submitted Path. Path also sets it again when
                // the path changes.
                querys["PathA"] = querys.GetString("Path");
                // Owner and owner grade come from the current user's ticket, not from the request.
                querys["OwnerId"] = hTicket.GetInt("UserId");
                querys["OwnerGradeId"] = hTicket.GetInt("GradeId");
                // The submitted Capacity is multiplied by 1,048,576 (1024 × 1024), so 50 becomes
                // 52,428,800. Edit and Path compare that scaled value against Used.
                querys["Capacity"] = querys.GetLong("Capacity") * 1048576;
                // The first disk ever added becomes the default. All() returns no rows, so
                // IsDefault is 1. Every later disk is added with IsDefault 0.
                querys["IsDefault"] = (All().Count > 0 ? 0 : 1);
                // State is the value Plus.DirectoryPopem gives for the path. Only values below 3
                // let the insert go ahead; anything else is reported as a missing or unreachable
                // path.
                querys["State"] = Plus.DirectoryPopem(querys.GetString("Path"));
                // Share falls back to 1 when the request does not supply it.
                querys["Share"] = querys.GetInt("Share", 1);
                if (querys.GetInt("State") < 3)
                {
                    if (hSP.DoInsert("TR_STORAGE", querys) > 0)
                    {
                        // Runs only after a successful insert, so the new disk's capacity is
                        // included in the total copied to users.
                        Capacity();

                        Log.Append("添加新的网络硬盘(" + querys.GetString("Name") + ")");
                        return new Result(Result.SUCCESS, "添加新的网络硬盘成功");
                    }
                    return new Result(Result.FAIL, "添加新的网络硬盘失败");
                }
                return new Result(Result.FAIL, "物理路径[" + querys.GetString("Path") + "]不存在或无法访问");
            }
        }

        /// <summary>
        /// 修改网络硬盘
        /// </summary>
        /// <param name="querys">请求参数</param>
        /// <returns>调用结果</returns>
        public static Result Edit(Hash querys)
        {
            if (!Current.VerityId(querys.GetString("VerityId"), 60))
            {
                return new Result(Result.FAIL, "不安全的网页请求，请返回上一页重试");
            }

            // Loads the stored row by the submitted StorageId. Its Share and Used are needed for
            // the comparisons below.
            Hash hStorage = Detail(querys.GetInt("StorageId"));
            if (hStorage.GetInt("StorageId") <= 0)
            {
                return new Result(Result.FAIL, "要修改的网络硬盘不存在");
            }

            // The disk's own id is excluded, so keeping the current name passes. Only the name is
            // checked here; path changes go through Path.
            if (Exists(hStorage.GetInt("StorageId"), querys.GetString("Name"), ""))
            {
                return new Result(Result.FAIL, "网络硬盘名称[" + querys.GetString("Name") + "]已存在");
            }

            // The capacity is scaled to the same unit as in Add before it is compared against
            // Used.
            querys["Capacity"] = querys.GetLong("Capacity") * 1048576;
            querys["Share"] = querys.GetInt("Share", 1);
            // The capacity cannot drop below the space already used. For example, if Used is
            // 62,914,560 (60 × 1,048,576) and the request asks for 50, the scaled 52,428,800 is
            // smaller and the message at the end is returned.
            if (querys.GetLong("Capacity") >= hStorage.GetLong("Used"))
            {
                using (SqlProvider hSP = new SqlProvider(Global.ConnectionString))
                {
                    if (hSP.DoUpdate("TR_STORAGE", querys, true, "StorageId=" + hStorage.GetInt("StorageId")) > 0)
                    {
                        // Popem.SetShare is called only when the share value actually changed.
                        // SetChild from the request is passed along to it.
                        if (hStorage.GetInt("Share") != querys.GetInt("Share"))
                        {
                            Popem.SetShare(querys.GetInt("Share"), hStorage.GetInt("StorageId"), 1, querys.GetInt("SetChild"));
                        }
                        // Capacity is recomputed after the update so user totals reflect the new
                        // size.
                        Capacity();

                        Log.Append("修改网络硬盘(" + querys.GetString("Name") + ")信息");
                        return new Result(Result.SUCCESS, "修改网络硬盘信息成功");
                    }
                    return new Result(Result.FAIL, "修改网络硬盘信息失败");
                }
            }

            return new Result(Result.FAIL, "硬盘空间[" + Base.ToSize(querys.GetLong("Capacity")) + "]不能小于已用空间[ " + Base.ToSize(hStorage.GetLong("Used")) + "]");
        }

        /// <summary>
        /// 修改网络硬盘的物理路径
        /// </summary>
        /// <param name="querys">请求参数</param>
        /// <returns>调用结果</returns>
        public static Result Path(Hash querys)
        {
            if (!Current.VerityId(querys.GetString("VerityId"), 60))
            {
                return new Result(Result.FAIL, "不安全的网页请求，请返回上一页重试");
            }

            // The stored row supplies the id for the exclusion check and the Used value for the
            // capacity check.
            Hash hStorage = Detail(querys.GetInt("StorageId"));
            if (hStorage.GetInt("StorageId") <= 0)
            {
                return new Result(Result.FAIL, "要修改路径的网络硬盘不存在");
            }

            // The disk's own id is excluded, so resubmitting the current path does not count as a
            // clash.
            if (Exists(hStorage.GetInt("StorageId"), "", querys.GetString("Path")))
            {
                return new Result(Result.FAIL, "物理路径[" + querys.GetString("Path") + "]已被使用");
            }

            querys["PathA"] = querys.GetString("Path");
            querys["Capacity"] = querys.GetLong("Capacity") * 1048576;
            // The directory state is checked before the capacity. An unreachable path is therefore
            // reported even when the capacity is also too small.
            querys["State"] = Plus.DirectoryPopem(querys.GetString("Path"));
            if (querys.GetInt("State") < 3)
            {
                // This applies the same scaled-capacity versus Used rule as Edit, e.g. 50 becomes
                // 52,428,800 and must be at least Used.
                if (querys.GetLong("Capacity") >= hStorage.GetLong("Used"))
                {
                    using (SqlProvider hSP = new SqlProvider(Global.ConnectionString))
                    {
                        if (hSP.DoUpdate("TR_STORAGE", querys, true, "StorageId=" + hStorage.GetInt("StorageId")) > 0)
                        {
                            // Capacity is recomputed because Path also rewrites the Capacity
                            // column.
                            Capacity();

                            Log.Append("修改网络硬盘路径为(" + querys.GetString("Path") + ")");
                            return new Result(Result.SUCCESS, "修改网络硬盘物理路径成功");
                        }
                        return new Result(Result.FAIL, "修改网络硬盘物理路径失败");
                    }
                }

                return new Result(Result.FAIL, "硬盘空间[" + Base.ToSize(querys.GetLong("Capacity")) + "]不能小于已用空间[ " + Base.ToSize(hStorage.GetLong("Used")) + "]");
            }
            return new Result(Result.FAIL, "物理路径[" + querys.GetString("Path") + "]不存在或无法访问");
        }

        /// <summary>
        /// 设置网络盘的共享选项
        /// </summary>
        /// <param name="querys">请求参数</param>
        /// <returns>调用结果</returns>
        public static Result Share(Hash querys)
        {
            if (!Current.VerityId(querys.GetString("VerityId"), 60))
            {
                return new Result(Result.FAIL, "不安全的网页请求，请返回上一页重试");
            }

            // Detail is used here only to confirm the disk exists and to get its name for the log.
            Hash hStorage = Detail(querys.GetInt("StorageId"));
            if (hStorage.GetInt("StorageId") <= 0)
            {
                return new Result(Result.FAIL, "要设置共享信息的网络硬盘不存在");
            }

            using (SqlProvider hSP = new SqlProvider(Global.ConnectionString))
            {
                // Share falls back to 1 here. In the log line below, a value of 2 is worded as not
                // shared and any other value as shared.
                if (Popem.SetShare(querys.GetInt("Share", 1), hStorage.GetInt("StorageId"), 1, querys.GetInt("SetChild")).Code == Result.SUCCESS)
                {
                    Log.Append("设置网络硬盘(" + hStorage.GetString("Name") + ")为(" + (querys.GetInt("Share") == 2 ? "不共享" : "共享") + ")");
                    return new Result(Result.SUCCESS, "设置网络硬盘共享信息成功");
                }
                return new Result(Result.FAIL, "设置网络硬盘共享信息失败");
            }
        }

        /// <summary>
        /// 给指定的网络硬盘添加共享对象
        /// </summary>
        /// <param name="querys">请求参数</param>
        /// <returns>调用结果</returns>
        public static Result PopemAdd(Hash querys)
        {
            if (!Current.VerityId(querys.GetString("VerityId"), 60))
            {
                return new Result(Result.FAIL, "不安全的网页请求，请返回上一页重试");
            }

            Hash hStorage = Detail(querys.GetInt("StorageId"));
            if (hStorage.GetInt("StorageId") <= 0)
            {
                return new Result(Result.FAIL, "要添加共享权限的网络硬盘不存在");
            }
            // Share value 1 is set on the disk before OwnerId is parsed. This call happens even
            // when the owner format or the duplicate check below then fails, and its result is not
            // checked.
            Popem.SetShare(1, hStorage.GetInt("StorageId"), 1, querys.GetInt("SetChild"));

            // OwnerId must be "id|type". For example, "15|2" gives owner 15 with type 2, while any
            // string without exactly one '|' is rejected.
            String[] hOwner = querys.GetString("OwnerId").Split(Convert.ToChar("|"));
            if (hOwner.Length != 2)
            {
                return new Result(Result.FAIL, "要设置共享的用户/分组代码不正确");
            }

            // The same owner id and type must not already have an entry on this disk with resource
            // type 1.
            if (Popem.Exists(hStorage.GetInt("StorageId"), 1, Base.ToInt(hOwner[0]), Base.ToInt(hOwner[1])))
            {
                return new Result(Result.FAIL, "网络硬盘已对此用户/分组共享");
            }

            // The new entry is created with all four permission flags set to 0 and a null
            // password. PopemEdit is the method that later sets these values.
            if (Popem.AddPopem(hStorage.GetInt("StorageId"), 1, Base.ToInt(hOwner[0]), Base.ToInt(hOwner[1]), querys.GetInt("SetChild"), 0, 0, 0, 0, null).Code == Result.SUCCESS)
            {
                // Owner type 2 is logged as a user through User.Detail. Any other type is logged
                // as a group through Grade.Detail.
                if (Base.ToInt(hOwner[1]) == 2)
                {
                    Hash hUser = User.Detail(Base.ToInt(hOwner[0]));
                    Log.Append("设置网络硬盘(" + hStorage.GetString("Name") + ")对用户(" + hUser.GetString("Nick") + "[" + hUser.GetString("Username") + "])的共享权限");
                }
                else
                {
                    Hash hGrade = Grade.Detail(Base.ToInt(hOwner[0]));
                    Log.Append("设置网络硬盘(" + hStorage.GetString("Name") + ")对分组(" + hGrade.GetString("Name") + ")的共享权限");
                }
                return new Result(Result.SUCCESS, "设置网络硬盘对用户/分组共享成功");
            }
            return new Result(Result.FAIL, "设置网络硬盘对用户/分组共享失败");
        }

        /// <summary>
        /// 编辑网络硬盘的共享对象
        /// </summary>
        /// <param name="querys">请求参数</param>
        /// <returns>调用结果</returns>
        public static Result PopemEdit(Hash querys)
        {
            if (!Current.VerityId(querys.GetString("VerityId"), 60))
            {
                return new Result(Result.FAIL, "不安全的网页请求，请返回上一页重试");
            }

            Hash hStorage = Detail(querys.GetInt("StorageId"));
            if (hStorage.GetInt("StorageId") <= 0)
            {
                return new Result(Result.FAIL, "要设置共享权限的网络硬盘不存在");
            }
            // As in PopemAdd, share value 1 is set on the disk first, whatever the outcome of the
            // AddPopem call that follows.
            Popem.SetShare(1, hStorage.GetInt("StorageId"), 1, querys.GetInt("SetChild"));

            // AddPopem is called with the Download, Manage, Upload and Create flags and the
            // Password from the request for the given owner id and type.
            if (Popem.AddPopem(hStorage.GetInt("StorageId"), 1, querys.GetInt("OwnerId"), querys.GetInt("OwnerType"), querys.GetInt("SetChild"), querys.GetInt("Download"), querys.GetInt("Manage"), querys.GetInt("Upload"), querys.GetInt("Create"), querys.GetString("Password")).Code == Result.SUCCESS)
            {
                if (querys.GetInt("OwnerType") == 2)
                {
                    Hash hUser = User.Detail(querys.GetInt("OwnerId"));
                    Log.Append("设置网络硬盘(" + hStorage.GetString("Name") + ")对用户(" + hUser.GetString("Nick") + "[" + hUser.GetString("Username") + "])可共享的权限项目");
                }
                else
                {
                    Hash hGrade = Grade.Detail(querys.GetInt("OwnerId"));
                    Log.Append("设置网络硬盘(" + hStorage.GetString("Name") + ")对分组(" + hGrade.GetString("Name") + ")可共享的权限项目");
                }
                return new Result(Result.SUCCESS, "设置网络硬盘的用户/分组共享项目成功");
            }
            return new Result(Result.FAIL, "设置网络硬盘的用户/分组共享项目失败");
        }

        /// <summary>
        /// 移除网络硬盘的共享对象
        /// </summary>
        /// <param name="querys">请求参数</param>
        /// <returns>调用结果</returns>
        public static Result PopemRemove(Hash querys)
        {
            if (!Current.VerityId(querys.GetString("VerityId"), 60))
            {
                return new Result(Result.FAIL, "不安全的网页请求，请返回上一页重试");
            }

            Hash hStorage = Detail(querys.GetInt("StorageId"));
            if (hStorage.GetInt("StorageId") <= 0)
            {
                return new Result(Result.FAIL, "要取消共享权限的网络硬盘不存在");
            }
            // Share value 1 is set before the removal, so the disk stays marked with that value
            // even after its last entry is removed.
            Popem.SetShare(1, hStorage.GetInt("StorageId"), 1, querys.GetInt("SetChild"));

            // Removes the entry matching this disk, resource type 1, and the request's OwnerId and
            // OwnerType, passing SetChild along.
            if (Popem.RemovePopem(hStorage.GetInt("StorageId"), 1, querys.GetInt("OwnerId"), querys.GetInt("OwnerType"), querys.GetInt("SetChild")).Code == Result.SUCCESS)
            {
                if (querys.GetInt("OwnerType") == 2)
                {
                    Hash hUser = User.Detail(querys.GetInt("OwnerId"));
                    Log.Append("取消网络硬盘(" + hStorage.GetString("Name") + ")对用户(" + hUser.GetString("Nick") + "[" + hUser.GetString("Username") + "])的共享权限");
                }
                else
                {
                    Hash hGrade = Grade.Detail(querys.GetInt("OwnerId"));
                    Log.Append("取消网络硬盘(" + hStorage.GetString("Name") + ")对分组(" + hGrade.GetString("Name") + ")的共享权限");
                }
                return new Result(Result.SUCCESS, "取消网络硬盘的权限共享项目成功");
            }
            return new Result(Result.FAIL, "取消网络硬盘的权限共享项目失败");
        }

        /// <summary>
        /// 设置默认网络硬盘
        /// </summary>
        /// <param name="querys">请求参数</param>
        /// <returns>调用结果</returns>
        public static Result SetDefault(Hash querys)
        {
            if (!Current.VerityId(querys.GetString("VerityId"), 60))
            {
                return new Result(Result.FAIL, "不安全的网页请求，请返回上一页重试");
            }

            // Only a positive id is required here. Whether the row exists is decided by whether
            // the IsDefault=1 update below changes a row.
            Int32 hId = querys.GetInt("StorageId");
            if (hId <= 0)
            {
                return new Result(Result.FAIL, "要设为默认的网络硬盘不存在");
            }
            // The loaded row is used only for the name in the log message.
            Hash hStorage = Detail(hId);

            using (SqlProvider hSP = new SqlProvider(Global.ConnectionString))
            {
                // All other disks are cleared once the disk is set, so one disk remains marked as
                // default. If the update matches no row, the default stays as it was.
                if (hSP.DoUpdate("TR_STORAGE", new Hash("IsDefault=1"), true, "StorageId=" + hId) > 0)
                {
                    hSP.DoUpdate("TR_STORAGE", new Hash("IsDefault=0"), true, "StorageId<>" + hId);
                    // Runs three steps in order, and none of their results are checked. First it
                    // calls SetShare with share value 2 and last argument 1. Then it adds a Popem
                    // entry for owner 0, type 1, with every permission flag 0 and an empty
                    // password. Finally it calls SetShare with share value 1 and last argument 0.
                    Popem.SetShare(2, hId, 1, 1);
                    Popem.AddPopem(hId, 1, 0, 1, 0, 0, 0, 0, 0, "");
                    Popem.SetShare(1, hId, 1, 0);

                    Log.Append("设置网络硬盘(" + hStorage.GetString("Name") + ")为默认");
                    return new Result(Result.SUCCESS, "设置网络硬盘为默认成功");
                }
                return new Result(Result.FAIL, "设置网络硬盘为默认失败");
            }
        }

        /// <summary>
        /// 删除网络硬盘
        /// </summary>
        /// <param name="querys">请求参数</param>
        /// <returns>调用结果</returns>
        public static Result Delete(Hash querys)
        {
            if (!Current.VerityId(querys.GetString("VerityId"), 60))
            {
                return new Result(Result.FAIL, "不安全的网页请求，请返回上一页重试");
            }

            Int32 hId = querys.GetInt("StorageId");
            if (hId <= 0)
            {
                return new Result(Result.FAIL, "要删除的网络硬盘不存在");
            }
            // Used from the stored row decides whether deletion is allowed.
            Hash hStorage = Detail(hId);

            // A disk with any used space cannot be deleted. This is the only content check made
            // before the row is removed.
            if (hStorage.GetLong("Used") > 0)
            {
                return new Result(Result.FAIL, "网络硬盘下还有文件不能删除");
            }

            using (SqlProvider hSP = new SqlProvider(Global.ConnectionString))
            {
                // Sharing entries are removed only after the disk row itself was deleted, and only
                // those with ResourceId equal to this id and ResourceType=1. Capacity then drops
                // this disk from the user totals.
                if (hSP.DoDelete("TR_STORAGE", true, "StorageId=" + hId) > 0)
                {
                    hSP.DoDelete("TR_POPEM", true, "ResourceId=" + hId, "ResourceType=1");
                    Capacity();

                    Log.Append("删除网络硬盘(" + hStorage.GetString("Name") + ")");
                    return new Result(Result.SUCCESS, "删除网络硬盘成功");
                }
                return new Result(Result.FAIL, "删除网络硬盘失败");
            }
        }
    }
}
