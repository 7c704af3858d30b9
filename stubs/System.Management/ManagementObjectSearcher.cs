// Stand-in for Windows WMI (System.Management), which exists only on Windows and which Mono
// does not implement. It answers "SELECT <properties> FROM Win32_ComputerSystemProduct" from
// this machine's system UUID, and gives no row for any other class.
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace System.Management
{
    public class ManagementObjectSearcher : IDisposable
    {
        // Where Linux keeps the machine's UUID: the firmware's first, the system's install id next.
        private static readonly string[] UuidFiles = { "/sys/class/dmi/id/product_uuid", "/etc/machine-id" };

        private readonly string _query;

        public ManagementObjectSearcher(string query)
        {
            _query = query;
        }

        public ManagementObjectCollection Get()
        {
            Match m = Regex.Match(_query ?? "", @"^\s*SELECT\s+(.+?)\s+FROM\s+(\w+)\s*$", RegexOptions.IgnoreCase);
            if (!m.Success) throw new ArgumentException("Unsupported query: " + _query);

            var rows = new ManagementObjectCollection();
            string uuid = ReadUuid();
            if (!m.Groups[2].Value.Equals("Win32_ComputerSystemProduct", StringComparison.OrdinalIgnoreCase) || uuid == null)
                return rows;

            var row = new ManagementObject();
            foreach (string property in m.Groups[1].Value.Split(',').Select(p => p.Trim()))
            {
                if (property == "*" || property.Equals("UUID", StringComparison.OrdinalIgnoreCase))
                    row.Properties["UUID"] = uuid;
            }
            rows.Rows.Add(row);
            return rows;
        }

        private static string ReadUuid()
        {
            foreach (string file in UuidFiles)
            {
                try
                {
                    string uuid = File.ReadAllText(file).Trim();
                    if (uuid.Length > 0) return uuid;
                }
                catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
                {
                    // Not readable here: try the next source.
                }
            }
            return null;
        }

        public void Dispose()
        {
        }
    }
}
