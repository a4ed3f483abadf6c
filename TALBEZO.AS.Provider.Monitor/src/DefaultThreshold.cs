namespace TALBEZO.AS.Provider.Monitor
{
    /// <summary>
    /// Memory and CPU names share numbers (MemoryDefaultWarning and CpuWarning are both 95), so
    /// converting a value back to a name is ambiguous. Each recover level sits below its trigger,
    /// e.g. 85 warning and 80 recover, which leaves a gap so the alert does not flap.
    /// </summary>
    public enum DefaultThreshold
    {
        /// <summary>
        /// しきい値不使用
        /// </summary>
        None=0,
        /// <summary>
        /// 物理メモリしきい値の何も保存されていない時
        /// </summary>
        MemoryNotDefaultAny = -1,
        /// <summary>
        /// 物理メモリしきい値の警告
        /// </summary>
        MemoryDefaultWarning = 85,
        /// <summary>
        /// 物理メモリしきい値の警告回復
        /// </summary>
        MemoryDefaultWarningRecover = 80,
        /// <summary>
        /// 物理メモリしきい値の異常
        /// </summary>
        MemoryDefaultFatal = 95,
        /// <summary>
        /// 物理メモリしきい値の異常回復
        /// </summary>
        MemoryDefaultFatalRecover = 90,
        /// <summary>
        /// CPUしきい値の警告
        /// </summary>
        CpuWarning = 95,
        /// <summary>
        /// CPUしきい値の警告回復
        /// </summary>
        CpuWarningRecover = 92,
        /// <summary>
        /// CPUしきい値の異常
        /// </summary>
        CpuFatal = 100,
        /// <summary>
        /// CPUしきい値の異常回復
        /// </summary>
        CpuFatalRecover = 97,
    }
}
