using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Builds the program's scene on a fresh data folder and drives it as the player does.
/// </summary>
public abstract class Play : IDisposable
{
    protected readonly string data = Path.Combine(Path.GetTempPath(), "arena-tests-" + Guid.NewGuid().ToString("N"));
    protected Scene scene;
    readonly StringWriter console = new StringWriter();
    readonly TextWriter original = Console.Out;

    protected Play()
    {
        Console.SetOut(console);
    }

    /// <summary>A start with the hub guide already seen, unless asked for.</summary>
    protected Scene Start(bool guide = false)
    {
        scene = Scene.Build(data);
        if (!guide)
        {
            PlayerPrefs.SetInt("HubGuide", 1);
        }
        Engine.Frames(10);
        return scene;
    }

    /// <summary>Closes the game, as quitting does, and starts it again on the same data.</summary>
    protected Scene Restart(bool guide = false)
    {
        Engine.Quit();
        return Start(guide);
    }

    /// <summary>The live objects in the scene whose name starts so.</summary>
    protected static List<GameObject> Live(string name) =>
        Engine.objects.Where(o => !o.IsAsset && o.activeInHierarchy && o.name.StartsWith(name, StringComparison.OrdinalIgnoreCase)).ToList();

    protected T Spawn<T>(string prefab, Vector3 position, float yaw = 0) where T : Component =>
        UnityEngine.Object.Instantiate(scene[prefab], position, Quaternion.Euler(0, yaw, 0)).GetComponent<T>();

    protected string Output()
    {
        string text = console.ToString();
        console.GetStringBuilder().Clear();
        return text;
    }

    protected static void Click(float x, float y, int button = 0)
    {
        Input.SetMousePosition(x, y);
        Input.SetMouseButton(button, true);
        Engine.Frame();
        Input.SetMouseButton(button, false);
        Engine.Frame();
    }

    protected static void Drag(Vector2 from, Vector2 to, int button)
    {
        Input.SetMousePosition(from.x, from.y);
        Input.SetMouseButton(button, true);
        Engine.Frame();
        Input.SetMousePosition((from.x + to.x) / 2, (from.y + to.y) / 2);
        Engine.Frame();
        Input.SetMousePosition(to.x, to.y);
        Engine.Frame();
        Input.SetMouseButton(button, false);
        Engine.Frame();
    }

    public void Dispose()
    {
        Engine.Clear();
        Console.SetOut(original);
        if (Directory.Exists(data))
        {
            Directory.Delete(data, true);
        }
    }
}
