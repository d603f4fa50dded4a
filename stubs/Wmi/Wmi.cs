// Stand-in for WMI (System.Management), whose Mono version throws NotImplementedException. It
// answers the classes DT_LispExtension's jobs ask for from this machine: network adapters and MACs
// from /sys/class/net, the root file system's volume id, and disks from /sys/block. Not the real library; see README.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace System.Management
{
    public class PropertyData
    {
        internal PropertyData(string name, object value) { Name = name; Value = value; }
        public string Name { get; }
        public object Value { get; }
    }

    public class PropertyDataCollection : IEnumerable
    {
        internal readonly List<PropertyData> Items = new List<PropertyData>();
        public PropertyData this[string name]
        {
            get
            {
                var p = Items.FirstOrDefault(x => string.Equals(x.Name, name, StringComparison.OrdinalIgnoreCase));
                if (p == null) throw new ManagementException("Not found");
                return p;
            }
        }
        public IEnumerator GetEnumerator() { return Items.GetEnumerator(); }
    }

    public class ManagementException : Exception { public ManagementException(string message) : base(message) { } }

    public class ManagementObject : IDisposable
    {
        readonly string path;
        public ManagementObject(string path) { this.path = path; }
        internal ManagementObject(IEnumerable<KeyValuePair<string, object>> values)
        {
            foreach (var v in values) Properties.Items.Add(new PropertyData(v.Key, v.Value));
        }
        public PropertyDataCollection Properties { get; } = new PropertyDataCollection();
        public object this[string propertyName] { get { return Properties[propertyName].Value; } }
        public object GetPropertyValue(string propertyName) { return this[propertyName]; }

        /// <summary>Binds a path of the form class.key="value" to the instance with that key.</summary>
        public void Get()
        {
            int dot = path.IndexOf('.'), eq = path.IndexOf('=');
            if (dot < 0 || eq < dot) throw new ManagementException("Invalid object path");
            // Only a single key="value" pair is parsed, and it is compared as text ignoring case;
            // WMI also accepts paths that name several keys, which this stub does not split.
            string cls = path.Substring(0, dot), key = path.Substring(dot + 1, eq - dot - 1), value = path.Substring(eq + 1).Trim('"');
            var match = Machine.Instances(cls).FirstOrDefault(o => string.Equals(Convert.ToString(o[key]), value, StringComparison.OrdinalIgnoreCase));
            if (match == null) throw new ManagementException("Not found");
            Properties.Items.Clear();
            Properties.Items.AddRange(match.Properties.Items);
        }
        public void Dispose() { }
    }

    public class ManagementObjectCollection : IEnumerable
    {
        readonly List<ManagementObject> items;
        internal ManagementObjectCollection(List<ManagementObject> items) { this.items = items; }
        public IEnumerator GetEnumerator() { return items.GetEnumerator(); }
    }

    public class ManagementClass
    {
        readonly string name;
        public ManagementClass(string path) { name = path; }
        public ManagementObjectCollection GetInstances() { return new ManagementObjectCollection(Machine.Instances(name)); }
        /// <summary>The class's property names (values empty).</summary>
        public PropertyDataCollection Properties
        {
            get
            {
                var c = new PropertyDataCollection();
                foreach (var n in Machine.PropertyNames(name)) c.Items.Add(new PropertyData(n, null));
                return c;
            }
        }
    }

    /// <summary>The WMI classes answered from this machine.</summary>
    static class Machine
    {
        static string Read(string path) { try { return File.ReadAllText(path).Trim(); } catch (IOException) { return null; } catch (UnauthorizedAccessException) { return null; } }

        internal static string[] PropertyNames(string cls)
        {
            switch (cls.ToLowerInvariant())
            {
                case "win32_networkadapterconfiguration": return new[] { "Description", "IPEnabled", "MacAddress" };
                case "win32_logicaldisk": return new[] { "DeviceID", "VolumeSerialNumber" };
                case "win32_diskdrive": return new[] { "Caption", "DeviceID", "Model", "Partitions", "Size", "BytesPerSector", "MediaType" };
                default: throw new ManagementException("Invalid class");
            }
        }

        static ManagementObject Make(string cls, params object[] values)
        {
            return new ManagementObject(PropertyNames(cls).Select((n, i) => new KeyValuePair<string, object>(n, values[i])));
        }

        internal static List<ManagementObject> Instances(string cls)
        {
            var list = new List<ManagementObject>();
            switch (cls.ToLowerInvariant())
            {
                case "win32_networkadapterconfiguration":
                    // An adapter is IP-enabled when it is up and not the loopback.
                    foreach (var dir in Directory.GetDirectories("/sys/class/net").OrderBy(d => d))
                    {
                        // Description is the interface name here, and an adapter with no readable
                        // address gets "", where WMI gives the adapter's description and a null
                        // MacAddress.
                        string name = Path.GetFileName(dir), mac = (Read(dir + "/address") ?? "").ToUpperInvariant();
                        bool up = Read(dir + "/operstate") == "up" && name != "lo";
                        list.Add(Make(cls, name, up, mac));
                    }
                    break;
                case "win32_logicaldisk":
                    // Only one logical disk is answered, always named C: and standing for the root
                    // file system; WMI lists each logical disk of the machine.
                    list.Add(Make(cls, "C:", RootVolumeSerial()));
                    break;
                case "win32_diskdrive":
                    foreach (var dir in Directory.GetDirectories("/sys/block").OrderBy(d => d))
                    {
                        string name = Path.GetFileName(dir);
                        if (!File.Exists(dir + "/size") || !Directory.Exists(dir + "/device")) continue; // drives only, no loop or RAM devices
                        long sectors = long.Parse(Read(dir + "/size") ?? "0");
                        string model = Read(dir + "/device/model") ?? name;
                        int parts = Directory.GetDirectories(dir).Count(d => Path.GetFileName(d).StartsWith(name));
                        string media = Read(dir + "/removable") == "1" ? "Removable Media" : "Fixed hard disk media";
                        // DeviceID is a /dev path here and Caption repeats the model, where WMI
                        // gives device ids of the form \\.\PHYSICALDRIVEn.
                        list.Add(Make(cls, model, "/dev/" + name, model, parts, (ulong)sectors * 512, uint.Parse(Read(dir + "/queue/logical_block_size") ?? "512"), media));
                    }
                    break;
                default: throw new ManagementException("Invalid class");
            }
            return list;
        }

        [DllImport("libc", SetLastError = true)]
        static extern int statvfs(string path, byte[] buf);

        /// <summary>The root file system's id (statvfs f_fsid), as eight hex digits.</summary>
        static string RootVolumeSerial()
        {
            var buf = new byte[256];
            if (statvfs("/", buf) != 0) throw new ManagementException("statvfs failed");
            // 64-bit glibc: eight 8-byte fields precede f_fsid.
            ulong fsid = BitConverter.ToUInt64(buf, 64);
            return ((uint)(fsid ^ (fsid >> 32))).ToString("X8");
        }
    }
}
