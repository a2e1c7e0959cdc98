/*
 * Reads and writes TU_USER rows for administration: it looks users up by id or by name or email,
 * lists them page by page filtered by keyword and grade subtree, reads each user's custom record
 * values, and creates, edits or resets the password of users. Each write first checks the form's
 * VerityId with a 60 limit, then asks InScope whether the logged-in administrator may act on the
 * grades and permission involved, and only then touches the database. Each method opens its own
 * SqlProvider in a using block, so no connection or state is shared between calls.
 */
using System;
using System.Data;
using System.Data.SqlClient;

using SXCL;
using SXCL.Core;
using SXCL.Data;
using TeldeRen.Db.Manage;

namespace TeldeRen.Db
{
    /// <summary>
    /// 数据库操作 - 用户
    /// </summary>
    public class User
    {
        /// <summary>
        /// 用户信息附带的分组名称与权限名称
        /// </summary>
        private const string FIELDS = "*, (Select Name From TS_GRADE Where GradeId=TU_USER.GradeId) As GradeName, (Select Value From TS_DICTIONARY Where Id=TU_USER.Popem And Prefix='Popem') As PopemName";

        /// <summary>
        /// 用户详情，通过用户编号
        /// </summary>
        public static Hash Detail(int id)
        {
            using (SqlProvider provider = new SqlProvider(Global.ConnectionString))
            {
                // An id of zero or less skips the query and gives an empty Hash; callers such as
                // Edit read a missing user as GetInt("UserId") <= 0.
                return id > 0 ? provider.DoReader("TU_USER", FIELDS, true, "UserId=" + id) : new Hash();
            }
        }

        /// <summary>
        /// 用户详情，通过用户名或电子邮箱（邮箱为空时只按用户名）
        /// </summary>
        public static Hash Detail(string username, string email)
        {
            using (SqlProvider provider = new SqlProvider(Global.ConnectionString))
            {
                // With an empty email only Username is matched, and @Email is passed but unused;
                // with an email the row may belong to a different user whose email matches.
                return provider.SqlReader("Select " + FIELDS + " From TU_USER Where Username=@Username" + (string.IsNullOrEmpty(email) ? "" : " Or Email=@Email"), new SqlParameter[] { new SqlParameter("@Username", username ?? ""), new SqlParameter("@Email", email ?? "") });
            }
        }

        /// <summary>
        /// 用户列表，gradeId为0时列出全部用户，否则列出该分组及其下级分组的用户
        /// </summary>
        public static Table List(string keyword, int gradeId, int pageId, int pageSize, string order)
        {
            // UserId>0 gives a base clause, so each later condition can be appended with " And".
            string where = " Where UserId>0";
            if (!Base.IsNull(keyword))
            {
                where += " And (Username Like @Keyword Or Nick Like @Keyword Or Email Like @Keyword)";
            }
            if (gradeId > 0)
            {
                // The Min and Max from SubRange are exclusive bounds of the descendant grades'
                // ids, so the grade itself is added with its own Or; with Min 100 and Max 200 and
                // gradeId 7, grades 101 to 199 and grade 7 match.
                Hash range = Grade.SubRange(gradeId);
                where += " And ((GradeId>" + range.GetInt("Min") + " And GradeId<" + range.GetInt("Max") + ") Or GradeId=" + gradeId + ")";
            }
            using (SqlProvider provider = new SqlProvider(Global.ConnectionString))
            {
                // @Keyword is always passed; an empty keyword gives "%%", which the where clause
                // does not use. The order text is placed into the SQL as it stands.
                return provider.SqlSelect("Select " + FIELDS + " From TU_USER" + where + " Order By " + order, "Select Count(*) From TU_USER" + where, pageId, pageSize, new SqlParameter[] { new SqlParameter("@Keyword", "%" + keyword + "%") });
            }
        }

        /// <summary>
        /// 用户的全部自定义记录项目（只读）
        /// </summary>
        public static Table Extands(int id)
        {
            // The subquery gives this user's value for each record item, or NULL where the user
            // has none saved.
            return Extand.Inputs("ExtandId, Name, Remark, Type, (Select Value From TS_DICTIONARY Where Id=TS_EXTAND.Type And Prefix='ExtandType') As TypeName, (Select ExtandValue From TU_EXTAND Where ExtandId=TS_EXTAND.ExtandId And UserId=" + id + ") As ExtandValue", "ExtandId>0", true);
        }

        /// <summary>
        /// 管理员编辑用户时的全部自定义记录项目
        /// </summary>
        public static Table EditInputs(int id)
        {
            // Values and Default are bracketed because they are SQL Server keywords.
            return Extand.Inputs("ExtandId, Name, Remark, Type, Required, [Values], (Select ExtandValue From TU_EXTAND Where ExtandId=TS_EXTAND.ExtandId And UserId=" + id + ") As [Default]", "ExtandId>0", true);
        }

        /// <summary>
        /// 用户组管理员（Popem 2）只管理本分组及其下级分组（同用户管理页的范围），所选权限不高于本人；更高的管理员不受此限
        /// </summary>
        private static bool InScope(int popem, params int[] gradeIds)
        {
            // Permission levels above 2 skip every check.
            Hash ticket = Global.GetTicket(false);
            if (ticket.GetInt("Popem") > 2) return true;
            Hash range = Grade.SubRange(ticket.GetInt("GradeId"));
            foreach (int gradeId in gradeIds)
            {
                // Every grade given must lie in the administrator's subtree or be their own grade;
                // with GradeId 5, Min 50 and Max 60, grades 55 and 5 pass and 60 fails.
                if (!((gradeId > range.GetInt("Min") && gradeId < range.GetInt("Max")) || gradeId == ticket.GetInt("GradeId"))) return false;
            }
            // The permission to be set may not exceed the administrator's own, so a level-2
            // administrator cannot grant 3.
            return popem <= ticket.GetInt("Popem");
        }

        /// <summary>
        /// 管理员添加新用户（如同注册，但不以新用户登录）：表单提交 Username、Password、Nick、Email、Sex、GradeId、Popem、Status 和 VerityId
        /// </summary>
        public static Result Create(Hash querys)
        {
            if (!Current.VerityId(querys.GetString("VerityId"), 60))
            {
                return new Result(Result.FAIL, "不安全的网页请求，请返回上一页重试");
            }
            if (Member.Exists(querys.GetString("Username"))) { return new Result(Result.FAIL, "用户名 <label>" + querys.GetString("Username") + "</label> 已被使用"); }
            // The username was just found unused at the line above, so a match here can only come
            // from the email.
            if (querys.GetString("Email").Trim() != "" && Member.Exists(querys.GetString("Username"), querys.GetString("Email"))) { return new Result(Result.FAIL, "电子邮箱 <label>" + querys.GetString("Email") + "</label> 已被使用"); }
            using (SqlProvider provider = new SqlProvider(Global.ConnectionString))
            {
                // A missing or zero GradeId falls back to Grade.DefaultId().
                int gradeId = querys.GetInt("GradeId") > 0 ? querys.GetInt("GradeId") : Grade.DefaultId();
                // The scope check uses the resolved grade, so the default grade must also lie in
                // the administrator's range.
                if (!InScope(querys.GetInt("Popem"), gradeId)) { return new Result(Result.FAIL, "您不具备用户管理权限"); }
                querys["Sex"] = querys.GetInt("Sex", 1);
                // The password is stored as its MD5 value, the same form Safe writes.
                querys["Password"] = SXCL.Security.MD5.Encrypt(querys.GetString("Password"));
                querys["GradeId"] = gradeId;
                // Capacity is copied from the grade when the user is created.
                querys["Capacity"] = Grade.Detail(gradeId).GetLong("Capacity");
                if (provider.DoInsert("TU_USER", querys) > 0)
                {
                    // The new UserId is read back by username, which the uniqueness check above
                    // keeps to one row.
                    Member.CreateFolder(provider, querys.GetString("Username"), Detail(querys.GetString("Username"), "").GetInt("UserId"), gradeId);
                    return new Result(Result.SUCCESS, "添加新用户成功");
                }
                return new Result(Result.FAIL, "添加新用户失败，数据库错误");
            }
        }

        /// <summary>
        /// 管理员修改用户资料（资料、分组、权限、状态与自定义记录项目）：表单提交 UserId、Nick、Email、Sex、GradeId、Popem、Status、Address、UserExtand.* 和 VerityId
        /// </summary>
        public static Result Edit(Hash querys)
        {
            if (!Current.VerityId(querys.GetString("VerityId"), 60))
            {
                return new Result(Result.FAIL, "不安全的网页请求，请返回上一页重试");
            }
            Hash user = Detail(querys.GetInt("UserId"));
            if (user.GetInt("UserId") <= 0)
            {
                return new Result(Result.FAIL, "要修改的用户不存在");
            }
            // Both the user's current grade and the target grade (the current one when GradeId is
            // not posted) must be in scope, so a user can be moved neither into nor out of the
            // administrator's range; a missing Popem reads as 0.
            if (!InScope(querys.GetInt("Popem"), user.GetInt("GradeId"), querys.ContainsKey("GradeId") ? querys.GetInt("GradeId") : user.GetInt("GradeId")))
            {
                return new Result(Result.FAIL, "您不具备用户管理权限");
            }
            if (querys.GetString("Email").Trim() != "" && Member.Exists(user.GetString("Username"), querys.GetString("Email")))
            {
                return new Result(Result.FAIL, "电子邮箱[" + querys.GetString("Email") + "]已被使用");
            }
            using (SqlProvider provider = new SqlProvider(Global.ConnectionString))
            {
                // Sex falls back to 1, as in Create.
                querys["Sex"] = querys.GetInt("Sex", 1);
                if (provider.DoUpdate("TU_USER", querys, true, "UserId=" + user.GetInt("UserId")) > 0)
                {
                    // The user's custom values are deleted before SaveExtands writes the posted
                    // ones, so any item it does not write stays removed.
                    provider.DoDelete("TU_EXTAND", true, "UserId=" + user.GetInt("UserId"));
                    Member.SaveExtands(provider, user.GetInt("UserId"), querys);
                    return new Result(Result.SUCCESS, "修改用户资料成功");
                }
                return new Result(Result.FAIL, "修改用户资料失败");
            }
        }

        /// <summary>
        /// 管理员重设用户的登录密码：表单提交 UserId、Password 和 VerityId
        /// </summary>
        public static Result Safe(Hash querys)
        {
            if (!Current.VerityId(querys.GetString("VerityId"), 60))
            {
                return new Result(Result.FAIL, "不安全的网页请求，请返回上一页重试");
            }
            // A permission of 0 is passed, so only the user's grade limits a level-2 administrator
            // here.
            if (!InScope(0, Detail(querys.GetInt("UserId")).GetInt("GradeId")))
            {
                return new Result(Result.FAIL, "您不具备用户管理权限");
            }
            using (SqlProvider provider = new SqlProvider(Global.ConnectionString))
            {
                // Only Password goes into the update, so the other posted keys are not written.
                Hash field = new Hash();
                field.Add("Password", SXCL.Security.MD5.Encrypt(querys.GetString("Password")));
                if (provider.DoUpdate("TU_USER", field, true, "UserId=" + querys.GetInt("UserId")) > 0)
                {
                    return new Result(Result.SUCCESS, "重设用户密码成功");
                }
                // Zero affected rows is reported as the user not existing.
                return new Result(Result.FAIL, "重设用户密码失败，要修改的用户不存在");
            }
        }
    }
}
