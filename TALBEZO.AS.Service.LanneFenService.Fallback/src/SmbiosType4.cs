using TALBEZO.AS.Common.TraceLog;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace TALBEZO.AS.Service.LanneFenService.Fallback
{
    # region SmbiosType4
    /// <summary>
    /// SMBIOS Type 4
    /// </summary>
    public class SmbiosType4 : SmbiosBase, ISmbiosStructure
    {
        /// <summary>Central Processing Unit.</summary>
        private const byte SMBIOS_MEMORY_DEVICE_TYPE = 4;
        
        /// <summary>The status part of the CPU fallback, filtering.</summary>
        private const byte CPU_FALLBACK_STATUS = 67;
        /// <summary>list SMBIOS type4</summary>
        private List<SMBIOS_PROCESSOR_INFORMATION> smbiostypelist;
        /// <summary>
        /// number of SMBIOS structures
        /// </summary>
        public int Count
        {
            get { return smbiostypelist.Count; }
        }
        /// <summary>
        /// SMBIOS size
        /// </summary>
        public int Size
        {
            // This is the marshalled size of the packed struct, including the inline 80- and
            // 8-byte arrays. It must match the native layout for Status and Offset to land
            // correctly.
            get { return Marshal.SizeOf(typeof(SMBIOS_PROCESSOR_INFORMATION)); }
        }
        /// <summary>
        /// Class constructor
        /// </summary>
        public SmbiosType4()
        {
            smbiostypelist = new List<SMBIOS_PROCESSOR_INFORMATION>();
        }
        /// <summary>
        /// Get the CPU pointer
        /// </summary>
        /// <param name="index">index</param>
        /// <returns>Pointer</returns>
        public IntPtr GetStructurePtr(int index)
        {
            // IntPtr.Zero means the index was out of range and no memory was allocated.
            IntPtr stp = IntPtr.Zero;
            if (smbiostypelist.Count > index)
            {
                // The caller owns this block and must release it with Marshal.FreeHGlobal.
                stp = Marshal.AllocHGlobal(Size);
                // fDeleteOld is false because the freshly allocated block holds no earlier
                // marshalled data. The copied placeholder carries its Offset to the native side.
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
        /// Import the CPU data pointer
        /// </summary>
        /// <param name="stp">CPU pointer</param>
        /// <param name="index">index</param>
        /// <returns>true:Suceess,false:Failure</returns>
        public bool SetStructurePtr(IntPtr stp, int index)
        {
            bool rt = false;
            SMBIOS_PROCESSOR_INFORMATION SmbiosResult;

            // Only existing entries created by Add can be replaced. This method never grows the
            // list.
            if (smbiostypelist.Count > index)
            {
                // The whole struct is replaced, so the Status that IsFallback reads comes from
                // this native copy.
                SmbiosResult = (SMBIOS_PROCESSOR_INFORMATION)Marshal.PtrToStructure(stp, typeof(SMBIOS_PROCESSOR_INFORMATION));
                smbiostypelist[index] = SmbiosResult;
                rt = true;
                Logs.LogInstance.OutputLog(TraceLog.Debug,
                                                       "SMBIOS Type4 Data index[{0}]\r\n"   +
                                                       "    Type->[{1}]\r\n"                 +
                                                       "    Length->[{2}]\r\n"               +
                                                       "    Status->[{3}]\r\n"               +
                                                       "    offset->[{4}]\r\n",
                                                       index,
                                                       smbiostypelist[index].Type,
                                                       smbiostypelist[index].Length,
                                                       smbiostypelist[index].Status,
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
            // The placeholder holds only Type and Offset. Its Status stays 0 until SetStructurePtr
            // runs, so an entry that was never filled reads as normal.
            SMBIOS_PROCESSOR_INFORMATION cpu_info;
            cpu_info = new SMBIOS_PROCESSOR_INFORMATION();
            cpu_info.Type = SmbiosType4.SMBIOS_MEMORY_DEVICE_TYPE;
            cpu_info.Offset = offset;

            smbiostypelist.Add(cpu_info);
        }

        /// <summary>
        /// I acquire Count of SMBIOS Type.
        /// </summary>
        /// <returns></returns>
        public UInt16 GetSmbiosCount()
        {
            return GetSmbiosCount(SmbiosType4.SMBIOS_MEMORY_DEVICE_TYPE);
        }

        /// <summary>
        /// Acquires the SMBIOS data.
        /// </summary>
        /// <param name="index">index</param>
        /// <returns></returns>
        public bool GetSmbiosData(int index)
        {
            bool rt = true;

            // This calls the base-class overload with this object. The wrapper here only logs the
            // result.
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
        /// The status part of the CPU fallback, filtering
        /// </summary>
        /// <param name="index">CPU index</param>
        /// <returns>"The status part of the CPU fallback" information</returns>
        public byte GetStatus(int index)
        {
            // The index is not range-checked here. An index at or above Count makes the list
            // indexer throw.
            return smbiostypelist[index].Status;
        }

        /// <summary>
        /// Check CPU Fallback
        /// </summary>
        /// <param name="index">SMBIOS index</param>
        public bool IsFallback(int index)
        {
            bool rt = false;
            // Every bit of 67 (0x43) must be present in Status, and other bits are ignored. For
            // example, 0x43 and 0xC3 count as fallback, while 0x41 and 0x03 do not.
            if (SmbiosType4.CPU_FALLBACK_STATUS == (SmbiosType4.CPU_FALLBACK_STATUS & smbiostypelist[index].Status))
            {
                Logs.LogInstance.OutputLog(TraceLog.Information, 
                                           "CPU Status is fallback index=[{0}] data=[{1}]", 
                                           index, smbiostypelist[index].Status);
                rt = true;
            }
            else
            {
                Logs.LogInstance.OutputLog(TraceLog.Information, 
                                           "CPU Status is normal index=[{0}] data=[{1}]", 
                                           index, smbiostypelist[index].Status);
            }

            return rt;
        }

        /// <summary>
        /// SMBIOS Type 4 Processor Information structure
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        internal struct SMBIOS_PROCESSOR_INFORMATION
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
            ///  Handle/Instance number
            /// </summary>
            private UInt16 handle;

            /// <summary>
            /// Socket Designation
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 80)]
            private byte[] socketDesignation;

            /// <summary>
            /// Processor type
            /// </summary>
            private byte processorType;

            /// <summary>
            /// Processor Family
            /// </summary>
            private byte processorFamily;

            /// <summary>
            /// Processor Manufacturer
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 80)]
            private byte[] processorManufacturer;

            /// <summary>
            /// Processor Id
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            private byte[] processorID;

            /// <summary>
            /// Processor Version
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 80)]
            private byte[] processorVersion;

            /// <summary>
            /// Voltage.
            /// </summary>
            private byte voltage;

            /// <summary>
            /// External Clock
            /// </summary>
            private UInt16 externalClock;

            /// <summary>
            /// Maximum Speed.
            /// </summary>
            private UInt16 maxSpeed;

            /// <summary>
            /// Current Speed.
            /// </summary>
            private UInt16 currentSpeed;

            /// <summary>
            /// Status.
            /// </summary>
            private byte status;

            /// <summary>
            /// Processor Upgrad.
            /// </summary>
            private byte processorUpgrade;

            /// <summary>
            /// L1 Cache Handle.
            /// </summary>
            private UInt16 l1CacheHandle;

            /// <summary>
            /// L2 Cache Handle.
            /// </summary>
            private UInt16 l2CacheHandle;

            /// <summary>
            /// L3 Cache Handle.
            /// </summary>
            private UInt16 l3CacheHandle;

            /// <summary>
            /// Offset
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
            /// Processor Family 2
            /// </summary>
            private UInt16 processorFamily2;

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
            /// Status.
            /// </summary>
            public byte Status
            {
                get { return this.status; }

                set { this.status = value; }
            }


        }
        # endregion
    }
}
