// Stand-in for the game engine (not the engine itself): time, input, screen, player prefs, the
// data folder, Resources and the console log. The setters marked "host" are the example's and the
// tests' surface; the engine's player does that part in a real game.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace UnityEngine
{
    public static class Time
    {
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float timeScale { get; set; } = 1;
        /// <summary>Scaled time since the start.</summary>
        public static float time { get; private set; }

        internal static void Advance()
        {
            unscaledDeltaTime = 1 / 60f;
            deltaTime = unscaledDeltaTime * timeScale;
            time += deltaTime;
        }

        internal static void Reset()
        {
            deltaTime = unscaledDeltaTime = time = 0;
            timeScale = 1;
        }
    }

    public static class Input
    {
        static readonly bool[] held = new bool[3], down = new bool[3], up = new bool[3];
        static readonly HashSet<string> pressed = new HashSet<string>();
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>();

        public static Vector3 mousePosition { get; private set; }

        public static bool GetMouseButton(int button) => held[button];
        public static bool GetMouseButtonDown(int button) => down[button];
        public static bool GetMouseButtonUp(int button) => up[button];
        public static bool GetButtonDown(string name) => pressed.Contains(name);
        public static float GetAxis(string name) => axes.TryGetValue(name, out float value) ? value : 0;

        /// <summary>Host: the pointer moves to a screen pixel.</summary>
        public static void SetMousePosition(float x, float y) => mousePosition = new Vector3(x, y, 0);

        /// <summary>Host: a mouse button goes down or up.</summary>
        public static void SetMouseButton(int button, bool isDown)
        {
            if (isDown && !held[button])
            {
                down[button] = true;
            }
            if (!isDown && held[button])
            {
                up[button] = true;
            }
            held[button] = isDown;
        }

        /// <summary>Host: a named button is pressed for the next frame.</summary>
        public static void PressButton(string name) => pressed.Add(name);

        /// <summary>Host: an axis holds its value until set again.</summary>
        public static void SetAxis(string name, float value) => axes[name] = value;

        internal static void EndFrame()
        {
            Array.Clear(down);
            Array.Clear(up);
            pressed.Clear();
        }

        internal static void Reset()
        {
            EndFrame();
            Array.Clear(held);
            axes.Clear();
            mousePosition = Vector3.zero;
        }
    }

    public static class Screen
    {
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
    }

    public static class Application
    {
        /// <summary>The data folder, set by the host.</summary>
        public static string streamingAssetsPath { get; set; } = "StreamingAssets";
    }

    /// <summary>Kept in prefs.json in the data folder, so that they last between runs.</summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, float> values;

        static string FilePath => Path.Combine(Application.streamingAssetsPath, "prefs.json");

        static Dictionary<string, float> Values
        {
            get
            {
                if (values is null)
                {
                    values = File.Exists(FilePath)
                        ? JsonSerializer.Deserialize<Dictionary<string, float>>(File.ReadAllText(FilePath))
                        : new Dictionary<string, float>();
                }
                return values;
            }
        }

        public static int GetInt(string key) => (int)GetFloat(key);
        public static float GetFloat(string key) => Values.TryGetValue(key, out float value) ? value : 0;
        public static void SetInt(string key, int value) => SetFloat(key, value);

        public static void SetFloat(string key, float value)
        {
            Values[key] = value;
            Directory.CreateDirectory(Application.streamingAssetsPath);
            File.WriteAllText(FilePath, JsonSerializer.Serialize(values));
        }

        internal static void Reset() => values = null;
    }

    /// <summary>Over what the host registers.</summary>
    public static class Resources
    {
        static readonly List<(string path, Object asset)> assets = new List<(string, Object)>();

        /// <summary>Host: registers an asset under a path.</summary>
        public static void Add(string path, Object asset) => assets.Add((path, asset));

        public static T Load<T>(string path) where T : Object =>
            assets.Where(a => a.path == path).Select(a => a.asset).OfType<T>().FirstOrDefault();

        public static T[] LoadAll<T>(string folder) where T : Object =>
            assets.Where(a => a.path.StartsWith(folder + "/")).Select(a => a.asset).OfType<T>().ToArray();

        internal static void Reset() => assets.Clear();
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.WriteLine("warning: " + message);
        public static void LogError(object message) => Console.WriteLine("error: " + message);
    }
}
