using System.Text;

namespace LorreVex.Share.Utils;

/// <summary>
/// A settings file of "[section]" headers and "key=value" lines. Sections and keys keep the order
/// they were first read or set in; lines that are neither are dropped.
/// </summary>
public class IniFile
{
    private readonly List<(string Name, List<KeyValuePair<string, string>> Entries)> _sections = new();

    public void Read(string path, Encoding encoding)
    {
        var section = "";
        foreach (var rawLine in File.ReadAllLines(path, encoding))
        {
            var line = rawLine.Trim();
            if (line.StartsWith('[') && line.EndsWith(']'))
            {
                section = line[1..^1].Trim();
                continue;
            }

            var separator = line.IndexOf('=');
            if (separator > 0)
            {
                SetConfig(section, line[..separator].Trim(), line[(separator + 1)..].Trim());
            }
        }
    }

    /// <summary>
    /// Sets the value of a key, adding the section or the key when missing.
    /// </summary>
    public void SetConfig(string section, string key, string value)
    {
        var entries = _sections.FirstOrDefault(x => x.Name == section).Entries;
        if (entries == null)
        {
            entries = new List<KeyValuePair<string, string>>();
            _sections.Add((section, entries));
        }

        var index = entries.FindIndex(x => x.Key == key);
        if (index < 0)
        {
            entries.Add(new KeyValuePair<string, string>(key, value));
        }
        else
        {
            entries[index] = new KeyValuePair<string, string>(key, value);
        }
    }

    public void Write(string path, Encoding encoding)
    {
        var text = new StringBuilder();
        foreach (var (name, entries) in _sections)
        {
            if (name != "")
            {
                text.Append('[').Append(name).Append("]\n");
            }

            foreach (var entry in entries)
            {
                text.Append(entry.Key).Append('=').Append(entry.Value).Append('\n');
            }
        }

        File.WriteAllText(path, text.ToString(), encoding);
    }
}
