// Stand-in for the Windows registry: an in-memory, thread-safe tree of keys and values whose names are
// case-insensitive, as in the real registry. Only the members that the plugin and the example call.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Win32
{
    public enum RegistryHive
    {
        ClassesRoot = -2147483648,
        CurrentUser = -2147483647,
        LocalMachine = -2147483646,
        Users = -2147483645,
        CurrentConfig = -2147483643
    }

    public enum RegistryView
    {
        Default = 0,
        Registry64 = 256,
        Registry32 = 512
    }

    public sealed class RegistryKey : IDisposable
    {
        private sealed class Node
        {
            public readonly Dictionary<string, Node> SubKeys = new(StringComparer.OrdinalIgnoreCase);
            public readonly Dictionary<string, object> Values = new(StringComparer.OrdinalIgnoreCase);
        }

        private static readonly object Sync = new();
        /// <summary>
        /// All keys live in this static dictionary, held in memory for the running process only,
        /// unlike the real registry, which persists them.
        /// </summary>
        private static readonly Dictionary<RegistryHive, Node> Hives = new();

        private readonly Node _node;
        private readonly bool _writable;

        private RegistryKey(string name, Node node, bool writable)
        {
            Name = name;
            _node = node;
            _writable = writable;
        }

        public string Name { get; }

        /// <summary>
        /// The view argument is ignored here; on Windows the real method opens the 32-bit or 64-bit
        /// view that it names.
        /// </summary>
        public static RegistryKey OpenBaseKey(RegistryHive hKey, RegistryView view)
        {
            lock (Sync)
            {
                if (!Hives.TryGetValue(hKey, out var root))
                {
                    Hives[hKey] = root = new Node();
                }
                return new RegistryKey("HKEY_" + string.Concat(hKey.ToString().Select(c => char.IsUpper(c) ? "_" + c : c.ToString())).TrimStart('_').ToUpperInvariant(), root, true);
            }
        }

        public RegistryKey OpenSubKey(string name)
        {
            return OpenSubKey(name, false);
        }

        public RegistryKey OpenSubKey(string name, bool writable)
        {
            lock (Sync)
            {
                var node = _node;
                foreach (var part in Split(name))
                {
                    if (!node.SubKeys.TryGetValue(part, out node))
                    {
                        return null;
                    }
                }
                return new RegistryKey(Name + "\\" + string.Join("\\", Split(name)), node, writable);
            }
        }

        public RegistryKey CreateSubKey(string subkey)
        {
            lock (Sync)
            {
                CheckWritable();
                var node = _node;
                foreach (var part in Split(subkey))
                {
                    if (!node.SubKeys.TryGetValue(part, out var child))
                    {
                        node.SubKeys[part] = child = new Node();
                    }
                    node = child;
                }
                return new RegistryKey(Name + "\\" + string.Join("\\", Split(subkey)), node, true);
            }
        }

        public object GetValue(string name)
        {
            lock (Sync)
            {
                return _node.Values.TryGetValue(name ?? string.Empty, out var value) ? value : null;
            }
        }

        public string[] GetValueNames()
        {
            lock (Sync)
            {
                return _node.Values.Keys.ToArray();
            }
        }

        public void SetValue(string name, object value)
        {
            ArgumentNullException.ThrowIfNull(value);
            lock (Sync)
            {
                CheckWritable();
                // The object is stored as given, so GetValue returns that same type; the real
                // SetValue keeps int, string, string[] and byte[] but stores other types, such as
                // long, as their string form.
                _node.Values[name ?? string.Empty] = value;
            }
        }

        public void DeleteSubKeyTree(string subkey, bool throwOnMissingSubKey)
        {
            lock (Sync)
            {
                CheckWritable();
                var parts = Split(subkey);
                var parent = _node;
                foreach (var part in parts.Take(parts.Length - 1))
                {
                    if (!parent.SubKeys.TryGetValue(part, out parent))
                    {
                        break;
                    }
                }
                if ((parent == null || !parent.SubKeys.Remove(parts[^1])) && throwOnMissingSubKey)
                {
                    throw new ArgumentException("The subkey does not exist: " + subkey);
                }
            }
        }

        public void Dispose()
        {
        }

        private void CheckWritable()
        {
            if (!_writable)
            {
                throw new UnauthorizedAccessException("Cannot write to the registry key " + Name + ".");
            }
        }

        private static string[] Split(string name)
        {
            return name.Split('\\', StringSplitOptions.RemoveEmptyEntries);
        }
    }
}
