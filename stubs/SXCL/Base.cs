// Stand-in for the maker's library SXCL, written from its callers: lenient conversions and string helpers.
using System;
using System.Globalization;
using System.Text;

namespace SXCL
{
    public static class Base
    {
        /// <summary>Lenient int; 0 on null, DBNull, empty or garbage. Also reachable as x.ToInt() (the receiver may be null).</summary>
        public static int ToInt(this object value)
        {
            return ToInt(value, 0);
        }

        public static int ToInt(object value, int defaultValue)
        {
            if (value == null || value is DBNull) return defaultValue;
            if (value is int) return (int)value;
            if (value is IConvertible && !(value is string))
            {
                try { return Convert.ToInt32(value, CultureInfo.InvariantCulture); } catch { return defaultValue; }
            }
            int result;
            return int.TryParse(value.ToString().Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out result) ? result : defaultValue;
        }

        public static long ToLong(object value)
        {
            if (value == null || value is DBNull) return 0;
            if (value is long) return (long)value;
            if (value is IConvertible && !(value is string))
            {
                try { return Convert.ToInt64(value, CultureInfo.InvariantCulture); } catch { return 0; }
            }
            long result;
            return long.TryParse(value.ToString().Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out result) ? result : 0;
        }

        /// <summary>Never null: null and DBNull give "".</summary>
        public static string ToString(object value)
        {
            if (value == null || value is DBNull) return string.Empty;
            return Convert.ToString(value) ?? string.Empty;
        }

        /// <summary>defaultValue when the value is null or empty.</summary>
        public static string ToString(object value, string defaultValue)
        {
            string text = ToString(value);
            return text.Length == 0 ? defaultValue : text;
        }

        /// <summary>True for bool true, "true"/"on"/"yes" and non-zero numbers.</summary>
        public static bool ToBool(object value)
        {
            if (value == null || value is DBNull) return false;
            if (value is bool) return (bool)value;
            if (value is IConvertible && !(value is string))
            {
                try { return Convert.ToDecimal(value, CultureInfo.InvariantCulture) != 0; } catch { return false; }
            }
            string text = value.ToString().Trim();
            bool result;
            if (bool.TryParse(text, out result)) return result;
            if (text.Equals("on", StringComparison.OrdinalIgnoreCase) || text.Equals("yes", StringComparison.OrdinalIgnoreCase)) return true;
            decimal number;
            return decimal.TryParse(text, NumberStyles.Number, CultureInfo.InvariantCulture, out number) && number != 0;
        }

        /// <summary>DateTime.MinValue when the value is missing or not a date.</summary>
        public static DateTime ToDateTime(object value)
        {
            if (value == null || value is DBNull) return DateTime.MinValue;
            if (value is DateTime) return (DateTime)value;
            DateTime result;
            string text = value.ToString().Trim();
            if (DateTime.TryParse(text, out result)) return result;
            if (DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out result)) return result;
            return DateTime.MinValue;
        }

        /// <summary>The items of a ',' separated list, trimmed; null, empty and blank items give none.</summary>
        public static string[] ToStrings(string value)
        {
            if (value == null) return new string[0];
            return Array.FindAll(Array.ConvertAll(value.Split(','), item => item.Trim()), item => item.Length > 0);
        }

        /// <summary>Human-readable byte size, e.g. "1.5 MB".</summary>
        public static string ToSize(long size)
        {
            string[] units = { "B", "KB", "MB", "GB", "TB", "PB" };
            double value = size;
            int unit = 0;
            while (Math.Abs(value) >= 1024 && unit < units.Length - 1)
            {
                value /= 1024;
                unit++;
            }
            return value.ToString(unit == 0 ? "0" : "0.##", CultureInfo.InvariantCulture) + " " + units[unit];
        }

        /// <summary>True for null, DBNull and empty or blank text.</summary>
        public static bool IsNull(object value)
        {
            if (value == null || value is DBNull) return true;
            string text = value as string;
            return text != null && text.Trim().Length == 0;
        }

        /// <summary>Escapes a value for a single-quoted SQL literal.</summary>
        public static string SqlFilter(string value)
        {
            return value == null ? string.Empty : value.Replace("'", "''");
        }

        /// <summary>Display length: characters beyond Latin-1 (CJK, full-width) count 2.</summary>
        public static int Length(string value)
        {
            if (value == null) return 0;
            int length = 0;
            foreach (char c in value) length += c > 0xFF ? 2 : 1;
            return length;
        }

        /// <summary>Cuts the text to at most that display length (see Length).</summary>
        public static string SubString(string value, int length)
        {
            if (value == null) return string.Empty;
            StringBuilder text = new StringBuilder();
            int used = 0;
            foreach (char c in value)
            {
                int width = c > 0xFF ? 2 : 1;
                if (used + width > length) break;
                used += width;
                text.Append(c);
            }
            return text.ToString();
        }
    }
}
