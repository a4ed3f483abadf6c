/*
 * Registers the service with the installer tooling: it installs LanneFenService to run as
 * LocalSystem and start automatically, with its description taken from the resources. After the
 * designer setup, the constructor points every event-log installer nested under the service
 * installer at the System log. The service's event source is then registered there and not in the
 * default Application log.
 */
using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;

namespace TALBEZO.AS.Service.LanneFenService.ServiceMain
{
    /// <summary>
    /// Installer for Service
    /// </summary>
    [RunInstaller(true)]
    public class ProjectInstaller : System.Configuration.Install.Installer
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public ProjectInstaller()
        {
            InitializeComponent();

            // Runs after InitializeComponent because the service installer and its nested
            // installers only exist once that method has run.
            foreach (var child in serviceInstaller1.Installers)
            {
                // イベントログにEventLogをセットする
                System.Diagnostics.EventLogInstaller eventLogInstaller = child as System.Diagnostics.EventLogInstaller;
                if (eventLogInstaller != null) eventLogInstaller.Log = "System";
            }
        }

        private void serviceProcessInstaller1_AfterInstall(object sender, InstallEventArgs e)
        {

        }

        private void serviceInstaller1_AfterInstall(object sender, InstallEventArgs e)
        {
         
        }

        /// <summary>
        /// 使用中のリソースをすべてクリーンアップします。
        /// </summary>
        /// <param name="disposing">マネージ リソースを破棄する場合は true を指定し、その他の場合は false を指定します。</param>
        protected override void Dispose(bool disposing)
        {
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
            this.serviceProcessInstaller1 = new System.ServiceProcess.ServiceProcessInstaller();
            this.serviceInstaller1 = new System.ServiceProcess.ServiceInstaller();
            // 
            // serviceProcessInstaller1
            // 
            this.serviceProcessInstaller1.Account = System.ServiceProcess.ServiceAccount.LocalSystem;
            this.serviceProcessInstaller1.Password = null;
            this.serviceProcessInstaller1.Username = null;
            this.serviceProcessInstaller1.AfterInstall += new System.Configuration.Install.InstallEventHandler(this.serviceProcessInstaller1_AfterInstall);
            // 
            // serviceInstaller1
            // 
            this.serviceInstaller1.Description = TALBEZO.AS.Service.LanneFenService.ServiceMain.Properties.Resources.LANNEFEN_DESCRIPTION;
            this.serviceInstaller1.DisplayName = "LanneFenService";
            this.serviceInstaller1.ServiceName = "LanneFenService";
            this.serviceInstaller1.StartType = System.ServiceProcess.ServiceStartMode.Automatic;
            this.serviceInstaller1.AfterInstall += new System.Configuration.Install.InstallEventHandler(this.serviceInstaller1_AfterInstall);
            // 
            // ProjectInstaller
            // 
            this.Installers.AddRange(new System.Configuration.Install.Installer[] {
            this.serviceProcessInstaller1,
            this.serviceInstaller1});

        }

        private System.ComponentModel.IContainer components;

        private System.ServiceProcess.ServiceProcessInstaller serviceProcessInstaller1;
        private System.ServiceProcess.ServiceInstaller serviceInstaller1;
        #endregion
    }
}
