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
            string file = File.Exists("/sys/class/dmi/id/product_uuid") ? "/sys/class/dmi/id/product_uuid" : "/etc/machine-id";
            string uuid;
            try { uuid = File.ReadAllText(file).Trim(); }
            catch (System.UnauthorizedAccessException) { uuid = File.ReadAllText("/etc/machine-id").Trim(); }
            string expected;
            using (var sha = SHA1.Create())
                expected = string.Concat(sha.ComputeHash(Encoding.UTF8.GetBytes(uuid)).Select(b => b.ToString("x2")));

            Assert.Equal(40, Fingerprint.DeviceId.Length);
            Assert.Equal(expected, Fingerprint.DeviceId);
            Assert.Equal(expected, Fingerprint.DeviceId);
        }
    }
}
