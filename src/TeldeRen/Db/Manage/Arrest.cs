/*
 * Manages the IP-range and external-URL restriction records in TS_ARREST_IP and TS_ARREST_URL. The
 * check methods count matching rows through SqlProvider.DoScalar and report whether that count is
 * above zero. The add, warn, reset and delete methods first pass the request's VerityId to
 * Current.VerityId. They then change rows, write an operation entry through Log.Append, and return
 * a Result. An IP restriction is stored as an area, which is every part of the address before the
 * last dot, plus a Min/Max range for the last number. Every string placed inside a quoted SQL
 * literal goes through Escape.
 */
#region

using System;
using SXCL;
using SXCL.Core;
using SXCL.Data;

#endregion

namespace TeldeRen.Db.Manage
{
    /// <summary>
    /// 限制数据表 TS_Arrest
    /// </summary>
    public class Arrest
    {
        #region 二、公共方法

        #region 判断记录是否存在

        /// <summary>判断记录是否存在</summary>
        public static bool ExistsIP(string ipArea, int min, int max)
        {
            // Counts rows in the same area whose stored range covers the whole requested range
            // (stored Min <= min and stored Max >= max), so a stored 5–50 matches a request for
            // 10–20 but not one for 1–20.
            using (SqlProvider sql = new SqlProvider(Global.ConnectionString))
                return Base.ToInt(sql.DoScalar("TS_ARREST_IP", "Count(*)", true, "IPArea='" + Escape(ipArea) + "'", "Min<=" + min, "Max>=" + max)) > 0;
        }

        /// <summary>判断记录是否存在</summary>
        public static bool ExistsUrl(string url)
        {
            using (SqlProvider sql = new SqlProvider(Global.ConnectionString))
            {
                // Removes one trailing slash so that "a.com/x/" and "a.com/x" are looked up the
                // same way, matching the trimmed form AddUrl stores.
                url = url.EndsWith("/") ? url.Substring(0, url.Length - 1) : url;
                return Base.ToInt(sql.DoScalar("TS_ARREST_URL", "Count(*)", true, "Url='" + Escape(url) + "'")) > 0;
            }
        }

        #endregion

        #region 是否是被警告过的 Ip 地址

        /// <summary>是否是被警告过的 Ip 地址</summary>
        public static bool IsWarningIP(string ip)
        {
            // A null or empty value, or one without a dot, cannot be split into area and last
            // number, so it is treated as not restricted.
            if (!Base.IsNull(ip) && ip.LastIndexOf(".") >= 0)
            {
                string area = ip.Substring(0, ip.LastIndexOf("."));
                int octet = Base.ToInt(ip.Replace(area + ".", ""));
                using (SqlProvider sql = new SqlProvider(Global.ConnectionString))
                    return Base.ToInt(sql.DoScalar("TS_ARREST_IP", "Count(*)", true, "IPArea='" + Escape(area) + "'", "Min<=" + octet, "Max>=" + octet)) > 0;
            }
            return false;
        }

        #endregion

        #region 是否是警告过的 Url

        /// <summary>是否是警告过的 Url</summary>
        public static bool IsWarningUrl(string url, int state)
        {
            using (SqlProvider sql = new SqlProvider(Global.ConnectionString))
            {
                // A positive state also requires State to equal it; zero or a negative value
                // matches stored prefixes in any state.
                if (state > 0)
                    return Base.ToInt(sql.DoScalar("TS_ARREST_URL", "Count(*)", true, "'" + Escape(url) + "' Like Url+'%'", "State=" + state)) > 0;
                return Base.ToInt(sql.DoScalar("TS_ARREST_URL", "Count(*)", true, "'" + Escape(url) + "' Like Url+'%'")) > 0;
            }
        }

        #endregion

        #region 获取 IP 限制表

        /// <summary>获取 IP 限制表</summary>
        public static Table AllIP()
        {
            // Returns every row that has an area; the URL version below does the same for rows
            // with a Url.
            using (SqlProvider sql = new SqlProvider(Global.ConnectionString))
                return sql.DoSelect("TS_ARREST_IP", "*", true, "IPArea is not null");
        }

        #endregion

        #region 获取 Url 限制表

        /// <summary>获取 Url 限制表</summary>
        public static Table AllUrl()
        {
            using (SqlProvider sql = new SqlProvider(Global.ConnectionString))
                return sql.DoSelect("TS_ARREST_URL", "*", true, "Url is not null");
        }

        #endregion

        #region 添加限制访问 IP 段

        /// <summary>添加限制访问 IP 段</summary>
        public static Result AddIP(Hash querys)
        {
            // Requests whose VerityId fails Current.VerityId(…, 60) get the fail Result, and
            // nothing is read or written.
            if (Current.VerityId(querys.GetString("VerityId"), 60))
            {
                string startIp = querys.GetString("StartIP");
                string endIp = querys.GetString("EndIP");
                // StartIP must contain a dot. Without one, LastIndexOf returns -1 and Substring
                // throws ArgumentOutOfRangeException.
                string ipArea = startIp.Substring(0, startIp.LastIndexOf("."));
                string min = startIp.Replace(ipArea + ".", "");
                string max = endIp.Replace(ipArea + ".", "");
                // Both addresses must share the area; otherwise the Replace on EndIP would leave a
                // whole address in max instead of a single number.
                if (endIp.StartsWith(ipArea))
                {
                    // Only a range that an existing row fully covers counts as a duplicate;
                    // overlapping ranges that are not covered are still inserted.
                    if (!ExistsIP(ipArea, Base.ToInt(min), Base.ToInt(max)))
                    {
                        using (SqlProvider sql = new SqlProvider(Global.ConnectionString))
                        {
                            Hash info = new Hash();
                            info.SetValue("IPArea", ipArea);
                            info.SetValue("Min", Base.ToInt(min));
                            info.SetValue("Max", Base.ToInt(max));
                            if (sql.DoInsert("TS_ARREST_IP", info) > 0)
                            {
                                Log.Append("添加新的限制访问 IP 段/地址 (" + startIp + " : " + endIp + ")");
                                return new Result(Result.SUCCESS, "添加新的限制访问 IP 段/地址成功");
                            }
                            return new Result(Result.FAIL, "添加新的限制访问 IP 段/地址失败");
                        }
                    }
                    return new Result(Result.FAIL, "限制访问 IP 段[" + startIp + " : " + endIp + "]已存在");
                }
                return new Result(Result.FAIL, "起始 IP 结束 IP 必须位于同一 IP 段");
            }
            return new Result(Result.FAIL, "不安全的网页请求，请返回上一页重试");
        }

        #endregion

        #region 添加限制访问 Url 地址

        /// <summary>添加限制访问 Url 地址</summary>
        public static Result AddUrl(Hash querys)
        {
            if (Current.VerityId(querys.GetString("VerityId"), 60))
            {
                if (!ExistsUrl(querys.GetString("Url")))
                {
                    using (SqlProvider sql = new SqlProvider(Global.ConnectionString))
                    {
                        // The trimmed Url is written back into querys because the whole querys
                        // hash is what DoInsert stores.
                        querys.SetValue("Url", querys.GetString("Url").EndsWith("/") ? querys.GetString("Url").Substring(0, querys.GetString("Url").Length - 1) : querys.GetString("Url"));
                        // State defaults to 2 when the request gives none; WarningUrl also uses 2,
                        // ResetUrl sets 1, and State 2 adds the "限制" word to the messages below.
                        querys.SetValue("State", querys.GetInt("State", 2));
                        if (sql.DoInsert("TS_ARREST_URL", querys) > 0)
                        {
                            Log.Append("添加新的" + (querys.GetInt("State") == 2 ? "限制" : "") + "外链 Url (" + querys.GetString("Url") + ")");
                            return new Result(Result.SUCCESS, "添加新的" + (querys.GetInt("State") == 2 ? "限制" : "") + "外链 Url 地址成功");
                        }
                        return new Result(Result.FAIL, "添加新的" + (querys.GetInt("State") == 2 ? "限制" : "") + "外链 Url 地址失败");
                    }
                }
                return new Result(Result.FAIL, "Url 外链地址[" + querys.GetString("Url") + "]已存在");
            }
            return new Result(Result.FAIL, "不安全的网页请求，请返回上一页重试");
        }

        #endregion

        #region 警告 Url 限制访问

        /// <summary>警告 Url 限制访问</summary>
        public static Result WarningUrl(Hash querys)
        {
            if (Current.VerityId(querys.GetString("VerityId"), 60))
            {
                using (SqlProvider sql = new SqlProvider(Global.ConnectionString))
                {
                    // Url is matched exactly as given, without the trailing-slash trim that AddUrl
                    // and ExistsUrl apply; a failed update (zero rows) returns the fail Result.
                    if (sql.DoUpdate("TS_ARREST_URL", new Hash("State=2"), true, "Url='" + Escape(querys.GetString("Url")) + "'") > 0)
                    {
                        Log.Append("禁止 Url 外链地址(" + querys.GetString("Url") + ")");
                        return new Result(Result.SUCCESS, "禁止 Url 外链地址成功");
                    }
                    return new Result(Result.FAIL, "禁止 Url 外链地址失败");
                }
            }
            return new Result(Result.FAIL, "不安全的网页请求，请返回上一页重试");
        }

        #endregion

        #region 解除警告 Url 限制访问

        /// <summary>解除警告 Url 限制访问</summary>
        public static Result ResetUrl(Hash querys)
        {
            if (Current.VerityId(querys.GetString("VerityId"), 60))
            {
                using (SqlProvider sql = new SqlProvider(Global.ConnectionString))
                {
                    // Mirror of WarningUrl that sets State back to 1 for the exact Url.
                    if (sql.DoUpdate("TS_ARREST_URL", new Hash("State=1"), true, "Url='" + Escape(querys.GetString("Url")) + "'") > 0)
                    {
                        Log.Append("解除禁止 Url 外链地址(" + querys.GetString("Url") + ")");
                        return new Result(Result.SUCCESS, "解除禁止 Url 外链地址成功");
                    }
                    return new Result(Result.FAIL, "解除禁止 Url 外链地址失败");
                }
            }
            return new Result(Result.FAIL, "不安全的网页请求，请返回上一页重试");
        }

        #endregion

        #region 删除限制访问 IP 段

        /// <summary>删除限制访问 IP 段</summary>
        public static Result DeleteIP(Hash querys)
        {
            if (Current.VerityId(querys.GetString("VerityId"), 60))
            {
                using (SqlProvider sql = new SqlProvider(Global.ConnectionString))
                {
                    string ipArea = querys.GetString("IPArea");
                    // GetInt turns Min and Max into numbers before they are placed unquoted in the
                    // SQL. The row is deleted only when area, Min and Max all equal the stored
                    // values.
                    string min = querys.GetInt("Min").ToString();
                    string max = querys.GetInt("Max").ToString();
                    if (sql.DoDelete("TS_ARREST_IP", true, "IPArea='" + Escape(ipArea) + "'", "Min=" + min, "Max=" + max) > 0)
                    {
                        Log.Append("删除限制访问 IP 段/地址 (" + ipArea + "." + min + " : " + ipArea + "." + max + ")");
                        return new Result(Result.SUCCESS, "删除限制访问 IP 段/地址成功");
                    }
                    return new Result(Result.FAIL, "删除限制访问 IP 段/地址失败");
                }
            }
            return new Result(Result.FAIL, "不安全的网页请求，请返回上一页重试");
        }

        #endregion

        #region 删除限制访问 Url 地址

        /// <summary>删除限制访问 Url 地址</summary>
        public static Result DeleteUrl(Hash querys)
        {
            if (Current.VerityId(querys.GetString("VerityId"), 60))
            {
                using (SqlProvider sql = new SqlProvider(Global.ConnectionString))
                {
                    // The delete matches the exact Url text, in the same way as WarningUrl.
                    if (sql.DoDelete("TS_ARREST_URL", true, "Url='" + Escape(querys.GetString("Url")) + "'") > 0)
                    {
                        Log.Append("删除 Url 外链地址(" + querys.GetString("Url") + ")");
                        return new Result(Result.SUCCESS, "删除 Url 外链地址成功");
                    }
                    return new Result(Result.FAIL, "删除 Url 外链地址失败");
                }
            }
            return new Result(Result.FAIL, "不安全的网页请求，请返回上一页重试");
        }

        #endregion

        #endregion

        #region 转义 SQL 字符串

        /// <summary>转义 SQL 字符串中的单引号</summary>
        private static string Escape(string value)
        {
            // Doubles each single quote so the value stays inside a single-quoted SQL literal,
            // e.g. O'Neil becomes O''Neil; null is passed through as null.
            return value == null ? null : value.Replace("'", "''");
        }

        #endregion
    }
}
