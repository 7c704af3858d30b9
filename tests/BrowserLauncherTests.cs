/*
 * Tests BrowserLauncher.OpenUrl with fake browsers. Each test writes a shell script that records
 * its arguments in a file, registers that script as a handler in the registry, calls OpenUrl, and
 * then polls for the file. Each test instance makes its own random temp folder. Dispose removes
 * the registry keys the test created and then that folder. The tests need /bin/sh, chmod and
 * /bin/sleep.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using BaCommon.Browser;
using Microsoft.Win32;
using Xunit;

namespace BaCommon.Tests
{
    // Registry keys and a process named "chrome" are machine-wide; one class keeps these tests serial.
    public class BrowserLauncherTests : IDisposable
    {
        private const string Url = "http://127.0.0.1:1/thanks?from=test";
        /// <summary>
        /// The folder name is random, and xUnit makes a new instance for each test, so every test
        /// gets its own folder.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        /// <summary>
        /// Each entry pairs a hive with the topmost subkey path that CreateKey had to create.
        /// </summary>
        private readonly List<KeyValuePair<RegistryKey, string>> _addedKeys = new List<KeyValuePair<RegistryKey, string>>();

        public BrowserLauncherTests()
        {
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            // The false argument makes DeleteSubKeyTree skip a key that is already gone instead of
            // throwing.
            foreach (var key in _addedKeys) key.Key.DeleteSubKeyTree(key.Value, false);
            Directory.Delete(_dir, true);
        }

        // Creates the key, remembering the topmost one that did not exist yet so that Dispose removes it.
        private RegistryKey CreateKey(RegistryKey hive, string path)
        {
            string[] parts = path.Split('\\');
            // Walks the path one level at a time. For "A\B\C" where only A exists, it records
            // "A\B" and stops, so deleting that one key also removes C. When every level already
            // exists, nothing is recorded and Dispose leaves the key alone.
            for (int i = 1; i <= parts.Length; i++)
            {
                string sub = string.Join("\\", parts, 0, i);
                // OpenSubKey returns null for a missing key, and the using block closes a key that
                // was found.
                using (RegistryKey existing = hive.OpenSubKey(sub))
                {
                    if (existing != null) continue;
                    _addedKeys.Add(new KeyValuePair<RegistryKey, string>(hive, sub));
                    break;
                }
            }
            // CreateSubKey creates every missing level at once.
            return hive.CreateSubKey(path);
        }

        // An executable script that writes the arguments it gets to a file; returns that file.
        private string Script(string name, out string output)
        {
            string path = Path.Combine(_dir, name);
            output = path + ".args";
            // The script's ">" redirect creates the file before echo writes the arguments, which
            // is why WaitForFile sleeps once more after the file appears.
            File.WriteAllText(path, "#!/bin/sh\necho \"$@\" > '" + output + "'\n");
            // Waiting for chmod makes sure the script is executable before OpenUrl tries to run
            // it.
            Process.Start("chmod", "+x '" + path + "'").WaitForExit();
            return path;
        }

        private static string WaitForFile(string path)
        {
            // Polls up to 100 times at 100 ms, about 10 seconds. If the file never appears,
            // ReadAllText throws FileNotFoundException and the test fails.
            for (int i = 0; i < 100 && !File.Exists(path); i++) Thread.Sleep(100);
            Thread.Sleep(100);
            return File.ReadAllText(path).Trim();
        }

        [Fact]
        public void EmptyOrDotUrlIsRejected()
        {
            Assert.False(BrowserLauncher.OpenUrl(""));
            Assert.False(BrowserLauncher.OpenUrl("."));
        }

        [Fact]
        public void DefaultHttpHandlerGetsTheUrl()
        {
            // GetRandomFileName gives a name like "abcd1234.xyz", and removing the dot leaves a
            // ProgId that is unique to this test.
            string progId = "BaCommonTest" + Path.GetFileName(_dir).Replace(".", "");
            string handler = Script("browser.exe", out string received);
            using (RegistryKey choice = CreateKey(Registry.CurrentUser,
                @"Software\Microsoft\Windows\Shell\Associations\UrlAssociations\http\UserChoice"))
                choice.SetValue("ProgId", progId);
            using (RegistryKey command = CreateKey(Registry.ClassesRoot, progId + @"\shell\open\command"))
                command.SetValue(null, "\"" + handler + "\" -- \"%1\"");

            Assert.True(BrowserLauncher.OpenUrl(Url));
            Assert.Equal(Url, WaitForFile(received));
        }

        [Fact]
        public void RunningChromeGetsTheUrlThroughItsStartMenuEntry()
        {
            string chromeOpen = Script("chrome-open", out string received);
            using (RegistryKey entry = CreateKey(Registry.LocalMachine,
                @"SOFTWARE\Clients\StartMenuInternet\BaCommonTest" + Path.GetFileName(_dir).Replace(".", "")))
            {
                entry.SetValue(null, "Google Chrome (test)");
                using (RegistryKey command = entry.CreateSubKey(@"shell\open\command"))
                    command.SetValue(null, "\"" + chromeOpen + "\"");
            }
            string chrome = Path.Combine(_dir, "chrome");
            // A copy of sleep runs under the process name "chrome", so OpenUrl finds a running
            // Chrome.
            File.Copy("/bin/sleep", chrome);
            Process.Start("chmod", "+x '" + chrome + "'").WaitForExit();
            // The argument 60 keeps the fake Chrome alive well past the roughly 10-second wait for
            // the file.
            using (Process running = Process.Start(chrome, "60"))
            {
                try
                {
                    Assert.True(BrowserLauncher.OpenUrl(Url));
                    Assert.Equal(Url, WaitForFile(received));
                }
                finally
                {
                    // Killing the process in finally stops the copy of sleep from outliving the
                    // test when an assertion fails.
                    running.Kill();
                }
            }
        }
    }
}
