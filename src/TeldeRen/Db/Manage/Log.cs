/*
 * Records operation and error logs. Errors go only to a daily XML file. Operation entries go to
 * both a daily XML file and the TS_LOG table. Both XML writers load the day's file, or start a new
 * one with an empty Root element, then append one element and save. This load-append-save sequence
 * runs under a shared lock. List reads pages of TS_LOG, joining the user's nick and name, and
 * Clear empties the table.
 */
#region

using System;
using System.IO;
using System.Xml;
using SXCL;
using SXCL.Core;
using SXCL.Data;

#endregion

namespace TeldeRen.Db.Manage
{
    /// <summary>
    /// 日志列表数据表 TS_Log
    /// </summary>
    public class Log
    {
        /// <summary>
        /// Shared by both XML writers so that two threads in this process cannot load and save the
        /// same file at once and lose one another's entries.
        /// </summary>
        private static readonly object fileLock = new object();

        #region 二、公共方法

        #region 添加错误日志

        public static bool Append(Exception e)
        {
            if (e != null)
            {
                // One file per day, named with the date as yyyy_MM_dd, under Data/Logs in the
                // application's physical path.
                string file = Current.PhysicalPath + "Data/Logs/error_" + DateTime.Now.ToString("yyyy_MM_dd") + ".xml";
                XmlDocument xmlDoc = new XmlDocument();
                // With no resolver, loading the file does not fetch external DTDs or entities.
                xmlDoc.XmlResolver = null;
                lock (fileLock)
                {
                    if (File.Exists(file))
                    {
                        xmlDoc.Load(file);
                    }
                    else
                    {
                        xmlDoc.LoadXml("<?xml version=\"1.0\"?>\n<Root>\n</Root>");
                    }
                    XmlNode xn = xmlDoc.GetElementsByTagName("Root")[0];
                    XmlElement xe = xmlDoc.CreateElement("Error");
                    xe.SetAttribute("First", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                    // When an inner exception exists, only its text is stored and the outer
                    // exception's text is left out.
                    if (e.InnerException == null)
                    {
                        xe.InnerText = e.ToString();
                    }
                    else
                    {
                        xe.InnerText = e.InnerException.ToString();
                    }
                    xn.AppendChild(xe);
                    xmlDoc.Save(file);
                }
                xmlDoc = null;
                return true;
            }
            return false;
        }

        #endregion

        #region 添加日志记录

        /// <summary>添加日志记录</summary>
        public static bool Append(string text)
        {
            // Takes the user id and name from the current login ticket, so this overload depends
            // on there being a request with a logged-in user.
            Hash user = Global.GetTicket(true);
            return Append(text, user.GetInt("UserId"), user.GetString("Username"));
        }

        /// <summary>添加日志记录</summary>
        public static bool Append(string text, int userId, string username)
        {
            using (SqlProvider sql = new SqlProvider(Global.ConnectionString))
            {
                // The XML entry is written before the database insert, and the return value
                // reflects only the insert; a failed insert still leaves the XML entry in place.
                string file = Current.PhysicalPath + "Data/Logs/manage_" + DateTime.Now.ToString("yyyy_MM_dd") + ".xml";
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.XmlResolver = null;
                lock (fileLock)
                {
                    if (File.Exists(file))
                    {
                        xmlDoc.Load(file);
                    }
                    else
                    {
                        xmlDoc.LoadXml("<?xml version=\"1.0\"?>\n<Root>\n</Root>");
                    }
                    XmlNode xn = xmlDoc.GetElementsByTagName("Root")[0];
                    XmlElement xe = xmlDoc.CreateElement("Log");
                    xe.SetAttribute("First", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                    xe.SetAttribute("Username", username);
                    xe.InnerText = text;
                    xn.AppendChild(xe);
                    xmlDoc.Save(file);
                }
                xmlDoc = null;

                Hash info = new Hash();
                info.SetValue("UserId", userId);
                info.SetValue("Text", text);
                return sql.DoInsert("TS_LOG", info) > 0;
            }
        }
        #endregion

        #region 获取日志分页列表

        /// <summary>获取日志分页列表</summary>
        public static Table List(int userId, string startDate, string endDate, int pageId, int pageSize)
        {
            using (SqlProvider sql = new SqlProvider(Global.ConnectionString))
            {
                // The array starts with the sort order "First Desc", and each given filter is
                // appended after it. A userId of zero or less, or an empty date, adds no filter.
                string[] wheres = new string[] { "First Desc" };
                if (userId > 0)
                {
                    Array.Resize(ref wheres, wheres.Length + 1);
                    wheres[wheres.Length - 1] = "UserId=" + userId + "";
                }
                if (!Base.IsNull(startDate))
                {
                    Array.Resize(ref wheres, wheres.Length + 1);
                    wheres[wheres.Length - 1] = "First>='" + startDate.Replace("'", "''") + "'";
                }
                if (!Base.IsNull(endDate))
                {
                    Array.Resize(ref wheres, wheres.Length + 1);
                    // One day is added to the end date so that entries made at any time on that
                    // day are included, because the date alone would compare as midnight at its
                    // start.
                    wheres[wheres.Length - 1] = "First<='" + Base.ToDateTime(endDate).AddDays(1).ToString("yyyy-MM-dd") + "'";
                }
                // The Username column is built as Nick(Username) from TU_USER for each log row's
                // UserId.
                return sql.DoSelect("TS_LOG", pageId, pageSize, "*, (Select Nick + '(' + Username + ')' From TU_USER Where UserId=TS_LOG.UserId) As Username", true, wheres);
            }
        }

        #endregion

        #region 清空所有日志

        /// <summary>清空所有日志</summary>
        public static Result Clear(Hash querys)
        {
            if (Current.VerityId(querys.GetString("VerityId"), 60))
            {
                using (SqlProvider sql = new SqlProvider(Global.ConnectionString))
                {
                    // Deletes every row with a positive LogId. An already empty table deletes
                    // nothing and returns the fail Result.
                    if (sql.DoDelete("TS_LOG", true, "LogId>0") > 0)
                    {
                        // The clear is itself logged, so after a successful clear TS_LOG holds
                        // this one new entry.
                        Append("清空系统日志");
                        return new Result(Result.SUCCESS, "清空系统日志成功");
                    }
                    return new Result(Result.FAIL, "清空系统日志失败");
                }
            }
            return new Result(Result.FAIL, "不安全的网页请求，请返回上一页重试");
        }

        #endregion

        #endregion
    }
}
