/*
 * Stores a failure count and a blocked flag for each version string in a JSON file under roaming
 * app data. Each public method loads the whole file again, and methods that change it write it
 * straight back, so nothing is cached between calls. A version becomes blocked either directly
 * through Add or on its third RegisterFailure. A missing or unreadable file loads as empty, and
 * the next save overwrites it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

public class UpdateBlacklistService
{
    /// <summary>
    /// The Create option creates the base AppData folder if it is absent. The ChronoBackup
    /// subfolder is created in Save.
    /// </summary>
    private readonly string _path =
        Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.Create),
            "ChronoBackup",
            "update_blacklist.json");

    private Dictionary<string, Entry> Load()
    {
        try
        {
            if (!File.Exists(_path))
                return new();

            var json = File.ReadAllText(_path);
            // A file holding JSON null deserializes to null, and that is also treated as empty.
            return JsonSerializer.Deserialize<Dictionary<string, Entry>>(json) ?? new();
        }
        catch
        {
            return new();
        }
    }

    private void Save(Dictionary<string, Entry> data)
    {
        // The ChronoBackup folder may not exist on the first save, so it is created here.
        Directory.CreateDirectory(Path.GetDirectoryName(_path)!);

        File.WriteAllText(
            _path,
            JsonSerializer.Serialize(data, new JsonSerializerOptions
            {
                WriteIndented = true
            }));
    }

    // 🔥 Contains (bool)
    public bool Contains(string version)
    {
        var data = Load();

        // Keys use the default ordinal comparer, so "1.0.9" and "1.0.09" are separate entries.
        if (!data.ContainsKey(version))
            return false;

        return data[version].IsBlocked;
    }

    // 🔥 Add
    public void Add(string version)
    {
        var data = Load();

        if (!data.ContainsKey(version))
            data[version] = new Entry();

        // An existing FailCount is kept; Add only sets the flag.
        data[version].IsBlocked = true;
        Save(data);
    }

    // 🔥 Get (HashSet)
    public HashSet<string> Get()
    {
        var data = Load();
        var result = new HashSet<string>();

        foreach (var kv in data)
        {
            if (kv.Value.IsBlocked)
                result.Add(kv.Key);
        }

        return result;
    }

    // 🔥 Fail register
    public void RegisterFailure(string version)
    {
        var data = Load();

        if (!data.ContainsKey(version))
            data[version] = new Entry();

        // Example: the first two calls give counts 1 and 2 and only log. The third call reaches 3
        // and sets IsBlocked. Later calls keep counting.
        data[version].FailCount++;

        Console.WriteLine($"Fail count ({version}) = {data[version].FailCount}");

        // 🔥 3 fail → hard blacklist
        if (data[version].FailCount >= 3)
        {
            data[version].IsBlocked = true;
            Console.WriteLine("🚫 HARD BLACKLIST: " + version);
        }

        Save(data);
    }

    /// <summary>
    /// A version with no entry reports 0.
    /// </summary>
    public int GetFailCount(string version)
    {
        var data = Load();

        if (!data.ContainsKey(version))
            return 0;

        return data[version].FailCount;
    }

    // 🔥 Entry
    private class Entry
    {
        public int FailCount { get; set; }
        /// <summary>
        /// An entry can have failures recorded without being blocked, until its count reaches 3.
        /// </summary>
        public bool IsBlocked { get; set; }
    }
}
