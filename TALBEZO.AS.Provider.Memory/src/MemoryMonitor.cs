/*
 * Runs one background sampling thread per memory type and feeds each sample into MemoryStatus for
 * threshold alerts. MonitorThreadStart and MonitorThreadStop share threadOperationLock through a
 * non-blocking TryEnter, so a call that overlaps another returns false instead of waiting. The
 * thread loops in MonitorLoop, sampling through MemoryUsage, then waits until ThreadStopEvent ends
 * the loop, MonitorChangeEvent wakes it early, or the sample interval passes. CorrectMonitorThread
 * compares the WMI InstalledServiceMode flag with MonitorThreadRunning, which the thread sets and
 * clears itself, and stops a thread that runs outside service mode.
 */
namespace TALBEZO.AS.Provider.Memory
{
	using System;
	using System.Diagnostics;
	using System.Globalization;
	using System.Management;
	using System.Threading;
	using TALBEZO.AS.Common.TraceLog;
	using TALBEZO.AS.Provider.Monitor;

	/// <summary>
	/// メモリ監視クラス。タイマスレッドを生成し、定期的実行を行う。
	/// </summary>
	internal class MemoryMonitor : IDisposable
	{
		/// <summary>監視用スレッドの停止イベント</summary>
		internal EventWaitHandle ThreadStopEvent = new EventWaitHandle(false, EventResetMode.ManualReset);
		/// <summary>監視設定変更イベント</summary>
		internal EventWaitHandle MonitorChangeEvent = new EventWaitHandle(false, EventResetMode.ManualReset);
		/// <summary>メモリ使用量</summary>
		internal ulong Size;
		/// <summary>メモリ状態</summary>
		internal MemoryStatus Status;
		
		/// <summary>監視設定</summary>
		internal MonitorSetting MonitorSetting;
		
		/// <summary>デバイス種別</summary>
		private DeviceType MemType;
		
		/// <summary>監視用スレッド稼働中フラグ（True:稼動中）</summary>
		internal bool MonitorThreadRunning;
		/// <summary>監視用スレッドのオブジェクト</summary>
		private Thread monitorThread;
		
		/// <summary>
		/// 監視設定の参照のためのスレッドセーフ操作用
		/// </summary>
		internal object threadOperationLock = new object();
		
		/// <summary> プロセス内ServiceMode(WMI TALBEZO_GeneralInformation より値をとる。)</summary>
		private ManagementObject wmiGinfo;
		
		/// <summary> TALBEZO_GeneralInformation のハードコード </summary>
		private const string wmiGinfoPath = @"root/TELTELOR/AS:TALBEZO_GeneralInformation=@";
		
		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="memType">監視メモリ種別</param>
		internal MemoryMonitor(DeviceType memType)
		{
			MemoryTraceLog.MethodStart(memType);
			// Settings come from MonitorSettingBuilder, and the status starts with a fresh state
			// machine; no thread runs until MonitorThreadStart is called.
			this.MonitorSetting = MonitorSettingBuilder.Build(memType,0);
			this.MemType = memType;
			this.Status = new MemoryStatus(this.MemType);
			MemoryTraceLog.MethodEnd(memType);
		}

		/// <summary>
		/// 監視用スレッドを起動する
		/// </summary>
		/// <returns>成功:true/失敗:false</returns>
		internal bool MonitorThreadStart()
		{
			MemoryTraceLog.MethodStart(this.MemType);
			// TryEnter does not wait, so while MonitorThreadStop holds the lock during its Join, a
			// start request fails at once with false.
			if (Monitor.TryEnter( this.threadOperationLock) == false ){
				MemoryTraceLog.OutputLog(this.MemType, TraceLog.Trace, "System.Threading.Monitor.TryEnter:false");
				return false;
			}
			// The stop event is manual-reset and stays signaled after a stop, so it must be
			// cleared before a new thread starts, or that thread would leave its first wait at
			// once.
			this.ThreadStopEvent.Reset();
			if (null != this.monitorThread) {
				// A thread that is already running counts as success and is not replaced.
				if( true == this.monitorThread.IsAlive ) { // monitorThread 起動中...
					MemoryTraceLog.OutputLog(this.MemType, TraceLog.Trace, "monitorThread.IsAlive:true");
					Monitor.Exit(this.threadOperationLock);
					return true;
				}
			}
			this.monitorThread = new Thread(this.MonitorThreadRoutine);
			Boolean isSuccessful = false;
			try
			{
				this.monitorThread.Start();
				MemoryTraceLog.OutputLog(this.MemType, TraceLog.Trace, "monitorThread.Start()");
				isSuccessful = true;
			}
			catch (SystemException e) 
			{
				MemoryTraceLog.OutputLog(this.MemType, TraceLog.Error, "{0}:{1}", e.GetType(), e.Message);
				// Only ThreadStateException and OutOfMemoryException from Start become a false
				// return, and the finally block releases the lock on every path.
				if (    (e is ThreadStateException)
					 || (e is OutOfMemoryException) )
				{
					isSuccessful = false;
				}
				else
				{
					throw;
				}
			}
			finally {	
				Monitor.Exit(this.threadOperationLock);
			}
			MemoryTraceLog.MethodEnd(this.MemType);
			return isSuccessful;
		}

		/// <summary>
		/// 監視用スレッドを停止する
		/// </summary>
		/// <returns>成功:true/失敗:false</returns>
		internal bool MonitorThreadStop()
		{
			MemoryTraceLog.MethodStart(this.MemType);
			if (Monitor.TryEnter( this.threadOperationLock) == false ){
				MemoryTraceLog.OutputLog(this.MemType, TraceLog.Trace, "System.Threading.Monitor.TryEnter:false");
				return false;
			}
			// A thread that never started, or was already stopped and cleared, counts as stopped.
			if (null == this.monitorThread) { // monitorThread 未起動...
				MemoryTraceLog.OutputLog(this.MemType, TraceLog.Trace, "monitorThread:null");
				Monitor.Exit( this.threadOperationLock );
				return true;
			}
			// Setting the stop event makes the thread's WaitAny return index 0, which ends
			// MonitorLoop after its current sample.
			this.ThreadStopEvent.Set();
			Boolean isSuccessful = false;
			try
			{
				// Join waits with no timeout while holding the lock, and monitorThread is cleared
				// only after the thread has finished, so a failed join leaves the reference for a
				// later attempt.
				this.monitorThread.Join();
				MemoryTraceLog.OutputLog(this.MemType, TraceLog.Trace, "monitorThread.Join() End");
				this.monitorThread = null;
				isSuccessful = true;
			}
			catch (SystemException e) 
			{
				MemoryTraceLog.OutputLog(this.MemType, TraceLog.Error, "{0}:{1}", e.GetType(), e.Message);
				if (    (e is ThreadStateException)
					 || (e is ThreadInterruptedException) )
				{
					isSuccessful = false;
				}
				else
				{
					throw;
				}
			}
			finally {
				Monitor.Exit( this.threadOperationLock );
			}
			MemoryTraceLog.MethodEnd(this.MemType);
			return isSuccessful;
		}
		
		/// <summary>
		/// MonitorThreadの実行部分を行う
		/// </summary>
		private void MonitorThreadRoutine()
		{
			MemoryTraceLog.MethodStart(this.MemType);
			// The worker thread writes this flag itself, so it is true only while the loop
			// actually runs, and the finally block clears it however the loop exits.
			this.MonitorThreadRunning = true;
			try
			{
				MemoryTraceLog.OutputLog(this.MemType, TraceLog.Trace, "MonitorLoop Start");
				this.MonitorLoop();
			}
			catch (RegistryAccessException e)
			{
				// Only registry-access failures are caught and reported as a general event here;
				// other exceptions are not caught in this method.
				MemoryTraceLog.OutputLog(this.MemType, TraceLog.Error, "{0} {1} {2}", e.Message, e.InnerException.GetType(), e.InnerException.Message);
				MemoryAlert.WriteGeneralEvent(this.MemType, @"TALBEZO_Memory MonitorThread is abort. Failed to access registry.");
			}
			finally
			{
				this.MonitorThreadRunning = false;
			}
			MemoryTraceLog.MethodEnd(this.MemType);
		}

		/// <summary>
		/// 監視のメイン処理
		/// </summary>
		private void MonitorLoop()
		{
			MemoryTraceLog.MethodStart(this.MemType);
			// The interval is read on every pass from the Shared object captured here, while the
			// flags and thresholds are read through the MonitorSetting field each time.
			MonitorSharedSetting sharedSetting = this.MonitorSetting.Shared;
			int waitMilliseconds = 0;
			int testI = -1;
			UInt64 memSize = 0, maxSize = 0;
			Stopwatch recordTimer = Stopwatch.StartNew();
			WaitHandle[] handles = { this.ThreadStopEvent, this.MonitorChangeEvent };
			while (true)
			{
				testI = sharedSetting.SampleInterval;
				MemoryTraceLog.OutputLog(this.MemType, TraceLog.Trace, "MonitorSetting.MonitorFlag:{0}, Interval:{1}", MonitorSetting.MonitorFlag, testI);
		
				bool isSuccessful = true;
				// 監視対象リソースのアクセスを試みる。
				try
				{
					// A failed sample leaves Size at its last successful value and skips the
					// threshold update for this pass, but the wait below still happens.
					isSuccessful = MemoryUsage.GetUsedMemorySize(this.MemType, out memSize, out maxSize);
				}
				catch (ManagementException e)
				{
					MemoryTraceLog.OutputLog(this.MemType, TraceLog.Error, "{0}", e.Message);
					isSuccessful = false;
				}
				catch (NullReferenceException e)
				{
					MemoryTraceLog.OutputLog(this.MemType, TraceLog.Error, "{0}\n {1}", e.Message, e.StackTrace);
					isSuccessful = false;
				}
				if (isSuccessful == true)
				{
					Size = memSize;
					MemoryTraceLog.OutputLog(this.MemType, TraceLog.Trace, "Size:{0} memSize:{1}", Size, memSize);

						
					// 閾値監視をサポートする。
					if (MonitorSetting.MonitorFlag == 1)
					{
						MemoryTraceLog.OutputLog(this.MemType, TraceLog.Trace, "MonitorSetting.MonitorFlag:1");
						// A ReportFlag of 1 selects delivery to the BMC network and the event log,
						// and any other value selects the event log only; this loop never passes
						// AlertMode.None.
						AlertMode  mode = MonitorSetting.ReportFlag == 1 ? AlertMode.All : AlertMode.EventLogOnly;
						// Status is read on every pass, so a StatusReset made from another thread
						// takes effect at the next sample.
						Status.UpdateAndAlert(Size, MonitorSetting.ThresholdSet.Upper, mode);
						MemoryTraceLog.OutputLog(this.MemType, TraceLog.Trace, "Size:{0} ", Size);
					}
				}


				// サンプリングの実行周期制御を行う
				if (testI > 0)
				{
					MemoryTraceLog.OutputLog(this.MemType, TraceLog.Trace, "ElapsedMilliseconds:{0}", recordTimer.ElapsedMilliseconds);
					// The time spent since the timer last started is subtracted so that samples
					// stay near the interval; with a 5-second interval and a 300 ms sample the
					// wait is 4,700 ms, and a sample longer than the interval waits 0.
					waitMilliseconds = testI * 1000 - (int)recordTimer.ElapsedMilliseconds;
					MemoryTraceLog.OutputLog(this.MemType, TraceLog.Trace, "waitMilliseconds:{0}", waitMilliseconds);
					if (waitMilliseconds < 0)
					{
						waitMilliseconds = 0;
						MemoryTraceLog.OutputLog(this.MemType, TraceLog.Trace, "waitMilliseconds < 0 waitMilliseconds:{0}", waitMilliseconds);
					}
				}
				else
				{
					// -1 is Timeout.Infinite, so with a non-positive interval sampling resumes
					// only when one of the two events wakes the loop.
					waitMilliseconds = -1;
					MemoryTraceLog.OutputLog(this.MemType, TraceLog.Trace, "interval >= 0 waitMilliseconds:{0}", waitMilliseconds);
				}

				// Reset stops and zeroes the timer, so the wait is not counted, and the timer
				// restarts after the wait ends.
				recordTimer.Reset();

				// WaitAny returns 0 for the stop event, 1 for the change event and
				// WaitHandle.WaitTimeout when the interval passes; if both events are set, the
				// lower index wins, which is the stop.
				int handleIndex = WaitHandle.WaitAny(handles, waitMilliseconds, false);

				if (handleIndex == 0)
				{
					MemoryTraceLog.OutputLog(this.MemType, TraceLog.Trace, "handleIndex:{0}", handleIndex);
					break;
				}
				else
				{
					if (handleIndex == 1)
					{
						MemoryTraceLog.OutputLog(this.MemType, TraceLog.Trace, "handleIndex:{0}", handleIndex);
					}
					
				}
				// The change event is manual-reset, so it must be cleared after every wake, or
				// each later wait would return at once.
				this.MonitorChangeEvent.Reset();
				recordTimer.Start();
			}

			MemoryTraceLog.MethodEnd(this.MemType);
		}
		
		/// <summary>
		/// 監視サービスのサービスモードチェック実施後、監視スレッドが正しく動作しているかどうかをチェックする。
		/// </summary>
		/// <returns>成功:true/失敗:false</returns>
		internal bool CorrectMonitorThread()
		{
			MemoryTraceLog.MethodStart(this.MemType);
			bool isServiceModeOn = false;
			try
			{
				if (this.wmiGinfo == null)
				{
					// The WMI object is created once and cached, and reading the indexer fetches
					// InstalledServiceMode from the TALBEZO_GeneralInformation singleton instance.
					this.wmiGinfo = new ManagementObject(wmiGinfoPath);
				}
				isServiceModeOn = Convert.ToBoolean(this.wmiGinfo["InstalledServiceMode"], CultureInfo.InvariantCulture);
			}
			catch (SystemException e) 
			{
				// A WMI failure or a value that cannot be converted is treated as service mode
				// off, which can stop a running thread below; other SystemExceptions are rethrown.
				if( e is ManagementException ){
					MemoryTraceLog.OutputLog(this.MemType, TraceLog.Error, "Failed to get InstalledServiceMode. ErrorCode:{0} {1}", ((ManagementException)e).ErrorCode, e.Message);
				}
				else if( e is InvalidCastException ){
					MemoryTraceLog.OutputLog(this.MemType, TraceLog.Error, "Failed to convert InstalledServiceMode. {0}", e.Message);
				}
				else {
					MemoryTraceLog.OutputLog(this.MemType, TraceLog.Error, "Failed to convert InstalledServiceMode. {0}", e.Message);
					throw;
				}
				isServiceModeOn = false;
			}
			
			// サービスモード中なのにスレッドが動いてない
			if (isServiceModeOn == true && this.MonitorThreadRunning == false)
			{
				MemoryTraceLog.OutputLog(this.MemType, TraceLog.Warning, "MonitorThread is not running");
				// False is returned only here, when service mode is on but no monitor thread runs;
				// this path skips the MethodEnd trace.
				return false;
			}
			// サービスモード以外で動いてる（Stopできていない）
			if (isServiceModeOn == false && this.MonitorThreadRunning == true)
			{
				// The stop result is ignored, and the method still returns true.
				MonitorThreadStop();
				MemoryTraceLog.OutputLog(this.MemType, TraceLog.Warning, "Thread is working in Non-ServiceMode. So, stop thread.");
			}
			MemoryTraceLog.MethodEnd(this.MemType);
			return true;
		}
		
		/// <summary>Dispose()</summary>
		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (this.wmiGinfo != null)
				{
					this.wmiGinfo.Dispose();
				}
				ThreadStopEvent.Dispose();
				MonitorChangeEvent.Dispose();
			}
		}
		/// <summary>Dispose()</summary>
		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}
		/// <summary>デストラクタ</summary>
		~MemoryMonitor(){
			this.Dispose(false);
		}
		
		/// <summary>
		/// プロセス内ServiceMode(WMI TALBEZO_GeneralInformation より値をとる。)を先んじて取得しメソッドのアクセス時間を短縮する。
		/// </summary>
		internal void prefetchWmiGinfo()
		{
			try
			{
				if (this.wmiGinfo == null) 
				{
					this.wmiGinfo = new ManagementObject(wmiGinfoPath);
				}
				// The value is discarded; reading it makes the object fetch its data now, so a
				// later CorrectMonitorThread call is faster. Only ManagementException is caught.
				object serviceMode = this.wmiGinfo["InstalledServiceMode"];
			}
			catch (ManagementException e)
			{
				MemoryTraceLog.OutputLog(this.MemType, TraceLog.Error, "Failed to get InstalledServiceMode. ErrorCode:{0} {1}", e.ErrorCode, e.Message);
			}
		}
		
		/// <summary>
		/// 初期化して再実行する為、MOF再登録と同等のstatus初期化
		/// </summary>
		internal void StatusReset() {
			MemoryTraceLog.MethodStart(this.MemType);
			// The new MemoryStatus holds a new StateMachine, so the next sample is judged without
			// any earlier transitions.
			this.Status = new MemoryStatus(this.MemType);
			MemoryTraceLog.MethodEnd(this.MemType);
		}
	}
}
