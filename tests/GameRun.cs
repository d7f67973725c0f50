using System.Diagnostics;
using System.Net;
using System.Net.Sockets;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Geoglyph.Tests;

/// <summary>Runs the backend stand-in and the host as separate processes, as a player would.</summary>
public static class GameRun
{
    static readonly string Root = FindRoot();
    /// <summary>
    /// The output folder is bin/&lt;configuration&gt;/net10.0, so for …/bin/Release/net10.0/ this
    /// gives "Release".
    /// </summary>
    static readonly string Configuration = new DirectoryInfo(AppContext.BaseDirectory).Parent!.Name;
    /// <summary>
    /// Lazy starts the backend once, on first use; the Process handle is dropped.
    /// </summary>
    static readonly Lazy<string> SharedBackend = new(() => StartBackend(out _));

    /// <summary>The address of a backend stand-in shared by the tests of this run.</summary>
    public static string Backend => SharedBackend.Value;

    static string FindRoot()
    {
        var dir = new DirectoryInfo(AppContext.BaseDirectory);
        // Walks upward until a folder holds Geoglyph.slnx; without one, dir becomes null at the
        // filesystem root.
        while (!File.Exists(Path.Combine(dir.FullName, "Geoglyph.slnx")))
            dir = dir.Parent!;
        return dir.FullName;
    }

    /// <summary>
    /// For example, Dll("example", "Geoglyph.Host.dll") resolves to
    /// Root/example/bin/Debug/net10.0/Geoglyph.Host.dll in a Debug build.
    /// </summary>
    static string Dll(string folder, string name) => Path.Combine(Root, folder, "bin", Configuration, "net10.0", name);

    public static int FreePort()
    {
        // Port 0 lets the OS choose a free loopback port; the port is released before return, so
        // another process may take it first.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    /// <summary>Starts a backend stand-in on a free loopback port; it ends with the test run.</summary>
    public static string StartBackend(out Process process, params string[] args)
    {
        int port = FreePort();
        var info = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true };
        foreach (var a in new[] { Dll("stubs/Backend", "Backend.dll"), "--port", port.ToString() }.Concat(args))
            info.ArgumentList.Add(a);
        process = Process.Start(info)!;
        // An out parameter cannot be captured by a lambda, so a local copy is used.
        var started = process;
        AppDomain.CurrentDomain.ProcessExit += (_, _) => { try { started.Kill(); } catch { } };
        string url = $"http://127.0.0.1:{port}/";
        using var http = new HttpClient();
        // Polls getversion/ up to 100 times, 100 ms apart, and returns as soon as the backend
        // answers.
        for (int i = 0; i < 100; i++)
        {
            try { http.GetStringAsync(url + "getversion/").Wait(); return url; }
            catch { Thread.Sleep(100); }
        }
        throw new InvalidOperationException("backend did not start");
    }

    /// <summary>Starts the host with the given commands on its standard input and returns its output.</summary>
    public static string Play(string commands, string prefsDir = null, string backend = null, params string[] args)
    {
        var process = StartHost(prefsDir, backend, args);
        // Carriage returns are removed so each command arrives as a plain \n line; the appended
        // quit and the closed input end the host.
        process.StandardInput.Write(commands.Replace("\r", "") + "\nquit\n");
        process.StandardInput.Close();
        return Finish(process);
    }

    public static Process StartHost(string prefsDir, string backend, params string[] args)
    {
        var info = new ProcessStartInfo("dotnet")
        {
            RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true,
            WorkingDirectory = Path.GetTempPath()
        };
        info.ArgumentList.Add(Dll("example", "Geoglyph.Host.dll"));
        info.ArgumentList.Add("--backend");
        info.ArgumentList.Add(backend ?? Backend);
        foreach (var a in args) info.ArgumentList.Add(a);
        // Without a given folder, each host gets a new prefs directory, so PlayerPrefs saved by
        // one run are not seen by another.
        info.Environment["UNITY_PREFS_DIR"] = prefsDir ?? Directory.CreateTempSubdirectory("prefs").FullName;
        return Process.Start(info)!;
    }

    public static string Finish(Process process)
    {
        // Both streams are read before waiting, so a full pipe cannot stall the host.
        var output = process.StandardOutput.ReadToEndAsync();
        var error = process.StandardError.ReadToEndAsync();
        if (!process.WaitForExit(120_000))
        {
            process.Kill();
            throw new TimeoutException("host did not end: " + output.Result);
        }
        // Standard output comes first and standard error after it; the two are not interleaved.
        return output.Result + error.Result;
    }
}
