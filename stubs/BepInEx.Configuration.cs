// Stand-in for BepInEx's config file (BepInEx.Configuration), which can't be had here: each Bind reads the
// entry's value from the file when it parses there, then writes the whole file back, section by section,
// so that a user can read and edit it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace BepInEx.Configuration;

/// <summary>
/// Reads key = value lines under [section] headers once, at construction, skipping # lines; Bind
/// takes an entry's stored text where it parses for the type, clamps it, and rewrites the whole
/// file from every entry bound so far.
/// </summary>
public sealed class ConfigFile
{
    private readonly string _path;
    private readonly Dictionary<(string, string), string> _stored = new Dictionary<(string, string), string>();
    private readonly List<ConfigEntryBase> _entries = new List<ConfigEntryBase>();

    public ConfigFile(string path)
    {
        _path = path;
        if (!File.Exists(path))
        {
            return;
        }

        string section = "";
        foreach (string raw in File.ReadAllLines(path))
        {
            string line = raw.Trim();
            int equals = line.IndexOf('=');
            if (line.StartsWith("[") && line.EndsWith("]"))
            {
                section = line.Substring(1, line.Length - 2);
            }
            else if (!line.StartsWith("#") && equals > 0)
            {
                _stored[(section, line.Substring(0, equals).Trim())] = line.Substring(equals + 1).Trim();
            }
        }
    }

    public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
    {
        return Bind(section, key, defaultValue, new ConfigDescription(description));
    }

    /// <summary>
    /// Binding the same section and key twice adds a second entry here, so Save writes both;
    /// BepInEx returns the existing entry.
    /// </summary>
    public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription description)
    {
        var entry = new ConfigEntry<T>(section, key, defaultValue, description);
        if (_stored.TryGetValue((section, key), out string text) && ConfigEntry<T>.TryParse(text, out T value))
        {
            entry.Value = value;
        }

        _entries.Add(entry);
        Save();
        return entry;
    }

    private void Save()
    {
        var lines = new List<string>();
        foreach (IGrouping<string, ConfigEntryBase> section in _entries.GroupBy(entry => entry.Section))
        {
            lines.Add("[" + section.Key + "]");
            lines.Add("");
            foreach (ConfigEntryBase entry in section)
            {
                lines.Add("## " + entry.Description.Description);
                lines.Add("# Default value: " + entry.DefaultText);
                lines.Add(entry.Key + " = " + entry.ValueText);
                lines.Add("");
            }
        }

        Directory.CreateDirectory(Path.GetDirectoryName(_path));
        File.WriteAllLines(_path, lines);
    }
}

public abstract class ConfigEntryBase
{
    internal ConfigEntryBase(string section, string key, ConfigDescription description)
    {
        Section = section;
        Key = key;
        Description = description;
    }

    public string Section { get; }
    public string Key { get; }
    public ConfigDescription Description { get; }
    internal abstract string DefaultText { get; }
    internal abstract string ValueText { get; }

    internal static string Format(object value) => Convert.ToString(value, CultureInfo.InvariantCulture);
}

public sealed class ConfigEntry<T> : ConfigEntryBase
{
    private readonly T _default;
    private T _value;

    internal ConfigEntry(string section, string key, T defaultValue, ConfigDescription description)
        : base(section, key, description)
    {
        _default = defaultValue;
        Value = defaultValue;
    }

    // Clamped to the description's acceptable values, from the file and when set.
    public T Value
    {
        get => _value;
        // Setting Value here only clamps and never saves; BepInEx also raises SettingChanged and
        // by default saves the file.
        set => _value = Description.AcceptableValues == null ? value : (T)Description.AcceptableValues.Clamp(value);
    }

    internal override string DefaultText => Format(_default);
    internal override string ValueText => Format(_value);

    // Bool and float in the invariant culture, an enum by name; anything else doesn't parse.
    internal static bool TryParse(string text, out T value)
    {
        value = default;
        try
        {
            if (typeof(T).IsEnum && !Enum.IsDefined(typeof(T), text))
            {
                return false;
            }

            value = (T)(typeof(T).IsEnum ? Enum.Parse(typeof(T), text) : Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture));
            return true;
        }
        catch (FormatException)
        {
            return false;
        }
    }
}

public sealed class ConfigDescription
{
    public ConfigDescription(string description, AcceptableValueBase acceptableValues = null)
    {
        Description = description;
        AcceptableValues = acceptableValues;
    }

    public string Description { get; }
    public AcceptableValueBase AcceptableValues { get; }
}

public abstract class AcceptableValueBase
{
    internal abstract object Clamp(object value);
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

    internal override object Clamp(object value)
    {
        var typed = (T)value;
        return typed.CompareTo(_min) < 0 ? _min : typed.CompareTo(_max) > 0 ? _max : typed;
    }
}
