using System;
using WixToolset.Mba.Core;

namespace BaCommon.Config
{
    /// <summary>
    /// Reads BA-var values from the running Burn engine via
    /// Engine.GetVariableString. Missing variables resolve to an empty string.
    /// </summary>
    public static class BaConfig
    {
        // Variable names — must match the bundle's Variable Name= declarations.
        public const string EventUrlVar              = "EventUrl";
        public const string AppcastNameVar           = "AppcastName";
        public const string ThankYouUrlVar           = "ThankYouUrl";
        public const string UninstallUrlVar          = "UninstallUrl";
        public const string ApplicationFolderNameVar = "ApplicationFolderName";
        /// <summary>
        /// WixBundleVersion is a Burn built-in variable, not one the bundle declares.
        /// </summary>
        public const string ProductVersionVar        = "WixBundleVersion";
        // The active install folder for the wizard's lifetime.
        public const string InstallFolderVar         = "InstallFolder";

        public static string EventUrl(IEngine engine)              => GetString(engine, EventUrlVar);
        public static string AppcastName(IEngine engine)           => GetString(engine, AppcastNameVar);
        public static string ThankYouUrl(IEngine engine)           => GetString(engine, ThankYouUrlVar);
        public static string UninstallUrl(IEngine engine)          => GetString(engine, UninstallUrlVar);
        public static string ApplicationFolderName(IEngine engine) => GetString(engine, ApplicationFolderNameVar);
        public static string ProductVersion(IEngine engine)        => GetString(engine, ProductVersionVar);
        public static string InstallFolder(IEngine engine)         => GetString(engine, InstallFolderVar);

        // -- Internal helpers --

        private static string GetString(IEngine engine, string name)
        {
            try
            {
                // Checking existence first avoids relying on how GetVariableString treats unknown
                // names.
                if (engine == null || !engine.ContainsVariable(name))
                    return string.Empty;
                // Every failure path gives an empty string, never null, so callers only need
                // IsNullOrEmpty.
                return engine.GetVariableString(name) ?? string.Empty;
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Reads a numeric variable. For 0/1 boolean flags the caller
        /// checks <c>== 1</c>. Returns 0 when the variable is missing or non-numeric.
        /// </summary>
        private static long GetNumeric(IEngine engine, string name)
        {
            try
            {
                if (engine == null || !engine.ContainsVariable(name))
                    return 0;
                // If the value is stored as a non-numeric string, the engine call may throw; the
                // catch then yields 0.
                return engine.GetVariableNumeric(name);
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// Reads a boolean variable. Treats "1" or "true" (any case) in string form,
        /// or a non-zero numeric value, as true, so callers can set
        /// /variable SetupUI=true OR /variable SetupUI=1 and both work.
        /// </summary>
        private static bool GetBool(IEngine engine, string name)
        {
            string s = GetString(engine, name);
            if (!string.IsNullOrEmpty(s))
            {
                // The string forms are checked first, so "true" works even though it is not
                // numeric.
                if (s == "1" || s.Equals("true", StringComparison.OrdinalIgnoreCase)) return true;
                if (s == "0" || s.Equals("false", StringComparison.OrdinalIgnoreCase)) return false;
            }
            // This covers other strings and numeric-typed values. For example, "2" or 5 mean true,
            // while "yes" likely gives 0, which means false.
            return GetNumeric(engine, name) != 0;
        }
    }
}
