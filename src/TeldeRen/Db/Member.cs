/*
 * Membership operations for the site: checks for taken usernames, emails and IP records, sign-in
 * and sign-out, password recovery by mail, and registration. Sign-in, recovery and registration
 * each first pass Current.VerityId with a limit of 60, then work against TU_USER. SignIn and
 * JoinIn store the user's detail Hash in the session under Global.TICKETSESSION. SignOut clears
 * that session entry and expires the cookie of the same name. JoinIn inserts the TU_USER row and
 * reads it back to learn the new UserId. It then passes its open SqlProvider to SaveExtands and
 * CreateFolder.
 */
using System;
using System.Web;
using System.Text;
using System.Data;
using SXCL;
using SXCL.Core;
using SXCL.Net;
using SXCL.Data;
using SXCL.Security;

namespace TeldeRen.Db
{
    /**
     * <summary>提供网站会员相关的数据库操作</summary>
     */
    public class Member
    {
        /**
         * <summary>登录用户名是否已被使用</summary>
         * <param name="username">登录用户名</param>
         * <return>返回<c>true</c>表示已被他人使用，返回<c>false</c>表示未被他人使用</return>
         */
        public static bool Exists(string username)
        {
            using (SqlProvider dal = new SqlProvider(Global.ConnectionString))
            {
                // The username goes through Quote because it is spliced into the condition text;
                // any count above zero means the name is taken.
                return Base.ToInt(dal.DoScalar("TU_USER", "Count(*)", true, "Username='" + Quote(username) + "'")) > 0;
            }
        }

        /**
         * <summary>邮箱是否已被他人使用。用于检测用户注册数据是否重复</summary>
         * <param name="username">登录用户名</param>
         * <param name="email">电子邮箱</param>
         * <return>返回<c>true</c>表示已被他人使用，返回<c>false</c>表示未被他人使用</return>
         */
        public static bool Exists(string username, string email)
        {
            using (SqlProvider dal = new SqlProvider(Global.ConnectionString))
            {
                // This counts rows whose Username differs from the given one but whose Email
                // matches, so the user's own row never counts against their email.
                return Base.ToInt(dal.DoScalar("TU_USER", "Count(*)", true,
                    "Username<>'" + Quote(username) + "'", "Email='" + Quote(email) + "'")) > 0;
            }
        }

        /**
         * <summary>用户的IP记录是否和给定的IP相同</summary>
         * <param name="userId">用户ID</param>
         * <param name="address">IP地址</param>
         * <return>IP记录相同则返回<c>true</c>，否则返回<c>false</c></return>
         */
        public static bool SameIP(int userId, string address)
        {
            using (SqlProvider dal = new SqlProvider(Global.ConnectionString))
            {
                // This is true when the user's row holds this Address; an unknown userId gives a
                // count of zero and so false.
                return Base.ToInt(dal.DoScalar("TU_USER", "Count(*)", true,
                    "UserId=" + userId, "Address='" + Quote(address) + "'")) > 0;
            }
        }

        /**
         * <summary>
         * 获取自由加入的附加项，不要在循环中使用这个方法，它会直接访问数据库
         * </summary>
         * <returns>返回插入表格，内容包含自由加入的附加项目，允许空值</returns>
         */
        public static Table ExtandInputs()
        {
            // Only extension items with JoinIn above zero are returned.
            return Manage.Extand.Inputs("ExtandId, Name, Remark, Type, Required, [Values], [Default]", "JoinIn>0", true);
        }

        /**
         * <summary>
         * 用户登录，会进行数据验证，如果需要IP登录限制则会对用户IP地址进行记录，<br/>
         * 在<c>Hash</c>中指定记住登录密码可以保存 14 天的 Cookie 登录状态<br/>
         * 表单需要提交 Username、Password 和 VerityId<br/>
         * 选择记住登录密码，请提交 Remember 且值设为数字1。提交 Username 可以是用户名也可以是邮箱
         * </summary>
         * <param name="querys">用户登录信息包含登录用户名、登录密码、验证ID和否键入记住密码</param>
         * <returns>用户登录是否成功</returns>
         */
        public static Result SignIn(Hash querys)
        {
            // Each failed check returns a FAIL Result with a message rather than throwing. An
            // invalid VerityId is reported before any user lookup runs.
            if (Current.VerityId(querys.GetString("VerityId"), 60))
            {
                // The same submitted value is passed as both arguments, which lets Username hold
                // either a username or an email.
                Hash data = User.Detail(querys.GetString("Username"), querys.GetString("Username"));
                if (data.GetInt("UserId") > 0)
                {
                    // The submitted password is compared with the value that MD5.Decrypt returns
                    // for the stored Password.
                    if (querys.GetString("Password") == MD5.Decrypt(data.GetString("Password")))
                    {
                        // Status 2 blocks login even after a correct password, and it is checked
                        // before Last or Address is updated.
                        if (data.GetInt("Status") == 2) { return new Result(Result.FAIL, "您的帐号已被屏蔽无法登录，请与管理员联系"); }
                        using (SqlProvider dal = new SqlProvider(Global.ConnectionString))
                        {
                            Hash field = new Hash();
                            field["Last"] = DateTime.Now.ToString();
                            // Address is written only when Global.IPSignIn is false; otherwise the
                            // stored address is left as it was.
                            if (!Global.IPSignIn) field["Address"] = Current.UserAddress;
                            dal.DoUpdate("TU_USER", field, true, "UserId=" + data.GetInt("UserId"));
                        }
                        // The session gets a fresh User.Detail read by id, taken after the update
                        // has run.
                        Current.Session(Global.TICKETSESSION, User.Detail(data.GetInt("UserId")));
                        if (querys.GetInt("Remember") == 1)
                        {
                            // The cookie carries the MD5.Encrypt form of "UserId=<id>", for
                            // example "UserId=42", and it expires 14 days from now.
                            Current.Cookie(Global.TICKETSESSION, MD5.Encrypt("UserId=" + data.GetInt("UserId")), DateTime.Now.AddDays(14.0));
                        }
                        return new Result(Result.SUCCESS, "登录成功");
                    }
                    else { return new Result(Result.FAIL, "您输入的登录密码不正确"); }
                }
                else { return new Result(Result.FAIL, "您输入的用户名或电子邮箱不存在"); }
            }
            else { return new Result(Result.FAIL, "不安全的登录请求，请返回上一页重试"); }
        }

        /**
         * <summary>退出登录。使用当前上下文清空 SESSION 中的登录数据和 COOKIE 中的登录缓存</summary>
         * <returns>是否成功退出登录并清空了所有登录缓存</returns>
         */
        public static Result SignOut()
        {
            Current.Session(Global.TICKETSESSION, null);
            // An empty value with an expiry one minute in the past makes the browser discard the
            // remember-me cookie.
            Current.Cookie(Global.TICKETSESSION, "", DateTime.Now.AddMinutes(-1.0));
            return new Result(Result.SUCCESS, "当前用户已退出");
        }

        /**
         * <summary>通过登录名和电子邮箱找回丢失的登录密码</summary>
         * <param name="querys">找回密码的表单包括登录用户名、电子邮箱和验证ID</param>
         * <returns>返回<c>Result</c>对象，包含找回密码是否成功、失败的情况说明</returns>
         * <seealso>Result</seealso>
         */
        public static Result Forget(Hash querys)
        {
            if (Current.VerityId(querys.GetString("VerityId"), 60))
            {
                // The second argument is empty, so recovery looks the user up by the given
                // username only, unlike SignIn.
                Hash data = User.Detail(querys.GetString("Username"), "");
                if (data.GetInt("UserId") > 0)
                {
                    // The email must equal the stored one under plain string equality, which is
                    // case-sensitive.
                    if (querys.GetString("Email") == data.GetString("Email"))
                    {
                        // Without a configured SMTP server, nothing is sent and the caller gets a
                        // FAIL Result.
                        if (Base.IsNull(Global.SmtpServer)) { return new Result(Result.FAIL, "当前系统没有配置 SMTP 邮件服务器"); }
                        WebMail webMail = new WebMail(Global.SmtpServer, Global.SmtpAccount, Global.SmtpPassword);
                        // The mail body holds the username and the value MD5.Decrypt returns for
                        // the stored password. The Result follows the bool from WebMail.Send.
                        if (webMail.Send(Global.SmtpEmail, Global.Name, data.GetString("Email"), Global.Name + " 找回密码", "用户名：" + data.GetString("Username") + "<br/>登录密码：" + MD5.Decrypt(data.GetString("Password"))))
                        {
                            return new Result(Result.SUCCESS, "找回丢失的密码成功");
                        }
                        else
                        {
                            return new Result(Result.FAIL, "向电子邮箱 <label>" + data.GetString("Email") + "</label> 发送找回密码邮件失败");
                        }
                    }
                    else { return new Result(Result.FAIL, "您输入的电子邮箱不正确"); }
                }
                else { return new Result(Result.FAIL, "您输入的用户名不存在"); }
            }
            else { return new Result(Result.FAIL, "不安全的网页请求，请返回上一页重试"); }
        }

        /**
         * <summary>注册新用户时可能需要自由加入的附加项目，不要在循环中使用这个方法，它会直接访问数据库</summary>
         * <param name="querys">用户注册时填写的注册内容表单项，包括用户名/密码/邮箱/性别/验证ID和自由加入附加项目</param>
         * <returns>返回<c>Result</c>对象，包含注册用户是否成功、失败的情况说明</returns>
         * <seealso>Result</seealso>
         */
        public static Result JoinIn(Hash querys)
        {
            if (Current.VerityId(querys.GetString("VerityId"), 60))
            {
                // The username is checked before the email, so a taken username is reported even
                // when the email is also taken.
                if (Exists(querys.GetString("Username"))) { return new Result(Result.FAIL, "用户名 <label>" + querys.GetString("Username") + "</label> 已被使用"); }
                if (Exists(querys.GetString("Username"), querys.GetString("Email"))) { return new Result(Result.FAIL, "电子邮箱 <label>" + querys.GetString("Email") + "</label> 已被使用"); }
                using (SqlProvider dal = new SqlProvider(Global.ConnectionString))
                {
                    // New members get the default grade, and that grade's Capacity becomes their
                    // Capacity.
                    int gradeId = Manage.Grade.DefaultId();
                    Hash grade = Manage.Grade.Detail(gradeId);
                    // querys is changed in place: Popem is forced to 1, Sex defaults to 1, and
                    // Password is replaced by its MD5.Encrypt form before the copy below.
                    querys["Popem"] = 1;
                    querys["Sex"] = querys.GetInt("Sex", 1);
                    querys["Password"] = MD5.Encrypt(querys.GetString("Password"));
                    querys["GradeId"] = gradeId;
                    querys["Capacity"] = grade.GetLong("Capacity");
                    Hash field = new Hash();
                    // Only these eight keys reach TU_USER, and keys absent from querys are
                    // skipped, so other posted fields such as UserExtand never enter the row.
                    foreach (string key in new string[] { "Username", "Password", "Nick", "Email", "Sex", "Popem", "GradeId", "Capacity" }) if (querys.ContainsKey(key)) field[key] = querys[key];
                    if (dal.DoInsert("TU_USER", field) > 0)
                    {
                        // The new UserId is not taken from DoInsert, so the row is read back by
                        // username.
                        Hash user = User.Detail(querys.GetString("Username"), "");
                        // Extension values and the folder are inserted with the same provider.
                        // Their results are not checked, so registration still reports success.
                        SaveExtands(dal, user.GetInt("UserId"), querys);
                        CreateFolder(dal, querys.GetString("Username"), user.GetInt("UserId"), gradeId);
                        Current.Session(Global.TICKETSESSION, user);
                        return new Result(Result.SUCCESS, "注册新用户成功");
                    }
                    else { return new Result(Result.FAIL, "注册新用户失败，数据库错误"); }
                }
            }
            else { return new Result(Result.FAIL, "不安全的注册请求，请返回上一页重试"); }
        }

        /**
         * <summary>保存表单提交的自定义记录项目（UserExtand.*）</summary>
         */
        internal static void SaveExtands(SqlProvider dal, int userId, Hash querys)
        {
            // Each key of the sub-hash is read as an ExtandId. For example, a key "3" with value
            // "blue" gives a TU_EXTAND row with ExtandId 3 and ExtandValue "blue".
            Hash extand = querys.GetSubHash("UserExtand");
            foreach (string key in extand.Keys)
            {
                Hash field = new Hash();
                field.Add("UserId", userId);
                field.Add("ExtandId", Base.ToInt(key));
                field.Add("ExtandValue", extand.GetString(key));
                dal.DoInsert("TU_EXTAND", field);
            }
        }

        /**
         * <summary>在默认网络硬盘中创建用户的私人文件夹“用户名的资源”</summary>
         */
        internal static void CreateFolder(SqlProvider dal, string username, int userId, int gradeId)
        {
            int storageId = Manage.Storage.DefaultId();
            // When the default storage id is not above zero, no folder is created and nothing
            // reports it.
            if (storageId > 0)
            {
                Hash folder = new Hash();
                folder["StorageId"] = storageId;
                // The folder gets ParentId 0 and a Path made of the storage id plus ">", for
                // example "5>" for storage id 5.
                folder["ParentId"] = 0;
                folder["Name"] = username + "的资源";
                folder["Remark"] = username + "的私人存储空间";
                folder["OwnerId"] = userId;
                folder["OwnerGradeId"] = gradeId;
                folder["Share"] = 2;
                folder["Path"] = storageId.ToString() + ">";
                dal.DoInsert("TR_FOLDER", folder);
            }
        }

        /**
         * <summary>转义 SQL 字符串中的单引号</summary>
         * <param name="value">要转义的字符串</param>
         * <returns>转义后的字符串</returns>
         */
        private static string Quote(string value)
        {
            // Every single quote is doubled, so a'b becomes a''b inside a quoted SQL literal; null
            // passes through as null.
            return value == null ? null : value.Replace("'", "''");
        }
    }
}
