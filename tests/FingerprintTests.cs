/*
 * Recomputes the expected device id and compares it with Fingerprint.DeviceId. It reads the
 * firmware UUID first and falls back to /etc/machine-id on an I/O or access error. It hashes the
 * UTF-8 bytes with SHA-1 and writes the 20 bytes as 40 lowercase hex digits.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using BaCommon.Telemetry;
using Xunit;

namespace BaCommon.Tests
{
    public class FingerprintTests
    {
        [Fact]
        public void DeviceIdIsTheSha1OfTheMachineUuid()
        {
            string uuid;
            try { uuid = File.ReadAllText("/sys/class/dmi/id/product_uuid").Trim(); }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException) { uuid = File.ReadAllText("/etc/machine-id").Trim(); }
            string expected;
            using (var sha = SHA1.Create())
                expected = string.Concat(sha.ComputeHash(Encoding.UTF8.GetBytes(uuid)).Select(b => b.ToString("x2")));

            Assert.Equal(40, Fingerprint.DeviceId.Length);
            Assert.Equal(expected, Fingerprint.DeviceId);
            // A second read must give the same value, so the id stays the same across reads.
            Assert.Equal(expected, Fingerprint.DeviceId);
        }
    }
}
