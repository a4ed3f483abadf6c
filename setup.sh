#!/usr/bin/env bash
# Lays out %TalbezoDir% as the product's installer does on Windows: bin\ with the assemblies and the
# shipped data files, log\ for the trace logs, and the folders of Mono's registry and event log.
set -eu
: "${TalbezoDir:?set the environment of the README first}"
cd "$(dirname "$0")"
mkdir -p "$TalbezoDir/log" "$MONO_REGISTRY_PATH" "${MONO_EVENTLOG_TYPE#local:}"
rm -rf "$TalbezoDir/bin"
cp -r build/bin "$TalbezoDir/bin"
# GatewayAgent (another product, issue 7): its installer puts nm.exe (here the stand-in) in InstallAddress and
# writes InstallAddress and its uninstall entry, whose DisplayVersion TALBEZO_GWASetting takes as its version.
mkdir -p "$TalbezoDir/GatewayAgent" && cp stubs/GatewayAgent/nm.exe "$TalbezoDir/GatewayAgent/"
csharp -e 'Microsoft.Win32.Registry.SetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\CALTETIX\GatewayAgent", "InstallAddress", Environment.GetEnvironmentVariable("TalbezoDir") + "/GatewayAgent/");'
csharp -e 'Microsoft.Win32.Registry.SetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\GatewayAgent", "DisplayName", "CALTETIX ICT Device Visualize Service Agent"); Microsoft.Win32.Registry.SetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\GatewayAgent", "DisplayVersion", "1.0.0");'
# The report-setting and GatewayAgent-setting WMI providers, as the product's installer registers them.
for p in ReportSetting GWA; do (cd "$TalbezoDir/bin" && mono /usr/lib/mono/4.5/installutil.exe TALBEZO.AS.Provider.$p.dll >/dev/null); done
# The SMBIOS driver's installer puts esmsswmi.dll in the System folder (on Mono: %TalbezoDir%\bin).
ln -sf libesmsswmi.so "$TalbezoDir/bin/esmsswmi.dll"
