// Stand-in for the WiX engine's managed API (WixToolset.Mba.Core), which no registry here
// serves: only the value that BaCommon uses.
namespace WixToolset.Mba.Core
{
    /// <summary>
    /// How much detail a line written to the engine's log carries.
    /// </summary>
    public enum LogLevel
    {
        Verbose,
    }
}
