// Stand-in for Microsoft.Office.Core (office.dll, part of Microsoft Office): the one enum that 012 calls,
// and the errors that the Word and Excel stand-ins raise in place of Office's COM errors.
using System.Reflection;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Core
{
    public enum MsoAutomationSecurity
    {
        msoAutomationSecurityLow = 1,
        msoAutomationSecurityByUI = 2,
        msoAutomationSecurityForceDisable = 3
    }

    internal static class StandIn
    {
        /// <summary>RPC_E_DISCONNECTED: the application has quit.</summary>
        internal const int Disconnected = unchecked((int)0x80010108);

        internal static bool IsMissing(object value)
        {
            return value == null || value == Missing.Value;
        }

        internal static COMException Error(string message, int code = unchecked((int)0x800A03EC))
        {
            return new COMException(message, code);
        }
    }
}
