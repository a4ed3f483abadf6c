using System.Runtime.InteropServices;

namespace TALBEZO.AS.Provider.WS {
    /// <summary>
    /// Reading and limits of a voltage or fan sensor, as the driver returns them.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct RasValue {
        public int Current_Value;
        public int Limit_high;
        public int Limit_low;
    }
}
