/*
 * Wraps native SMBIOS queries made through SafeNativeMethods with I/O control codes built by
 * CTL_CODE. GetSmbiosCount marshals an SMBIOS_GET_NUMBER carrying the requested type into one
 * unmanaged buffer, passes it as both input and output, and reads Number back. GetSmbiosData does
 * the same with a buffer that an ISmbiosStructure supplies for one index, hands the filled buffer
 * back, then frees it. GetSmbiosVersion asks for the version directly. Failures, including a
 * missing esmsswmi.dll, are logged and reported as 0 or false.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using TALBEZO.AS.Common;
using TALBEZO.AS.Common.TalbezoUtil;
using TALBEZO.AS.Common.TraceLog;

namespace TALBEZO.AS.Service.LanneFenService.Fallback
{
    /// <summary>
    /// Base class for SMBIOS
    /// </summary>
    public class SmbiosBase
    {
        /// <summary>
        /// Data
        /// </summary>
        internal struct SMBIOS_GET_NUMBER
        {
            /// <summary>
            /// Backing field for Type
            /// </summary>
            private byte type;
            /// <summary>
            /// Backing field for Number
            /// </summary>
            private ushort number;

            /// <summary>
            /// Type of SMBIOS
            /// </summary>
            public byte Type
            {
                get { return type; }
                set { type = value; }
            }

            /// <summary>
            /// Number
            /// </summary>
            public ushort Number
            {
                get { return number; }
                set { number = value; }
            }
        }

        /// <summary>
        /// Function control code
        /// </summary>
        /// <param name="DeviceType">Device Type</param>
        /// <param name="Function">Function</param>
        /// <param name="Method">Method</param>
        /// <param name="Access">Access control Type</param>
        /// <returns>Function control code</returns>
        private static UInt32 CTL_CODE(UInt32 DeviceType, UInt32 Function, UInt32 Method, UInt32 Access)
        {   /* SDK\include\Ddk\Winioctl.h */
            // Packs the code as the Windows CTL_CODE macro does: device type in bits 16 and up,
            // access in bits 14 to 15, function in bits 2 to 13, method in bits 0 to 1. For
            // example, DeviceType 1, Function 2, Method 0 and Access 0 give 0x10000 | 0x8 =
            // 0x10008. Inputs are not masked, so an oversized value spills into the neighbouring
            // field.
            return ((DeviceType << 16) | (Access << 14) | (Function << 2) | (Method));
        }

        /// <summary>
        /// Identifier
        /// </summary>
        private const uint FILE_DEVICE_CALTETIX_SYSSMBIOS = 0x00008103;
        /// <summary>
        /// method type
        /// </summary>
        private const uint METHOD_BUFFERED = 0;
        /// <summary>
        /// Type of access rights
        /// </summary>
        private const uint FILE_ANY_ACCESS = 0;
        /// <summary>
        /// Reserved value
        /// </summary>
        private uint IOCTL_GET_STRUCTURE_TYPE_AND_OFFSET = CTL_CODE(FILE_DEVICE_CALTETIX_SYSSMBIOS, 0x0F50, METHOD_BUFFERED, FILE_ANY_ACCESS);
        /// <summary>
        /// Reserved value
        /// </summary>
        private uint IOCTL_GET_STRUCTURE_NUMBER = CTL_CODE(FILE_DEVICE_CALTETIX_SYSSMBIOS, 0x0F52, METHOD_BUFFERED, FILE_ANY_ACCESS);

        /// <summary>
        /// Trace log registy
        /// </summary>
        private const string TRAGE_LOG_REGISTRY_PATH = "FallbackMonitor";

        /// <summary>
        /// It acquires the data.
        /// </summary>
        /// <param name="instance">Interface ot the structure</param>
        /// <param name="index">Data array subscript</param>
        /// <returns>Execution Result</returns>
        protected bool GetSmbiosData(ISmbiosStructure instance, int index)
        {
            bool ret = false;

            uint uStatus = 0;
            // The structure object supplies the buffer for this index; from here this method
            // releases it. A zero pointer skips the native call and returns false.
            IntPtr mem = instance.GetStructurePtr(index);

            try
            {
                // One buffer serves as both input and output, with instance.Size as both lengths,
                // so the result overwrites the request in place.
                if(IntPtr.Zero != mem && SafeNativeMethods.TALBEZOGetSmbiosByMs(System.IntPtr.Zero, IOCTL_GET_STRUCTURE_TYPE_AND_OFFSET, mem, instance.Size, mem, instance.Size, ref uStatus, IntPtr.Zero))
                {
                    // The filled buffer goes back to the structure before it is freed below, so
                    // anything needing its bytes must read them during this call.
                    instance.SetStructurePtr(mem, index);
                    ret = true;
                    Logs.LogInstance.OutputLog(TraceLog.Trace, "I succeed in the merit of the data of the SMBIOS structure. status=[{0}]", uStatus);
                }
                else
                {
                    Logs.LogInstance.OutputLog(TraceLog.Error, "I fail in the merit of the SMBIOS data. I failed in execution of the function. status=[{0}]", uStatus);
                }
            }
            catch (DllNotFoundException ex)
            {
                Logs.LogInstance.OutputLog(TraceLog.Error, "esmsswmi.dll doesn't exist.[{0}]", ex.Message );
                ret = false;
            }

            // Freed whether or not the native query succeeded.
            if (IntPtr.Zero != mem)
            {
                Marshal.FreeHGlobal(mem);
                mem = IntPtr.Zero;
            }

            return ret;
        }

        /// <summary>
        /// Gets the number of the SMBIOS class structure.
        /// </summary>
        /// <param name="bSmbiosType">SMBIOS Type</param>
        /// <returns>Number of structure</returns>
        protected UInt16 GetSmbiosCount(byte bSmbiosType)
        {
            // Stays 0 when the query fails or the DLL is missing, so callers cannot tell an error
            // apart from a type with no entries.
            UInt16 status = 0;
            UInt32 uStatus = 0;
            SMBIOS_GET_NUMBER modInfo = new SMBIOS_GET_NUMBER();

            modInfo.Type = bSmbiosType;
            // With default sequential packing the ushort sits at offset 2 after the byte, so the
            // buffer is 4 bytes.
            int byteCount = Marshal.SizeOf(typeof(SMBIOS_GET_NUMBER));

            IntPtr mem = Marshal.AllocHGlobal(byteCount);
            
            // fDeleteOld is false because the freshly allocated buffer holds nothing to release.
            Marshal.StructureToPtr(modInfo, mem, false);

            try
            {
                // The type written into the buffer is the request; the count is read from the same
                // memory only when the call reports success.
                if (SafeNativeMethods.TALBEZOGetSmbiosByMs(System.IntPtr.Zero, IOCTL_GET_STRUCTURE_NUMBER, mem, byteCount, mem, byteCount, ref uStatus, IntPtr.Zero))
                {
                    modInfo = (SMBIOS_GET_NUMBER)Marshal.PtrToStructure(mem, typeof(SMBIOS_GET_NUMBER));
                    status = modInfo.Number;
                    Logs.LogInstance.OutputLog(TraceLog.Information, "I succeed in the merit of the number of the SMBIOS Type{0} Data. Ret=[{1}] Status=[{2}]", bSmbiosType, status, uStatus);
                }
                else
                {
                    Logs.LogInstance.OutputLog(TraceLog.Error, "I fail in the merit of the SMIBIOS Type{0} Count. Status=[{1}]", bSmbiosType, uStatus);
                }
            }
            catch (DllNotFoundException ex)
            {
                Logs.LogInstance.OutputLog(TraceLog.Error, "esmsswmi.dll doesn't exist.[{0}]", ex.Message);
                status = 0;
            }

            // Released on both success and failure, after Number has been copied out.
            Marshal.FreeHGlobal(mem);
            mem = IntPtr.Zero;

            return status;
        }

        /// <summary>
        /// It gets the version of the SMBIOS.
        /// </summary>
        /// <returns>Version Information</returns>
        public UInt32 GetSmbiosVersion()
        {
            // 0 doubles as the failure value, and CheckSmbiosVersion treats it as below its
            // minimum of 0x203.
            UInt32 ret = 0;
            
            try
            {
                // The native call fills ret by reference; on a false return any value it wrote is
                // replaced with 0.
                if (!SafeNativeMethods.TALBEZOGetSmbiosVerbyMs(ref ret))
                {
                    Logs.LogInstance.OutputLog(TraceLog.Error, "I fail in Version information acquisition. I failed in execution of the function.");
                    ret = 0;
                }
                else
                {
                    Logs.LogInstance.OutputLog(TraceLog.Trace, "The version of acquired SMBIOS Version is [{0}].", ret);
                }
            }
            catch (DllNotFoundException ex)
            {
                Logs.LogInstance.OutputLog(TraceLog.Error, "esmsswmi.dll doesn't exist.[{0}]", ex.Message);
                ret = 0;
            }
            return ret;
        }
    }
}
