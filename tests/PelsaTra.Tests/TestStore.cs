/*
 * Runs a loopback HTTP server that answers requests under /store/ from the in-memory Files map,
 * and points a new settings file at it before initializing the process-wide remote source config.
 * Tests fill Files or call SetManifest, then build a library over the temporary data folder with
 * NewLibrary. StopServer ends the serve loop, and Dispose also deletes the folder.
 */
using System.Net;
using System.Net.Sockets;
using System.Text.Json;
using PelsaTra.Store;
using Xunit;

// RemoteSourceConfig and L10n are process-wide, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PelsaTra.Tests;

/// <summary>A store on 127.0.0.1 serving the files a test puts in it, with a data folder and settings of its own.</summary>
sealed class TestStore : IDisposable
{
    private readonly HttpListener _listener = new();

    public Dictionary<string, byte[]> Files { get; } = new();
    public string DataDirectory { get; } = Directory.CreateTempSubdirectory("maiker-tests-").FullName;
    public AppSettings Settings { get; }

    public TestStore()
    {
        int port;
        // Binding to port 0 lets the OS pick a free port; the probe is released before
        // HttpListener binds that port.
        using (var probe = new TcpListener(IPAddress.Loopback, 0))
        {
            probe.Start();
            port = ((IPEndPoint)probe.LocalEndpoint).Port;
        }
        _listener.Prefixes.Add($"http://127.0.0.1:{port}/store/");
        _listener.Start();
        // The task is discarded because the loop runs for the object's lifetime and returns once
        // GetContextAsync throws after Stop or Close.
        _ = ServeAsync();
        Settings = new AppSettings(Path.Combine(DataDirectory, "settings.json"));
        Settings.Set(RemoteSourceConfig.BaseUrlKey, $"http://127.0.0.1:{port}/store/");
        // The base URL is stored in Settings before Initialize receives them.
        RemoteSourceConfig.Initialize(Settings);
    }

    public WallpaperLibrary NewLibrary() => new(Settings, DataDirectory);

    public void SetManifest(params object[] items) => Files["manifest.json"] = JsonSerializer.SerializeToUtf8Bytes(items);

    /// <summary>Writes the manifest straight into the library's cache, as a past refresh would have.</summary>
    public void CacheManifest(params object[] items)
    {
        Directory.CreateDirectory(Path.Combine(DataDirectory, "remote"));
        File.WriteAllBytes(Path.Combine(DataDirectory, "remote", "manifest.json"), JsonSerializer.SerializeToUtf8Bytes(items));
    }

    public string MakeFile(string name, int size = 16)
    {
        string path = Path.Combine(DataDirectory, name);
        File.WriteAllBytes(path, new byte[size]);
        return path;
    }

    public void StopServer() => _listener.Stop();

    private async Task ServeAsync()
    {
        while (true)
        {
            HttpListenerContext context;
            try { context = await _listener.GetContextAsync(); }
            catch { return; }
            // Strips the prefix, so a request for /store/manifest.json looks up the key
            // manifest.json.
            string path = context.Request.Url!.AbsolutePath["/store/".Length..];
            if (Files.TryGetValue(path, out var body))
            {
                context.Response.ContentLength64 = body.Length;
                await context.Response.OutputStream.WriteAsync(body);
            }
            else context.Response.StatusCode = 404;
            context.Response.Close();
        }
    }

    public void Dispose()
    {
        _listener.Close();
        // The recursive delete also removes settings.json, the remote cache and every MakeFile
        // output.
        Directory.Delete(DataDirectory, true);
    }
}
