/*
 * Serves stored files and runs form commands over HTTP. Handler refuses blocked IPs, then screens
 * the referring page: same-site and referrer-less requests go to SwitchFile, while outside
 * referrers are recorded and checked through Arrest, and are served only when Global.Reference
 * allows them. SwitchFile turns the path into an action and a file id and hands it to DownloadFile
 * or PreviewFile. Command resolves a TeldeRen.Db class and static method from the merged request
 * values, applies Guard by class name, invokes the method and sends its Result through Reply.
 */
using System;
using System.Web;
using System.Data;
using System.Data.SqlClient;
using SXCL;
using SXCL.Core;
using SXCL.Data;
using SXCL.HttpHandle;
using SXCL.IO;
using TeldeRen.Db.Manage;

namespace TeldeRen
{
    /// <summary>
    /// 资源文件访问处理器
    /// </summary>
    public class Handler : Resource
    {
        /// <summary>
        /// The IP check runs before any referrer test, so a blocked address is refused even for
        /// same-site requests; a request with no Referer header is served as if it were internal.
        /// </summary>
        public override void ProcessRequest(HttpContext Context)
        {
            //位于黑名单的不允许访问
            if (Arrest.IsWarningIP(Current.UserAddress))
            {
                Context.Response.Write("您当前的 IP 已被管理员屏蔽");
                return;
            }
            //判断并限制外站连接
            if (Context.Request.UrlReferrer != null)
            {
                string referer = Context.Request.UrlReferrer.AbsoluteUri;
                // Case-insensitive prefix match against the site's own scheme plus domain;
                // anything else counts as an outside site.
                if (referer.StartsWith(Current.Http + Current.Domain, StringComparison.CurrentCultureIgnoreCase))
                {
                    //本站内部访问不受限制
                    SwitchFile(Context);
                }
                else
                {
                    // When Global.Reference is false every outside referrer is refused; when true
                    // the referrer is first recorded, and the IsWarningUrl check runs after that.
                    if (Global.Reference)
                    {
                        //如果此页为Http网页，并且设置允许自动登记
                        if (referer.StartsWith("http://", StringComparison.InvariantCultureIgnoreCase) || referer.StartsWith("https://", StringComparison.InvariantCultureIgnoreCase))
                        {
                            //向黑名单登记
                            Hash arrestUrl = new Hash();
                            arrestUrl["VerityId"] = Current.VerityId(); arrestUrl["State"] = 1;
                            arrestUrl["Url"] = (referer.StartsWith("http://", StringComparison.InvariantCultureIgnoreCase)) ? "http://" + referer.Substring(7, referer.Replace("http://", "").IndexOf("/")) : "https://" + referer.Substring(8, referer.Replace("https://", "").IndexOf("/"));
                            Arrest.AddUrl(arrestUrl);
                        }

                        //来自名单外的引用
                        if (Arrest.IsWarningUrl(referer, 2))
                        {
                            //如果此 URL 有登记，则不允许访问
                            Context.Response.Write("本系统禁止此站点引用资源");
                            return;
                        }
                        //切换文件
                        SwitchFile(Context);
                    }
                    else
                    {
                        //禁止一切站外的引用
                        Context.Response.Write("本系统禁止站外引用资源");
                    }
                }
            }
            else
            {
                //允许空引用访问
                SwitchFile(Context);
            }
        }

        /// <summary>
        /// 文件功能切换器
        /// </summary>
        /// <param name="Context"></param>
        private void SwitchFile(HttpContext Context)
        {
            //文件处理部分共享的URL参数切割处理
            string requestUrl = Context.Request.RawUrl;
            if (requestUrl.IndexOf("?") >= 0) requestUrl = Context.Request.RawUrl.Substring(0, Context.Request.RawUrl.IndexOf("?"));
            if (requestUrl.StartsWith(Current.Virtual, StringComparison.CurrentCultureIgnoreCase))
            {
                requestUrl = requestUrl.Substring(Current.Virtual.Length);
            }
            // With Current.Virtual "/app/", RawUrl "/app/Download/15.ldd?x=1" becomes
            // "Download/15.ldd", then "DOWNLOAD/15.LDD", split into two segments; a leftover
            // leading slash or a deeper path gives more segments and is refused.
            string[] segments = requestUrl.ToUpper().Split(Convert.ToChar("/"));
            //解析请求参数
            if (segments.Length == 2)
            {
                // An unknown action with exactly two segments falls through and writes nothing.
                switch (segments[0])
                {
                    case "DOWNLOAD":
                        // The segment was upper-cased, so it is lowered before ".ldd" is removed:
                        // "15.LDD" becomes "15", and Base.ToInt gives 15.
                        DownloadFile(Base.ToInt(segments[1].ToLower().Replace(".ldd", "")), Context);
                        break;
                    case "PREVIEW":
                        PreviewFile(Base.ToInt(segments[1].ToLower().Replace(".ldd", "")), Context);
                        break;
                }
            }
            else
            {
                //无效访问禁止执行
                Context.Response.Write("无效资源访问");
            }
        }

        #region 下载处理部分

        /// <summary>
        /// Checks the "Download" right for the ticket's user, grade and level. The display name
        /// gets "." plus the extension unless it already ends with it, so "report" with "pdf"
        /// becomes "report.pdf"; the name is URL-encoded for the response.
        /// </summary>
        private void DownloadFile(int fileId, HttpContext Context)
        {
            Hash rFile = Db.Resource.File.Detail(fileId);
            Hash userTicket = Global.GetTicket(true);
            // A missing or deleted file shows up as a non-positive FileId in the returned Hash.
            if (rFile.GetInt("FileId") > 0)
            {
                //检测下载权限，如果没有下载权限，则不允许下载
                if (Db.Resource.Popem.Exists(rFile.GetInt("FileId"), 3, userTicket.GetInt("UserId"), userTicket.GetInt("GradeId"), userTicket.GetInt("Popem"), "Download"))
                {
                    //提取存储的已经绝对路径化的路径
                    Hash storage = Db.Manage.Storage.Detail(rFile.GetInt("StorageId"));
                    //此文件在磁盘上的绝对路径
                    string filePath = Plus.GetPhysicalPath(storage.GetString("Path"), rFile.GetString("FileName"));
                    //设置提供客户端下载时的显示文件名
                    string downFileName = rFile.GetString("Name").EndsWith(rFile.GetString("Extension"), StringComparison.InvariantCultureIgnoreCase) ? rFile.GetString("Name") : rFile.GetString("Name") + "." + rFile.GetString("Extension");
                    using (SqlProvider dc = new SqlProvider(Global.ConnectionString))
                    {
                        // The counter and the log entry are written before streaming starts, so
                        // they are recorded even if the transfer is later cut off.
                        dc.SqlQuery("Update TR_FILE Set Download=Download+1 Where FileId=" + rFile.GetInt("FileId"), null);
                    }
                    //记录下载日志
                    Db.Resource.Log.Append("下载文件(" + HttpUtility.HtmlEncode(rFile.GetString("Name")) + ")", rFile.GetInt("FileId"), 3, rFile.GetInt("OwnerId"), userTicket.GetInt("UserId"), 9);
                    //通过下载方法下载此文件
                    Current.DownloadFile(filePath, Context.Server.UrlEncode(downFileName), 102400, false);
                }
                else
                {
                    //谨止非法下载
                    Context.Response.Write("您无权下载此文件");
                }
            }
            else
            {
                Context.Response.Write("要下载的文件不存在或已删除");
            }
        }

        #endregion

        #region 预览部分

        /// <summary>
        /// Follows the same steps as DownloadFile, but checks the "ResourceId" key, reads the path
        /// from the Preview column, counts Visited, and passes true with a fixed "preview." name.
        /// </summary>
        private void PreviewFile(int fileId, HttpContext Context)
        {
            Hash rFile = Db.Resource.File.Detail(fileId);
            Hash userTicket = Global.GetTicket(true);
            if (rFile.GetInt("FileId") > 0)
            {
                //检测预览权限，如果没有预览权限，则不允许预览
                if (Db.Resource.Popem.Exists(rFile.GetInt("FileId"), 3, userTicket.GetInt("UserId"), userTicket.GetInt("GradeId"), userTicket.GetInt("Popem"), "ResourceId"))
                {
                    //提取存储的已经绝对路径化的路径
                    Hash storage = Db.Manage.Storage.Detail(rFile.GetInt("StorageId"));
                    //此文件在磁盘上的绝对路径
                    string filePath = Plus.GetPhysicalPath(storage.GetString("Path"), rFile.GetString("Preview"));
                    using (SqlProvider dc = new SqlProvider(Global.ConnectionString))
                    {
                        dc.SqlQuery("Update TR_FILE Set Visited=Visited+1 Where FileId=" + rFile.GetInt("FileId"), null);
                    }
                    //记录预览日志
                    Db.Resource.Log.Append("浏览文件(" + HttpUtility.HtmlEncode(rFile.GetString("Name")) + ")", rFile.GetInt("FileId"), 3, rFile.GetInt("OwnerId"), userTicket.GetInt("UserId"), 11);
                    //通过预览方法预览此文件（交给浏览器打开）
                    Current.DownloadFile(filePath, "preview." + rFile.GetString("extension"), 102400, true);
                }
                else
                {
                    //谨止非法预览
                    Context.Response.Write("您无权预览此文件");
                }
            }
            else
            {
                Context.Response.Write("要预览的文件不存在或已删除");
            }
        }
        #endregion
    }

    /// <summary>
    /// 命令处理器：调用表单指定的 Db 类（Class）的命令方法（Command），写出操作结果
    /// </summary>
    public class Command : IHttpHandler, System.Web.SessionState.IRequiresSessionState
    {
        /// <summary>
        /// The handler keeps no fields, so ASP.NET may reuse one instance across requests.
        /// </summary>
        public bool IsReusable { get { return true; } }

        public void ProcessRequest(HttpContext Context)
        {
            Context.Response.Cache.SetNoStore();
            Hash querys = new Hash();
            foreach (string key in Context.Request.QueryString.AllKeys) if (key != null) querys[key] = Context.Request.QueryString[key];
            // Form values are copied after query values, so a key present in both takes the posted
            // value; null keys are skipped.
            foreach (string key in Context.Request.Form.AllKeys) if (key != null) querys[key] = Context.Request.Form[key];
            string name = querys.GetString("Class");
            // Class must be letters with at most one dotted part; "Resource.Folder" resolves to
            // TeldeRen.Db.Resource.Folder. Any other text leaves type null.
            Type type = System.Text.RegularExpressions.Regex.IsMatch(name, @"^[A-Za-z]+(\.[A-Za-z]+)?$") ? Type.GetType("TeldeRen.Db." + name) : null;
            System.Reflection.MethodInfo method = (type == null) ? null : type.GetMethod(querys.GetString("Command"), System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static, null, new Type[] { typeof(Hash) }, null);
            // A public static method taking one Hash is tried first, then a parameterless one.
            if (method == null) method = (type == null) ? null : type.GetMethod(querys.GetString("Command"), System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static, null, Type.EmptyTypes, null);
            if (method == null || (method.ReturnType != typeof(Result) && method.ReturnType != typeof(void)))
            {
                Reply(Context, new Result(Result.FAIL, "不安全的网页请求"));
                return;
            }
            // Manage.* and Resource.Log require level 3, User 2, Personal 1 (login and IP only);
            // every other class gets 0 and is not checked.
            Result refused = Guard(name.StartsWith("Manage.") || name == "Resource.Log" ? 3 : name == "User" ? 2 : name == "Personal" ? 1 : 0);
            if (refused != null)
            {
                Reply(Context, refused);
                return;
            }
            // A void method returns null, so nothing is written here.
            object result = method.Invoke(null, method.GetParameters().Length == 1 ? new object[] { querys } : null);
            if (result != null) Reply(Context, (Result)result);
        }

        /// <summary>
        /// 页面表单提交的命令：保存操作结果并返回提交表单的页面，由其结果栏显示一次；main.js 的请求（X-Requested-With）与没有来源页面的请求得到结果文本
        /// </summary>
        private static void Reply(HttpContext Context, Result result)
        {
            // Requests with no referring page, or carrying X-Requested-With, get the Result as
            // JSON in the body.
            if (Context.Request.UrlReferrer == null || Context.Request.Headers["X-Requested-With"] != null)
            {
                Context.Response.Write(Global.GetJSON(result));
                return;
            }
            // With endResponse false, the redirect ends the request without aborting the thread.
            Global.Result = result;
            Context.Response.Redirect(Context.Request.UrlReferrer.PathAndQuery, false);
        }

        /// <summary>
        /// 与发出命令的页面相同的守卫（hucPersonal、用户管理页、hucManage）：登录、同一 IP、权限不低于 popem
        /// </summary>
        private static Result Guard(int popem)
        {
            if (popem <= 0) return null;
            Hash ticket = Global.GetTicket(false);
            if (ticket.GetInt("UserId") <= 0) return new Result(Result.FAIL, "尚未登录或登录已过期，请重新登录");
            // The same-IP test is skipped when Global.IPSignIn or Global.AnySignIn is set.
            if (!(Global.IPSignIn || Global.AnySignIn || Db.Member.SameIP(ticket.GetInt("UserId"), Current.UserAddress))) return new Result(Result.FAIL, "您的帐号在别处登录了");
            // For levels 2 and 3 the ticket's Popem must be at least the level, so Popem 2 passes
            // User commands but fails Manage ones.
            if (popem > 1 && ticket.GetInt("Popem") < popem) return new Result(Result.FAIL, popem > 2 ? "您不具备系统配置操作权限" : "您不具备用户管理权限");
            return null;
        }
    }
}
