/*
 * Stores and maintains the person extension attributes in TS_EXTAND, one row per attribute keyed
 * by ExtandId, and the list, input and move methods all follow ascending ExtandId order. The read
 * methods open a short-lived SqlProvider per call and return a Hash or Table, joining a type name
 * from TS_DICTIONARY entries under the ExtandType prefix. Each management method first checks the
 * request's VerityId, then combines the read helpers (NewId and Exists for Add, Detail for the log
 * name) with writes, logs success through Log.Append and reports a Result. Up and Down reorder
 * attributes by exchanging ExtandId values between neighbouring rows.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using SXCL.Core;
using SXCL.Data;

namespace TeldeRen.Db.Manage
{
    /// <summary>
    /// 数据库操作 - 人员扩展属性
    /// </summary>
    public class Extand
    {
        #region 属性信息

        /// <summary>
        /// 取可用属性ID
        /// </summary>
        public static int NewId()
        {
            // Returns the first unused ID by walking the existing IDs in ascending order; for
            // example 1, 2, 4 gives 3, 1, 2, 3 gives 4, and an empty table gives 1.
            using (SqlProvider provider = new SqlProvider(Global.ConnectionString))
            {
                // 取存在的扩展属性ID列表
                DataSet dataset;
                provider.SqlFill("Select ExtandId From TS_EXTAND Order By ExtandId Asc", null, out dataset);
                if (dataset.Tables[0].Rows.Count > 0)
                {
                    // 取不连续的ID中首个
                    int lastid = 0;
                    for (int i = 0; i < dataset.Tables[0].Rows.Count; i++)
                    {
                        // A jump of more than one from the previous ID marks a gap; lastid starts
                        // at 0, so a table whose lowest ID is 3 yields 1.
                        if ((SXCL.Base.ToInt(dataset.Tables[0].Rows[i].ItemArray[0]) - lastid) > 1)
                        {
                            return lastid + 1;
                        }
                        lastid = SXCL.Base.ToInt(dataset.Tables[0].Rows[i].ItemArray[0]);
                    }
                    // No gap was found, so the ID after the largest one is used.
                    return lastid + 1;
                }
                else
                {
                    return 1;
                }
            }
        }

        /// <summary>
        /// 检查扩展属性名称是否已经被占用
        /// </summary>
        public static bool Exists(int id, string name)
        {
            using (SqlProvider provider = new SqlProvider(Global.ConnectionString))
            {
                // Counts rows with the same name other than the row whose ExtandId is id, so an
                // edit can keep its own name; Add passes 0, which NewId never hands out, so every
                // row is compared. The name goes through SqlFilter before it is embedded in the
                // condition.
                return (SXCL.Base.ToInt(provider.DoScalar("TS_EXTAND", "Count(*)", true, "ExtandId<>" + id, "Name='" + SXCL.Base.SqlFilter(name) + "'")) > 0);
            }
        }

        /// <summary>
        /// 取扩展属性信息
        /// </summary>
        public static Hash Detail(int id)
        {
            // Reads the one attribute row and adds TypeName, the Value of the TS_DICTIONARY entry
            // whose Id equals the row's Type under the ExtandType prefix.
            using (SqlProvider provider = new SqlProvider(Global.ConnectionString))
            {
                // 读取数据
                return provider.DoReader("TS_EXTAND", "*, (Select Value From TS_DICTIONARY Where Id=TS_EXTAND.Type And Prefix='ExtandType') As TypeName", true, "ExtandId=" + id);
            }
        }

        /// <summary>
        /// 获取属性列表
        /// </summary>
        public static Table All()
        {
            // Runs two queries on one provider: the first finds the lowest and highest ExtandId,
            // the second embeds them so each row carries ismin = ExtandId - min and ismax = max -
            // ExtandId. A zero marks the first or last row; with IDs 2, 4, 7, row 2 has ismin 0
            // and row 7 has ismax 0, the same rows Up and Down report as already at the top or
            // bottom.
            using (SqlProvider provider = new SqlProvider(Global.ConnectionString))
            {
                // 取最大最小值
                Hash maxmin = provider.SqlReader("Select min(ExtandId) as minId, max(ExtandId) maxId From TS_EXTAND");
                int maxid = maxmin.GetInt("maxId");
                int minid = maxmin.GetInt("minId");
                // 获取列表
                return provider.SqlSelect("Select *, (" + maxid + "-ExtandId) as ismax, (ExtandId-" + minid + ") as ismin, (Select Value From TS_DICTIONARY Where Id=TS_EXTAND.Type And Prefix='ExtandType') As TypeName From TS_EXTAND Order By ExtandId Asc");
            }
        }

        /// <summary>
        /// 获取属性输入项
        /// </summary>
        public static Table Inputs(string columns, string where, bool and)
        {
            using (SqlProvider provider = new SqlProvider(Global.ConnectionString))
            {
                // The caller's columns and where condition are passed through unchanged together
                // with the and flag, and rows come back in ascending ExtandId like All.
                return provider.DoSelect("TS_EXTAND", columns, and, where, "ExtandId Asc");
            }
        }

        #endregion

        #region 管理相关

        /// <summary>
        /// 添加新属性
        /// </summary>
        public static Result Add(Hash querys)
        {
            // Every management method gates on SXCL.Current.VerityId with the request's VerityId
            // and 60; when that check fails no database work is done and the generic failure at
            // the end is returned.
            if (SXCL.Current.VerityId(querys.GetString("VerityId"), 60))
            {
                // The ID is computed before the name check, so a duplicate name simply discards
                // it; NewId reserves nothing.
                int extandid = NewId();
                if (Exists(0, querys.GetString("Name")))
                {
                    return new Result(Result.FAIL, "用户扩展属性[" + querys.GetString("Name") + "]已存在");
                }
                using (SqlProvider provider = new SqlProvider(Global.ConnectionString))
                {
                    // The computed ExtandId is written into the request hash itself, and that
                    // whole hash is what DoInsert stores.
                    querys["ExtandId"] = extandid;
                    // Option values are normalised to comma separators: each space and each
                    // full-width comma becomes ',', so 'A B，C' is saved as 'A,B,C'.
                    querys["Values"] = querys.GetString("Values").Replace(" ", ",").Replace("，", ",");
                    if (provider.DoInsert("TS_EXTAND", querys) > 0)
                    {
                        // 添加成功
                        Log.Append("添加新的用户扩展属性(" + querys.GetString("Name") + ")");
                        return new Result(Result.SUCCESS, "添加新的用户扩展属性成功");
                    }
                    else
                    {
                        // 添加失败
                        return new Result(Result.FAIL, "添加新的用户扩展属性失败");
                    }
                }
            }
            return new Result(Result.FAIL, "不安全的网页请求，请返回上一页重试");
        }

        /// <summary>
        /// 修改扩展属性
        /// </summary>
        public static Result Edit(Hash querys)
        {
            if (SXCL.Current.VerityId(querys.GetString("VerityId"), 60))
            {
                // 检查属性是否已经存在
                int extandid = querys.GetInt("ExtandId");
                // An ExtandId of zero or less is reported as a nonexistent attribute without
                // touching the database.
                if (extandid > 0)
                {
                    // Passing the attribute's own ID lets it keep its current name while still
                    // rejecting a name held by another row.
                    if (Exists(extandid, querys.GetString("Name")))
                    {
                        return new Result(Result.FAIL, "用户扩展属性[" + querys.GetString("Name") + "]已存在");
                    }
                    using (SqlProvider provider = new SqlProvider(Global.ConnectionString))
                    {
                        // Applies the same separator normalisation as Add, so stored Values have
                        // one format whichever path wrote them.
                        querys["Values"] = querys.GetString("Values").Replace(" ", ",").Replace("，", ",");
                        // The row is selected by ExtandId, and the hash's entries supply the new
                        // column values.
                        if (provider.DoUpdate("TS_EXTAND", querys, true, "ExtandId=" + extandid) > 0)
                        {
                            // 修改成功
                            Log.Append("修改用户扩展属性信息(" + querys.GetString("Name") + ")");
                            return new Result(Result.SUCCESS, "修改用户扩展属性信息成功");
                        }
                        else
                        {
                            // 修改失败
                            return new Result(Result.FAIL, "修改用户扩展属性信息失败");
                        }
                    }
                }
                else
                {
                    return new Result(Result.FAIL, "要修改的用户扩展属性不存在");
                }
            }
            return new Result(Result.FAIL, "不安全的网页请求，请返回上一页重试");
        }

        /// <summary>
        /// 删除扩展属性
        /// </summary>
        public static Result Delete(Hash querys)
        {
            if (SXCL.Current.VerityId(querys.GetString("VerityId"), 60))
            {
                // 检查属性是否已经存在
                int extandid = querys.GetInt("ExtandId");
                if (extandid > 0)
                {
                    // The row is read before it is deleted so its name is still available for the
                    // log entry.
                    Hash detail = Detail(extandid);
                    using (SqlProvider provider = new SqlProvider(Global.ConnectionString))
                    {
                        if (provider.DoDelete("TS_EXTAND", true, "ExtandId=" + extandid) > 0)
                        {
                            // 删除成功
                            Log.Append("删除用户扩展属性(" + detail.GetString("Name") + ")");
                            return new Result(Result.SUCCESS, "删除用户扩展属性成功");
                        }
                        else
                        {
                            // 删除失败
                            return new Result(Result.FAIL, "删除用户扩展属性失败");
                        }
                    }
                }
                else
                {
                    return new Result(Result.FAIL, "要删除的用户扩展属性不存在");
                }
            }
            return new Result(Result.FAIL, "不安全的网页请求，请返回上一页重试");
        }

        /// <summary>
        /// 上移扩展属性
        /// </summary>
        public static Result Up(Hash querys)
        {
            if (SXCL.Current.VerityId(querys.GetString("VerityId"), 60))
            {
                // 检查属性是否已经存在
                int extandid = querys.GetInt("ExtandId");
                if (extandid > 0)
                {
                    Hash detail = Detail(extandid);
                    // The neighbour above is the row with the largest ExtandId below this one,
                    // since position follows ascending ExtandId.
                    using (SqlProvider provider = new SqlProvider(Global.ConnectionString))
                    {
                        // 临时ID
                        int tempid = -extandid;
                        // 取上级ID
                        int previd = SXCL.Base.ToInt(provider.SqlScalar("Select Top 1 ExtandId From TS_EXTAND Where ExtandId<" + extandid + " Order By ExtandId Desc"));
                        // A result of 0 or less counts as no neighbour. Otherwise the rows
                        // exchange IDs in three updates: the moving row is parked at the negative
                        // of its ID, the neighbour takes the freed ID, then the parked row takes
                        // the neighbour's old ID, so the two never hold the same ExtandId at once;
                        // moving 5 up past 3 runs 5→-5, 3→5, -5→3.
                        if (previd > 0)
                        {
                            // 更新临时ID
                            provider.SqlQuery("Update TS_EXTAND Set ExtandId=" + tempid + " Where ExtandId=" + extandid);
                            // 更新上级ID
                            if (provider.SqlQuery("Update TS_EXTAND Set ExtandId=" + extandid + " Where ExtandId=" + previd) > 0)
                            {
                                // 更新临时ID
                                provider.SqlQuery("Update TS_EXTAND Set ExtandId=" + previd + " Where ExtandId=" + tempid);
                                // 更新成功
                                Log.Append("向上移动用户扩展属性(" + detail.GetString("Name") + ")");
                                return new Result(Result.SUCCESS, "用户扩展属性向上移动成功");
                            }
                            else
                            {
                                // 更新失败
                                return new Result(Result.FAIL, "用户扩展属性向上移动失败");
                            }
                        }
                        else
                        {
                            // Reached when no row has a smaller ExtandId, the row whose ismin is 0
                            // in All.
                            return new Result(Result.FAIL, "此用户扩展属性已经位于最顶端了");
                        }
                    }
                }
                else
                {
                    return new Result(Result.FAIL, "要移动的用户扩展属性不存在");
                }
            }
            return new Result(Result.FAIL, "不安全的网页请求，请返回上一页重试");
        }

        /// <summary>
        /// 下移扩展属性
        /// </summary>
        public static Result Down(Hash querys)
        {
            if (SXCL.Current.VerityId(querys.GetString("VerityId"), 60))
            {
                // 检查属性是否已经存在
                int extandid = querys.GetInt("ExtandId");
                if (extandid > 0)
                {
                    // Mirrors Up: the neighbour below is the smallest larger ExtandId, exchanged
                    // through the same negative temporary ID, so moving 3 down past 5 runs 3→-3,
                    // 5→3, -3→5.
                    Hash detail = Detail(extandid);
                    using (SqlProvider provider = new SqlProvider(Global.ConnectionString))
                    {
                        // 临时ID
                        int tempid = -extandid;
                        // 取下级ID
                        int nextid = SXCL.Base.ToInt(provider.SqlScalar("Select Top 1 ExtandId From TS_EXTAND Where ExtandId>" + extandid + " Order By ExtandId Asc"));
                        if (nextid > 0)
                        {
                            // 更新临时ID
                            provider.SqlQuery("Update TS_EXTAND Set ExtandId=" + tempid + " Where ExtandId=" + extandid);
                            // 更新下级ID
                            if (provider.SqlQuery("Update TS_EXTAND Set ExtandId=" + extandid + " Where ExtandId=" + nextid) > 0)
                            {
                                // 更新临时ID
                                provider.SqlQuery("Update TS_EXTAND Set ExtandId=" + nextid + " Where ExtandId=" + tempid);
                                // 更新成功
                                Log.Append("向下移动用户扩展属性(" + detail.GetString("Name") + ")");
                                return new Result(Result.SUCCESS, "用户扩展属性向下移动成功");
                            }
                            else
                            {
                                // 更新失败
                                return new Result(Result.FAIL, "用户扩展属性向下移动失败");
                            }
                        }
                        else
                        {
                            // Reached when no row has a larger ExtandId, the row whose ismax is 0
                            // in All.
                            return new Result(Result.FAIL, "此用户扩展属性已经位于最底端了");
                        }
                    }
                }
                else
                {
                    return new Result(Result.FAIL, "要移动的用户扩展属性不存在");
                }
            }
            return new Result(Result.FAIL, "不安全的网页请求，请返回上一页重试");
        }

        #endregion
    }
}
