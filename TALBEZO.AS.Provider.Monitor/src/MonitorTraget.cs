namespace TALBEZO.AS.Provider.Monitor
{
    /// <summary>
    /// デバイスタイプ
    /// </summary>
    public enum DeviceType
    {
        /// <summary>
        /// CPU
        /// </summary>
        CPU,
        /// <summary>
        /// 物理メモリ
        /// </summary>
        PhysicalMemory,
        /// <summary>
        /// 仮想メモリ
        /// </summary>
        VirtualMemory,
        /// <summary>
        /// PageFile
        /// </summary>
        PageFile,
    }

    /// <summary>
    /// 監視レンジ
    /// </summary>
    public enum MonitorRange : long
    {
        /// <summary>
        /// CPU最小値
        /// </summary>
        CpuMin=0,
        /// <summary>
        /// CPU最大値
        /// </summary>
        CpuMax=100,
        /// <summary>
        /// メモリ最小値
        /// </summary>
        MemoryMin = 0,
        /// <summary>
        /// メモリ最大値
        /// </summary>
        MemoryMax = long.MaxValue,
    }
}
