#!/usr/bin/env bash
# Lays out %TalbezoDir% as the product's installer does on Windows: bin\ with the assemblies and the
# shipped data files, log\ for the trace logs, and the folders of Mono's registry and event log.
set -eu
: "${TalbezoDir:?set the environment of the README first}"
cd "$(dirname "$0")"
mkdir -p "$TalbezoDir/log" "$MONO_REGISTRY_PATH" "${MONO_EVENTLOG_TYPE#local:}"
rm -rf "$TalbezoDir/bin"
cp -r build/bin "$TalbezoDir/bin"
# GatewayAgent (another product): its installer puts nm.exe (here the stand-in) in InstallAddress and
# writes InstallAddress and its uninstall entry, whose DisplayVersion TALBEZO_GWASetting takes as its version.
mkdir -p "$TalbezoDir/GatewayAgent" && cp stubs/GatewayAgent/nm.exe "$TalbezoDir/GatewayAgent/"
csharp -e 'Microsoft.Win32.Registry.SetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\CALTETIX\GatewayAgent", "InstallAddress", Environment.GetEnvironmentVariable("TalbezoDir") + "/GatewayAgent/");'
csharp -e 'Microsoft.Win32.Registry.SetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\GatewayAgent", "DisplayName", "CALTETIX ICT Device Visualize Service Agent"); Microsoft.Win32.Registry.SetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\GatewayAgent", "DisplayVersion", "1.0.0");'
# What the product's installer installs with installutil: LanneFenService (its key under
# SYSTEM\CurrentControlSet\Services and its event source) and the WMI providers' classes.
(cd "$TalbezoDir/bin" && mono /usr/lib/mono/4.5/installutil.exe LanneFenService.exe TALBEZO.AS.Provider.GeneralInformation.dll \
    TALBEZO.AS.Provider.ReportSetting.dll TALBEZO.AS.Provider.GWA.dll TALBEZO.AS.Provider.WS.dll \
    TALBEZO.AS.Provider.Memory.dll TALBEZO_FileSystemProvider.dll >/dev/null)
# The SMBIOS driver's installer puts esmsswmi.dll in the System folder (on Mono: %TalbezoDir%\bin).
ln -sf libesmsswmi.so "$TalbezoDir/bin/esmsswmi.dll"
# What the sensor driver's installer writes: the NECRAS sensor description (Sensor00..03: one temperature,
# voltage, fan and liquid-leak sensor) and the temperature thresholds of Sensor00.
csharp -e 'Action<string, string, object> set = (key, name, value) => Microsoft.Win32.Registry.LocalMachine
    .CreateSubKey(@"SYSTEM\CurrentControlSet\services\NECRAS\" + key).SetValue(name, value);
set("Sensors", "NumberOfTemp", 1); set("Sensors", "TempOffset", 0); set("Sensors", "NumberOfVolt", 1); set("Sensors", "VoltOffset", 1);
set("Sensors", "NumberOfFan", 1); set("Sensors", "FanOffset", 2); set("Sensors", "NumberOfWater", 1); set("Sensors", "WaterOffset", 3);
set("Sensors", "SleepTime", 2000);
set(@"Sensors\Sensor00", "IoControlCode", unchecked((int)0x81063C40)); set(@"Sensors\Sensor00", "Location", "System Temperature");
set(@"Sensors\Sensor00", "PECIEnable", 0); set(@"Sensors\Sensor00", "DeviceType", 0);
set(@"Sensors\Sensor01", "IoControlCode", unchecked((int)0x810C3D80)); set(@"Sensors\Sensor01", "Location", "CPU Core Voltage");
set(@"Sensors\Sensor01", "DeviceType", 1); set(@"Sensors\Sensor01", "Shutdown", 0); set(@"Sensors\Sensor01", "NominalLevel", "1200");
set(@"Sensors\Sensor01", "Multiplication", "1"); set(@"Sensors\Sensor01", "Addition", "0");
set(@"Sensors\Sensor02", "IoControlCode", unchecked((int)0x810C3E40)); set(@"Sensors\Sensor02", "Location", "CPU Fan");
set(@"Sensors\Sensor02", "DeviceType", 2); set(@"Sensors\Sensor02", "Tuning", 1);
set(@"Sensors\Sensor03", "IoControlCode", unchecked((int)0x810D3FC0)); set(@"Sensors\Sensor03", "Location", "Liquid Leak Sensor");
set(@"Sensors\Sensor03", "DeviceType", 3);
set(@"TALBEZOAgent\Threshold\TempHighMjC0", "Threshold", 70); set(@"TALBEZOAgent\Threshold\TempHighMjC0", "LowWater", 65);
set(@"TALBEZOAgent\Threshold\TempHighMnC0", "Threshold", 60); set(@"TALBEZOAgent\Threshold\TempHighMnC0", "LowWater", 55);
set(@"TALBEZOAgent\Threshold\TempLowMjC0", "Threshold", 0); set(@"TALBEZOAgent\Threshold\TempLowMjC0", "HighWater", 5);
set(@"TALBEZOAgent\Threshold\TempLowMnC0", "Threshold", 5); set(@"TALBEZOAgent\Threshold\TempLowMnC0", "HighWater", 10);'
# The product's installer: service mode on (TALBEZO_GeneralInformation.InstalledServiceMode).
csharp -e 'Microsoft.Win32.Registry.SetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\CALTETIX\TALBEZOAgent", "InstalledServiceMode", 1, Microsoft.Win32.RegistryValueKind.DWord);'
# The memory monitors' event source, made once here: Mono's local event log fails when two threads create sources at once.
csharp -e 'System.Diagnostics.EventLog.CreateEventSource("TALBEZOMemoryUsage", "Application");'
# The file-system provider's event source, made once here as the memory monitors' one.
csharp -e 'if (!System.Diagnostics.EventLog.SourceExists("ESMFSService")) System.Diagnostics.EventLog.CreateEventSource("ESMFSService", "Application");'
# The sensor provider's event source (the EventSource of the WS provider's AlertTable.csv), made once here as the two above.
csharp -e 'if (!System.Diagnostics.EventLog.SourceExists("TalbezoProviderWs")) System.Diagnostics.EventLog.CreateEventSource("TalbezoProviderWs", "Application");'
# Alert Manager WMI service, as its installer writes them: the install flags, language and
# versions, TempDir with the catalogue files (DATA\), NVBASE WorkDir with the ExpressReport(MG) and
# report-table folders, the BaseSetting tree of both methods and the MS Teams report setting key.
mkdir -p "$TalbezoDir/am" "$TalbezoDir/nvbase/AMWORK/EXP" "$TalbezoDir/nvbase/AMWORK/ReportTable"
cp -r build/bin/DATA "$TalbezoDir/am/"
csharp -e 'var hk = Microsoft.Win32.Registry.LocalMachine; var dir = Environment.GetEnvironmentVariable("TalbezoDir");
var am = hk.CreateSubKey(@"SOFTWARE\CALTETIX\TALBEZOAlertMan");
foreach (var flag in new[] { "InstAgent", "InstManager", "InstExtend", "InstExpressMG" }) am.SetValue(flag, 1);
am.SetValue("InstallType", "US"); am.SetValue("AMVer", "4.3"); am.SetValue("AMExtVer", "4.3");
am.SetValue("CopyRight", "Copyright (C) TALBEZO"); am.SetValue("TempDir", dir + "/am/");
am.CreateSubKey("AMSADM").SetValue("ServiceControl", 0);
hk.CreateSubKey(@"SOFTWARE\CALTETIX\NVBASE").SetValue("WorkDir", dir + "/nvbase/");
hk.CreateSubKey(@"SOFTWARE\CALTETIX\NVBASE\AlertViewer\ReportTable\EventTriggerReport\ReportSetting\MS Teams").SetValue("Enabled", 0);
foreach (var method in new[] { @"Receive\Receive from Agent (TCP/IP)", @"Report\ExpressReport(MG)" }) {
    var key = am.CreateSubKey(@"BaseSetting\" + method);
    foreach (var name in "BaseConfigure AddressConfigure Comment BitmapPath BaseDialogDLLName BaseDialogFunc AddressDialogDLLName AddressDialogFunc ReportDLLName ReportFunc PreLoad Resource AddressPressInfo CheckEnabledConfigure CheckEnabledDllName CheckEnabledFunc CheckScheduleConfigure CheckScheduleDllName CheckScheduleFunc".Split())
        key.SetValue(name, "");
    key.SetValue("DisplayName", method.Substring(method.IndexOf((char)92) + 1)); key.SetValue("Enabled", 0); key.SetValue("SecretReport", 0);
    key.CreateSubKey("Setting"); }
var mg = am.CreateSubKey(@"BaseSetting\Report\ExpressReport(MG)\Setting"); mg.SetValue("MDMode", "M"); mg.SetValue("Eto", "report@localhost");'
# The AM installer (installutil): the service AlertManagerWMIService, its start delay and failure actions set
# through SC (the stand-in in stubs/). Its provider classes are registered by the service itself at start.
(cd "$TalbezoDir/bin" && PATH="$OLDPWD/stubs:$PATH" mono /usr/lib/mono/4.5/installutil.exe CALTETIX.TELTELOR.AM.exe >/dev/null)
# AMRPTSet: the report settings as a user leaves them (InstAgent and TempDir are the Alert Manager's above),
# and AlertManagerMainService (another product's service, here its stand-in) as its installer installs it.
csharp -e 'var am = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(@"SOFTWARE\CALTETIX\TALBEZOAlertMan");
am.CreateSubKey(@"BaseSetting\Report\Manager (SNMP)").SetValue("Enabled", 1);
am.CreateSubKey(@"BaseSetting\Report\Manager (TCP/IP In-Band)").SetValue("Enabled", 0);
am.CreateSubKey(@"Destination\ID_LIST\SNMP01").SetValue("Method", "Manager (SNMP)");
var d = am.CreateSubKey(@"Destination\ID_LIST\TCPIP01"); d.SetValue("Method", "Manager (TCP/IP In-Band)");
d.CreateSubKey("Address").SetValue("IPorHost", "localhost"); d.CreateSubKey("Address").SetValue("PortNumber", 31134);
var e = am.CreateSubKey(@"ReportTable\EventLog\Application\LanneFenService\C0002392"); e.SetValue("ManuFlag", 1);
e.CreateSubKey("EventSetting").SetValue("Action", 0); e.CreateSubKey("EventSetting").SetValue("TrapName", "LanneFen stopped");
e.CreateSubKey(@"DestinationSetting\ID_LIST\SNMP01"); e.CreateSubKey(@"DestinationSetting\GID_LIST").Close();
var svc = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(@"SYSTEM\CurrentControlSet\Services\AlertManagerMainService");
svc.SetValue("DisplayName", "AlertManagerMainService"); svc.SetValue("Start", 2);
svc.SetValue("ImagePath", Environment.GetEnvironmentVariable("TalbezoDir") + "/bin/AlertManagerMainService.exe"); svc.Close();' >/dev/null
