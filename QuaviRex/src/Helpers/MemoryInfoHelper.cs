using System;
using System.Runtime.InteropServices;

namespace QuaviRex.Helpers
{
    /// <summary>
    /// Snapshot of the system memory status, taken when constructed (all zero when unknown).
    /// </summary>
    public class MemoryInfoHelper
    {
        [StructLayout(LayoutKind.Sequential)]
        private struct MEMORYSTATUSEX
        {
            public uint dwLength;
            public uint dwMemoryLoad;
            public ulong ullTotalPhys;
            public ulong ullAvailPhys;
            public ulong ullTotalPageFile;
            public ulong ullAvailPageFile;
            public ulong ullTotalVirtual;
            public ulong ullAvailVirtual;
            public ulong ullAvailExtendedVirtual;
        }

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool GlobalMemoryStatusEx(ref MEMORYSTATUSEX lpBuffer);

        /// <summary>Percent of physical memory in use (0-100).</summary>
        public uint MemoryLoad { get; }
        /// <summary>Bytes of physical memory.</summary>
        public ulong TotalPhysical { get; }
        /// <summary>Bytes of physical memory free.</summary>
        public ulong AvailablePhysical { get; }

        public MemoryInfoHelper()
        {
            try
            {
                MEMORYSTATUSEX status = new MEMORYSTATUSEX();
                status.dwLength = (uint)Marshal.SizeOf(typeof(MEMORYSTATUSEX));
                if (GlobalMemoryStatusEx(ref status))
                {
                    MemoryLoad = status.dwMemoryLoad;
                    TotalPhysical = status.ullTotalPhys;
                    AvailablePhysical = status.ullAvailPhys;
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
