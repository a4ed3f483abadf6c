using System;

namespace TALBEZO.AS.Provider.WS {
    /// <summary>
    /// Access to the sensor drivers (implemented by Win32ApiAccessor).
    /// </summary>
    public interface IWin32ApiAccessor {
        void InitDLLDirectory();
        IntPtr CreateHandleFile(string devicePath);
        void CloseHandleFile(IntPtr handleFile);
        int GetCurrentReading(IntPtr handleFile, uint ioControlCode, int sensorID);
        RasValue GetRasValues(IntPtr handleFile, uint ioControlCode, int sensorID);
    }
}
