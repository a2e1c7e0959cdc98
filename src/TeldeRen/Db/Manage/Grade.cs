/*
 * Maintains user groups in TS_GRADE as a tree encoded in the decimal digits of GradeId. Top-level
 * groups are multiples of 1000000 below 100000000, and each level down uses the next two lower
 * digits, so 1000000 has children 1010000 to 1990000 and 1010000 has children 1010100 to 1019900.
 * SubRange turns a parent ID into the exclusive Min/Max bounds and Basic step of its children,
 * which NewId, Exists, List, Add and Delete use to filter rows; each row stores its level's Basic,
 * which Parent uses to walk upward. Management methods check the request's VerityId and keep
 * parents' Childs counts and TU_USER rows in step.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using SXCL.Core;
using SXCL.Data;

namespace TeldeRen.Db.Manage
{
    /// <summary>
    /// 数据库操作 - 用户分组
    /// </summary>
    public class Grade
    {
         #region 分组信息

        /// <summary>
        /// 取可用分组ID
        /// </summary>
        public static int NewId(int parentId)
        {
            // Returns the first free child ID under parentId, -2 when parentId gives no usable
            // child range, or -1 when the level is full.
            Hash range = SubRange(parentId);
            // SubRange's Min=0,Max=0 fallback for an ID that cannot have children fails the Max
            // check here and yields -2.
            if (range.GetInt("Min") < 0 || range.GetInt("Max") <= 100 || (range.GetInt("Min") % 100) != 0 || (range.GetInt("Max") % 100) != 0)
            {
                return -2;
            }
            else
            {
                using (SqlProvider provider = new SqlProvider(Global.ConnectionString))
                {
                    // 获取下级分组列表
                    Table items = provider.DoSelect("TS_GRADE", "GradeId", true, "GradeId>" + range.GetInt("Min"), "GradeId<" + range.GetInt("Max"), "GradeId%" + range.GetInt("Basic") + "=0");
                    // Each level has two decimal digits, giving slots 1 to 99, so 99 existing
                    // children leave no room.
                    if (items.Count >= 99)
                    {
                        return -1;
                    }
                    else if (items.Count <= 0)  // 添加首个下级分组
                    {
                        // With no children the first slot is used: parent 0 gives 1000000, parent
                        // 1000000 gives 1010000.
                        return parentId + range.GetInt("Basic");
                    }
                    // 取空白的分组代码
                    for (int i = 0; i < items.Count; i++)
                    {
                        // The i-th row is compared with slot i+1; with rows 1010000 then 1030000
                        // under 1000000, the second row differs from 1020000, so that gap is
                        // reused.
                        if (items.Items[i].GetInt("GradeId") != (parentId + (i + 1) * range.GetInt("Basic")))
                        {
                            return parentId + (i + 1) * range.GetInt("Basic");
                        }
                    }
                    // No gap among the returned rows, so the slot after the last one is taken.
                    return parentId + (items.Count + 1) * range.GetInt("Basic");
                }
            }
        }

        /// <summary>
        /// 取默认分组
        /// </summary>
        public static int DefaultId()
        {
            using (SqlProvider provider = new SqlProvider(Global.ConnectionString))
            {
                // Only one row is expected to have IsDefault set, because SetDefault clears all
                // other rows.
                return (SXCL.Base.ToInt(provider.DoScalar("TS_GRADE", "GradeId", true, "IsDefault>0")));
            }
        }

        /// <summary>
        /// 检查分组名称是否已经被占用
        /// </summary>
        public static bool Exists(int parentId, int id, string name)
        {
            // Names are unique only among siblings: the count is limited to the child range of
            // parentId, so groups under different parents may share a name, and the row whose
            // GradeId is id is left out so an edit can keep its own name.
            Hash range = SubRange(parentId);
            using (SqlProvider provider = new SqlProvider(Global.ConnectionString))
            {
                return (SXCL.Base.ToInt(provider.DoScalar("TS_GRADE", "Count(*)", true, "GradeId<>" + id, "Name='" + SXCL.Base.SqlFilter(name) + "'", "GradeId>" + range.GetInt("Min"), "GradeId<" + range.GetInt("Max"), "GradeId%" + range.GetInt("Basic") + "=0")) > 0);
            }
        }

        /// <summary>
        /// 取指定分组的上级
        /// </summary>
        public static string Parent(int gradeId, string template)
        {
            // Builds a path from the top-level group down to gradeId by formatting template with
            // {0} as GradeId and {1} as Name for each ancestor and prepending each piece, so the
            // top-level group comes first.
            int treeId = gradeId;
            string parentPath = string.Empty;
            while (treeId > 0)  // 向上回溯
            {
                Hash detail = Detail(treeId);
                double id = detail.GetDouble("GradeId");
                double basic = detail.GetDouble("Basic");
                // Top-level groups have Basic 1000000 and IDs up to 99000000, so id/basic stays
                // below 100 only for them and the walk ends there.
                if (id / basic < 100)
                {
                    treeId = 0;
                }
                else
                {
                    // The parent is found by zeroing this group's own two-digit slot: 1020300 with
                    // Basic 100 gives floor(1020300/10000)*10000 = 1020000, which in turn leads to
                    // 1000000.
                    treeId = Convert.ToInt32(Math.Floor(id / (basic * 100)) * (basic * 100));
                }
                parentPath = string.Format(template, detail.GetInt("GradeId"), detail.GetString("Name")) + parentPath;
            }
            return parentPath;
        }
        
        /// <summary>
        /// 获取ID所在的范围
        /// </summary>
        public static Hash UpRange(int gradeId)
        {
            // For a positive ID, Min and Max bound the top-level block of 1000000 IDs containing
            // it, e.g. 1020000 gives 1000000 and 2000000. The loop strips trailing 00 pairs to
            // find the ID's own step, and Basic is that step times 100, so 1020000 (step 10000)
            // returns Basic 1000000 and 1000000 returns 100000000.
            if (gradeId > 0)
            {
                int range = gradeId / (100 * 100 * 100);  // 9位
                int rangeMin = range * 1000000;
                int rangeMax = rangeMin + 1000000;
                int basic = 1;
                int step = 100;
                int parent = gradeId;
                while ((parent % 100) == 0)
                {
                    parent = parent / 100;
                    basic = step;
                    step = step * 100;
                }
                return new Hash("Min=" + rangeMin + ",Max=" + rangeMax + ",Basic=" + basic * 100);
            }
            else
            {
                return new Hash("Min=0,Max=0,Basic=100000000");
            }
        }

        /// <summary>
        /// 取紧邻上级方位
        /// </summary>
        public static Hash SubRange(int parentId)
        {
            // Parent 0 is the root, whose children are the multiples of 1000000 below 100000000.
            if (parentId == 0)
            {
                return new Hash("Min=0,Max=100000000,Basic=1000000");
            }
            else if (parentId > 100 && parentId < 100000000 && (parentId % 100) == 0)
            {
                // Reached for IDs above 100 and below 100000000 ending in 00. The loop strips
                // further 00 pairs, leaving parent as the ID's significant prefix and step as its
                // block size; 1010000 gives parent 101, step 10000 and Basic 100, so Min 1010000,
                // Max 1020000 and children 1010100 to 1019900.
                int basic = 1;
                int step = 100;
                int parent = parentId / 100;
                while ((parent % 100) == 0)
                {
                    parent = parent / 100;
                    basic = step;
                    step = step * 100;
                }
                return new Hash("Min=" + parent * step + ",Max=" + (parent + 1) * step + ",Basic=" + basic);
            }
            else
            {
                // IDs with a nonzero last pair, such as 1010101, are at the deepest level and get
                // an empty range.
                return new Hash("Min=0,Max=0,Basic=0");
            }
        }

        /// <summary>
        /// 查看分组信息
        /// </summary>
        public static Hash Detail(int id)
        {
            // An id of 0 or less returns a synthetic root entry instead of a row: a fixed name,
            // Basic 100000000, and Childs counted on each call as the rows whose Basic is 1000000,
            // i.e. the top-level groups.
            using (SqlProvider provider = new SqlProvider(Global.ConnectionString))
            {
                // 获取用户分组详情
                return id > 0 ? provider.DoReader("TS_GRADE", "*", true, "GradeId=" + id) : new Hash("Name=系统全局分组,Basic=100000000,Childs=" + provider.DoScalar("TS_GRADE", "Count(*) As Count", true, "Basic=1000000"));
            }
        }

        /// <summary>
        /// 获取分组列表
        /// </summary>
        public static Table List(int parentId, string parentPath)
        {
            // Returns the direct children of parentId in ascending GradeId, adding Users, the
            // TU_USER count per group, and Padding, which is parentPath with every occurrence of
            // the row's Basic as text removed by SQL Replace; quotes in parentPath are doubled so
            // it stays one literal, and null counts as empty.
            Hash range = SubRange(parentId);
            using (SqlProvider provider = new SqlProvider(Global.ConnectionString))
            {
                // 获取下级分组列表
                return provider.DoSelect("TS_GRADE", "*, Replace('" + (parentPath ?? string.Empty).Replace("'", "''") + "', lTrim(Basic), '') As Padding, (Select Count(*) From TU_USER Where GradeId=TS_GRADE.GradeId) As Users", true, "GradeId>" + range.GetInt("Min"), "GradeId<" + range.GetInt("Max"), "GradeId%" + range.GetInt("Basic") + "=0", "GradeId Asc");
            }
        }

        #endregion

        #region 管理相关

        /// <summary>
        /// 添加新分组
        /// </summary>
        public static Result Add(Hash querys)
        {
            // NewId's -2 and -1 codes become the wrong-path and level-full failures before
            // anything is written.
            if (SXCL.Current.VerityId(querys.GetString("VerityId"), 60))
            {
                int gradeid = NewId(querys.GetInt("ParentId"));
                if (gradeid == -2)
                {
                    return new Result(Result.FAIL, "添加新用户分组失败，上级路径不正确");
                }
                if (gradeid == -1)
                {
                    return new Result(Result.FAIL, "添加新用户分组失败，此路径下分组数量已满");
                }
                // The name check uses the freshly computed ID, which no row has yet, so all
                // siblings are compared.
                if (Exists(querys.GetInt("ParentId"), gradeid, querys.GetString("Name")))
                {
                    return new Result(Result.FAIL, "添加新用户分组失败，用户分组[" + querys.GetString("Name") + "]已存在");
                }
                Hash range = SubRange(querys.GetInt("ParentId"));
                querys["GradeId"] = gradeid;
                // Basic is stored as the child step of the parent's level, which Parent later
                // relies on to find this group's parent.
                querys["Basic"] = range.GetInt("Basic");
                // The requested Capacity is multiplied by 1024*1024 before storage, so 5 is stored
                // as 5242880.
                querys["Capacity"] = (querys.GetLong("Capacity")*1024*1024);
                using (SqlProvider provider = new SqlProvider(Global.ConnectionString))
                {
                    // After the insert, the parent's Childs is recomputed by counting its direct
                    // children; for ParentId 0 this targets GradeId 0, while Detail(0) counts
                    // top-level groups itself.
                    if (provider.DoInsert("TS_GRADE", querys) > 0)
                    {
                        // 更新上级分组的Childs值
                        provider.SqlQuery("Update TS_GRADE Set Childs=(Select Count(*) From TS_GRADE G Where G.GradeId>" + range.GetInt("Min") + " And  G.GradeId<" + range.GetInt("Max") + " And G.GradeId%" + range.GetInt("Basic") + "=0) Where GradeId=" + querys.GetInt("ParentId"));
                        // 添加成功
                        Log.Append("添加新用户分组(" + querys.GetString("Name") + ")");
                        return new Result(Result.SUCCESS, "添加新用户分组成功");
                    }
                    else
                    {
                        // 添加失败
                        return new Result(Result.FAIL, "添加新用户分组失败");
                    }
                }
            }
            return new Result(Result.FAIL, "不安全的网页请求，请返回上一页重试");
        }

        /// <summary>
        /// 修改分组
        /// </summary>
        public static Result Edit(Hash querys)
        {
            if (SXCL.Current.VerityId(querys.GetString("VerityId"), 60))
            {
                // 检查分组是否已经存在
                int gradeid = querys.GetInt("GradeId");
                if (gradeid > 0)
                {
                    // Duplicate names are checked among the children of the ParentId given in the
                    // request, excluding this group.
                    if (Exists(querys.GetInt("ParentId"), gradeid, querys.GetString("Name")))
                    {
                        return new Result(Result.FAIL, "用户分组[" + querys.GetString("Name") + "]已存在");
                    }
                    // The current row is read before the update so the old Capacity is still known
                    // afterwards.
                    using (SqlProvider provider = new SqlProvider(Global.ConnectionString))
                    {
                        // 取用户分组信息
                        Hash detail = Detail(gradeid);
                        // 更新信息
                        querys["Capacity"] = querys.GetLong("Capacity")*1024*1024;
                        // After the group update, users whose Capacity still equals the group's
                        // old capacity receive the new one, while users with any other Capacity
                        // keep theirs; querys already holds the scaled value.
                        if (provider.DoUpdate("TS_GRADE", querys, true, "GradeId=" + gradeid) > 0)
                        {
                            // 批量修改分组下所有用户的空间
                            provider.SqlQuery("Update TU_USER Set Capacity=" + querys.GetLong("Capacity") + " Where GradeId=" + gradeid + " And Capacity=" + detail.GetLong("Capacity"));
                            // 添加成功
                            Log.Append("修改用户分组信息(" + querys.GetString("Name") + ")");
                            return new Result(Result.SUCCESS, "修改用户分组信息成功");
                        }
                        else
                        {
                            // 添加失败
                            return new Result(Result.FAIL, "修改用户分组信息失败");
                        }
                    }
                }
                else
                {
                    return new Result(Result.FAIL, "修改用户分组信息失败，要修改的用户分组不存在");
                }
            }
            return new Result(Result.FAIL, "不安全的网页请求，请返回上一页重试");
        }

        /// <summary>
        /// 删除分组
        /// </summary>
        public static Result Delete(Hash querys)
        {
            if (SXCL.Current.VerityId(querys.GetString("VerityId"), 60))
            {
                // 检查分组是否已经存在
                int gradeid = querys.GetInt("GradeId");
                if (gradeid > 0)
                {
                    // 分组信息
                    Hash detail = Detail(gradeid);
                    // The row is read first so its name survives for the log entry.
                    using (SqlProvider provider = new SqlProvider(Global.ConnectionString))
                    {
                        if (provider.DoDelete("TS_GRADE", true, "GradeId=" + gradeid) > 0)
                        {
                            // 取分组范围以删除子成员
                            Hash parent = SubRange(querys.GetInt("ParentId"));
                            // parent, from the request's ParentId, scopes the Childs recount,
                            // while range spans the deleted group's descendants.
                            Hash range = SubRange(gradeid);
                            // The delete has no Basic filter, so every deeper level goes: removing
                            // 1010000 deletes everything between 1010000 and 1020000, and a
                            // deepest-level ID gives 0 to 0 and removes nothing more. Users in the
                            // group or any descendant are then moved to GradeId 0.
                            provider.SqlQuery("Delete From TS_GRADE Where GradeId>" + range.GetInt("Min") + " And GradeId<" + range.GetInt("Max"));
                            // 更新上级分组的Childs值
                            provider.SqlQuery("Update TS_GRADE Set Childs=(Select Count(*) From TS_GRADE G Where G.GradeId>" + parent.GetInt("Min") + " And  G.GradeId<" + parent.GetInt("Max") + " And G.GradeId%" + parent.GetInt("Basic") + "=0) Where GradeId=" + querys.GetInt("ParentId"));
                            // 修改分组下所有人员分组信息
                            provider.SqlQuery("Update TU_USER Set GradeId=0 Where (GradeId>" + range.GetInt("Min") + " And GradeId<" + range.GetInt("Max") + ") Or GradeId=" + gradeid);
                            // 删除成功
                            Log.Append("删除用户分组(" + detail.GetString("Name") + ")");
                            return new Result(Result.SUCCESS, "删除用户分组成功");
                        }
                        else
                        {
                            // 删除失败
                            return new Result(Result.FAIL, "删除用户分组失败");
                        }
                    }
                }
                else
                {
                    return new Result(Result.FAIL, "删除用户分组失败，要删除的用户分组不存在");
                }
            }
            return new Result(Result.FAIL, "不安全的网页请求，请返回上一页重试");
        }

        /// <summary>
        /// 设为默认分组
        /// </summary>
        public static Result SetDefault(Hash querys)
        {
            if (SXCL.Current.VerityId(querys.GetString("VerityId"), 60))
            {
                // 检查分组是否已经存在
                int gradeid = querys.GetInt("GradeId");
                if (gradeid > 0)
                {
                    // 分组信息
                    Hash detail = Detail(gradeid);
                    using (SqlProvider provider = new SqlProvider(Global.ConnectionString))
                    {
                        // Clears the flag on every other group once the group is set, so that
                        // one default remains.
                        if (provider.DoUpdate("TS_GRADE", new Hash("IsDefault=1"), true, "GradeId=" + gradeid) > 0)
                        {
                            // Runs only after the target row was flagged, so a failed set leaves
                            // the previous default in place; GradeId>0 limits the reset to rows
                            // with positive IDs.
                            provider.DoUpdate("TS_GRADE", new Hash("IsDefault=0"), true, "GradeId>0", "GradeId<>" + gradeid);
                            Log.Append("设置默认用户分组(" + detail.GetString("Name") + ")");
                            return new Result(Result.SUCCESS, "设为默认分组成功");
                        }
                        else
                        {
                            return new Result(Result.FAIL, "设为默认分组失败");
                        }
                    }
                }
                else
                {
                    return new Result(Result.FAIL, "设为默认分组失败，要设定的用户分组不存在");
                }
            }
            return new Result(Result.FAIL, "不安全的网页请求，请返回上一页重试");
        }

        #endregion
    }
}
