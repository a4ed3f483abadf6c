namespace TALBEZO.AS.Provider.Memory
{
	/// <summary>
	/// メモリアラートの種類
	/// </summary>
	internal enum AlertMode
	{
		/// <summary>送出しない。</summary>
		None = 0,
		/// <summary>イベントログにのみ送出する。</summary>
		EventLogOnly = 1,
		/// <summary>BMCネットワークに送出する。</summary>
		All = 2
	}
}
