// Stand-in for the WiX engine's managed API (WixToolset.Mba.Core), which no registry here
// serves: only the members that BaCommon calls.
namespace WixToolset.Mba.Core
{
    /// <summary>
    /// The Burn engine as a bootstrapper application sees it.
    /// </summary>
    public interface IEngine
    {
        bool ContainsVariable(string name);

        string GetVariableString(string name);

        long GetVariableNumeric(string name);

        void Log(LogLevel level, string message);
    }
}
