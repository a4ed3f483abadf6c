// Stand-in for the WMI.NET provider extension (System.Management.Instrumentation): the attributes that
// mark provider classes, InstrumentationManager and DefaultManagementInstaller. Registering a class
// records it in the stand-in's repository, where ManagementClass/ManagementObject find it, and makes this
// process the host of its provider (Host.cs).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration.Install;

namespace System.Management.Instrumentation
{
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class ManagementEntityAttribute : Attribute
    {
        public bool Singleton { get; set; }
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Method)]
    public sealed class ManagementKeyAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Method)]
    public sealed class ManagementProbeAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Method)]
    public sealed class ManagementConfigurationAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ManagementTaskAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Constructor)]
    public sealed class ManagementBindAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ManagementEnumeratorAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Method | AttributeTargets.Parameter)]
    public sealed class ManagementNameAttribute : Attribute
    {
        public ManagementNameAttribute(string name) { Name = name; }
        public string Name { get; }
    }

    public class InstrumentationException : Exception
    {
        public InstrumentationException() : base("Provider failure.") { }
    }

    public static class InstrumentationManager
    {
        public static void RegisterType(Type managementType)
        {
            if (!Attribute.IsDefined(managementType, typeof(ManagementEntityAttribute), false))
                throw new ArgumentException(managementType.FullName + " is not a management entity.");
            Repository.Register(managementType);
            Host.Register(managementType.Assembly, true);
        }

        public static void UnregisterType(Type managementType)
        {
            Repository.Unregister(managementType);
            Host.Register(managementType.Assembly, false);
        }
    }

    /// <summary>Installs (installutil) the entity classes of the installer's assembly into the repository.</summary>
    /// <remarks>The classes of an executable are a decoupled provider: they run only while its own process has
    /// registered them (InstrumentationManager.RegisterType), so the installer records none of them.</remarks>
    public class DefaultManagementInstaller : Installer
    {
        public override void Install(IDictionary stateSaver)
        {
            foreach (var t in HostedTypes()) Repository.Register(t);
            base.Install(stateSaver);
        }

        public override void Uninstall(IDictionary savedState)
        {
            foreach (var t in HostedTypes()) Repository.Unregister(t);
            base.Uninstall(savedState);
        }

        private IEnumerable<Type> HostedTypes()
        {
            return GetType().Assembly.EntryPoint == null ? Repository.EntityTypes(GetType().Assembly) : new Type[0];
        }
    }
}
