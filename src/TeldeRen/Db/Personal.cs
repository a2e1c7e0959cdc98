/*
 * Serves the signed-in user's own profile: counting their files by type, listing the custom record
 * fields a user may edit with their saved values, and changing base details, password and avatar
 * image. Each method finds the user through Global.GetTicket(true), so a remembered cookie can
 * restore the session first. The write methods check the posted VerityId before opening any
 * connection and return a FAIL result on mismatch. After a successful TU_USER update, the
 * base-details and avatar methods reload User.Detail into the ticket session so later GetTicket
 * calls see the new values.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Web;

using SXCL;
using SXCL.Core;
using SXCL.Data;
using TeldeRen.Db.Manage;

namespace TeldeRen.Db
{
    public class Personal
    {
        /// <summary>
        /// 获得个人容量类型统计
        /// </summary>
        public static Hash StatType()
        {
            using (SqlProvider sqlProvider = new SqlProvider(Global.ConnectionString))
            {
                // A guest ticket carries UserId=0, so without a sign-in the query counts files
                // whose OwnerId is 0.
                int userId = Global.GetTicket(true).GetInt("UserId");
                Hash hash = new Hash();
                // Each row becomes one hash entry mapping a Type value to its file count, e.g.
                // rows (2, 5) and (3, 1) give {2:5, 3:1}; a type with no files has no key at all
                // rather than a zero.
                Table types = sqlProvider.SqlSelect("Select Type, Count(*) As Files From TR_FILE Where OwnerId=" + userId + " Group By Type", null);
                for (int i = 0; i < types.Count; i++)
                {
                    hash[types[i].GetString("Type")] = types[i].GetInt("Files");
                }
                return hash;
            }
        }

        /// <summary>
        /// 获得个人自定义记录项目
        /// </summary>
        public static Table Inputs(int id)
        {
            // The correlated subquery fetches this user's stored ExtandValue as Default, which
            // Global.GetInput uses to fill or preselect the input; the filter keeps the Manager<=0
            // items, the same set SetBase deletes and rewrites.
            return Extand.Inputs("ExtandId, Name, Remark, Type, Required, [Values], (Select ExtandValue From TU_EXTAND Where ExtandId=TS_EXTAND.ExtandId And UserId=" + id + ") As [Default]", "ExtandId>0 And Manager<=0", true);
        }

        /// <summary>
        /// 设置用户基础资料
        /// </summary>
        /// <returns>返回数据操作结果</returns>
        public static Result SetBase(Hash querys)
        {
            if (!Current.VerityId(querys.GetString("VerityId"), 60))
            {
                return new Result(Result.FAIL, "不安全的网页请求，请返回上一页重试");
            }
            using (SqlProvider sqlProvider = new SqlProvider(Global.ConnectionString))
            {
                Hash ticket = Global.GetTicket(true);
                // A guest ticket has UserId 0, which is reported as an expired sign-in.
                if (ticket.GetInt("UserId") <= 0)
                {
                    return new Result(Result.FAIL, "当前登录状态已过期");
                }
                // A blank or whitespace-only Email skips the uniqueness check; otherwise
                // Member.Exists gets the current username along with the address.
                if (querys.GetString("Email").Trim() != "" && Member.Exists(ticket.GetString("Username"), querys.GetString("Email")))
                {
                    return new Result(Result.FAIL, "您输入的电子邮箱[" + querys.GetString("Email") + "]已被使用");
                }
                // Sex is always written back as an integer, falling back to 1 when GetInt cannot
                // read one.
                querys["Sex"] = querys.GetInt("Sex", 1);
                Hash field = new Hash();
                // Only these four keys are copied, and only when posted, so no other request field
                // can reach the TU_USER columns.
                foreach (string key in new string[] { "Nick", "Email", "Sex", "Birthday" }) if (querys.ContainsKey(key)) field[key] = querys[key];
                // Custom fields and the session are touched only when the update hit at least one
                // row.
                if (sqlProvider.DoUpdate("TU_USER", field, true, "UserId=" + ticket.GetInt("UserId")) > 0)
                {
                    // Deleting first makes the saved set a replacement rather than an addition;
                    // values of manager-only items (Manager>0) are left in place.
                    sqlProvider.DoDelete("TU_EXTAND", true, "UserId=" + ticket.GetInt("UserId"), "Exists(Select * From TS_EXTAND Where ExtandId=TU_EXTAND.ExtandId And Manager<=0)");
                    Member.SaveExtands(sqlProvider, ticket.GetInt("UserId"), querys);
                    Current.Session(Global.TICKETSESSION, User.Detail(ticket.GetInt("UserId")));
                    return new Result(Result.SUCCESS, "修改基础资料成功");
                }
                return new Result(Result.FAIL, "修改基础资料失败");
            }
        }

        /// <summary>
        /// 设置用户密码安全资料
        /// </summary>
        /// <returns>返回数据操作结果</returns>
        public static Result SetSafe(Hash querys)
        {
            if (!Current.VerityId(querys.GetString("VerityId"), 60))
            {
                return new Result(Result.FAIL, "不安全的网页请求，请返回上一页重试");
            }
            using (SqlProvider sqlProvider = new SqlProvider(Global.ConnectionString))
            {
                // The full record is read from the database instead of the session ticket because
                // the stored Password is needed for the comparison below.
                Hash user = User.Detail(Global.GetTicket(true).GetInt("UserId"));
                if (user.GetInt("UserId") <= 0)
                {
                    return new Result(Result.FAIL, "当前登录状态已过期");
                }
                // The stored password is passed through MD5.Decrypt and compared as plain text
                // with the posted OldPassword; any mismatch returns before the update.
                if (querys.GetString("OldPassword") != SXCL.Security.MD5.Decrypt(user.GetString("Password")))
                {
                    return new Result(Result.FAIL, "您输入的旧密码不正确");
                }
                Hash field = new Hash();
                // The new password is stored through MD5.Encrypt, the counterpart of the Decrypt
                // used on read above.
                field.Add("Password", SXCL.Security.MD5.Encrypt(querys.GetString("Password")));
                if (sqlProvider.DoUpdate("TU_USER", field, true, "UserId=" + user.GetInt("UserId")) > 0)
                {
                    return new Result(Result.SUCCESS, "修改用户密码安全信息成功");
                }
                return new Result(Result.FAIL, "修改用户密码安全信息失败");
            }
        }

        /// <summary>
        /// 设置用户头像图片
        /// </summary>
        /// <returns>返回文数据操作结果</returns>
        public static Result SetHeader(Hash querys)
        {
            if (!Current.VerityId(querys.GetString("VerityId"), 60))
            {
                return new Result(Result.FAIL, "不安全的网页请求，请返回上一页重试");
            }
            using (SqlProvider sqlProvider = new SqlProvider(Global.ConnectionString))
            {
                Hash user = User.Detail(Global.GetTicket(true).GetInt("UserId"));
                if (user.GetInt("UserId") <= 0)
                {
                    return new Result(Result.FAIL, "当前登录状态已过期");
                }
                byte[] postedFile = new byte[0];
                // A return of 0 means the Header upload was read into postedFile; any other code
                // goes to the damaged-image branch.
                if (Current.SavePostedFile("Header", ref postedFile) == 0)
                {
                    #region 上传成功

                    // 512000 bytes is 500 × 1024, matching the 500 KB in the message.
                    if (postedFile.Length > 512000)
                    {
                        postedFile = null;
                        return new Result(Result.FAIL, "提交的头像图片不能大于 500 KB");
                    }
                    byte[] zoomed = SXCL.IO.Picture.ZoomImage(postedFile, 120d, true);
                    // The zoomed image is cut to a 120×120 square whose top and left offsets come
                    // from the posted HeaderTop and HeaderLeft.
                    byte[] header = SXCL.IO.Picture.CutImage(zoomed, querys.GetInt("HeaderTop"), querys.GetInt("HeaderLeft"), 120, 120);
                    try
                    {
                        //保存图片
                        string headerPath = "Data/Header/header_" + SXCL.IO.Plus.GetGuidFileName(".jpg");
                        // Only the file name of the stored Header is kept, after turning
                        // backslashes into slashes so GetFileName strips every folder part, which
                        // confines the delete to Data/Header; the old file goes before the new one
                        // is written.
                        SXCL.IO.Plus.FileDelete(SXCL.IO.Plus.GetPhysicalPath(Current.PhysicalPath, "Data/Header/" + System.IO.Path.GetFileName(user.GetString("Header").Replace("\\", "/"))));
                        SXCL.IO.Plus.SetFileContent(SXCL.IO.Plus.GetPhysicalPath(Current.PhysicalPath, headerPath), header);
                        //更新图片地址
                        if (sqlProvider.DoUpdate("TU_USER", new Hash("Header=" + headerPath), true, "UserId=" + user.GetInt("UserId")) > 0)
                        {
                            // The session is refreshed so the ticket carries the new Header path.
                            Current.Session(Global.TICKETSESSION, User.Detail(user.GetInt("UserId")));
                            return new Result(Result.SUCCESS, "修改用户头像图片成功");
                        }
                        return new Result(Result.FAIL, "修改用户头像图片失败");
                    }
                    catch
                    {
                        // Any exception from deleting, writing or updating ends up here with one
                        // message.
                        return new Result(Result.FAIL, "修改用户头像图片失败，保存头像图片失败");
                    }
                    finally
                    {
                        postedFile = null;
                        header = null;
                        zoomed = null;
                    }

                    #endregion
                }
                else
                {
                    postedFile = null;
                    return new Result(Result.FAIL, "提交的头像图片已损坏");
                }
            }
        }

        /// <summary>
        /// 取消用户头像图片
        /// </summary>
        /// <returns>返回文数据操作结果</returns>
        public static Result RemoveHeader(Hash querys)
        {
            if (!Current.VerityId(querys.GetString("VerityId"), 60))
            {
                return new Result(Result.FAIL, "不安全的网页请求，请返回上一页重试");
            }
            using (SqlProvider sqlProvider = new SqlProvider(Global.ConnectionString))
            {
                Hash user = User.Detail(Global.GetTicket(true).GetInt("UserId"));
                if (user.GetInt("UserId") <= 0)
                {
                    return new Result(Result.FAIL, "当前登录状态已过期");
                }
                try
                {
                    // Same confinement to Data/Header as in SetHeader: the file is removed first,
                    // then the column is cleared.
                    SXCL.IO.Plus.FileDelete(SXCL.IO.Plus.GetPhysicalPath(Current.PhysicalPath, "Data/Header/" + System.IO.Path.GetFileName(user.GetString("Header").Replace("\\", "/"))));
                    // SqlQuery returns the affected row count, so 0 means no row had this UserId.
                    if (sqlProvider.SqlQuery("Update TU_USER Set Header=null Where UserId=" + user.GetInt("UserId"), null) > 0)
                    {
                        Current.Session(Global.TICKETSESSION, User.Detail(user.GetInt("UserId")));
                        return new Result(Result.SUCCESS, "取消头像图片成功");
                    }
                    return new Result(Result.FAIL, "取消头像图片失败");
                }
                catch
                {
                    return new Result(Result.FAIL, "头像图片删除失败");
                }
            }
        }

    }
}
