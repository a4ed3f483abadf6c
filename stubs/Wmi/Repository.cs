// Stand-in for the WMI repository: the provider classes known to this process (RegisterType), the
// Win32 classes of this stand-in, and the classes recorded under HKLM\SOFTWARE\WmiStandIn\Classes
// by RegisterType or an installer, whose assembly is then loaded into the calling process.
using System.Collections.Generic;
using System.Linq;
using System.Management.Instrumentation;
using System.Reflection;
using Microsoft.Win32;

namespace System.Management
{
    internal static class Repository
    {
        private const string ClassesKey = @"SOFTWARE\WmiStandIn\Classes";
        private static readonly Dictionary<string, Type> local = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase);

        internal static IEnumerable<Type> EntityTypes(Assembly assembly)
        {
            return assembly.GetTypes().Where(t => Attribute.IsDefined(t, typeof(ManagementEntityAttribute), false));
        }

        internal static void Register(Type type)
        {
            lock (local) local[type.Name] = type;
            using (var key = Registry.LocalMachine.CreateSubKey(ClassesKey + "\\" + type.Name))
            {
                key.SetValue("Assembly", type.Assembly.Location);
                key.SetValue("Type", type.FullName);
            }
        }

        internal static void Unregister(Type type)
        {
            lock (local) local.Remove(type.Name);
            Registry.LocalMachine.DeleteSubKeyTree(ClassesKey + "\\" + type.Name, false);
        }

        internal static Type Find(string className)
        {
            lock (local)
            {
                if (local.TryGetValue(className, out var type)) return type;
            }
            var builtin = EntityTypes(typeof(Repository).Assembly).FirstOrDefault(t => string.Equals(t.Name, className, StringComparison.OrdinalIgnoreCase));
            if (builtin != null) return builtin;
            lock (local)
            using (var key = Registry.LocalMachine.OpenSubKey(ClassesKey + "\\" + className))
            {
                if (key == null) return null;
                var path = (string)key.GetValue("Assembly");
                var typeName = (string)key.GetValue("Type");
                var name = AssemblyName.GetAssemblyName(path).Name;
                var assembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == name) ?? Assembly.LoadFrom(path);
                return assembly.GetType(typeName);
            }
        }

        internal static Type Resolve(string className)
        {
            return Find(className) ?? throw new ManagementException(ManagementStatus.NotFound, "Not found: " + className);
        }
    }
}
