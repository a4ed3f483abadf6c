// Stand-in for Windows' WMI class Win32_LogicalDisk: this machine's mounted drives as Mono's DriveInfo names them,
// with their size and free space in bytes (none for a drive that is not ready).
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management.Instrumentation;

namespace System.Management
{
    [ManagementEntity]
    public class Win32_LogicalDisk
    {
        [ManagementKey]
        public string DeviceID { get; private set; }

        [ManagementProbe]
        public ulong? Size { get; private set; }

        [ManagementProbe]
        public ulong? FreeSpace { get; private set; }

        [ManagementEnumerator]
        public static IEnumerable<Win32_LogicalDisk> Enumerate()
        {
            return DriveInfo.GetDrives().Select(d => d.IsReady
                ? new Win32_LogicalDisk { DeviceID = d.Name, Size = (ulong)d.TotalSize, FreeSpace = (ulong)d.TotalFreeSpace }
                : new Win32_LogicalDisk { DeviceID = d.Name });
        }
    }
}
