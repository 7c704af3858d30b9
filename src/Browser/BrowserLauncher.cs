using System;
using System.Diagnostics;
using System.Linq;
using Microsoft.Win32;

namespace BaCommon.Browser
{
    /// <summary>
    /// Opens a URL in the user's browser, preferring a browser that is currently
    /// running (so the user doesn't get an extra window) and otherwise using the
    /// user's default HTTP handler's launch command.
    /// Final fallback is shell-open with UseShellExecute.
    /// </summary>
    public static class BrowserLauncher
    {
        public static bool OpenUrl(string url)
        {
            // "." is rejected as well as empty input, treating it as an unset URL value.
            if (string.IsNullOrEmpty(url) || url == ".")
                return false;

            try
            {
                // Only a running browser is preferred: with Chrome or Edge installed but closed,
                // control falls through to the default handler.
                bool chromeRunning = Process.GetProcessesByName("chrome").Any();
                bool edgeRunning   = Process.GetProcessesByName("msedge").Any();

                string chromePath = GetInstalledBrowserPath("Google Chrome");
                string edgePath   = GetInstalledBrowserPath("Microsoft Edge");

                // Chrome is checked before Edge, so when both are running Chrome always gets the
                // URL.
                if (chromeRunning && !string.IsNullOrEmpty(chromePath))
                {
                    // The URL is passed as the raw argument string; a URL containing spaces or
                    // quotes would be split by the target process.
                    Process.Start(chromePath, url);
                    return true;
                }

                if (edgeRunning && !string.IsNullOrEmpty(edgePath))
                {
                    Process.Start(edgePath, url);
                    return true;
                }

                string path = GetDefaultBrowserPath();
                if (!string.IsNullOrEmpty(path))
                {
                    Process.Start(path, url);
                    return true;
                }

                // Shell-execute fallback — Windows resolves HTTP/HTTPS to whatever the
                // user has registered.
                Process.Start(new ProcessStartInfo { FileName = url, UseShellExecute = true });
                return true;
            }
            catch
            {
                // Browser-open is a best-effort UX flourish — never let it fail the install.
                return false;
            }
        }

        /// <summary>
        /// Walks HKLM\SOFTWARE\Clients\StartMenuInternet\&lt;browser&gt; looking for a
        /// key whose default value mentions the requested browser name, then returns
        /// its registered shell\open\command path (with quotes stripped).
        /// </summary>
        private static string GetInstalledBrowserPath(string browserName)
        {
            try
            {
                using (RegistryKey clients = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Clients\StartMenuInternet"))
                {
                    if (clients == null) return null;

                    foreach (string sub in clients.GetSubKeyNames())
                    {
                        using (RegistryKey key = clients.OpenSubKey(sub))
                        {
                            if (key == null) continue;
                            string name = key.GetValue(null)?.ToString();
                            // This is an ordinal, case-sensitive substring match on the key's
                            // display name; the first matching subkey wins.
                            if (name == null || !name.Contains(browserName)) continue;

                            using (RegistryKey cmd = key.OpenSubKey(@"shell\open\command"))
                            {
                                // Trim removes only leading and trailing quotes. A command like
                                // "\"C:\\x.exe\" --arg" would keep the trailing argument with an
                                // embedded quote.
                                return cmd?.GetValue(null)?.ToString()?.Trim('\"');
                            }
                        }
                    }
                }
            }
            catch
            {
                // Registry read failure — caller falls through to the next lookup.
            }
            return null;
        }

        /// <summary>
        /// Resolves the user's default HTTP handler, then reads HKCR\&lt;ProgId&gt;\shell\open\command
        /// for the launch command and trims it down to just the executable path (everything
        /// up to the first ".exe" substring).
        /// </summary>
        private static string GetDefaultBrowserPath()
        {
            try
            {
                // Only the http association is read; https may be bound to a different handler.
                const string userChoiceKey = @"Software\Microsoft\Windows\Shell\Associations\UrlAssociations\http\UserChoice";
                using (RegistryKey userChoice = Registry.CurrentUser.OpenSubKey(userChoiceKey))
                {
                    if (userChoice == null) return null;

                    object progIdObj = userChoice.GetValue("ProgId");
                    if (progIdObj == null) return null;
                    string progId = progIdObj.ToString();
                    if (string.IsNullOrEmpty(progId)) return null;

                    using (RegistryKey commandKey = Registry.ClassesRoot.OpenSubKey(progId + @"\shell\open\command"))
                    {
                        if (commandKey == null) return null;
                        object cmdObj = commandKey.GetValue(null);
                        if (cmdObj == null) return null;
                        string cmd = cmdObj.ToString();
                        if (string.IsNullOrEmpty(cmd)) return null;

                        int idx = cmd.IndexOf(".exe", StringComparison.OrdinalIgnoreCase);
                        if (idx == -1) return null;

                        // The cut keeps the text up to and including ".exe". For example,
                        // "\"C:\\B\\b.exe\" -- \"%1\"" becomes "\"C:\\B\\b.exe\"", which becomes
                        // C:\B\b.exe after the trim.
                        return cmd.Substring(0, idx + 4).Trim('\"');
                    }
                }
            }
            catch
            {
                // Registry read failure — UseShellExecute fallback handles the call.
            }
            return null;
        }
    }
}
