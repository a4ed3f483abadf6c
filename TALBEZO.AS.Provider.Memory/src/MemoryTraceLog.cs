namespace TALBEZO.AS.Provider.Memory
{
	using TALBEZO.AS.Common.TraceLog;
	using TALBEZO.AS.Common.TalbezoUtil;
	using TALBEZO.AS.Provider.Monitor;

	/// <summary>
	/// メモリ監視トレースログ
	/// </summary>
	internal static class MemoryTraceLog
	{
		#region "Constant Field"
		/// <summary> 物理メモリ監視のトレースログ。 </summary>
		private static TraceLog physicalMemoryLog = InitializeMemoryTraceLog("PhysicalMemory", @"%TalbezoDir%\\log\\PhysicalMemory.log", 3, 512000, 2);
		/// <summary> 仮想メモリ監視のトレースログ。 </summary>
		private static TraceLog virtualMemoryLog = InitializeMemoryTraceLog("VirtualMemory", @"%TalbezoDir%\\log\\VirtualMemory.log", 3, 512000, 2);
		/// <summary> ページファイル監視のトレースログ。 </summary>
		private static TraceLog pageFileLog = InitializeMemoryTraceLog("PageFile", @"%TalbezoDir%\\log\\PageFile.log", 3, 512000, 2);
		#endregion
		
		#region "Hidden Method"
		/// <summary>
		/// TraceLogを初期化するメソッド
		/// </summary>
		/// <param name="logName">ログ名称</param>
		/// <param name="logFilePath">ログの初期化値</param>
		/// <param name="loglevel">ログレベルの初期化値</param>
		/// <param name="maxlogsize">ログサイズの初期化値</param>
		/// <param name="generation">世代数の初期化値</param>
		/// <returns>初期化したTraceLog</returns>
		private static TraceLog InitializeMemoryTraceLog(string logName, string logFilePath, int loglevel, uint maxlogsize, int generation)
		{
			TraceLog log = null;
			TraceLogConfig config = null;
			try
			{
				// A valid configuration for the name overrides every default passed in.
				config = new TraceLogConfig(logName);
				if (config.IsValid)
				{
					log = new TraceLog(config.FilePath, config.LogLevel, config.MaxLogSize, config.Generation);
				}
				else
				{
					log = new TraceLog(logFilePath, loglevel, maxlogsize, generation);
				}
			}
			catch
			{
				// Creation failures propagate. From the static initializers they surface as
				// TypeInitializationException on first use, and every trace call then fails.
				throw;
			}
			finally
			{
				config = null;
			}
			return log;
		}
		#endregion

		#region "Internal Method"
		/// <summary> ログ出力先を管理するメソッド </summary>
		/// <param name="memType">出力対象ログ判別</param>
		/// <param name="errorLevel">エラーレベル</param>
		/// <param name="message">メッセージ</param>
		/// <param name="param">返還項目</param>
		/// <returns> true : 出力成功 </returns>
		internal static bool OutputLog(DeviceType memType, int errorLevel, string message, params object[] param)
		{
			bool result = false;
			TraceLog log = null;
		
			// Only these three types have a log. For any other type nothing is written and false
			// is returned, including the "MemType Error" trace in MemoryAlert.
			switch (memType)
			{
				case DeviceType.PhysicalMemory:
					log = physicalMemoryLog;
					break;
				case DeviceType.VirtualMemory:
					log = virtualMemoryLog;
					break;
				case DeviceType.PageFile:
					log = pageFileLog;
					break;
			}

			if (log == null)
			{
				return false;
			}

			try
			{
				// Exceptions from the log writer reach the caller.
				result = log.OutputLog(errorLevel, message, param);
			}
			catch
			{
				throw;
			}
			finally
			{
				log = null;
			}
			return result;
		}
		
		/// <summary> 実行開始ログ出力を管理するメソッド </summary>
		/// <param name="memType">出力対象ログ判別</param>
		/// <returns> true : 出力成功 </returns>
		internal static bool MethodStart(DeviceType memType)
		{
			return OutputLog(memType, TraceLog.Trace, "Start");
		}
		
		/// <summary> 実行終了ログ出力を管理するメソッド </summary>
		/// <param name="memType">出力対象ログ判別</param>
		/// <returns> true : 出力成功 </returns>
		internal static bool MethodEnd(DeviceType memType)
		{
			return OutputLog(memType, TraceLog.Trace, "End");
		}
		#endregion
	}
}
