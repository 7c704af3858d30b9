// Stand-in for the WiX engine's managed API (WixToolset.Mba.Core), which no registry here
// serves. It plays the Burn engine that hosts a wizard: it holds the bundle's variables and
// writes its log to standard error. It runs no bundle.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace WixToolset.Mba.Core
{
    public sealed class Engine : IEngine
    {
        private readonly Dictionary<string, string> _variables = new Dictionary<string, string>();

        /// <summary>
        /// Takes the bundle's variables as "Name=Value" strings, the way a bundle's command
        /// line gives them; a later one of the same name wins.
        /// </summary>
        public Engine(params string[] variables)
        {
            foreach (string variable in variables)
            {
                int eq = variable.IndexOf('=');
                if (eq < 1) throw new ArgumentException("Expected Name=Value: " + variable, nameof(variables));
                _variables[variable.Substring(0, eq)] = variable.Substring(eq + 1);
            }
        }

        public bool ContainsVariable(string name) => _variables.ContainsKey(name);

        // An unknown name throws KeyNotFoundException.
        public string GetVariableString(string name) => _variables[name];

        // A value that is no number throws FormatException.
        public long GetVariableNumeric(string name) =>
            long.Parse(_variables[name], NumberStyles.Integer, CultureInfo.InvariantCulture);

        public void Log(LogLevel level, string message) => Console.Error.WriteLine(level + ": " + message);
    }
}
