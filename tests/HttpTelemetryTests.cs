/*
 * Runs HttpTelemetry against a local HttpListener on a free loopback port. The tests capture
 * standard error, where Engine.Log writes. They check four things: each event goes as a GET to
 * EventUrl plus its name; a failed event is reported by a second request; no request is made
 * without EventUrl; and a flush that times out is logged.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using BaCommon.Telemetry;
using BaCommon.Util;
using WixToolset.Mba.Core;
using Xunit;

namespace BaCommon.Tests
{
    // The engine's log goes to standard error, which these tests capture; one class keeps them serial.
    public class HttpTelemetryTests : IDisposable
    {
        private readonly HttpListener _server = new HttpListener();
        private readonly string _url;
        private readonly TextWriter _stderr = Console.Error;
        private readonly StringWriter _log = new StringWriter();

        public HttpTelemetryTests()
        {
            // Port 0 lets the system choose a free port. Stopping the listener at once releases
            // that port for the HttpListener.
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            _url = "http://127.0.0.1:" + ((IPEndPoint)free.LocalEndpoint).Port + "/ev/";
            free.Stop();
            _server.Prefixes.Add(_url);
            _server.Start();
            // Until Dispose restores the old writer, the engine's log lines land in _log.
            Console.SetError(_log);
        }

        public void Dispose()
        {
            Console.SetError(_stderr);
            // Closing the listener ends any request it is still holding.
            _server.Close();
        }

        private async Task<HttpListenerContext> NextRequest()
        {
            Task<HttpListenerContext> next = _server.GetContextAsync();
            // When no request arrives within 20 seconds, WhenAny returns the delay and the
            // assertion fails instead of hanging.
            Assert.Same(next, await Task.WhenAny(next, Task.Delay(TimeSpan.FromSeconds(20))));
            return await next;
        }

        private static void Answer(HttpListenerContext context, int status)
        {
            context.Response.StatusCode = status;
            // Closing the response sends the status to the telemetry's pending request.
            context.Response.Close();
        }

        [Fact]
        public async Task SendGetsTheEventUrlAndReportsAFailedEvent()
        {
            ITelemetry telemetry = new HttpTelemetry(new Engine("EventUrl=" + _url, "AppcastName=App", "WixBundleVersion=2.1.0"));

            telemetry.Send(WizardEventNames.Start);
            HttpListenerContext first = await NextRequest();
            Assert.Equal("GET", first.Request.HttpMethod);
            // The path is EventUrl's "/ev/" followed by the event name.
            Assert.Equal("/ev/start", first.Request.RawUrl);
            // The user agent is AppcastName, WixBundleVersion and the 40-digit device id, joined
            // by slashes.
            Assert.Equal("App/2.1.0/" + Fingerprint.DeviceId, first.Request.UserAgent);
            Answer(first, 500);

            HttpListenerContext report = await NextRequest();
            Assert.StartsWith("/ev/start_error?msg=", report.Request.RawUrl);
            // Only the prefix and the end are checked; the msg text between them can vary.
            Assert.EndsWith("&type=WebException&status=500", report.Request.RawUrl);
            Answer(report, 200);

            await telemetry.FlushAsync(TimeSpan.FromSeconds(10));
            // An empty log shows the failure was reported over HTTP rather than logged, and that
            // the flush finished within its 10 seconds.
            Assert.Equal("", _log.ToString());
        }

        [Fact]
        public async Task WithoutEventUrlNothingIsSent()
        {
            ITelemetry telemetry = new HttpTelemetry(new Engine("AppcastName=App"));

            telemetry.Send(WizardEventNames.Finish);
            await telemetry.FlushAsync(TimeSpan.FromSeconds(10));

            Task<HttpListenerContext> next = _server.GetContextAsync();
            // Here the delay must win within 300 ms, which shows that no request came.
            Assert.NotSame(next, await Task.WhenAny(next, Task.Delay(300)));
            Assert.Equal("", _log.ToString());
        }

        [Fact]
        public async Task FlushGivesUpAfterItsTimeoutAndLogsIt()
        {
            ITelemetry telemetry = new HttpTelemetry(new Engine("EventUrl=" + _url));

            telemetry.Send(WizardEventNames.Uninstall);
            // The request is received but never answered, so the send stays pending.
            await NextRequest(); // held: no answer
            // The 200 ms flush expires while the send is still pending, so it logs a timeout.
            await telemetry.FlushAsync(TimeSpan.FromMilliseconds(200));
            Assert.Contains("Telemetry flush timed out", _log.ToString());

            // No send may stay pending when the test run ends (see shared/NOTES.md on Mono's exit).
            _server.Close();
            // With the listener closed, the held send can end, and this longer flush waits for it.
            await telemetry.FlushAsync(TimeSpan.FromSeconds(20));
        }
    }
}
