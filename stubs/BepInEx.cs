// Replacement for the BepInEx mod loader's API: the plugin attributes, BaseUnityPlugin and a working config file.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;

namespace BepInEx
{
    using BepInEx.Configuration;

    public sealed class BepInPlugin : Attribute
    {
        /// <summary>
        /// Name and version are dropped here; the real attribute keeps them as Name and Version.
        /// </summary>
        public BepInPlugin(string guid, string name, string version) => GUID = guid;

        public string GUID { get; }
    }

    public sealed class BepInProcess : Attribute
    {
        public BepInProcess(string processName)
        {
        }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            var info = (BepInPlugin)Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin));
            Config = new ConfigFile(Path.Combine("BepInEx", "config", info.GUID + ".cfg"));
        }

        public ConfigFile Config { get; }
    }
}

namespace BepInEx.Configuration
{
    // [Section] headers, "Key = value" lines and # comments; Bind writes back every key bound so far.
    public sealed class ConfigFile
    {
        private readonly string _path;
        private readonly Dictionary<string, string> _values = new Dictionary<string, string>();
        private string _text = "";
        private string _section;

        public ConfigFile(string path)
        {
            _path = path;
            var section = "";
            foreach (var line in File.Exists(path) ? File.ReadAllLines(path) : new string[0])
            {
                var text = line.Trim();
                var equals = text.IndexOf('=');
                if (text.StartsWith("["))
                {
                    section = text.Trim('[', ']');
                }
                else if (!text.StartsWith("#") && equals > 0)
                {
                    _values[section + "\n" + text.Substring(0, equals).Trim()] = text.Substring(equals + 1).Trim();
                }
            }
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription)
        {
            var value = _values.TryGetValue(section + "\n" + key, out var text)
                ? (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture)
                : defaultValue;
            value = (T)configDescription.AcceptableValues.Clamp(value);
            // Lines are appended in Bind order, so interleaved sections repeat a header and a key
            // bound twice is written twice, whereas BepInEx returns the existing entry for a
            // repeated key.
            _text += (section == _section ? "" : "[" + section + "]\n") + "# " + configDescription.Description + "\n"
                + key + " = " + Convert.ToString(value, CultureInfo.InvariantCulture) + "\n";
            _section = section;
            Directory.CreateDirectory(Path.GetDirectoryName(_path));
            File.WriteAllText(_path, _text);
            return new ConfigEntry<T> { Value = value };
        }
    }

    public sealed class ConfigEntry<T>
    {
        /// <summary>
        /// Here the setter only stores; in BepInEx it also clamps to the acceptable values and
        /// raises SettingChanged.
        /// </summary>
        public T Value { get; set; }
    }

    public sealed class ConfigDescription
    {
        public ConfigDescription(string description, AcceptableValueBase acceptableValues)
        {
            Description = description;
            AcceptableValues = acceptableValues;
        }

        public string Description { get; }
        public AcceptableValueBase AcceptableValues { get; }
    }

    public abstract class AcceptableValueBase
    {
        public abstract object Clamp(object value);
    }

    public sealed class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        private readonly T _min;
        private readonly T _max;

        public AcceptableValueRange(T minValue, T maxValue)
        {
            _min = minValue;
            _max = maxValue;
        }

        public override object Clamp(object value) =>
            _min.CompareTo(value) > 0 ? _min : _max.CompareTo(value) < 0 ? _max : value;
    }
}
