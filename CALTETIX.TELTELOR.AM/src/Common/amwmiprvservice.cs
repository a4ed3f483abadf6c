/*
 * A Windows service that, on start, builds an ordered list of management provider types and
 * registers each one with InstrumentationManager. On stop, it unregisters them in reverse order
 * and empties the list. The list in prvlist is the state shared by OnStart and OnStop, so OnStop
 * removes exactly the types OnStart queued. Optional providers are included according to install
 * flags read through AMCommFun. Exceptions in either method are logged and not rethrown, so
 * OnStart returns normally even when registration stops partway.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ServiceProcess;
using System.Management.Instrumentation;
using System.Management;
using CALTETIX.TELTELOR.AM.Provider;
using CALTETIX.TELTELOR.AM.Common;
using System.Linq;

namespace CALTETIX.TELTELOR.AM.Common
{
    public class amwmiprvservice : ServiceBase
    {
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Holds the provider types in registration order, and is the only record OnStop uses to
        /// decide what to unregister.
        /// </summary>
        private System.Collections.Generic.LinkedList<System.Type> prvlist = new System.Collections.Generic.LinkedList<Type>();

        public amwmiprvservice()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Registers the management providers. The first seven are always registered; the rest depend
        /// on which components the registry reports as installed.
        /// </summary>
        protected override void OnStart(string[] args)
        {
            Logger.log(Logger.LogLevel.REPORT_LEVEL_STANDARD, "Service Starting");
            try
            {
                // Emptied first so the list holds only the types chosen by this start.
                prvlist.Clear();
                prvlist.AddLast(typeof(TALBEZO_AMCommon));
                prvlist.AddLast(typeof(TALBEZO_AMUtil));
                prvlist.AddLast(typeof(TALBEZO_BaseSetting));
                prvlist.AddLast(typeof(TALBEZO_ReportMethod));
                prvlist.AddLast(typeof(TALBEZO_FromAgentTCPIP));
                prvlist.AddLast(typeof(TALBEZO_ExpressMGMethod));
                prvlist.AddLast(typeof(TALBEZO_FileTransfer));

                if (AMCommFun.CheckExistProduct(AMCommVar.AMRegValSMInstStat))
                {
                    prvlist.AddLast(typeof(TALBEZO_ReceiveInfo));
                }
                if (AMCommFun.CheckExistProduct(AMCommVar.AMRegValExpMGInstStat))
                {
                    prvlist.AddLast(typeof(TALBEZO_ExpMGMonServer));
                    prvlist.AddLast(typeof(TALBEZO_ExpressMGEquip));
                }

                if ( AMCommFun.CheckExistProduct(AMCommVar.AMRegValAMInstStat) )
                {
                    // JP install types get the three trigger providers only when
                    // checkAMExtVer("4.3") is true; every other install type always gets them. For
                    // example, a JP install whose check returns false skips all three.
                    if( ( AMCommFun.IsJpByIntallType() && AMCommFun.checkAMExtVer ("4.3") ) || !AMCommFun.IsJpByIntallType() )
                    {
                        prvlist.AddLast(typeof(TALBEZO_MethodForTrigger_Mail));
                        prvlist.AddLast(typeof(TALBEZO_EventTrigger));
                        prvlist.AddLast(typeof(TALBEZO_MethodForTrigger_MSTeams));
                    }
                }

                // The list is filled before any registration, so if RegisterType throws partway,
                // the unregistered types remain in prvlist and OnStop will still try to unregister
                // them.
                foreach (Type t in prvlist)
                {
                    InstrumentationManager.RegisterType(t);
                    Logger.log(Logger.LogLevel.REPORT_LEVEL_TRACE, "Service Starting:\tRegisting " + t.ToString());
                }
                Logger.log(Logger.LogLevel.REPORT_LEVEL_TRACE, "Register Done!");
            }
            catch (Exception ex)
            {
                Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, "Service#OnStart:\t" + ex.GetType().ToString() + " Occurs:\t" + ex.Message + "\nStackTrace:\t" + ex.StackTrace);
            }
        }

        protected override void OnStop()
        {
            Logger.log(Logger.LogLevel.REPORT_LEVEL_STANDARD, "Service Stopping");
            try
            {
                // Enumerable.Reverse gives the last-registered type first. If an UnregisterType
                // call throws, the remaining types are skipped and prvlist is not cleared, because
                // Clear is inside the same try block.
                foreach (Type t in prvlist.Reverse())
                {
                    InstrumentationManager.UnregisterType(t);
                    Logger.log(Logger.LogLevel.REPORT_LEVEL_TRACE, "Service Stopping:\tUnregisting " + t.ToString());
                }
                Logger.log(Logger.LogLevel.REPORT_LEVEL_TRACE, "UnRegister Done!");

                prvlist.Clear();
            }
            catch (Exception ex)
            {
                Logger.log(Logger.LogLevel.REPORT_LEVEL_ERROR, "Service#OnStop:\t" + ex.GetType().ToString() + " Occurs:\t" + ex.Message + "\nStackTrace:\t" + ex.StackTrace);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.ServiceName = "AMWMIPrvService";
        }
    }
}
