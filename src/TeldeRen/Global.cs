/*
 * Holds the application-wide constants and settings: session keys, extension groups, and typed
 * properties that read and write entries of an XML config file under the site's physical path.
 * Each setting property goes through GetConfigItem or SetConfigItem, which open the file anew on
 * every access and address configuration/{section}/add[@key='{name}'] by its value attribute, so
 * no setting is cached. It also resolves the current user ticket from session or an encrypted
 * cookie, keeps a one-shot operation result in session, renders JSON and custom-field inputs,
 * handles ReturnUrl, and assembles usage statistics for a background task.
 */
using System;
using System.Text;
using System.Web;

using SXCL;
using SXCL.IO;
using SXCL.Core;
using SXCL.Data;


namespace TeldeRen
{
    public class Global
    {
        /// <summary>
        /// GetTicket uses this one key for both the session entry and the cookie.
        /// </summary>
        public const string TICKETSESSION = "SOLLEVEX_TICKET";

        /// <summary>
        /// The slot behind the read-once Result property.
        /// </summary>
        public const string RESULTSESSION = "SOLLEVEX_RESULT";

        public const string BROWSERPASSWORDSESSION = "SOLLEVEX_BROSWER_PASSWORD";

        public const string BROWSERCLIPBOARD = "SOLLEVEX_BROSWER_CLIPBOARD";

        public const string COLORCODE = "#00A7D8,#5BDD45,#FFE805,#FF585E,#7E60CE,#00AE97,#FFA243,#FF1CAC";

        /// <summary>
        /// Braces around each upper-case extension let a substring search for {EXT} match only
        /// whole names, e.g. {TIF} does not hit inside {TIFF}.
        /// </summary>
        public const string IMAGEEXTENSION = "{JPEG},{JPG},{GIF},{PNG},{BMP},{TIFF},{TIF},{EMF},{WMF},{PSD},{ICON},{ICO},{CUR},{SWF}";

        public const string SOUNDEXTENSION = "{MP3},{WMA}";

        public const string VIDEOEXTENSION = "{ASX},{ASF},{MPG},{MPEG},{WMV},{3GP},{MP4},{MOV},{AVI},{FLV},{RA},{RM},{RAM},{RMVB}";

        public const string DOCUMENTEXTENSION = "{RTF},{TXT},{HTM},{HTML},{MHT},{PDF},{DOC},{DOCX},{XLS},{XLSX},{PPT},{PPTX}";

        public const string SOFTEXTENSION = "{EXE},{DLL},{MSI}";

        public const string CHINESECHARS = "A_吖,B_八,C_嚓,D_咑,E_妸,F_发,G_旮,H_铪,J_丌,K_咔,L_垃,M_嘸,N_拏,O_噢,P_妑,Q_七,R_呥,S_仨,T_他,W_屲,X_夕,Y_丫,Z_帀";

        public const string CONFIGPATH = @"Data\Config\App.Config";

        /// <summary>
        /// A static field, so it is joined once when the type is first used, from whatever
        /// Current.PhysicalPath holds at that moment.
        /// </summary>
        public static string CONFIGFILENAME = Current.PhysicalPath + CONFIGPATH;

       
        /// <summary>
        /// 获得数据连接字符串
        /// </summary>
        public static string ConnectionString
        {
            get
            {
                // The file is reread on every access, and each Personal method reads this once per
                // connection it opens.
                return GetConfigItem(CONFIGFILENAME, "connectionSettings", "ConnectionString");
            }
        }

        /// <summary>
        /// 获得全局应用系统名称
        /// </summary>
        public static string Name
        {
            get
            {
                // Base.ToString supplies a built-in name when the config entry is missing or
                // empty.
                return Base.ToString(GetConfigItem(CONFIGFILENAME, "commonSettings", "Name"), "易好文件资源管理系统 4.2.0");
            }
            set
            {
                SetConfigItem(CONFIGFILENAME, "commonSettings", "Name", value);
            }
        }

        /// <summary>
        /// 获得全局应用产品主题
        /// </summary>
        public static string Theme
        {
            get
            {
                return Base.ToString(GetConfigItem(CONFIGFILENAME, "commonSettings", "Theme"), "Default");
            }
            set
            {
                SetConfigItem(CONFIGFILENAME, "commonSettings", "Theme", value);
            }
        }

        /// <summary>
        /// 获得系统是否允许普通用户加入
        /// </summary>
        public static bool JoinIn
        {
            get
            {
                return Base.ToBool(GetConfigItem(CONFIGFILENAME, "commonSettings", "JoinIn"));
            }
            set
            {
                // bool.ToString writes "True" or "False", which Base.ToBool reads back in the
                // getter.
                SetConfigItem(CONFIGFILENAME, "commonSettings", "JoinIn", value.ToString());
            }
        }

        /// <summary>
        /// 获得系统是否允许匿名访问
        /// </summary>
        public static bool Anonymous
        {
            get
            {
                // The entry key is "Ananyone" in both getter and setter, so the config file must
                // use that spelling.
                return Base.ToBool(GetConfigItem(CONFIGFILENAME, "commonSettings", "Ananyone"));
            }
            set
            {
                SetConfigItem(CONFIGFILENAME, "commonSettings", "Ananyone", value.ToString());
            }
        }

        /// <summary>
        /// 获得系统是否允许搜索引擎访问
        /// </summary>
        public static bool Robots
        {
            get
            {
                return Base.ToBool(GetConfigItem(CONFIGFILENAME, "commonSettings", "Robots"));
            }
            set
            {
                SetConfigItem(CONFIGFILENAME, "commonSettings", "Robots", value.ToString());
            }
        }

        /// <summary>
        /// 获得用户登录后是否返回到之前访问的页面
        /// </summary>
        public static bool Reference
        {
            get
            {
                return Base.ToBool(GetConfigItem(CONFIGFILENAME, "commonSettings", "Reference"));
            }
            set
            {
                SetConfigItem(CONFIGFILENAME, "commonSettings", "Reference", value.ToString());
            }
        }

        /// <summary>
        /// 获得是否开启记住账号功能
        /// </summary>
        public static bool AnySignIn
        {
            get
            {
                return Base.ToBool(GetConfigItem(CONFIGFILENAME, "commonSettings", "AnySignIn"));
            }
            set
            {
                SetConfigItem(CONFIGFILENAME, "commonSettings", "AnySignIn", value.ToString());
            }
        }

        /// <summary>
        /// 获得登录是否限制IP功能
        /// </summary>
        public static bool IPSignIn
        {
            get
            {
                return Base.ToBool(GetConfigItem(CONFIGFILENAME, "commonSettings", "IPSignIn"));
            }
            set
            {
                SetConfigItem(CONFIGFILENAME, "commonSettings", "IPSignIn", value.ToString());
            }
        }

        /// <summary>
        /// 获得系统授权码
        /// </summary>
        public static string SerialId
        {
            get
            {
                return GetConfigItem(CONFIGFILENAME, "commonSettings", "SerialId");
            }
            set
            {
                SetConfigItem(CONFIGFILENAME, "commonSettings", "SerialId", value);
            }
        }

        /// <summary>
        /// 获得Smtp邮件服务器
        /// </summary>
        public static string SmtpServer
        {
            get
            {
                // The SMTP properties are plain strings from the smtpSettings section, stored and
                // returned as written.
                return GetConfigItem(CONFIGFILENAME, "smtpSettings", "Smtp");
            }
            set
            {
                SetConfigItem(CONFIGFILENAME, "smtpSettings", "Smtp", value);
            }
        }

        /// <summary>
        /// 获得发送邮件地址
        /// </summary>
        public static string SmtpEmail
        {
            get
            {
                return GetConfigItem(CONFIGFILENAME, "smtpSettings", "Email");
            }
            set
            {
                SetConfigItem(CONFIGFILENAME, "smtpSettings", "Email", value);
            }
        }

        /// <summary>
        /// 获得验证账号
        /// </summary>
        public static string SmtpAccount
        {
            get
            {
                return GetConfigItem(CONFIGFILENAME, "smtpSettings", "Account");
            }
            set
            {
                SetConfigItem(CONFIGFILENAME, "smtpSettings", "Account", value);
            }
        }

        /// <summary>
        /// 登录账号身份认证密码
        /// </summary>
        public static string SmtpPassword
        {
            get
            {
                return GetConfigItem(CONFIGFILENAME, "smtpSettings", "Password");
            }
            set
            {
                SetConfigItem(CONFIGFILENAME, "smtpSettings", "Password", value);
            }
        }

        /// <summary>
        /// 获得是否开启单点登录功能
        /// </summary>
        public static bool SSO
        {
            get
            {
                // The SSO properties live in their own ssoSettings section of the same file.
                return Base.ToBool(GetConfigItem(CONFIGFILENAME, "ssoSettings", "SSO"));
            }
            set
            {
                SetConfigItem(CONFIGFILENAME, "ssoSettings", "SSO", value.ToString());
            }
        }

        /// <summary>
        /// 获得单点登录通信协议
        /// </summary>
        public static string SSOProtocol
        {
            get
            {
                return GetConfigItem(CONFIGFILENAME, "ssoSettings", "Protocol");
            }
            set
            {
                SetConfigItem(CONFIGFILENAME, "ssoSettings", "Protocol", value);
            }
        }

        /// <summary>
        /// 获得单点登录集成登录地址
        /// </summary>
        public static string SSOSignInUrl
        {
            get
            {
                return GetConfigItem(CONFIGFILENAME, "ssoSettings", "SignInUrl");
            }
            set
            {
                SetConfigItem(CONFIGFILENAME, "ssoSettings", "SignInUrl", value);
            }
        }

        /// <summary>
        /// 获得单点登录集成加入地址
        /// </summary>
        public static string SSOJoinInUrl
        {
            get
            {
                return GetConfigItem(CONFIGFILENAME, "ssoSettings", "JoinInUrl");
            }
            set
            {
                SetConfigItem(CONFIGFILENAME, "ssoSettings", "JoinInUrl", value);
            }
        }





        /// <summary>
        /// 获取或设置当前保存的操作结果(此法只能获取一次)
        /// </summary>
        public static SXCL.Core.Result Result
        {
            get
            {
                // The object is accepted by its type's simple name, so any class named Result
                // passes the check.
                object session = SXCL.Current.Session(Global.RESULTSESSION);
                if (session != null && session.GetType().Name == "Result")
                {
                    // Clearing before returning makes the value readable once; a second read in
                    // the same session gets the placeholder below.
                    SXCL.Current.Session(Global.RESULTSESSION, null);
                    return (SXCL.Core.Result)session;
                }
                else
                {
                    // With nothing stored, a new Result with code -11111 is returned instead of
                    // null.
                    return new SXCL.Core.Result(-11111);
                }
            }
            set
            {
                // Assigning null or any object not named Result clears the slot.
                if (value != null && value.GetType().Name == "Result")
                {
                    SXCL.Current.Session(Global.RESULTSESSION, value);
                }
                else
                {
                    SXCL.Current.Session(Global.RESULTSESSION, null);
                }
            }
        }






        /// <summary>
        /// 获得认证票据（启用Cookie自动登录）
        /// </summary>
        public static Hash GetTicket()
        {
            return GetTicket(true);
        }

        /// <summary>
        /// 获得认证票据
        /// </summary>
        /// <param name="usedCookie">是否启用Cookie自动登录</param>
        /// <returns>返回认证票据哈希表</returns>
        public static Hash GetTicket(bool usedCookie)
        {
            if (Current.Session(Global.TICKETSESSION) != null && Current.Session(Global.TICKETSESSION).GetType().Name == "Hash")
            {
                Hash session = (Hash)Current.Session(Global.TICKETSESSION);
                // A session restored from the cookie is marked IsCookie; callers that pass false
                // get a guest ticket, forcing a real sign-in for that action.
                if (!usedCookie && session.GetBool("IsCookie"))
                {
                    return new Hash("UserId=0,Username=Guest,Nick=匿名访客,Address=" + Current.UserAddress);
                }
                else
                {
                    return session;
                }
            }
            else if (usedCookie && !Base.IsNull(Current.Cookie(Global.TICKETSESSION)))
            {
                // The cookie text is decrypted and parsed into a Hash; only its UserId is used,
                // and the details come fresh from User.Detail.
                Hash cookie = new Hash(SXCL.Security.MD5.Decrypt(Current.Cookie(Global.TICKETSESSION)));
                if (cookie.GetInt("UserId") > 0)
                {
                    Hash user = TeldeRen.Db.User.Detail(cookie.GetInt("UserId"));
                    user["IsCookie"] = true;
                    // Caching the restored user in session means the next call takes the session
                    // branch and skips the cookie.
                    Current.Session(Global.TICKETSESSION, user);
                    return user;
                }
                else
                {
                    return new Hash("UserId=0,Username=Guest,Nick=匿名访客,Address=" + Current.UserAddress);
                }
            }
            else
            {
                // Guest tickets always have UserId 0, the value callers test with <= 0.
                return new Hash("UserId=0,Username=Guest,Nick=匿名访客,Address=" + Current.UserAddress);
            }
        }

        /// <summary>
        /// 获得哈希表的JSON
        /// </summary>
        /// <param name="hash">哈希表</param>
        /// <returns>返回JSON文本</returns>
        public static string GetJSON(Hash hash)
        {
            bool first = true;
            StringBuilder json = new StringBuilder();
            json.AppendLine("{");
            foreach (string k in hash.Keys)
            {
                // Backslashes are escaped first so the backslashes added for quotes, CR and LF are
                // not doubled; e.g. a"b becomes a\"b. Keys stay bare, and from the second entry
                // each line starts with a comma.
                json.AppendLine("        " + (first ? "" : ",") + k + ":\"" + Convert.ToString(hash[k]).Replace(@"\", @"\\").Replace("\"", "\\\"").Replace("\r", @"\r").Replace("\n", @"\n") + "\"");
                first = false;
            }
            json.Append("}");
            return json.ToString();
        }

        /// <summary>
        /// 获得操作结果的JSON
        /// </summary>
        /// <param name="result">操作结果</param>
        /// <returns>返回JSON文本</returns>
        public static string GetJSON(SXCL.Core.Result result)
        {
            // The message is single-quoted, so backslashes are escaped before single quotes, e.g.
            // it's becomes it\'s.
            return "{\r\n        Result:" + result.Code + ",\r\n        Message:'" + Convert.ToString(result.Message).Replace(@"\", @"\\").Replace("'", @"\'") + "'\r\n }";
        }

        /// <summary>
        /// 按输入类型写出用户自定义记录项目或文件扩展属性（Type、Required、Values、Default、Name）的输入框：1 单行文本、2 多行文本、3 下拉列表、4 单选按钮、5 复选框；
        /// 可选值以逗号分隔，选中保存的或默认的值；必填项标 class="required" 与 title，由 main.js 在表单提交前检查
        /// </summary>
        public static string GetInput(string name, object item)
        {
            int type = Base.ToInt(System.Web.UI.DataBinder.Eval(item, "Type"));
            string value = Base.ToString(System.Web.UI.DataBinder.Eval(item, "Default"));
            string attributes = " name=\"" + name + "\"" + (Base.ToInt(System.Web.UI.DataBinder.Eval(item, "Required")) > 0 ? " class=\"required\" title=\"" + HttpUtility.HtmlAttributeEncode(Base.ToString(System.Web.UI.DataBinder.Eval(item, "Name"))) + "必须填写\"" : "");
            if (type == 2) return "<textarea" + attributes + ">" + HttpUtility.HtmlEncode(value) + "</textarea>";
            // Type 1, and any value outside 2 to 5 including 0, falls back to a single-line text
            // box.
            if (type < 3 || type > 5) return "<input type=\"text\"" + attributes + " value=\"" + HttpUtility.HtmlAttributeEncode(value) + "\" />";
            // The saved or default value is split into a list so several stored choices can be
            // marked, e.g. Values "A,B,C" with Default "A,C" checks A and C.
            string[] values = Base.ToStrings(value);
            // The leading empty option lets a drop-down show no choice when nothing is saved.
            StringBuilder html = new StringBuilder(type == 3 ? "<select" + attributes + "><option value=\"\"></option>" : "");
            foreach (string option in Base.ToStrings(Base.ToString(System.Web.UI.DataBinder.Eval(item, "Values"))))
            {
                // Array.IndexOf compares raw strings exactly, so a stored value differing only in
                // case or spacing marks nothing.
                string text = HttpUtility.HtmlAttributeEncode(option), chosen = Array.IndexOf(values, option) >= 0 ? (type == 3 ? " selected=\"selected\"" : " checked=\"checked\"") : "";
                html.Append(type == 3 ? "<option value=\"" + text + "\"" + chosen + ">" + text + "</option>" : "<label><input type=\"" + (type == 4 ? "radio" : "checkbox") + "\"" + attributes + " value=\"" + text + "\"" + chosen + " />" + text + "</label> ");
            }
            return html.Append(type == 3 ? "</select>" : "").ToString();
        }

        /// <summary>
        /// 获得返回之前访问的页面
        /// </summary>
        public static string GetReturnUrl()
        {
            // The filtered ReturnUrl is URL-encoded so it can be embedded in another query string.
            return HttpContext.Current.Server.UrlEncode(SXCL.Current.FilterUrl("ReturnUrl"));
        }

        /// <summary>
        /// 获得返回之前访问的页面
        /// </summary>
        public static string GetReturnUrl(string defaultUrl)
        {
            // The overload decodes the raw parameter instead and falls back to defaultUrl when it
            // is absent or decoding throws.
            if (Base.IsNull(HttpContext.Current.Request.Params["ReturnUrl"]))
            {
                return defaultUrl;
            }
            else
            {
                try
                {
                    return HttpContext.Current.Server.UrlDecode(HttpContext.Current.Request.Params["ReturnUrl"]);
                }
                catch
                {
                    return defaultUrl;
                }
            }
        }

        /// <summary>
        /// 根据节点/属性获得配置项目内容
        /// </summary>
        /// <param name="filename">物理文件路径文件名</param>
        /// <param name="node">节点名称</param>
        /// <param name="name">属性名称</param>
        /// <returns>返回配置项目的值</returns>
        public static string GetConfigItem(string filename, string node, string name)
        {
            Config config = new Config(filename);
            try
            {
                // The node and key are inserted into the XPath as given, so a key containing a
                // quote changes the expression.
                return config.GetNodeAttributeValue("configuration/" + node + "/add[@key='" + name + "']", "value");
            }
            finally
            {
                config = null;
            }
        }

        /// <summary>
        /// 根据节点/属性设置配置项目内容
        /// </summary>
        /// <param name="filename">物理文件路径文件名</param>
        /// <param name="node">节点名称</param>
        /// <param name="name">属性名称</param>
        public static void SetConfigItem(string filename, string node, string name, string value)
        {
            Config config = new Config(filename);
            try
            {
                // Setting addresses the same XPath as reading, so a key written here is read back
                // by GetConfigItem.
                config.SetNodeAttributeValue("configuration/" + node + "/add[@key='" + name + "']", "value", value);
            }
            finally
            {
                config = null;
            }
        }

        /// <summary>
        /// 提交统计信息
        /// </summary>
        public static void SubmitStat(string command)
        {
            // The stored serial is decoded into a hash of licensed flags, limits and an expiry
            // date that are copied into args below.
            Hash serialId = SXCL.Security.Serial.SerialId(SerialId);
            Hash config = TeldeRen.Db.Manage.Config.Stats();
            Hash args = new Hash();
            args["Command"] = command;
            args["Name"] = Name;
            args["MachineId"] = Current.Application("MachineId");
            args["SerialId"] = SerialId;
            args["SerialImage"] = serialId.GetBool("Image");
            args["SerialMedia"] = serialId.GetBool("Media");
            args["SerialDocument"] = serialId.GetBool("Document");
            args["SerialSoftware"] = serialId.GetBool("Software");
            args["SerialFiles"] = serialId.GetInt("Files");
            args["SerialUsers"] = serialId.GetInt("Users");
            // The expiry is sent as yyyy-MM-dd text.
            args["SerialExpria"] = serialId.GetDateTime("Expria").ToString("yyyy-MM-dd");
            args["StatCapacity"] = config.GetLong("Capacitys");
            args["StatUsed"] = config.GetLong("Useds");
            args["StatStorages"] = config.GetInt("Storages");
            args["StatFolders"] = config.GetInt("Folders");
            args["StatFiles"] = config.GetInt("Files");
            args["StatUsers"] = config.GetInt("Users");
            args["StatTags"] = config.GetInt("Tags");
            args["RemoteIP"] = Current.UserAddress;
            args["Domain"] = Current.Http + Current.Domain + Current.Virtual;
            // When Application state has no MachineId yet, one is computed and cached there, so
            // later calls reuse it.
            if (args.IsNull("MachineId"))
            {
                Current.Application("MachineId", SXCL.Security.Serial.MachineId());
                args["MachineId"] = Current.Application("MachineId");
            }
            // The arguments are left in this request's Items under "Argument" before the task
            // starts, the only place SubmitStat stores them.
            HttpContext.Current.Items["Argument"] = args;
            Current.GlobalTaskStart("Stat", TeldeRen.Db.Thread.TaskStat);
        }
    }
}
