// Stand-in for the Unity engine (UnityEngine): SystemInfo, facts about the machine read from the running system
// (no graphics device here: the graphics fields describe Unity's "Null Device").
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
    public static class SystemInfo
    {
        private static string s_DeviceId;
        private static string s_ProcessorType;
        private static int s_ProcessorFrequency = -1;

        public static string deviceName { get { return Environment.MachineName; } }

        /// <summary>Stable for a machine: a hash of the OS machine id (or of the machine and user names).</summary>
        public static string deviceUniqueIdentifier
        {
            get
            {
                if (s_DeviceId != null) return s_DeviceId;
                string source = null;
                foreach (string p in new[] { "/etc/machine-id", "/var/lib/dbus/machine-id" })
                {
                    try { if (File.Exists(p)) { source = File.ReadAllText(p).Trim(); break; } }
                    catch (Exception) { }
                }
                if (string.IsNullOrEmpty(source)) source = Environment.MachineName + "/" + Environment.UserName + "/" + RuntimeInformation.OSDescription;
                using (SHA1 sha = SHA1.Create())
                {
                    byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(source));
                    StringBuilder sb = new StringBuilder();
                    foreach (byte b in hash) sb.Append(b.ToString("x2"));
                    s_DeviceId = sb.ToString();
                }
                return s_DeviceId;
            }
        }

        public static string operatingSystem
        {
            get { return RuntimeInformation.OSDescription + (Environment.Is64BitOperatingSystem ? " 64bit" : ""); }
        }

        public static string processorType
        {
            get
            {
                if (s_ProcessorType != null) return s_ProcessorType;
                string name = ReadCpuInfo("model name");
                if (string.IsNullOrEmpty(name)) name = Environment.GetEnvironmentVariable("PROCESSOR_IDENTIFIER");
                if (string.IsNullOrEmpty(name)) name = RuntimeInformation.ProcessArchitecture.ToString();
                s_ProcessorType = name;
                return s_ProcessorType;
            }
        }

        public static int processorCount { get { return Environment.ProcessorCount; } }

        /// <summary>In MHz; 0 where the system does not tell.</summary>
        public static int processorFrequency
        {
            get
            {
                if (s_ProcessorFrequency >= 0) return s_ProcessorFrequency;
                int mhz = 0;
                try
                {
                    string max = "/sys/devices/system/cpu/cpu0/cpufreq/cpuinfo_max_freq";
                    if (File.Exists(max)) mhz = (int)(long.Parse(File.ReadAllText(max).Trim()) / 1000);
                }
                catch (Exception) { }
                if (mhz == 0)
                {
                    string v = ReadCpuInfo("cpu MHz");
                    double d;
                    if (v != null && double.TryParse(v, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out d)) mhz = (int)d;
                }
                s_ProcessorFrequency = mhz;
                return mhz;
            }
        }

        /// <summary>In MB.</summary>
        public static int systemMemorySize
        {
            // Reads the .NET GC's figure for available memory, which can be a container or heap
            // limit. Unity reports the machine's physical memory.
            get { return (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024L * 1024L)); }
        }

        public static string graphicsDeviceName { get { return "Null Device"; } }
        public static string graphicsDeviceVendor { get { return "Unity Technologies"; } }
        public static string graphicsDeviceVersion { get { return "NULL 1.0 [1.0]"; } }
        public static int graphicsMemorySize { get { return 0; } }
        public static int graphicsShaderLevel { get { return 0; } }

        private static string ReadCpuInfo(string key)
        {
            try
            {
                if (!File.Exists("/proc/cpuinfo")) return null;
                foreach (string line in File.ReadAllLines("/proc/cpuinfo"))
                {
                    int colon = line.IndexOf(':');
                    if (colon < 0) continue;
                    if (line.Substring(0, colon).Trim() == key) return line.Substring(colon + 1).Trim();
                }
            }
            catch (Exception) { }
            return null;
        }
    }
}
