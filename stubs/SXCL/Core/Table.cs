// Stand-in for the maker's library SXCL, written from its callers: rows of Hash with paging figures.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;

namespace SXCL.Core
{
    [Serializable]
    public class Table
    {
        public Table()
        {
            Items = new List<Hash>();
            Columns = new List<string>();
            PageId = 1;
        }

        /// <summary>The rows, live: callers edit them before binding.</summary>
        public List<Hash> Items { get; private set; }

        /// <summary>The query's column names, in order.</summary>
        public List<string> Columns { get; private set; }

        public int Count { get { return Items.Count; } }

        public Hash this[int index] { get { return Items[index]; } }

        /// <summary>All matching rows over every page.</summary>
        public int ItemCount { get; set; }

        public int PageCount { get; set; }

        public int PageId { get; set; }

        public int PageSize { get; set; }

        public DataTable ToDataTable(string name)
        {
            DataTable table = new DataTable(name);
            foreach (string column in Columns)
                if (!table.Columns.Contains(column)) table.Columns.Add(column, typeof(object));
            foreach (Hash item in Items)
                foreach (DictionaryEntry entry in item)
                    if (!table.Columns.Contains(entry.Key.ToString())) table.Columns.Add(entry.Key.ToString(), typeof(object));
            foreach (Hash item in Items)
            {
                DataRow row = table.NewRow();
                foreach (DictionaryEntry entry in item) row[entry.Key.ToString()] = entry.Value ?? DBNull.Value;
                table.Rows.Add(row);
            }
            return table;
        }

        public string ToPageHTML(string template, string pattern)
        {
            return ToPageHTML(template, pattern, true);
        }

        /// <summary>
        /// Pager links. template is "previous|item|next", {0} the page number and {1} the link attribute;
        /// pattern ("PageId={0}") is merged into the current query string. With all false, only the pages
        /// around the current one are listed.
        /// </summary>
        public string ToPageHTML(string template, string pattern, bool all)
        {
            string[] parts = template.Split('|');
            if (parts.Length < 3 || PageCount <= 1) return string.Empty;
            int first = 1, last = PageCount;
            if (!all)
            {
                first = Math.Max(1, PageId - 5);
                last = Math.Min(PageCount, PageId + 5);
            }
            StringBuilder html = new StringBuilder();
            html.Append(string.Format(parts[0], PageId - 1, PageId > 1 ? Link(pattern, PageId - 1) : string.Empty));
            for (int i = first; i <= last; i++)
                html.Append(string.Format(parts[1], i, i == PageId ? string.Empty : Link(pattern, i)));
            html.Append(string.Format(parts[2], PageId + 1, PageId < PageCount ? Link(pattern, PageId + 1) : string.Empty));
            return html.ToString();
        }

        private static string Link(string pattern, int pageId)
        {
            string fragment = string.Format(pattern, pageId);
            string name = fragment.Split('=')[0];
            string query = string.Empty;
            if (HttpContext.Current != null)
            {
                query = HttpContext.Current.Request.Url.Query.TrimStart('?');
                query = Regex.Replace(query, "(^|&)" + Regex.Escape(name) + "=[^&]*", string.Empty, RegexOptions.IgnoreCase).TrimStart('&');
            }
            return "href=\"?" + HttpUtility.HtmlAttributeEncode(query.Length > 0 ? query + "&" + fragment : fragment) + "\"";
        }
    }
}
