/*
 * Reads option rows from TS_DICTIONARY, where each row belongs to a group named by Prefix and is
 * identified by Id within it. List returns a group ordered by Id. Select turns that list into HTML
 * option tags, and Value fetches one option's text.
 */
#region

using SXCL;
using SXCL.Core;
using SXCL.Data;

#endregion

namespace TeldeRen.Db.Manage
{
    public class Dictionary
    {
        #region 二、公共方法

        #region 获取选项值

        /// <summary>获取选项值</summary>
        public static string Value(string prefix, int id)
        {
            // Looks up the Value column for one Prefix/Id pair and converts the scalar result with
            // Base.ToString.
            using (SqlProvider sql = new SqlProvider(Global.ConnectionString))
                return Base.ToString(sql.DoScalar("TS_DICTIONARY", "Value", true, "Prefix='" + Escape(prefix) + "'", "Id=" + id));
        }

        #endregion

        #region 获取下拉选择框

        /// <summary>获取下拉选择框</summary>
        public static string Select(string selectHeader, string prefix, int id)
        {
            // The caller supplies the opening select tag in selectHeader; only the option tags and
            // the closing tag are added here. The row whose Id equals id gets the selected
            // attribute, and if no row matches, none is marked.
            string html = selectHeader;
            Table table = List(prefix);
            for (int i = 0; i < table.Count; i++)
            {
                if (table[i].GetInt("Id") == id)
                    html += "<option value=\"" + table[i].GetInt("Id") + "\" selected>" + table[i].GetString("Value") + "</option>";
                else
                    html += "<option value=\"" + table[i].GetInt("Id") + "\">" + table[i].GetString("Value") + "</option>";
            }
            html += "</select>";
            return html;
        }

        #endregion

        #region 获取类别列表

        /// <summary>获取类别列表</summary>
        public static Table List(string prefix)
        {
            // Rows are returned in ascending Id order, which is the order the options appear in
            // Select.
            using (SqlProvider sql = new SqlProvider(Global.ConnectionString))
                return sql.DoSelect("TS_DICTIONARY", "*", true, "Prefix='" + Escape(prefix) + "'", "Id Asc");
        }

        #endregion

        #endregion

        #region 转义 SQL 字符串

        /// <summary>转义 SQL 字符串中的单引号</summary>
        private static string Escape(string value)
        {
            // Doubles single quotes for use inside a quoted SQL literal; null stays null.
            return value == null ? null : value.Replace("'", "''");
        }

        #endregion
    }
}
