using System;
using System.Collections.Generic;
using SXCL;
using SXCL.Core;
using SXCL.Data;

namespace TeldeRen.Db.Resource
{
	/// <summary>
	/// 资源日志类
	/// </summary>
    public class Log
	{
		/// <summary>
		/// 添加操作
		/// </summary>
		/// <param name="text">文本</param>
		/// <param name="resourceId">资源标识</param>
		/// <param name="resourceType">资源类型</param>
		/// <param name="ownerId">所有者标识</param>
		/// <param name="userId">用户标识</param>
		/// <param name="actionId">操作类型</param>
		/// <returns>操作结果</returns>
        public static bool Append(string text, int resourceId, int resourceType, int ownerId, int userId, int actionId)
        {
            using (var p = new SqlProvider(Global.ConnectionString))
            {
                var cells = new Hash();
                cells["ResourceId"] = resourceId;
                cells["ResourceType"] = resourceType;
                cells["OwnerId"] = ownerId;
                cells["UserId"] = userId;
                cells["ActionId"] = actionId;
                cells["Text"] = text;
				return p.DoInsert("TR_LOG",cells)>0;
            }
        }

        /// <summary>
        /// 列出操作日志
        /// </summary>
        /// <param name="ownerId">所有者标识</param>
        /// <param name="userId">用户标识</param>
        /// <param name="actionId">操作类型</param>
        /// <param name="resourceType">资源类型</param>
        /// <param name="startDate">开始日期</param> 
        /// <param name="endDate">结束日期</param>
        /// <param name="pageId">页码</param>
        /// <param name="pageSize">分页</param>
        /// <returns>操作日志表数据</returns>
        public static Table List(int ownerId, int userId, int actionId, int resourceType, string startDate, string endDate, int pageId, int pageSize)
        {
            using (var p = new SqlProvider(Global.ConnectionString))
            {
                // The first entry is not a filter but the sort order, newest first; every later
                // entry is one filter on TR_LOG.
                var terms = new string[] { "First Desc" };
                // A filter of zero or less is left out, so List(0, 0, 0, 0, ...) returns every
                // entry.
                if (ownerId > 0) { Array.Resize(ref terms, terms.Length + 1); terms[terms.Length - 1] = "OwnerId=" + ownerId + ""; }
                if (userId > 0) { Array.Resize(ref terms, terms.Length + 1); terms[terms.Length - 1] = "UserId=" + userId + ""; }
                if (actionId > 0) { Array.Resize(ref terms, terms.Length + 1); terms[terms.Length - 1] = "ActionId=" + actionId + ""; }
                if (resourceType > 0) { Array.Resize(ref terms, terms.Length + 1); terms[terms.Length - 1] = "ResourceType=" + resourceType + ""; }
                if (!Base.IsNull(startDate)) { Array.Resize(ref terms, terms.Length + 1); terms[terms.Length - 1] = "First>='" + Base.ToDateTime(startDate).ToString("yyyy-MM-dd HH:mm:ss") + "'"; }
                // The end date is moved forward one day and cut to midnight, so "<" takes in the
                // whole chosen end day and nothing of the next; a start date keeps its time of day.
                if (!Base.IsNull(endDate)) { Array.Resize(ref terms, terms.Length + 1); terms[terms.Length - 1] = "First<'" + Base.ToDateTime(endDate).AddDays(1).ToString("yyyy-MM-dd") + "'"; }
                // The subquery shows the acting user as "Nick(Username)" in a Username column.
                return p.DoSelect("TR_LOG", pageId, pageSize, "*, (Select Nick + '(' + Username + ')' From TU_USER Where UserId=TR_LOG.UserId) As Username", true, terms);
            }
        }

        /// <summary>
        /// 清空操作日志
        /// </summary>
        /// <param name="querys">参数集合</param>
        /// <returns>操作结果</returns>
        public static Result Clear(Hash querys)
        {
            // The request is only honoured if its VerityId passes Current.VerityId with a limit of
            // 60; any other request gets result code 1.
            if (Current.VerityId(querys.GetString("VerityId"), 60))
            {
                using (var p = new SqlProvider(Global.ConnectionString))
                {
                    // "LogId>0" covers every row, so the whole trail is deleted. An empty trail
                    // deletes nothing and is reported as a failure.
                    if (p.DoDelete("TR_LOG", true, "LogId>0") > 0)
                    {
                        // The clearing is written to the manage log, not to TR_LOG, which has just
                        // been emptied.
                        TeldeRen.Db.Manage.Log.Append("清空操作日志");
                        return new Result(Result.SUCCESS, "清空操作日志成功");
                    }
                    else
                    {
                        return new Result(Result.FAIL, "清空操作日志失败");
                    }
                }
            }
            else
            {
                return new Result(Result.FAIL, "不安全的网页请求，请返回上一页重试");
            }
        }
    }
}
