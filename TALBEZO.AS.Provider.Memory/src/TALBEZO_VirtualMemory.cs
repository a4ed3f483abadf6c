/*
 * Serves virtual memory usage as a singleton WMI entity. The static constructor creates the only
 * instance, gives it MemType VirtualMemory and a MemoryMonitor, and starts a thread running
 * prefetchWmiGinfo. Bind returns that instance each time after calling CorrectMonitorThread, and
 * it measures the size itself when no monitor thread is running. Since the instance is static,
 * settings and state are shared by all WMI clients.
 */
using System;
using System.Management;
using System.Management.Instrumentation;
using TALBEZO.AS.Common.TraceLog;
using TALBEZO.AS.Provider.Monitor;
using System.Threading;

namespace TALBEZO.AS.Provider.Memory
{
    /// <summary>
    /// 仮想メモリ監視用クラス
    /// </summary>
    [ManagementEntity(Singleton = true)]
    public sealed class TALBEZO_VirtualMemory : TALBEZO_Memory
    {
        /// <summary>
        /// The single instance, created in the static constructor and handed out by every Bind.
        /// </summary>
        static TALBEZO_VirtualMemory memory;

        /// <summary>
        /// static共有領域初期化処理
        /// </summary>
        static TALBEZO_VirtualMemory()
        {
            MemoryTraceLog.MethodStart(DeviceType.VirtualMemory);//「static TALBEZO_VirtualMemory()」は文字列判定をしません

            memory = new TALBEZO_VirtualMemory();
            // The monitor's constructor takes MemType, so MemType is set first.
            memory.MemType = DeviceType.VirtualMemory;
            memory.memoryMonitor = new MemoryMonitor(memory.MemType);

            //スレッド起動処理
            Thread thread = new Thread(memory.memoryMonitor.prefetchWmiGinfo);
            // The thread is started and not kept, and the constructor does not wait for
            // prefetchWmiGinfo to finish.
            thread.Start();

            MemoryTraceLog.MethodEnd(DeviceType.VirtualMemory);//「static TALBEZO_VirtualMemory()」は文字列判定をしません
        }

        /// <summary>
        /// バインド（インスタンス取得）
        /// </summary>
        /// <returns>インスタンス</returns>
        [ManagementBind]
        public static TALBEZO_VirtualMemory Bind()
        {
            MemoryTraceLog.MethodStart(memory.MemType);

            //レジストリからメモリ監視スレッドの値をを読み出し動作を修正します。
            //※監視計算 or プロパティ参照 の 監視スレッド状態判定条件 「memory.MonitorThreadRunning == true」のため
            try
            {
                // This runs before the MonitorThreadRunning check so the check matches the
                // registry. A registry error is logged only, and the instance is still returned.
                memory.memoryMonitor.CorrectMonitorThread();
            }
            catch (RegistryAccessException e)
            {
                MemoryTraceLog.OutputLog(memory.MemType, TraceLog.Error, "{0} {1} {2}", e.Message, e.InnerException.GetType(), e.InnerException.Message);
            }

            MemoryTraceLog.OutputLog(memory.MemType, TraceLog.Trace, "memory.memoryMonitor.MonitorThreadRunning:{0}", memory.memoryMonitor.MonitorThreadRunning);

            //監視スレッドがバインド前から動いていない場合はWMIから値取得
            if (memory.memoryMonitor.MonitorThreadRunning == false)
            {
                try
                {
                    UInt64 maxSize;
                    // Without a running thread this refreshes Size directly. ManagementException
                    // and NullReferenceException are logged, and maxSize appears only in the
                    // trace.
                    MemoryUsage.GetUsedMemorySize(memory.MemType, out memory.memoryMonitor.Size, out maxSize);
                    MemoryTraceLog.OutputLog(memory.MemType, TraceLog.Trace, "memory.memoryMonitor.Size:{0} maxSize:{1}", memory.memoryMonitor.Size, maxSize);
                }
                catch (ManagementException e)
                {
                    MemoryTraceLog.OutputLog(memory.MemType, TraceLog.Error, "{0}", e.Message);
                }
                catch (NullReferenceException e)
                {
                    MemoryTraceLog.OutputLog(memory.MemType, TraceLog.Error, "{0}\n {1}", e.Message, e.StackTrace);
                }
            }
            return (memory);
        }
    }
}
