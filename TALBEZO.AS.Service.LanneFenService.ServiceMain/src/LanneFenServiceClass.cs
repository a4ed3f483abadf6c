using TALBEZO.AS.Common.TraceLog;
using TALBEZO.AS.Service.LanneFenService.ServiceMain.Properties;
using System;
using System.ComponentModel;
using System.ServiceProcess;
using System.Threading;

namespace TALBEZO.AS.Service.LanneFenService.ServiceMain
{
    /// <summary>
    /// <para>
    /// This class is body of LanneFenService.
    /// </para>
    /// </summary>
    public class LanneFenServiceClass : ServiceBase
    {
        private LanneFenOperator operation; //operator of WMI Provider.
        private Thread monitorThread = null;
        private const int defaultServiceWaitTime = 25;
        private const string serviceWaitRegName = "ServiceWaitTime";
        private int serviceWaitTime = defaultServiceWaitTime;

        /// <summary>
        /// <para>
        /// constructor
        /// </para>
        /// </summary>
        public LanneFenServiceClass()
        {
            InitializeComponent();
        }

        /// <summary>
        /// <para>
        /// This method is activated when the service started.
        /// </para>
        /// </summary>
        /// <param name="args">param</param>
        protected override void OnStart(string[] args)
        {
            LogUtil.Logger.OutputLog(TraceLog.Information, "start OnStart", Array.Empty<object>());
            operation = new LanneFenOperator(this);
            // The registry value is in seconds and falls back to 25 when it is missing or cannot
            // be read.
            serviceWaitTime = Convert.ToInt32(RegistryUtil.GetLanneFenRegValue(serviceWaitRegName, defaultServiceWaitTime), System.Globalization.CultureInfo.InvariantCulture);
            // Only 10 to 60 seconds is accepted. Any other value goes back to the default, so
            // OnStart and OnStop each block for at most one minute.
            if ((serviceWaitTime < 10) || (serviceWaitTime > 60))
            {
                LogUtil.Logger.OutputLog(TraceLog.Warning, "serviceWaitTime is abnormal. value:{0}", serviceWaitTime);
                serviceWaitTime = defaultServiceWaitTime;
            }
            // Monitoring runs on its own thread so that OnStart can return to the service control
            // manager.
            monitorThread = new Thread(operation.Monitor);
            monitorThread.Start();

            // waitintg for thread start.
            operation.StartServiceEvent.WaitOne(serviceWaitTime * 1000, false);
            // This is logged even when the wait timed out, because WaitOne's result is not
            // checked.
            LogUtil.Logger.OutputLog(TraceLog.Information, "start monitor. end OnStart", Array.Empty<object>());
        }

        /// <summary>
        /// <para>
        /// This method is activated when the service stopped.
        /// </para>
        /// </summary>
        protected override void OnStop()
        {
            LogUtil.Logger.OutputLog(TraceLog.Information, "start OnStop", Array.Empty<object>());
            // The flag has to be set before the event. Once the monitor thread wakes it reads the
            // flag, and if the flag is still false it runs another cycle.
            operation.ServiceStopFlag = true;
            operation.StopServiceEvent.Set();

            // waitintg for wmi porviders stop.
            monitorThread.Join(serviceWaitTime * 1000);
            LogUtil.Logger.OutputLog(TraceLog.Information, "end OnStop", Array.Empty<object>());
        }

        /// <summary>
        /// <para>
        /// This method is activated when the OS shutdowns.
        /// </para>
        /// </summary>
        protected override void OnShutdown()
        {
            // Do not wait.
            LogUtil.Logger.OutputLog(TraceLog.Information, "start OnShutdown", Array.Empty<object>());
            // The null check covers a shutdown that arrives before OnStart created the thread and
            // the operator.
            if (monitorThread != null)
            {
                // ShutdownFlag is set first so that the monitor thread returns without calling the
                // stop methods, and so that WMI errors during shutdown raise no events.
                LanneFenOperator.ShutdownFlag = true;
                operation.ServiceStopFlag = true;
                operation.StopServiceEvent.Set();
            }
            LogUtil.Logger.OutputLog(TraceLog.Information, "end OnShutdown", Array.Empty<object>());
        }

        /// <summary>
        /// 使用中のリソースをすべてクリーンアップします。
        /// </summary>
        /// <param name="disposing">マネージ リソースを破棄する場合は true を指定し、その他の場合は false を指定します。</param>
        protected override void Dispose(bool disposing)
        {
            // The operator closes its wait handles here, so disposing while the monitor thread
            // still waits on them can make that wait throw.
            if (disposing && (operation != null)) operation.Dispose();
            if (disposing && (components != null)) 
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region コンポーネント デザイナで生成されたコード

        /// <summary> 
        /// デザイナ サポートに必要なメソッドです。このメソッドの内容を 
        /// コード エディタで変更しないでください。
        /// </summary>
        private void InitializeComponent()
        {
            this.ServiceName = "LanneFenService";
        }

        private System.ComponentModel.IContainer components;

        #endregion
    }
}
