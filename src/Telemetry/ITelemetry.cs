using System;
using System.Threading.Tasks;

namespace BaCommon.Telemetry
{
    /// <summary>
    /// Telemetry surface used by BA wizards to send lifecycle events to the analytics
    /// endpoint. Implementations are fire-and-forget per event; FlushAsync drains
    /// pending sends for a bounded duration.
    /// </summary>
    public interface ITelemetry
    {
        /// <summary>
        /// Sends a telemetry event (e.g. "start", "finish", "start_uninstall",
        /// "uninstall") asynchronously. Failures are best-effort and never surface
        /// to the wizard.
        /// </summary>
        void Send(string eventName);

        /// <summary>
        /// Awaits completion of any in-flight sends, or returns when the timeout
        /// expires — whichever comes first.
        /// </summary>
        Task FlushAsync(TimeSpan timeout);
    }
}
