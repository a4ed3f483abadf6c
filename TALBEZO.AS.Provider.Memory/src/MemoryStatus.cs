/*
 * Keeps the threshold state of one memory type in a StateMachine and turns each new sample into at
 * most one alert. UpdateAndAlert copies the four thresholds and skips evaluation when the fatal
 * threshold is the MemoryNotDefaultAny marker. Otherwise it lets DecideNext choose the next state
 * and alert, and passes any alert, with the same threshold array, to MemoryAlert.SendUsageAlert.
 */
namespace TALBEZO.AS.Provider.Memory
{
	using System;

	using TALBEZO.AS.Common.TraceLog;
	using TALBEZO.AS.Provider.Monitor;

	/// <summary>
	/// メモリ状態クラス
	/// </summary>
	internal class MemoryStatus
	{
		/// <summary>
		/// メモリ使用量の状態を格納するインスタンス
		/// </summary>
		private StateMachine stateMachine;
		
		/// <summary>メモリ種別</summary>
		private DeviceType MemType;

		/// <summary>
		/// ステータスプロパティ
		/// </summary>
		internal DeviceStatus Status {
			get
			{
				MemoryTraceLog.OutputLog(MemType, TraceLog.Trace, "get Status");
				return stateMachine.Status;
			}
		}
		
		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="memType">メモリ種別</param>
		internal MemoryStatus(DeviceType memType)
		{
			MemoryTraceLog.MethodStart(memType);
			this.MemType = memType;
			this.stateMachine = new StateMachine();
			MemoryTraceLog.MethodEnd(memType);
		}

		/// <summary>
		/// メモリ使用量の状態遷移および状態評価したメモリ使用量の状態に従いアラートを送出。
		/// </summary>
		/// <param name="nowSize">サンプリングしたメモリ使用量</param>
		/// <param name="monitorThreshold">通知閾値</param>
		/// <param name="mode">アラート送出モード</param>
		internal void UpdateAndAlert(UInt64 nowSize, MonitorThreshold monitorThreshold, AlertMode mode)
		{
			MemoryTraceLog.MethodStart(this.MemType);
			long[] threshold;
			// The four values are copied under a lock on the threshold object so that they form
			// one consistent set, in the order that SendUsageAlert indexes.
			lock(monitorThreshold){
				threshold = new long[]{ monitorThreshold.Fatal, monitorThreshold.FatalRecover, monitorThreshold.Warning, monitorThreshold.WarningRecover };
			}

			if (threshold[0] == (long)DefaultThreshold.MemoryNotDefaultAny)
				return;
			DeviceStatus retStatus;
			Alert retAlert;
			this.stateMachine.DecideNext((Int64)nowSize, threshold, out retStatus, out retAlert);
			if (retAlert != Alert.Nothing)
			{
				MemoryTraceLog.OutputLog(this.MemType, TraceLog.Trace, "nowSize:{0}", nowSize);
				MemoryAlert.SendUsageAlert(retAlert, mode, this.MemType, nowSize, threshold);
			}
			MemoryTraceLog.MethodEnd(this.MemType);
		}
	}
}
