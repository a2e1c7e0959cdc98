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
                return provider.SqlReader("Select " + FIELDS + " From TU_USER Where Username=@Username" + (string.IsNullOrEmpty(email) ? "" : " Or Email=@Email"), new SqlParameter[] { new SqlParameter("@Username", username ?? ""), new SqlParameter("@Email", email ?? "") });
            }
        }

        /// <summary>
        /// 用户列表，gradeId为0时列出全部用户，否则列出该分组及其下级分组的用户
        /// </summary>
        public static Table List(string keyword, int gradeId, int pageId, int pageSize, string order)
        {
            string where = " Where UserId>0";
            if (!Base.IsNull(keyword))
            {
                where += " And (Username Like @Keyword Or Nick Like @Keyword Or Email Like @Keyword)";
            }
            if (gradeId > 0)
            {
                Hash range = Grade.SubRange(gradeId);
                where += " And ((GradeId>" + range.GetInt("Min") + " And GradeId<" + range.GetInt("Max") + ") Or GradeId=" + gradeId + ")";
            }
            using (SqlProvider provider = new SqlProvider(Global.ConnectionString))
            {
                return provider.SqlSelect("Select " + FIELDS + " From TU_USER" + where + " Order By " + order, "Select Count(*) From TU_USER" + where, pageId, pageSize, new SqlParameter[] { new SqlParameter("@Keyword", "%" + keyword + "%") });
            }
        }

        /// <summary>
        /// 用户的全部自定义记录项目（只读）
        /// </summary>
        public static Table Extands(int id)
        {
            return Extand.Inputs("ExtandId, Name, Remark, Type, (Select Value From TS_DICTIONARY Where Id=TS_EXTAND.Type And Prefix='ExtandType') As TypeName, (Select ExtandValue From TU_EXTAND Where ExtandId=TS_EXTAND.ExtandId And UserId=" + id + ") As ExtandValue", "ExtandId>0", true);
        }

        /// <summary>
        /// 管理员编辑用户时的全部自定义记录项目
        /// </summary>
        public static Table EditInputs(int id)
        {
            return Extand.Inputs("ExtandId, Name, Remark, Type, Required, [Values], (Select ExtandValue From TU_EXTAND Where ExtandId=TS_EXTAND.ExtandId And UserId=" + id + ") As [Default]", "ExtandId>0", true);
        }
    }
}
