/*
 * Stores and edits the file extension attributes kept in TS_ATTRIBUTE, each identified by an
 * integer AttributeId that also fixes its display order. Add takes a new id from NewId, which
 * fills the lowest gap in the existing ids, after Exists rules out a duplicate name. Edit checks
 * names the same way but leaves the row's own id out of the check. Up and Down reorder rows by
 * swapping ids with the neighbouring row through a temporary negative id. Add, Edit, Delete, Up
 * and Down first pass the request's VerityId to Current.VerityId, return a Result with code 0 on
 * success and 1 otherwise, and log each success.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using SXCL;
using SXCL.Data;

namespace TeldeRen.Db.Manage {

    // 文件扩展属性数据库操作类
    public class Attribute {

        // 生成新的文件扩展属性编号
        public static int NewId() {

                // 操作数据库
                using (SqlProvider database = new SqlProvider(Global.ConnectionString)) {

                    // 搜索全部文件扩展属性信息
                    DataSet datas;
                    // Ids are read in ascending order so the loop below can find the first gap by
                    // comparing each id with the one before it.
                    database.SqlFill("Select AttributeId From TS_ATTRIBUTE Order By AttributeId Asc", null, out datas);

                    // 判断数据是否存在
                    if (datas.Tables[0].Rows.Count > 0) {
    
                        // Starting from 0 makes a first row above 1 count as a gap, so ids 2,3
                        // give 1.
                        int last_id = 0;

                        // 遍历搜索到的数据
                        for (int i = 0; i < datas.Tables[0].Rows.Count; i++) {
    
                            // 判断数据差值是否超过1
                            if (Base.ToInt(datas.Tables[0].Rows[i].ItemArray[0]) - last_id > 1) {

                                // A jump of more than 1 means last_id + 1 is free; for ids 1,2,4
                                // the check fires at 4 (4 - 2 = 2) and 3 is returned.
                                return last_id + 1;

                            }

                            last_id = Base.ToInt(datas.Tables[0].Rows[i].ItemArray[0]);

                        }
    
                        // 返回下一个数据
                        return last_id + 1;
    
                    }
    
                    // An empty table starts numbering at 1.
                    return 1;

                }

        }


        // 判断文件扩展属性是否存在
        public static bool Exists(int id, string name) {
            using (SqlProvider database = new SqlProvider(Global.ConnectionString)) {
                // Counts rows with the same name but a different id, so on Edit a row can keep its
                // own name; Add passes 0 to compare against every row whose id is not 0. The name
                // goes through Base.SqlFilter before it is placed in the quoted condition.
                return Base.ToInt(database.DoScalar("TS_ATTRIBUTE", "Count(*)", true, new string[] { "AttributeId<>" + id, "Name='" + Base.SqlFilter(name) + "'" })) > 0;
            }
        }


        // 获取文件扩展属性信息
        public static SXCL.Core.Hash Detail(int id) {

            // Returns one row by id, with TypeName looked up in TS_DICTIONARY from the row's Type
            // under the AttributeType prefix.
            using (SqlProvider database = new SqlProvider(Global.ConnectionString)) {

                // 操作数据库
                return database.DoReader("TS_ATTRIBUTE", "*, (Select Value From TS_DICTIONARY Where Id=TS_ATTRIBUTE.Type And Prefix='AttributeType') As TypeName", true, new string[] { "AttributeId=" + id });

            }

        }


        // 获取全部文件扩展属性
        public static SXCL.Core.Table All() {

            // 操作数据库
            using (SqlProvider database = new SqlProvider(Global.ConnectionString)) {

                // The lowest and highest ids are read over the whole table, before the System
                // filter below is applied.
                SXCL.Core.Hash border = database.SqlReader("Select min(AttributeId) as minId, max(AttributeId) maxId From TS_ATTRIBUTE", null);

                int max = border.GetInt("maxId");
                int min = border.GetInt("minId");

                // ismax is 0 only for the row holding the highest id and ismin is 0 only for the
                // lowest; with ids 3 to 9, row 9 gets ismax 0 and ismin 6. Only rows with System
                // at 0 or below are listed, in id order, which is the order Up and Down change.
                return database.SqlSelect("Select *, (" + max + "-AttributeId) as ismax, (AttributeId-" + min + @") as ismin, (Select Value From TS_DICTIONARY Where Id=TS_ATTRIBUTE.Type And Prefix='AttributeType') As TypeName From TS_ATTRIBUTE Where [System]<=0 Order By AttributeId Asc", null);

            }

        }


        // 获取文件扩展属性输入项
        public static SXCL.Core.Table Inputs(string columns, string where, bool and) {
            using (SqlProvider database = new SqlProvider(Global.ConnectionString)) {
                // Passes the caller's column list, where text and joining flag straight to
                // DoSelect, ordered by id like All.
                return database.DoSelect("TS_ATTRIBUTE", columns, and, where, "AttributeId Asc");
            }
        }


        // 添加新的文件扩展属性
        public static SXCL.Core.Result Add(SXCL.Core.Hash querys) {

                // 判断提交数据完整性
                if (Current.VerityId(querys.GetString("VerityId"), 60)) {

                    // 生成新的文件扩展属性编号
                    int id = NewId();

                    // 判断文件扩展属性是否存在
                    if (Exists(0, querys.GetString("Name"))) {

                        // The new attribute's name is checked against every existing row; NewId
                        // has already run, but nothing is written when the name is taken.
                        return new SXCL.Core.Result(1, "文件扩展属性[" + querys.GetString("Name") + "]已存在");

                    }

                    // 操作数据库
                    using (SqlProvider database = new SqlProvider(Global.ConnectionString)) {

                        // 基本数据校验
                        querys["AttributeId"] = id;
                        // System is forced to 0 so the new row is listed by All, which shows only
                        // rows with System at 0 or below.
                        querys["System"] = 0;
                        // Spaces and full-width commas in the value list become plain commas, so
                        // "a b，c" is stored as "a,b,c".
                        querys["Values"] = querys.GetString("Values").Replace(" ", ",").Replace("，", ",");

                        // The whole request hash, with the id and normalized fields set above, is
                        // what gets inserted.
                        if (database.DoInsert("TS_ATTRIBUTE", querys) > 0) {

                            // 记录日志
                            Log.Append("添加新的文件扩展属性(" + querys.GetString("Name") + ")");

                            return new SXCL.Core.Result(0, "添加新的文件扩展属性成功");

                        }

                        return new SXCL.Core.Result(1, "添加新的文件扩展属性失败");

                    }

                }

                // Reached when Current.VerityId rejects the submitted VerityId; nothing is read or
                // written in that case.
                return new SXCL.Core.Result(1, "不安全的网页请求，请返回上一页重试");

        }


        // 编辑文件扩展属性
        public static SXCL.Core.Result Edit(SXCL.Core.Hash querys) {

                // 判断提交数据完整性
                if (Current.VerityId(querys.GetString("VerityId"), 60)) {

                    // 判断文件扩展属性是否存在
                    int id = querys.GetInt("AttributeId");

                    // Ids of 0 or below are treated as a missing attribute and end at the
                    // not-found result.
                    if (id > 0) {

                        // 判断文件扩展属性是否存在
                        if (Exists(id, querys.GetString("Name"))) {

                            // Passing the row's own id lets an unchanged name through, while a
                            // name held by another row is refused.
                            return new SXCL.Core.Result(1, "文件扩展属性[" + querys.GetString("Name") + "]已存在");

                        }

                        // 操作数据库
                        using (SqlProvider database = new SqlProvider(Global.ConnectionString)) {

                            // 基本数据校验
                            querys["Values"] = querys.GetString("Values").Replace(" ", ",").Replace("，", ",");
    

                            // The request hash, with Values normalized as in Add, updates the row
                            // matching the id.
                            if (database.DoUpdate("TS_ATTRIBUTE", querys, true, new string[] { "AttributeId=" + id }) > 0) {

                                // 记录日志
                                Log.Append("修改文件扩展属性信息(" + querys.GetString("Name") + ")");

                                return new SXCL.Core.Result(0, "修改文件扩展属性信息成功");

                            }

                            return new SXCL.Core.Result(1, "修改文件扩展属性信息失败");

                        }

                    }


                    return new SXCL.Core.Result(1, "要修改的文件扩展属性不存在");

                }

                return new SXCL.Core.Result(1, "不安全的网页请求，请返回上一页重试");

        }


        // 删除文件扩展属性
        public static SXCL.Core.Result Delete(SXCL.Core.Hash querys) {

                // 判断提交数据完整性
                if (Current.VerityId(querys.GetString("VerityId"), 60)) {

                    // 判断文件扩展属性是否存在
                    int id = querys.GetInt("AttributeId");

                    // Only positive ids reach the database; any other id gets the not-found
                    // result.
                    if (id > 0) {

                        // 搜索文件扩展属性信息
                        SXCL.Core.Hash data = Detail(id);

                        // 操作数据库
                        using (SqlProvider database = new SqlProvider(Global.ConnectionString)) {

                            // The row was read by Detail before deletion so its name is still
                            // available for the log entry.
                            if (database.DoDelete("TS_ATTRIBUTE", true, new string[] { "AttributeId=" + id }) > 0) {

                                // 记录日志
                                Log.Append("删除文件扩展属性(" + data.GetString("Name") + ")");

                                return new SXCL.Core.Result(0, "删除文件扩展属性成功");

                            }

                            return new SXCL.Core.Result(1, "删除文件扩展属性失败");

                        }

                    }

                    return new SXCL.Core.Result(1, "要删除的文件扩展属性不存在");

                }

                return new SXCL.Core.Result(1, "不安全的网页请求，请返回上一页重试");

        }


        // 向上移动文件扩展属性
        public static SXCL.Core.Result Up(SXCL.Core.Hash querys) {

                // 判断提交数据完整性
                if (Current.VerityId(querys.GetString("VerityId"), 60)) {

                    // 判断文件扩展属性是否存在
                    int id = querys.GetInt("AttributeId");

                    if (id > 0) {

                        // 搜索文件扩展属性信息
                        SXCL.Core.Hash data = Detail(id);

                        // 操作数据库
                        using (SqlProvider database = new SqlProvider(Global.ConnectionString)) {

                            // 生成临时编号
                            int temp_id = -id;

                            // 获取前一个文件扩展属性编号
                            int bef_id = Base.ToInt(database.SqlScalar("Select Top 1 AttributeId From TS_ATTRIBUTE Where AttributeId<" + id + " Order By AttributeId Desc", null));

                            // Swaps ids with the nearest smaller id in three steps: with id 5 and
                            // previous id 3, row 5 moves to -5, row 3 moves to 5, then -5 moves to
                            // 3. The temporary id keeps two rows from holding the same id between
                            // steps, and since lists are ordered by id the two rows trade places.
                            // A bef_id of 0 or below is taken as there being no earlier row.
                            if (bef_id > 0) {

                                // 移动当前文件扩展属性至临时编号
                                database.SqlQuery("Update TS_ATTRIBUTE Set AttributeId=" + temp_id + " Where AttributeId=" + id, null);

                                // 移动前一个文件扩展属性至当前文件扩展属性编号
                                if (database.SqlQuery("Update TS_ATTRIBUTE Set AttributeId=" + id + " Where AttributeId=" + bef_id, null) > 0) {
    
                                    // 移动临时编号至前一个文件扩展属性编号
                                    database.SqlQuery("Update TS_ATTRIBUTE Set AttributeId=" + bef_id + " Where AttributeId=" + temp_id, null);
    
                                    // 记录日志
                                    Log.Append("向上移动文件扩展属性(" + data.GetString("Name") + ")");
    
                                    return new SXCL.Core.Result(0, "文件扩展属性向上移动成功");
    
                                }

                                return new SXCL.Core.Result(1, "文件扩展属性向上移动失败");

                            }

                            // Reached when the attribute already holds the smallest id.
                            return new SXCL.Core.Result(1, "此文件扩展属性已经位于最顶端了");

                        }

                    }

                    return new SXCL.Core.Result(1, "要移动的文件扩展属性不存在");

                }

                return new SXCL.Core.Result(1, "不安全的网页请求，请返回上一页重试");

        }


        // 向下移动文件扩展属性
        public static SXCL.Core.Result Down(SXCL.Core.Hash querys) {

                // 判断提交数据完整性
                if (Current.VerityId(querys.GetString("VerityId"), 60)) {

                    // 判断文件扩展属性是否存在
                    int id = querys.GetInt("AttributeId");

                    if (id > 0) {

                        // 搜索文件扩展属性信息
                        SXCL.Core.Hash data = Detail(id);

                        // 操作数据库
                        using (SqlProvider database = new SqlProvider(Global.ConnectionString)) {

                            // 生成临时编号
                            int temp_id = -id;

                            // 获取后一个文件扩展属性编号
                            int next_id = Base.ToInt(database.SqlScalar("Select Top 1 AttributeId From TS_ATTRIBUTE Where AttributeId>" + id + " Order By AttributeId Asc", null));

                            // Mirror of Up using the nearest larger id: with id 5 and next id 8,
                            // row 5 becomes -5, row 8 becomes 5, then -5 becomes 8, moving the
                            // attribute one place later in id order.
                            if (next_id > 0) {

                                // 移动当前文件扩展属性至临时编号
                                database.SqlQuery("Update TS_ATTRIBUTE Set AttributeId=" + temp_id + " Where AttributeId=" + id, null);

                                // 移动后一个文件扩展属性至当前文件扩展属性编号
                                if (database.SqlQuery("Update TS_ATTRIBUTE Set AttributeId=" + id + " Where AttributeId=" + next_id, null) > 0) {
    
                                    // 移动临时编号至后一个文件扩展属性编号
                                    database.SqlQuery("Update TS_ATTRIBUTE Set AttributeId=" + next_id + " Where AttributeId=" + temp_id, null);
    
                                    // 记录日志
                                    Log.Append("向下移动文件扩展属性(" + data.GetString("Name") + ")");
    
                                    return new SXCL.Core.Result(0, "文件扩展属性向下移动成功");
    
                                }

                                return new SXCL.Core.Result(1, "文件扩展属性向下移动失败");

                            }

                            // Reached when no larger id exists, so the attribute is already last.
                            return new SXCL.Core.Result(1, "此文件扩展属性已经位于最底端了");

                        }

                    }

                    return new SXCL.Core.Result(1, "要移动的文件扩展属性不存在");

                }

                return new SXCL.Core.Result(1, "不安全的网页请求，请返回上一页重试");

        }

    }

}
