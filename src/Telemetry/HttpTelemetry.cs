using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Threading.Tasks;
using BaCommon.Config;
using WixToolset.Mba.Core;

namespace BaCommon.Telemetry
{
    /// <summary>
    /// Sends analytics events via HTTP GET in a fire-and-forget pattern. Each
    /// call spins up its own task (so the install UI doesn't block) and
    /// registers it for shutdown drain via FlushAsync.
    /// </summary>
    public sealed class HttpTelemetry : ITelemetry
    {
        private readonly IEngine _engine;
        private readonly object _gate = new object();
        private readonly List<Task> _pending = new List<Task>();

        public HttpTelemetry(IEngine engine)
        {
            _engine = engine ?? throw new ArgumentNullException(nameof(engine));
        }

        public void Send(string eventName)
        {
            if (string.IsNullOrEmpty(eventName)) return;

            // The task is stored before anything else observes it, so FlushAsync can only wait on
            // sends that have already been registered.
            Task t = Task.Run(() => SendCore(eventName));
            lock (_gate) { _pending.Add(t); }
        }

        public async Task FlushAsync(TimeSpan timeout)
        {
            Task[] snapshot;
            // This copies under the lock so Send can keep adding while this method waits; sends
            // started after the snapshot are not awaited.
            lock (_gate) { snapshot = _pending.ToArray(); }
            if (snapshot.Length == 0) return;

            Task all = Task.WhenAll(snapshot);
            // On timeout the pending sends keep running; only this wait stops.
            Task winner = await Task.WhenAny(all, Task.Delay(timeout)).ConfigureAwait(false);
            // Exceptions never reach WhenAll in practice, because SendCore catches everything
            // itself.
            if (winner != all)
                LogVerbose($"Telemetry flush timed out after {timeout.TotalSeconds:F1}s with {snapshot.Length} pending");
        }

        private void SendCore(string eventName)
        {
            try
            {
                // Force TLS 1.2; older .NET 4.x defaults can fail against modern servers.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                // An empty or missing EventUrl variable means telemetry is off, and nothing is
                // sent.
                string eventUrl = BaConfig.EventUrl(_engine);
                if (string.IsNullOrEmpty(eventUrl)) return;

                var baseUri = new Uri(eventUrl);
                // Event names are escaped so that a caller passing spaces still
                // produces a valid relative URI.
                var eventUri = new Uri(baseUri, Uri.EscapeUriString(eventName));
                string userAgent = BuildUserAgent();

                try
                {
                    SendGet(eventUri, userAgent);
                }
                catch (Exception eventEx)
                {
                    // Event call failed — best-effort error report so the web server
                    // still sees something.
                    SendErrorReport(baseUri, eventName, eventEx, userAgent);
                }
            }
            catch (Exception ex)
            {
                LogVerbose($"SendCore failed for '{eventName}': {ex.Message}");
            }
        }

        private static void SendGet(Uri url, string userAgent)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "GET";
            request.UserAgent = userAgent;
            // This is five seconds per request, so one failed event plus its error report can take
            // about ten seconds of pool-thread time.
            request.Timeout = 5000;
            // Disposing the response releases the connection. A non-2xx status throws WebException
            // here, which leads to the error report.
            using (request.GetResponse()) { }
        }

        /// <summary>
        /// Best-effort error report to "{baseUri}/{EventName}_error?msg=...&type=...&status=...".
        /// Failures are swallowed — we're already inside the event-failure catch.
        /// </summary>
        private void SendErrorReport(Uri baseUri, string eventName, Exception ex, string userAgent)
        {
            try
            {
                // The message and type are data-escaped so they stay inside the query string.
                string msg = ex.Message ?? "Unknown error";
                string type = ex.GetType().Name;
                string statusCode = string.Empty;

                // The status is only known when the server answered; for DNS or timeout failures
                // it stays empty.
                if (ex is WebException webEx && webEx.Response is HttpWebResponse httpResponse)
                    statusCode = ((int)httpResponse.StatusCode)
                        .ToString(CultureInfo.InvariantCulture);
                // The failed event's response holds a pooled connection until it is disposed.
                (ex as WebException)?.Response?.Dispose();

                string errorEvent = eventName + "_error" +
                                    "?msg="    + Uri.EscapeDataString(msg) +
                                    "&type="   + Uri.EscapeDataString(type) +
                                    "&status=" + statusCode;
                SendGet(new Uri(baseUri, errorEvent), userAgent);
            }
            catch (Exception reportEx)
            {
                // Already failed once; one more failure isn't worth anything, but a response that
                // came with it still holds its connection.
                (reportEx as WebException)?.Response?.Dispose();
            }
        }

        private string BuildUserAgent()
        {
            // Format: "{AppcastName}/{ProductVersion}/{DeviceId}".
            string appName = BaConfig.AppcastName(_engine);
            string appVersion = BaConfig.ProductVersion(_engine);
            // "1.0.0" stands in when WixBundleVersion is unavailable, so the version slot is never
            // blank.
            if (string.IsNullOrEmpty(appVersion)) appVersion = "1.0.0";

            string deviceID = Fingerprint.DeviceId;

            // For example, "App/2.1.0/3fa9..."; appName and deviceID may be empty, which gives
            // "/2.1.0/".
            return appName + "/" + appVersion + "/" + deviceID;
        }

        private void LogVerbose(string message)
        {
            // Best-effort. An HttpTelemetry that can't log shouldn't kill the install.
            try
            {
                _engine?.Log(LogLevel.Verbose,
                             "[BaCommon.HttpTelemetry] " + message);
            }
            catch
            {
            }
        }
    }
}
