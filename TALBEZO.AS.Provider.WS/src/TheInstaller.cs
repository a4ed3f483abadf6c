/*
 * Marked RunInstaller so installation tools register this assembly's WMI management
 * instrumentation through the default management installer.
 */
using System.Management.Instrumentation;
using System.Configuration.Install;

[System.ComponentModel.RunInstaller(true)]
public class TheInstaller : DefaultManagementInstaller {
    public TheInstaller () {}
}
