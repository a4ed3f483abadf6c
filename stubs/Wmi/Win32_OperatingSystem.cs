// Stand-in for WMI's Win32_OperatingSystem: the memory figures (KB) of this machine from /proc/meminfo.
// Physical = MemTotal/MemAvailable, paging files = SwapTotal/SwapFree, virtual = the sum of the two.
using System.Collections.Generic;
using System.IO;
using System.Management.Instrumentation;

namespace System.Management
{
    /// <summary>
    /// Declared a singleton with no key and only memory figures, unlike Windows' class, which is
    /// keyed by Name and has many more properties.
    /// </summary>
    [ManagementEntity(Singleton = true)]
    public class Win32_OperatingSystem
    {
        private readonly Dictionary<string, ulong> kb = new Dictionary<string, ulong>();

        [ManagementBind]
        public Win32_OperatingSystem()
        {
            foreach (var line in File.ReadAllLines("/proc/meminfo"))
            {
                var parts = line.Split(new[] { ':', ' ' }, StringSplitOptions.RemoveEmptyEntries);
                kb[parts[0]] = ulong.Parse(parts[1]);
            }
        }

        [ManagementProbe]
        public ulong TotalVisibleMemorySize => kb["MemTotal"];

        [ManagementProbe]
        public ulong FreePhysicalMemory => kb["MemAvailable"];

        [ManagementProbe]
        public ulong SizeStoredInPagingFiles => kb["SwapTotal"];

        [ManagementProbe]
        public ulong FreeSpaceInPagingFiles => kb["SwapFree"];

        [ManagementProbe]
        public ulong TotalVirtualMemorySize => TotalVisibleMemorySize + SizeStoredInPagingFiles;

        [ManagementProbe]
        public ulong FreeVirtualMemory => FreePhysicalMemory + FreeSpaceInPagingFiles;
    }
}
