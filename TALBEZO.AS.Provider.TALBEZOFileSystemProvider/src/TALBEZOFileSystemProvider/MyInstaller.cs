/*
 * Lets installutil register this assembly's WMI classes with default settings.
 */
using System.ComponentModel;
using System.Management.Instrumentation;

namespace TALBEZO.AS.Provider.TALBEZOFileSystemProvider
{
	[RunInstaller(true)]
	public class MyInstaller : DefaultManagementInstaller
	{
	}
}
