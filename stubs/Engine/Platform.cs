// Stand-in for Unity's platform services (UnityEngine): web requests, resources, player prefs, application, screen, input and the log.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;

namespace UnityEngine;

/// <summary>A GET (or a POST of a form) started on construction; the frame's web phase waits for it. error: null, the failure, or the status of 400 or more; responseHeaders["STATUS"]: the status line.</summary>
public sealed class WWW
{
    static readonly HttpClient s_client = new HttpClient();
    static readonly List<WWW> s_inFlight = new List<WWW>();
    readonly Task _task;

    public WWW(string url) : this(url, null) { }

    public WWW(string url, WWWForm form)
    {
        var request = new HttpRequestMessage(form == null ? HttpMethod.Get : HttpMethod.Post, url);
        if (form != null) request.Content = new FormUrlEncodedContent(form.fields);
        _task = Send(request);
        s_inFlight.Add(this);
    }

    async Task Send(HttpRequestMessage request)
    {
        try
        {
            using (var response = await s_client.SendAsync(request).ConfigureAwait(false))
            {
                int code = (int)response.StatusCode;
                text = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                var headers = response.Headers.Concat(response.Content.Headers).ToDictionary(h => h.Key, h => string.Join(", ", h.Value));
                headers["STATUS"] = "HTTP/" + response.Version + " " + code + " " + response.ReasonPhrase;
                responseHeaders = headers;
                if (code >= 400) error = code + " " + response.ReasonPhrase;
            }
        }
        catch (Exception e) { error = e.Message; }
    }

    public string text { get; private set; } = "";
    public string error { get; private set; }
    public Dictionary<string, string> responseHeaders { get; private set; } = new Dictionary<string, string>();

    internal void Wait() => _task.Wait();

    internal static void WaitAll()
    {
        foreach (var w in s_inFlight) w.Wait();
        s_inFlight.Clear();
    }
}

public sealed class WWWForm
{
    internal readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
    public void AddField(string fieldName, string value) => fields.Add(new KeyValuePair<string, string>(fieldName, value));
    public void AddField(string fieldName, int i) => AddField(fieldName, i.ToString(CultureInfo.InvariantCulture));
}

public static class Resources
{
    /// <summary>The asset the host registered under path, else a TextAsset for the file Resources/path.* beside the program, else null.</summary>
    public static Object Load(string path)
    {
        if (Engine.prefabs.TryGetValue(path, out var asset)) return asset;
        string full = Path.Combine(AppContext.BaseDirectory, "Resources", path), name = Path.GetFileName(full), dir = Path.GetDirectoryName(full);
        string file = Directory.Exists(dir) ? Directory.GetFiles(dir, name + ".*").FirstOrDefault(f => Path.GetFileNameWithoutExtension(f) == name) : null;
        return file == null ? null : new TextAsset(File.ReadAllText(file)) { name = name };
    }
}

/// <summary>Stored settings: playerprefs.json in $UNITY_PREFS_DIR (else the working directory), read at first use, written by Save.</summary>
public static class PlayerPrefs
{
    static Dictionary<string, object> s_values;

    static string FilePath
    {
        get
        {
            string dir = Environment.GetEnvironmentVariable("UNITY_PREFS_DIR");
            return Path.Combine(string.IsNullOrEmpty(dir) ? Directory.GetCurrentDirectory() : dir, "playerprefs.json");
        }
    }

    static Dictionary<string, object> Values
    {
        get
        {
            if (s_values != null) return s_values;
            s_values = new Dictionary<string, object>();
            if (File.Exists(FilePath))
                using (var doc = JsonDocument.Parse(File.ReadAllText(FilePath)))
                    foreach (var p in doc.RootElement.EnumerateObject())
                        s_values[p.Name] = p.Value.ValueKind == JsonValueKind.Number ? (object)p.Value.GetInt32() : p.Value.GetString();
            return s_values;
        }
    }

    public static bool HasKey(string key) => Values.ContainsKey(key);
    public static string GetString(string key, string defaultValue = "") => Values.TryGetValue(key, out var v) && v is string s ? s : defaultValue;
    public static int GetInt(string key, int defaultValue = 0) => Values.TryGetValue(key, out var v) && v is int i ? i : defaultValue;
    public static void SetString(string key, string value) => Values[key] = value;
    public static void SetInt(string key, int value) => Values[key] = value;

    public static void Save()
    {
        Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
        File.WriteAllText(FilePath, JsonSerializer.Serialize(Values));
    }

    internal static void Unload() => s_values = null;
}

public static class Application
{
    public static string loadedLevelName { get; internal set; } = "";
    public static bool isMobilePlatform => false;
    public static int targetFrameRate { get; set; } = -1;
    public static bool runInBackground { get; set; }
    /// <summary>Loads the level (its registered builder) when the next frame starts.</summary>
    public static void LoadLevel(string name) => Engine.pendingLevel = name;
    public static void Quit() => Engine.QuitRequested = true;
}

public static class Screen
{
    public static int sleepTimeout { get; set; }
}

public static class SleepTimeout
{
    public const int NeverSleep = -1;
}

public static class Input
{
    public static Compass compass { get; internal set; } = new Compass();
    public static LocationService location { get; internal set; } = new LocationService();
}

/// <summary>The compass; the host sets trueHeading.</summary>
public sealed class Compass
{
    public float trueHeading { get; set; }
}

public enum LocationServiceStatus { Stopped, Initializing, Running }

public struct LocationInfo
{
    public float latitude, longitude, horizontalAccuracy, verticalAccuracy;
}

/// <summary>The GPS: Stopped until Start, then Initializing, Running once a fix exists; the host feeds it through Fix.</summary>
public sealed class LocationService
{
    bool _started, _fixed;
    public LocationServiceStatus status => !_started ? LocationServiceStatus.Stopped : _fixed ? LocationServiceStatus.Running : LocationServiceStatus.Initializing;
    public LocationInfo lastData { get; private set; }
    public void Start(float desiredAccuracyInMeters = 10f, float updateDistanceInMeters = 10f) => _started = true;
    public void Stop() => _started = false;

    /// <summary>Stand-in: a GPS fix now (vertical accuracy = horizontal).</summary>
    public void Fix(float latitude, float longitude, float horizontalAccuracy)
    {
        _fixed = true;
        lastData = new LocationInfo
        {
            latitude = latitude, longitude = longitude, horizontalAccuracy = horizontalAccuracy, verticalAccuracy = horizontalAccuracy
        };
    }
}

/// <summary>The log: one console line per call; warnings and errors prefixed "Warning: " / "Error: ".</summary>
public static class Debug
{
    public static void Log(object message) => Console.Out.WriteLine(message);
    public static void LogWarning(object message) => Console.Out.WriteLine("Warning: " + message);
    public static void LogError(object message) => Console.Out.WriteLine("Error: " + message);
}
