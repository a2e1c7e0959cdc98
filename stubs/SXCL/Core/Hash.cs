// Stand-in for the maker's library SXCL, written from its callers: a case-insensitive Hashtable row and argument bag.
using System;
using System.Collections;
using System.Runtime.Serialization;

namespace SXCL.Core
{
    [Serializable]
    public class Hash : Hashtable
    {
        public Hash() : base(StringComparer.OrdinalIgnoreCase) { }

        /// <summary>Parses "k=v,k2=v2": pairs split on ',', key and value at the first '='.</summary>
        public Hash(string pairs) : this()
        {
            if (string.IsNullOrEmpty(pairs)) return;
            foreach (string pair in pairs.Split(','))
            {
                int at = pair.IndexOf('=');
                if (at <= 0) continue;
                this[pair.Substring(0, at).Trim()] = pair.Substring(at + 1);
            }
        }

        protected Hash(SerializationInfo info, StreamingContext context) : base(info, context) { }

        public bool IsNull(string key) { return Base.IsNull(this[key]); }

        public int GetInt(string key) { return Base.ToInt(this[key]); }

        public int GetInt(string key, int defaultValue) { return Base.ToInt(this[key], defaultValue); }

        public long GetLong(string key) { return Base.ToLong(this[key]); }

        public double GetDouble(string key)
        {
            double value;
            object item = this[key];
            if (item == null || item is DBNull) return 0;
            if (item is IConvertible && !(item is string))
            {
                try { return Convert.ToDouble(item); } catch { return 0; }
            }
            return double.TryParse(item.ToString(), out value) ? value : 0;
        }

        public bool GetBool(string key) { return Base.ToBool(this[key]); }

        public DateTime GetDateTime(string key) { return Base.ToDateTime(this[key]); }

        public string GetString(string key) { return Base.ToString(this[key]); }

        public string GetString(string key, string defaultValue) { return Base.ToString(this[key], defaultValue); }

        public void SetValue(string key, object value) { this[key] = value; }

        public void CombineHash(Hash hash)
        {
            foreach (DictionaryEntry entry in hash) this[entry.Key] = entry.Value;
        }

        /// <summary>The entries whose keys are prefix + "." + subkey, with the prefix stripped.</summary>
        public Hash GetSubHash(string prefix)
        {
            Hash sub = new Hash();
            string head = prefix + ".";
            foreach (DictionaryEntry entry in this)
            {
                string key = entry.Key.ToString();
                if (key.Length > head.Length && key.StartsWith(head, StringComparison.OrdinalIgnoreCase))
                    sub[key.Substring(head.Length)] = entry.Value;
            }
            return sub;
        }
    }
}
