// Stand-in for the WMI client classes of System.Management. They do the work of WMI inside the calling
// process: instances come from the provider class's [ManagementEnumerator] or [ManagementBind],
// properties from its probes, methods from its tasks.
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Management.Instrumentation;
using System.Reflection;
using System.Text;

namespace System.Management
{
    public enum ManagementStatus
    {
        NoError = 0,
        Failed = unchecked((int)0x80041001),
        NotFound = unchecked((int)0x80041002),
        InvalidMethod = unchecked((int)0x80041055),
    }

    public class ManagementException : SystemException
    {
        internal ManagementException(ManagementStatus status, string message, Exception inner = null) : base(message, inner)
        {
            ErrorCode = status;
        }

        public ManagementStatus ErrorCode { get; }
    }

    public class ObjectGetOptions { }

    public class ManagementScope
    {
        public ManagementScope(string path) { Path = path; }
        internal string Path { get; }
    }

    public class ObjectQuery
    {
        public ObjectQuery(string query) { QueryString = query; }
        internal string QueryString { get; }
    }

    public class ManagementObjectCollection : IEnumerable, IDisposable
    {
        private readonly List<ManagementObject> items;
        internal ManagementObjectCollection(List<ManagementObject> items) { this.items = items; }
        public int Count => items.Count;
        public IEnumerator GetEnumerator() => items.GetEnumerator();
        public void Dispose() { }
    }

    public class ManagementObjectSearcher : IDisposable
    {
        private readonly ObjectQuery query;
        /// <summary>
        /// The scope is ignored: only the class name after FROM is used, whereas the .NET class
        /// runs the query in the scope's namespace.
        /// </summary>
        public ManagementObjectSearcher(ManagementScope scope, ObjectQuery query) { this.query = query; }

        public ManagementObjectCollection Get()
        {
            // Any WHERE clause is dropped, so every instance of the class is returned. For "SELECT
            // * FROM Foo WHERE Name='x'", words[from + 1] is "Foo" and all Foo instances come
            // back, unlike .NET, which filters them.
            var words = query.QueryString.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            var from = Array.FindIndex(words, w => w.Equals("FROM", StringComparison.OrdinalIgnoreCase));
            return new ManagementClass(words[from + 1]).GetInstances();
        }

        public void Dispose() { }
    }

    public class ManagementObject : IDisposable
    {
        private const BindingFlags All = BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static | BindingFlags.FlattenHierarchy;
        private readonly Dictionary<string, object> changes = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        private readonly string path;
        internal string ClassName;
        internal Type EntityType;
        internal object Instance;
        private Host remote;

        public ManagementObject(string path)
        {
            this.path = path;
            ClassName = ParsePath(path, out _);
        }

        internal ManagementObject(Type type, object instance)
        {
            EntityType = type;
            ClassName = type.Name;
            Instance = instance;
        }

        public object this[string propertyName]
        {
            get
            {
                if (Forward(out var host)) return Host.Result(host.Get(this is ManagementClass, path, propertyName));
                var member = FindMember(propertyName);
                return Call(() => member is PropertyInfo p ? p.GetValue(Instance, null) : ((FieldInfo)member).GetValue(Instance));
            }
            // The value is only recorded until Put. A get before Put still reads the provider's
            // current value, unlike the .NET class, which returns the value just set.
            set { changes[propertyName] = value; }
        }

        public object GetPropertyValue(string propertyName) => this[propertyName];

        public void Put()
        {
            if (Forward(out var host))
            {
                Host.Result(host.Put(path, new Dictionary<string, object>(changes)));
                changes.Clear();
                return;
            }
            // Only the members set since the last Put are written, each through the provider
            // class's own property or field, while the .NET class sends the whole instance to WMI.
            // A member without [ManagementConfiguration] throws, and any changes earlier in the
            // loop stay written.
            foreach (var change in changes)
            {
                var member = FindMember(change.Key);
                if (!Attribute.IsDefined(member, typeof(ManagementConfigurationAttribute), true))
                    throw new ManagementException(ManagementStatus.Failed, change.Key + " is read-only.");
                if (member is PropertyInfo p) Call(() => { p.SetValue(Instance, Convert(change.Value, p.PropertyType), null); return null; });
                else Call(() => { ((FieldInfo)member).SetValue(Instance, Convert(change.Value, ((FieldInfo)member).FieldType)); return null; });
            }
            changes.Clear();
        }

        public object InvokeMethod(string methodName, object[] args)
        {
            if (Forward(out var host))
            {
                var done = (object[])Host.Result(host.Invoke(this is ManagementClass, path, methodName, args));
                if (args != null) Array.Copy(done, 1, args, 0, args.Length);
                return done[0];
            }
            Bind();
            var method = EntityType.GetMethods(All).FirstOrDefault(m => Attribute.IsDefined(m, typeof(ManagementTaskAttribute), true)
                && string.Equals(m.Name, methodName, StringComparison.OrdinalIgnoreCase) && (m.IsStatic || Instance != null))
                ?? throw new ManagementException(ManagementStatus.InvalidMethod, "Invalid method: " + ClassName + "." + methodName);
            var parameters = method.GetParameters();
            var callArgs = new object[parameters.Length];
            for (int i = 0; i < parameters.Length; i++)
            {
                if (!parameters[i].IsOut) callArgs[i] = Convert(args != null && i < args.Length ? args[i] : null, parameters[i].ParameterType);
            }
            var result = Call(() => method.Invoke(method.IsStatic ? null : Instance, callArgs));
            for (int i = 0; i < parameters.Length && args != null && i < args.Length; i++)
            {
                if (parameters[i].ParameterType.IsByRef) args[i] = callArgs[i];
            }
            return result;
        }

        public void Dispose() { }

        /// <summary>True when another process hosts the class's provider (Host.cs).</summary>
        internal bool Forward(out Host host)
        {
            host = remote ?? (remote = path == null ? null : Host.For(Repository.Resolve(ClassName).Assembly));
            return host != null;
        }

        internal virtual void Bind()
        {
            if (EntityType != null) return;
            var type = Repository.Resolve(ClassName);
            ParsePath(path, out var keys);
            object instance;
            var bind = FindBind(type);
            if (bind != null && (keys != null || bind.GetParameters().Length == 0))
            {
                var parameters = bind.GetParameters();
                var values = new object[parameters.Length];
                for (int i = 0; i < parameters.Length; i++)
                {
                    var name = parameters[i].GetCustomAttribute<ManagementNameAttribute>()?.Name ?? parameters[i].Name;
                    var key = keys?.FirstOrDefault(k => string.Equals(k.Key, name, StringComparison.OrdinalIgnoreCase));
                    values[i] = Convert(key?.Value, parameters[i].ParameterType);
                }
                instance = Call(() => bind is ConstructorInfo c ? c.Invoke(values) : bind.Invoke(null, values));
            }
            else
            {
                instance = ManagementClass.Enumerate(type).FirstOrDefault(o => keys == null
                    || keys.All(k => string.Equals(System.Convert.ToString(o[k.Key], CultureInfo.InvariantCulture), k.Value, StringComparison.OrdinalIgnoreCase)))?.Instance;
            }
            if (instance == null) throw new ManagementException(ManagementStatus.NotFound, "Not found: " + path);
            EntityType = type;
            Instance = instance;
        }

        internal static MethodBase FindBind(Type type)
        {
            return (MethodBase)type.GetConstructors().FirstOrDefault(c => Attribute.IsDefined(c, typeof(ManagementBindAttribute)))
                ?? FindStatic(type, typeof(ManagementBindAttribute));
        }

        /// <summary>The public static method marked with the attribute, looked for in the class first, then in its bases.</summary>
        internal static MethodInfo FindStatic(Type type, Type attribute)
        {
            for (var t = type; t != null; t = t.BaseType)
            {
                var method = t.GetMethods(BindingFlags.Public | BindingFlags.Static | BindingFlags.DeclaredOnly).FirstOrDefault(m => Attribute.IsDefined(m, attribute));
                if (method != null) return method;
            }
            return null;
        }

        internal static object Call(Func<object> call)
        {
            try
            {
                return call();
            }
            catch (TargetInvocationException e)
            {
                throw new ManagementException(ManagementStatus.Failed, "Provider failure: " + e.InnerException.Message, e.InnerException);
            }
        }

        private MemberInfo FindMember(string propertyName)
        {
            Bind();
            return EntityType.GetMembers(All).Where(m => m is PropertyInfo || m is FieldInfo).FirstOrDefault(m =>
                (Attribute.IsDefined(m, typeof(ManagementProbeAttribute), true) || Attribute.IsDefined(m, typeof(ManagementConfigurationAttribute), true)
                 || Attribute.IsDefined(m, typeof(ManagementKeyAttribute), true))
                && string.Equals(m.GetCustomAttribute<ManagementNameAttribute>(true)?.Name ?? m.Name, propertyName, StringComparison.OrdinalIgnoreCase))
                ?? throw new ManagementException(ManagementStatus.NotFound, "Not found: " + ClassName + "." + propertyName);
        }

        private static object Convert(object value, Type type)
        {
            if (type.IsByRef) type = type.GetElementType();
            if (value == null) return type.IsValueType ? Activator.CreateInstance(type) : null;
            if (type.IsInstanceOfType(value)) return value;
            if (type.IsArray && value is Array array)
            {
                var converted = Array.CreateInstance(type.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++) converted.SetValue(Convert(array.GetValue(i), type.GetElementType()), i);
                return converted;
            }
            return System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }

        /// <summary>Splits "[\\server\namespace:]Class[.Key=value,...|=@]" into the class name and its keys.</summary>
        private static string ParsePath(string path, out List<KeyValuePair<string, string>> keys)
        {
            keys = null;
            int end = path.IndexOfAny(new[] { '.', '=' });
            int start = path.LastIndexOf(':', end < 0 ? path.Length - 1 : end) + 1;
            if (end < 0) return path.Substring(start);
            var className = path.Substring(start, end - start);
            if (path[end] == '=') return className;
            keys = new List<KeyValuePair<string, string>>();
            int i = end + 1;
            while (i < path.Length)
            {
                int eq = path.IndexOf('=', i);
                var name = path.Substring(i, eq - i).Trim();
                var value = new StringBuilder();
                i = eq + 1;
                if (i < path.Length && path[i] == '"')
                {
                    for (i++; i < path.Length && path[i] != '"'; i++)
                    {
                        if (path[i] == '\\' && i + 1 < path.Length) i++;
                        value.Append(path[i]);
                    }
                    i++;
                }
                else
                {
                    for (; i < path.Length && path[i] != ','; i++) value.Append(path[i]);
                }
                keys.Add(new KeyValuePair<string, string>(name, value.ToString().Trim()));
                if (i < path.Length && path[i] == ',') i++;
            }
            return className;
        }
    }

    public class ManagementClass : ManagementObject
    {
        public ManagementClass(string path) : base(path) { }

        /// <summary>
        /// Scope and options are ignored and the class is found by its name alone, whereas the .NET
        /// class binds it in the given namespace with those options.
        /// </summary>
        public ManagementClass(string scope, string path, ObjectGetOptions options) : base(path) { }

        public ManagementObjectCollection GetInstances()
        {
            if (Forward(out var host)) return new ManagementObjectCollection(((string[])Host.Result(host.Instances(ClassName))).Select(p => new ManagementObject(p)).ToList());
            return new ManagementObjectCollection(Enumerate(Repository.Resolve(ClassName)).ToList());
        }

        internal override void Bind()
        {
            if (EntityType == null) EntityType = Repository.Resolve(ClassName);
        }

        internal static IEnumerable<ManagementObject> Enumerate(Type type)
        {
            var enumerator = FindStatic(type, typeof(ManagementEnumeratorAttribute));
            IEnumerable items;
            if (enumerator != null)
            {
                items = (IEnumerable)Call(() => enumerator.Invoke(null, null));
            }
            else
            {
                var bind = FindBind(type);
                var entity = type.GetCustomAttribute<ManagementEntityAttribute>(false);
                items = entity != null && entity.Singleton && bind != null && bind.GetParameters().Length == 0
                    ? new[] { Call(() => bind is ConstructorInfo c ? c.Invoke(null) : bind.Invoke(null, null)) }
                    : null;
            }
            return (items ?? new object[0]).Cast<object>().Where(o => o != null).Select(o => new ManagementObject(o.GetType(), o));
        }
    }
}
