/*
 * Implements IWin32ApiAccessor over kernel32: a caller opens a sensor device with
 * CreateHandleFile, reads either one int or a RasValue with a control code and no input buffer,
 * and closes the handle with CloseHandleFile. Failed reads and closes surface as exceptions rather
 * than return codes, and ThrowIoControlError decides the exception type from the Win32 error.
 */
using System;
using System.Runtime.InteropServices;

namespace TALBEZO.AS.Provider.WS {
    /// <summary>
    /// Issues the sensor IOCTLs to the drivers (\\.\ESMTHERM, \\.\VOLTFAN, \\.\ESMWATER) through kernel32.
    /// </summary>
    public class Win32ApiAccessor : IWin32ApiAccessor {

        /// <summary>
        /// The only instance; the constructor is protected, and GetInstace hands this object out
        /// typed as the interface.
        /// </summary>
        private static Win32ApiAccessor win32ApiAccessor = new Win32ApiAccessor();

        /// <summary>
        /// CreateFile returns this value (-1) when the open fails, so callers compare the result of
        /// CreateHandleFile with it.
        /// </summary>
        public static readonly IntPtr INVALID_HANDLE_VALUE = new IntPtr(-1);

        private const uint GENERIC_READ = 0x80000000;
        private const uint FILE_SHARE_READ = 0x00000001;
        private const uint FILE_SHARE_WRITE = 0x00000002;
        private const uint OPEN_EXISTING = 3;
        private const int ERROR_NOT_SUPPORTED = 50;

        [DllImport("kernel32.dll", CharSet = CharSet.Ansi, SetLastError = true)]
        private static extern IntPtr CreateFile(string fileName, uint desiredAccess, uint shareMode, IntPtr securityAttributes,
            uint creationDisposition, uint flagsAndAttributes, IntPtr templateFile);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool DeviceIoControl(IntPtr device, uint ioControlCode, IntPtr inBuffer, uint inBufferSize,
            out RasValue outBuffer, uint outBufferSize, out uint bytesReturned, IntPtr overlapped);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool DeviceIoControl(IntPtr device, uint ioControlCode, IntPtr inBuffer, uint inBufferSize,
            out int outBuffer, uint outBufferSize, out uint bytesReturned, IntPtr overlapped);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool CloseHandle(IntPtr handle);

        [DllImport("kernel32.dll", CharSet = CharSet.Ansi, SetLastError = true)]
        private static extern bool SetDllDirectory(string pathName);

        protected Win32ApiAccessor() {
        }

        public static IWin32ApiAccessor GetInstace() {
            return win32ApiAccessor;
        }

        /// <summary>
        /// Removes the current directory from the DLL search path.
        /// </summary>
        public void InitDLLDirectory() {
            SetDllDirectory("");
        }

        /// <summary>
        /// Opens the device; INVALID_HANDLE_VALUE when it cannot be opened.
        /// </summary>
        public IntPtr CreateHandleFile(string devicePath) {
            // Opens for reading only and shares both read and write, so other openers of the
            // device are not blocked; OPEN_EXISTING means the device must already exist.
            return CreateFile(devicePath, GENERIC_READ, FILE_SHARE_READ | FILE_SHARE_WRITE, IntPtr.Zero, OPEN_EXISTING, 0, IntPtr.Zero);
        }

        public void CloseHandleFile(IntPtr handleFile) {
            // A failed close throws, with the handle's value appended to the message.
            if (!CloseHandle(handleFile)) {
                throw new FileHandleColseException(Message.MESSAGE_FILE_HANDLE_COLSE_EXCEPTION + handleFile);
            }
        }

        public int GetCurrentReading(IntPtr handleFile, uint ioControlCode, int sensorID) {
            int value;
            uint bytesReturned;
            // No input buffer is sent; the driver writes one int, 4 bytes, into value.
            if (!DeviceIoControl(handleFile, ioControlCode, IntPtr.Zero, 0, out value, sizeof(int), out bytesReturned, IntPtr.Zero)) {
                ThrowIoControlError(ioControlCode, sensorID);
            }
            return value;
        }

        public RasValue GetRasValues(IntPtr handleFile, uint ioControlCode, int sensorID) {
            RasValue value;
            uint bytesReturned;
            // The output size is that of RasValue, 12 bytes for its three ints.
            if (!DeviceIoControl(handleFile, ioControlCode, IntPtr.Zero, 0, out value, (uint)Marshal.SizeOf(typeof(RasValue)), out bytesReturned, IntPtr.Zero)) {
                ThrowIoControlError(ioControlCode, sensorID);
            }
            return value;
        }

        /// <summary>
        /// The driver answers ERROR_NOT_SUPPORTED for a sensor that is not fitted.
        /// </summary>
        private static void ThrowIoControlError(uint ioControlCode, int sensorID) {
            // Read straight after the failed call; this works because DeviceIoControl is declared
            // with SetLastError = true.
            int error = Marshal.GetLastWin32Error();
            string message = "[IoControlCode]:0x" + ioControlCode.ToString("X") + " [SensorID]:" + sensorID + " [Error]:" + error;
            // For code 0x1A, sensor 3 and error 50, the message is "[IoControlCode]:0x1A
            // [SensorID]:3 [Error]:50" and SensorIsNotImplementedException is thrown; any other
            // error gives IoControlException.
            if (error == ERROR_NOT_SUPPORTED) {
                throw new SensorIsNotImplementedException(message);
            }
            throw new IoControlException(message);
        }
    }
}
