/*
 * Keeps string settings in a dictionary mirrored to a JSON file, by default settings.json in a
 * data folder picked from application data, then the user profile, then the temp path. The
 * constructor loads the file once; each Set updates the dictionary under a lock and then rewrites
 * the whole file. Typed getters return the caller's default when a key is missing or its text does
 * not parse.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace PelsaTra.Store;

/// <summary>
/// 简易键值 JSON 设置存储。
/// 数据根目录位于用户的 %APPDATA%\MaiKer；取不到时依次回退到用户目录与临时目录。
/// </summary>
public sealed class AppSettings
{
    /// <summary>
    /// Computed once, on first use of the type; both the default settings path and
    /// RemoteCacheDirectory are built from it.
    /// </summary>
    public static string DataDirectory { get; } = ResolveDataDirectory();

    private static string ResolveDataDirectory()
    {
        string? basePath = null;
        // Lookup failures are swallowed, and a blank result also counts as missing, so the chain
        // falls through to the next candidate.
        try { basePath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData); }
        catch { }
        if (string.IsNullOrWhiteSpace(basePath))
        {
            try { basePath = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile); }
            catch { }
        }
        if (string.IsNullOrWhiteSpace(basePath)) basePath = Path.GetTempPath();
        return Path.Combine(basePath, "MaiKer");
    }

    /// <summary>进程级共享实例。</summary>
    public static AppSettings Shared
    {
        // Builds the default instance on first read; racing reads may build a spare, but only one
        // is stored. Assigning null makes the next read create a fresh one.
        get => LazyInitializer.EnsureInitialized(ref _shared, () => new AppSettings());
        set => _shared = value;
    }
    private static AppSettings? _shared;

    public static string RemoteCacheDirectory { get; } =
        Path.Combine(DataDirectory, "remote");

    private readonly string _filePath;
    private readonly object _sync = new();
    private readonly Dictionary<string, string?> _values = new(StringComparer.Ordinal);
    private static readonly JsonSerializerOptions JsonOptions = new() { WriteIndented = true };

    public AppSettings(string? filePath = null)
    {
        // The folder is created before Load, so Save can write the file on a first run.
        _filePath = filePath ?? Path.Combine(DataDirectory, "settings.json");
        Directory.CreateDirectory(Path.GetDirectoryName(_filePath)!);
        Load();
    }

    private void Load()
    {
        if (!File.Exists(_filePath)) return;
        try
        {
            // Reading and parsing happen outside the lock; a file holding JSON null leaves the
            // current values untouched.
            var dict = JsonSerializer.Deserialize<Dictionary<string, string?>>(File.ReadAllText(_filePath));
            if (dict == null) return;
            lock (_sync)
            {
                _values.Clear();
                foreach (var (k, v) in dict) _values[k] = v;
            }
        }
        catch
        {
            // 读不了的文件留一份副本，免得下次保存把其余设置覆盖掉。
            try { File.Copy(_filePath, _filePath + ".bak", overwrite: true); }
            catch { }
        }
    }

    public void Save()
    {
        lock (_sync)
        {
            try
            {
                // Serializing and writing inside the lock gives one consistent snapshot and keeps
                // two saves from interleaving; write errors are swallowed and the in-memory values
                // stay.
                File.WriteAllText(_filePath, JsonSerializer.Serialize(_values, JsonOptions));
            }
            catch { }
        }
    }

    public string? GetString(string key)
    {
        lock (_sync) return _values.TryGetValue(key, out var v) ? v : null;
    }

    public bool GetBool(string key, bool defaultValue = false)
    {
        var s = GetString(key);
        return s != null && bool.TryParse(s, out var b) ? b : defaultValue;
    }

    public double GetDouble(string key, double defaultValue = 0)
    {
        var s = GetString(key);
        // Invariant culture with AllowThousands reads "1,234.5" as 1234.5 under any system locale.
        return s != null && double.TryParse(s, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out var d) ? d : defaultValue;
    }

    public int GetInt(string key, int defaultValue = 0)
    {
        var s = GetString(key);
        return s != null && int.TryParse(s, out var i) ? i : defaultValue;
    }

    public void Set(string key, string? value)
    {
        lock (_sync)
        {
            // A null value deletes the key, so later getters fall back to their defaults.
            if (value == null) _values.Remove(key); else _values[key] = value;
        }
        Save();
    }

    public void Set(string key, bool value) => Set(key, value ? "true" : "false");
    public void Set(string key, double value) => Set(key, value.ToString(CultureInfo.InvariantCulture));
    public void Set(string key, int value) => Set(key, value.ToString(CultureInfo.InvariantCulture));

    public T GetEnum<T>(string key, T defaultValue) where T : struct, Enum
    {
        var s = GetString(key);
        return s != null && Enum.TryParse<T>(s, out var v) ? v : defaultValue;
    }
    public void SetEnum<T>(string key, T value) where T : struct, Enum => Set(key, value.ToString());

    public string[]? GetStringArray(string key)
    {
        var s = GetString(key);
        if (s == null) return null;
        // Arrays are stored as JSON text inside the string value, e.g. ["a","b"]; text that is not
        // a JSON string array yields null.
        try { return JsonSerializer.Deserialize<string[]>(s); }
        catch { return null; }
    }

    public void SetStringArray(string key, IEnumerable<string> values)
        => Set(key, JsonSerializer.Serialize(values.ToArray()));
}
