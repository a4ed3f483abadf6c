using TALBEZO.AS.Common.TraceLog;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

namespace TALBEZO.AS.Service.LanneFenService.Fallback
{
    # region SmbiosType17
    /// <summary>
    /// SMBIOS Type 17
    /// </summary>
    public class SmbiosType17 : SmbiosBase, ISmbiosStructure
    {
        /// <summary>memory device.</summary>
        private const byte SMBIOS_MEMORY_DEVICE_TYPE = 17;
        
        /// <summary>List type17</summary>
        private List<SMBIOS_MEMORY_DEVICE> smbiostypelist;
        /// <summary>
        /// number of SMBIOS structures
        /// </summary>
        public int Count
        {
            // This counts the entries added through Add, not the number of devices the firmware
            // reports. GetSmbiosCount returns that number.
            get { return smbiostypelist.Count; }
        }
        /// <summary>
        /// SMBIOS size
        /// </summary>
        public int Size
        {
            // This is the marshalled size of the packed struct, with each inline 80- or 8-byte
            // array counted at its full length. It must match the layout the native helper writes,
            // or fields after the first mismatch are read from the wrong place.
            get { return Marshal.SizeOf(typeof(SMBIOS_MEMORY_DEVICE)); }
        }
        /// <summary>
        /// Class constructor
        /// </summary>
        public SmbiosType17()
        {
            smbiostypelist = new List<SMBIOS_MEMORY_DEVICE>();
        }
        /// <summary>
        /// the pointer of the SMBIOS structure.
        /// </summary>
        /// <param name="index">the index of SMBIOS structure</param>
        /// <returns>the pointer of the SMBIOS structure</returns>
        public IntPtr GetStructurePtr(int index)
        {
            // IntPtr.Zero tells the caller that the index was out of range and nothing was
            // allocated.
            IntPtr stp = IntPtr.Zero;
            if (smbiostypelist.Count > index)
            {
                // The caller owns this unmanaged block and must free it with Marshal.FreeHGlobal
                // once the native side has used it.
                stp = Marshal.AllocHGlobal(Size);
                // fDeleteOld is false because the block was just allocated and holds no earlier
                // marshalled arrays to release. Copying the placeholder in passes its Offset to
                // whoever reads the buffer.
                Marshal.StructureToPtr(smbiostypelist[index], stp, false);
                Logs.LogInstance.OutputLog(TraceLog.Trace, "An index is in the reach of the boundary.index=[{0}] pointer=[{1}]",
                                           index, stp.ToString());
            }
            else
            {
                Logs.LogInstance.OutputLog(TraceLog.Error, "An index is outside the reach of the boundary.index=[{0}] count=[{1}]",
                                           index, smbiostypelist.Count);

            }

            return stp;
        }
        /// <summary>
        /// Setting SMBIOS
        /// </summary>
        /// <param name="stp">the pointer of the SMBIOS structure</param>
        /// <param name="index">the index of SMBIOS structure</param>
        /// <returns>Success:true/false</returns>
        public bool SetStructurePtr(IntPtr stp, int index)
        {
            bool rt = false;
            SMBIOS_MEMORY_DEVICE SmbiosResult;

            // The entry must already exist through Add. SetStructurePtr replaces entries and never
            // appends.
            if (smbiostypelist.Count > index)
            {
                // This reads back a complete copy of the struct. The stored entry is replaced as a
                // whole, including the Type and Offset that Add set.
                SmbiosResult = (SMBIOS_MEMORY_DEVICE)Marshal.PtrToStructure(stp, typeof(SMBIOS_MEMORY_DEVICE));
                smbiostypelist[index] = SmbiosResult;
                rt = true;
                Logs.LogInstance.OutputLog(TraceLog.Debug,
                                                       "SMBIOS Type17 Data index[{0}]\r\n"   +
                                                       "    Type->[{1}]\r\n"                 +
                                                       "    Length->[{2}]\r\n"               +
                                                       "    MemoryErrorInformationHandle->[{3}]\r\n" +
                                                       "    DeviceSet->[{4}]\r\n"            +
                                                       "    DeviceLocator->[{5}]\r\n"        +
                                                       "    BankLocator->[{6}]\r\n"          +
                                                       "    offset->[{7}]\r\n",
                                                       index,
                                                       smbiostypelist[index].Type,
                                                       smbiostypelist[index].Length,
                                                       smbiostypelist[index].MemoryErrorInformationHandle,
                                                       smbiostypelist[index].DeviceSet,
                                                       Encoding.ASCII.GetString(smbiostypelist[index].DeviceLocator),
                                                       Encoding.ASCII.GetString(smbiostypelist[index].BankLocator),
                                                       smbiostypelist[index].Offset);
            }
            else
            {
                Logs.LogInstance.OutputLog(TraceLog.Error, "An index is outside the reach of the boundary.");
            }

            return rt;
        }

        /// <summary>
        /// Addition SMBIOS
        /// </summary>
        /// <param name="offset">Offset SMBIOS</param>
        public void Add(UInt16 offset)
        {
            // Every entry starts as a placeholder that holds only Type and Offset. Its locator
            // arrays stay null until SetStructurePtr fills the entry from native data.
            SMBIOS_MEMORY_DEVICE wk_mem_dev;
            wk_mem_dev = new SMBIOS_MEMORY_DEVICE();
            wk_mem_dev.Type = SmbiosType17.SMBIOS_MEMORY_DEVICE_TYPE;
            wk_mem_dev.Offset = offset;

            smbiostypelist.Add(wk_mem_dev);
        }

        /// <summary>
        /// I acquire Count of SMBIOS Type.
        /// </summary>
        /// <returns></returns>
        public UInt16 GetSmbiosCount()
        {
            return GetSmbiosCount(SmbiosType17.SMBIOS_MEMORY_DEVICE_TYPE);
        }

        /// <summary>
        /// Acquires the SMBIOS data.
        /// </summary>
        /// <param name="index">index</param>
        /// <returns></returns>
        public bool GetSmbiosData(int index)
        {
            bool rt = true;

            // This calls the base-class overload, which takes the structure object and the index.
            // The single-argument method here only adds logging around it.
            if (false == GetSmbiosData(this, index))
            {
                Logs.LogInstance.OutputLog(TraceLog.Error, 
                                           "I failed in the merit of the SMBIOS data.index=[{0}]", 
                                           index);
                rt = false;
            }
            else
            {
                Logs.LogInstance.OutputLog(TraceLog.Information, 
                                           "I successed in the merit of the SMBIOS data. index=[{0}]", 
                                           index);
            }
            return rt;
        }
        /// <summary>
        /// Get Memory Error Information Handle
        /// </summary>
        /// <param name="index">SMBIOS Type17 index</param>
        /// <returns>SMBIOS Type17 data Memory Error Information Handle</returns>
        public UInt16 GetMemoryErrorInformationHandle(int index)
        {
            // The index is not range-checked here. An index at or above Count makes the list
            // indexer throw.
            return smbiostypelist[index].MemoryErrorInformationHandle;
        }

        /// <summary>
        /// Get BankLocator
        /// </summary>
        /// <param name="index">Bank no.</param>
        /// <returns>BankLocator</returns>
        public string GetBankLocator(int index)
        {
            string bl = string.Empty;
            // Call this only after SetStructurePtr has filled the entry, because a placeholder's
            // null array makes GetString throw. Null padding becomes spaces and is trimmed. For
            // example, "BANK 0" followed by 74 null bytes gives "BANK 0", and an all-null array
            // gives an empty string.
            string reval = Encoding.ASCII.GetString(smbiostypelist[index].BankLocator)
                                     .Replace('\0', ' ').Trim();
            uint setnum = 0;

            // The label comes from the first source that applies: the bank locator text, then a
            // nonzero DeviceSet, then the one-based position in the list.
            if (0 < reval.Length)
            {
                Logs.LogInstance.OutputLog(TraceLog.Information, 
                                           "Get BankLocator index {0}.", 
                                           index);
                bl = reval;
            }
            else
            {
                Logs.LogInstance.OutputLog(TraceLog.Information, 
                                           "Get DeviceSet index {0}.", 
                                           index);
                // Widening a byte to uint cannot fail. A DeviceSet of 0xFF is not treated
                // specially, so it produces the label "255".
                setnum = Convert.ToUInt32(smbiostypelist[index].DeviceSet);
                
                if (0 < setnum)
                {
                    bl = setnum.ToString(System.Globalization.CultureInfo.CurrentCulture);
                }
                else
                {
                    Logs.LogInstance.OutputLog(TraceLog.Information, "Get DeviceSet value 0.");
                    // This makes the label one-based, so index 0 gives "1" and index 3 gives "4".
                    bl = (index + 1).ToString(System.Globalization.CultureInfo.CurrentCulture);
                }
            }
            return bl;
        }

        /// <summary>
        /// Check Memory Fallback
        /// </summary>
        /// <param name="index">SMBIOS index</param>
        /// <returns>
        /// false  : DIMM Node Normal.
        /// true   : DIMM Node Fallback.
        /// </returns>
        public bool IsFallback(int index)
        {
            bool rt = false;
            // 0xFFFF and 0xFFFE mean there is no error information for the device, so the device
            // counts as normal. Any other handle counts as fallback, including 0 and the handle of
            // an entry that has not been filled.
            if ((0xFFFF == smbiostypelist[index].MemoryErrorInformationHandle) ||
                (0xFFFE == smbiostypelist[index].MemoryErrorInformationHandle))
            {
                Logs.LogInstance.OutputLog(TraceLog.Information, 
                                           "Memory Status is normal index=[{0}] data=[{1}]",
                                           index, smbiostypelist[index].MemoryErrorInformationHandle);
                rt = false;
            }
            else
            {
                Logs.LogInstance.OutputLog(TraceLog.Information, 
                                           "Memory Status is fallback index=[{0}] data=[{1}]",
                                           index, smbiostypelist[index].MemoryErrorInformationHandle);
                rt = true;
            }

            return rt;
        }

        /// <summary>
        /// SMBIOS Type 17 Memory Device structure
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        internal struct SMBIOS_MEMORY_DEVICE
        {
            /// <summary>
            /// Type.
            /// </summary>
            private byte type;

            /// <summary>
            /// Length.
            /// </summary>
            private byte length;

            /// <summary>
            /// Handle, or instance number, associated with the structure
            /// </summary>
            private UInt16 handle;

            /// <summary>
            /// Handle, or instance number, associated with the physical memory
            /// array to which this device belongs
            /// </summary>
            private UInt16 memoryArrayHandle;

            /// <summary>
            /// Handle, or instance number, associated with any error that
            /// was detected on the memory device.The value 0xFFFF indicates that no
            /// error - information handle is provided; 0xFFFE indicates that the
            /// system does not provide error information for this component.If
            /// the Array Error Information Flag in the Physical Array record is set
            /// to [1], this field must contain either 0xFFFF or 0xFFFE and no error status is to be
            /// inferred (refer to [2.1.1] and [2.2.2]).
            /// </summary>
            private UInt16 memoryErrorInformationHandle;

            /// <summary>
            /// Total width, in bits, of this memory device, including any check or error-correction bits
            /// If there are no error-correction bits, this value should
            /// be equal to Data Width.If the width is unknown, the field is set to
            /// 0xFFFF
            /// </summary>
            private UInt16 totalWidth;

            /// <summary>
            /// Data width, in bits, of this memory device. A Data Width of 0 and
            /// Total Width of 8 indicates the device is being used solely to provide
            /// 8 error-correction bits.If the width is unknown, the field is set to
            /// 0xFFFF
            /// </summary>
            private UInt16 dataWidth;

            /// <summary>
            /// Size of this memory device.
            /// 
            /// If Bit 15 is set, size is in kilobyte granularity, with actual size
            /// in bits 14:0(0x0 - 0x7FFF).
            /// 
            /// If Bit 15 is cleared, size is in megabyte granularity, with
            /// actual size in bits 14:0(0x0 - 0x7FFE)
            /// </summary>
            private UInt16 size;

            /// <summary>
            /// Form factor of this memory device.
            /// </summary>
            private byte formFactor;

            /// <summary>
            /// The number of memory devices that comprise a row of memory
            /// If the device occupies one row (for example 30pin SIMMs for 286 systems)
            /// then set to 1.If it takes 2 to make a row(for example 72pin SIMMs), 
            /// then set to 2.
            /// 
            /// If the value is 0, no Set is supplied
            /// 
            /// If the value is 0xFF (Unknown), either the number is unknown or there
            /// is no meaningful row/set delineation.
            /// 
            /// All other values are valid DeviceSet numbers
            /// </summary>
            private byte deviceSet;

            /// <summary>
            /// Null-terminated string representation of the physically-labeled socket
            /// or board position of the memory device, for example "SIMM 33"
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 80)]
            private byte[] deviceLocator;

            /// <summary>
            /// Null-terminated string representation of the physically-labeled
            /// bank where the memory device is located, for example "BANK 0"
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 80)]
            private byte[] bankLocator;

            /// <summary>
            /// Type of memory used
            /// </summary>
            private byte memoryType;

            /// <summary>
            /// Additional detail on memory device type
            /// </summary>
            private UInt16 typeDetail;

            /// <summary>
            /// Maximum capable speed of device, in Mhz(0=unknown).
            /// </summary>
            private UInt16 speed;

            /// <summary>
            /// Offset SMBIOS
            /// </summary>
            private UInt16 offset;

            /// <summary>
            /// For future use(always 0).
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 80)]
            private byte[] reserved1;

            /// <summary>
            /// For future use(always 0).
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 80)]
            private byte[] reserved2;

            /// <summary>
            /// For future use(always 0).
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 80)]
            private byte[] reserved3;

            /// <summary>
            /// For future use(always 0).
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 80)]
            private byte[] reserved4;


            /// <summary>
            /// extended size.
            /// </summary>
            private UInt32 extendedSize;

            /// <summary>
            /// Type.
            /// </summary>
            public byte Type
            {
                get { return this.type; }
                set { this.type = value; }
            }

            /// <summary>
            /// Length.
            /// </summary>
            public byte Length
            {
                get { return this.length; }

                set { this.length = value; }
            }

            /// <summary>
            /// Offset SMBIOS
            /// </summary>
            public UInt16 Offset
            {
                get { return this.offset; }

                set { this.offset = value; }
            }

            /// <summary>
            /// Memory Error Information Handle
            /// </summary>
            public UInt16 MemoryErrorInformationHandle
            {
                get { return this.memoryErrorInformationHandle; }

                set { this.memoryErrorInformationHandle = value; }
            }

            /// <summary>
            /// BankNumber
            /// </summary>
            public byte DeviceSet
            {
                get { return this.deviceSet; }

                set { this.deviceSet = value; }
            }

            /// <summary>
            /// DeviceLocator
            /// </summary>
            public byte[] DeviceLocator
            {
                get { return this.deviceLocator; }
                set { this.deviceLocator = value; }
            }

            /// <summary>
            /// BankLocator
            /// </summary>
            public byte[] BankLocator
            {
                get { return this.bankLocator; }
                set { this.bankLocator = value; }
            }

        }
        # endregion
    }
    /// <summary>
    /// operating system native function wrap.
    /// </summary>
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static class SafeNativeMethods
    {
        /// <summary>
        /// operating system native function. 
        /// Obtains the SMBIOS.
        /// </summary>
        /// <param name="hDevice">hDevice</param>
        /// <param name="dwIoControlCode">dw Io control code</param>
        /// <param name="lpInBuffer">lp In buffer</param>
        /// <param name="nInBufferSize">number of in buffer size</param>
        /// <param name="lpOutBuffer">lp Out buffer</param>
        /// <param name="nOutBufferSize">number of out buffer size</param>
        /// <param name="lpBytesReturned">lp Bytes Returned</param>
        /// <param name="lpOverlapped">lp Overlapped</param>
        /// <returns></returns>
        [DllImport("esmsswmi.dll", EntryPoint = "TALBEZOGetSmbiosByMs", CharSet = CharSet.Ansi,
            CallingConvention = CallingConvention.StdCall)]
        [return: MarshalAs(UnmanagedType.U1)]
        internal static extern bool TALBEZOGetSmbiosByMs(
                IntPtr hDevice,
                UInt32 dwIoControlCode,
                IntPtr lpInBuffer,
                Int32 nInBufferSize,
                IntPtr lpOutBuffer,
                Int32 nOutBufferSize,
                ref UInt32 lpBytesReturned,
                IntPtr lpOverlapped);


        /// <summary>
        /// operating system native function. 
        /// Obtains the SMBIOS version information.
        /// </summary>
        /// <param name="dwVersion">version information</param>
        /// <returns></returns>
        [DllImport("esmsswmi.dll", EntryPoint = "TALBEZOGetSmbiosVerbyMs", CharSet = CharSet.Ansi,
           CallingConvention = CallingConvention.StdCall)]
        [return: MarshalAs(UnmanagedType.U1)]
        internal static extern bool TALBEZOGetSmbiosVerbyMs(ref UInt32 dwVersion);
    }
}
