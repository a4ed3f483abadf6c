// Stand-in for Windows' WMI class Win32_ComputerSystemProduct: the machine's UUID, taken from /etc/machine-id.
using System.Collections.Generic;
using System.IO;
using System.Management.Instrumentation;

namespace System.Management
{
    [ManagementEntity]
    public class Win32_ComputerSystemProduct
    {
        /// <summary>
        /// Only UUID is defined, unlike Windows' class, which also has Name, Vendor, Version and
        /// IdentifyingNumber.
        /// </summary>
        [ManagementKey]
        public string UUID { get; private set; }

        [ManagementEnumerator]
        public static IEnumerable<Win32_ComputerSystemProduct> Enumerate()
        {
            yield return new Win32_ComputerSystemProduct { UUID = Guid.ParseExact(File.ReadAllText("/etc/machine-id").Trim(), "N").ToString("D").ToUpperInvariant() };
        }
    }
}
