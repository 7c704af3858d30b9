namespace BaCommon.Util
{
    /// <summary>
    /// Wizard telemetry event names. The literal strings are part of the analytics contract:
    /// they are appended to the event URL as "{host}/start", "{host}/finish", etc., so changing
    /// the *value* of any const here is a wire-protocol change.
    /// </summary>
    public static class WizardEventNames
    {
        /// <summary>
        /// Values are appended to the event URL unescaped apart from EscapeUriString, so they
        /// should stay in URL-safe lowercase tokens. "_error" is reserved as a suffix for failure
        /// reports.
        /// </summary>
        public const string Start          = "start";
        public const string Finish         = "finish";
        public const string StartUninstall = "start_uninstall";
        public const string Uninstall      = "uninstall";
    }
}
