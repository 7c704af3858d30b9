// The library's one short example: it plays a wizard's part on the stand-in Burn engine from
// stubs/WixToolset.Mba.Core, with the bundle's variables given as Name=Value arguments.
using System;
using System.Linq;
using BaCommon.Browser;
using BaCommon.Config;
using BaCommon.Filesystem;
using BaCommon.Telemetry;
using BaCommon.Util;
using WixToolset.Mba.Core;

namespace BaCommon.Example
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            // The first argument picks the action; with no arguments it becomes "", which fails
            // the check below and prints the usage line.
            string action = args.Length > 0 ? args[0] : "";
            if (action != "install" && action != "uninstall")
            {
                Console.Error.WriteLine("usage: Example.exe install|uninstall [Name=Value ...]");
                // Exit code 2 marks bad usage, and Environment.Exit ends the process here, so
                // nothing below runs with an unknown action.
                Environment.Exit(2);
            }

            var engine = new Engine(args.Skip(1).ToArray());
            // The telemetry reads its settings from this same engine, so the variables given on
            // the command line decide where events go.
            ITelemetry telemetry = new HttpTelemetry(engine);
            Console.WriteLine("device id: " + Fingerprint.DeviceId);
            Console.WriteLine("event url: " + BaConfig.EventUrl(engine));

            string url;
            if (action == "install")
            {
                // The install path sends Start and Finish back to back, with no install step
                // between them.
                Send(telemetry, WizardEventNames.Start);
                Send(telemetry, WizardEventNames.Finish);
                url = BaConfig.ThankYouUrl(engine);
                Console.WriteLine("thank-you url: " + url);
            }
            else
            {
                // StartUninstall is sent before the purge and Uninstall after it, so the two
                // events bracket the folder removal.
                Send(telemetry, WizardEventNames.StartUninstall);
                string folder = BaConfig.InstallFolder(engine);
                Console.WriteLine("install folder: " + folder);
                // With no InstallFolder variable the folder is "", which the tests count as
                // purged, so this prints True.
                Console.WriteLine("purged: " + PurgeDirectory.Purge(folder));
                Send(telemetry, WizardEventNames.Uninstall);
                url = BaConfig.UninstallUrl(engine);
                Console.WriteLine("uninstall url: " + url);
            }
            // Both branches assign url. A missing URL variable gives "", which OpenUrl rejects, so
            // the line then prints False.
            Console.WriteLine("browser opened: " + BrowserLauncher.OpenUrl(url));

            // Sends still pending after a timed-out flush would keep Mono from exiting, so the
            // example ends with Environment.Exit.
            telemetry.FlushAsync(TimeSpan.FromSeconds(5)).Wait();
            Console.WriteLine("telemetry flushed");
            Environment.Exit(0);
        }

        /// <summary>
        /// Each event name is printed once it has been handed to the telemetry. The tests await the
        /// HTTP request only after Send, so it does not wait for the answer.
        /// </summary>
        private static void Send(ITelemetry telemetry, string eventName)
        {
            telemetry.Send(eventName);
            Console.WriteLine("sent: " + eventName);
        }
    }
}
