namespace TALBEZO.AS.Provider.Monitor
{
    /// <summary>
    /// シグナルのしきい値判定結果
    /// </summary>
    public enum Alert
    {
        /// <summary>
        /// なし
        /// </summary>
        Nothing,
        /// <summary>
        /// 危険状態
        /// </summary>
        Warning,
        /// <summary>
        /// 異常状態
        /// </summary>
        Fatal,
        /// <summary>
        /// 回復への危険警告
        /// </summary>
        WarningRecover,
        /// <summary>
        /// 回復への危険警告（異常）
        /// </summary>
        FatalRecover
    }

    /// <summary>
    /// しきい値比較状態
    /// </summary>
    public enum ThresholdDirection
    {
        /// <summary>
        /// Fatal方向がしきい値の数値が大きい。
        /// </summary>
        Upper,
        /// <summary>
        /// Fatal方向がしきい値の数値が小さい。
        /// </summary>
        Lower
    }
	
    /// <summary>
    /// デバイスの状態
    /// </summary>
    public enum DeviceStatus
    {
        /// <summary>
        /// 正常
        /// </summary>
        Normal,
        /// <summary>
        /// 危険
        /// </summary>
        Warning,
        /// <summary>
        /// 異常
        /// </summary>
        Error,
    }

}
