// Stand-in for the maker's library SXCL, written from its callers: the licence. It knows no valid serial and grants nothing.
using System;
using System.IO;
using SXCL.Core;

namespace SXCL.Security
{
    public static class Serial
    {
        /// <summary>The limits a serial grants. No serial is known to be valid, so every limit is zero, false or expired.</summary>
        public static Hash SerialId(string serial)
        {
            Hash grant = new Hash();
            grant["Files"] = 0;
            grant["Users"] = 0;
            grant["Image"] = false;
            grant["Media"] = false;
            grant["Document"] = false;
            grant["Software"] = false;
            grant["Expria"] = DateTime.MinValue;
            return grant;
        }

        /// <summary>This machine's id: /etc/machine-id when there is one, else the host name.</summary>
        public static string MachineId()
        {
            try
            {
                if (File.Exists("/etc/machine-id"))
                {
                    string id = File.ReadAllText("/etc/machine-id").Trim();
                    if (id.Length > 0) return id;
                }
            }
            catch { }
            return Environment.MachineName;
        }
    }
}
