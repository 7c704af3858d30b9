using System;
using System.Management;
using System.Security.Cryptography;
using System.Text;

namespace BaCommon.Telemetry
{
    /// <summary>
    /// Stable SHA-1 hex of the machine UUID queried from Win32_ComputerSystemProduct.
    /// Cached after first access — the hardware UUID doesn't change between processes.
    /// </summary>
    public static class Fingerprint
    {
        /// <summary>
        /// Lazy's default thread-safe mode runs the WMI query at most once per process; later reads
        /// return the cached string, including an empty one.
        /// </summary>
        private static readonly Lazy<string> _deviceId =
            new Lazy<string>(ComputeDeviceId);

        public static string DeviceId => _deviceId.Value;

        private static string ComputeDeviceId()
        {
            try
            {
                string uuid = null;
                using (var searcher = new ManagementObjectSearcher(
                    "SELECT UUID FROM Win32_ComputerSystemProduct"))
                {
                    // The first row with a non-empty UUID wins; rows with a null or empty UUID are
                    // skipped.
                    foreach (ManagementObject obj in searcher.Get())
                    {
                        uuid = obj["UUID"]?.ToString();
                        if (!string.IsNullOrEmpty(uuid)) break;
                    }
                }
                // With no usable UUID the result is empty rather than a hash of an empty string,
                // so every such machine reports a blank id.
                if (string.IsNullOrEmpty(uuid)) return string.Empty;

                using (var sha = SHA1.Create())
                {
                    byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(uuid));
                    var sb = new StringBuilder(hash.Length * 2);
                    // Lowercase two-digit hex per byte: the 20-byte SHA-1 becomes a 40-character
                    // string.
                    foreach (byte b in hash) sb.Append(b.ToString("x2"));
                    return sb.ToString();
                }
            }
            catch
            {
                // Any WMI failure → empty device_id. Telemetry still flows with
                // a blank field; better than losing the event entirely.
                return string.Empty;
            }
        }
    }
}
