// The host's part: starts the scene and feeds it the keyboard, mouse and screen as typed lines.
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static class Program
{
    const string Help = "commands: mouse X Y | down B | up B | key NAME | axis NAME V | wait N | show | quit";

    public static void Main(string[] args)
    {
        Scene scene = Scene.Build(args.Length > 0 ? args[0] : "StreamingAssets");
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
            {
                continue;
            }
            if (words[0] == "quit")
            {
                break;
            }
            if (!Run(scene, words))
            {
                Console.WriteLine(Help);
            }
        }
        Engine.Quit();
    }

    static float Number(string word) => float.Parse(word, CultureInfo.InvariantCulture);

    static bool Run(Scene scene, string[] words)
    {
        try
        {
            switch (words[0])
            {
                case "mouse":
                    Input.SetMousePosition(Number(words[1]), Number(words[2]));
                    return true;
                case "down":
                case "up":
                    Input.SetMouseButton(int.Parse(words[1]), words[0] == "down");
                    return true;
                case "key":
                    Input.PressButton(words[1]);
                    return true;
                case "axis":
                    Input.SetAxis(words[1], Number(words[2]));
                    return true;
                case "wait":
                    Engine.Frames(int.Parse(words[1]));
                    return true;
                case "show" when words.Length == 1:
                    Console.Write(Show(scene));
                    return true;
            }
        }
        catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is OverflowException)
        {
        }
        return false;
    }

    /// <summary>
    /// The open panel, each active object on the canvas that has a size or a text, then the
    /// objects in the play field.
    /// </summary>
    public static string Show(Scene scene)
    {
        var text = new StringBuilder();
        string open = new[] { "Abilities", "Shop", "Settings", "HubGuide", "Win" }.FirstOrDefault(panel => scene[panel].activeSelf);
        text.AppendLine("screen: " + (open ?? "HUD"));
        ShowUi(scene.Canvas.transform, text);
        foreach (GameObject obj in Engine.objects.Where(o => !o.IsAsset && o.activeInHierarchy && o.GetComponent<BoxCollider>() != null))
        {
            var health = obj.GetComponent<HealthController>();
            text.AppendLine("world: " + obj.name + " " + obj.transform.position + (health != null ? " health " + health.Health.ToString("0.#", CultureInfo.InvariantCulture) : ""));
        }
        return text.ToString();
    }

    static void ShowUi(Transform parent, StringBuilder text)
    {
        for (int i = 0; i < parent.childCount; i++)
        {
            Transform child = parent.GetChild(i);
            if (!child.gameObject.activeSelf)
            {
                continue;
            }
            var label = child.GetComponent<TMP_Text>();
            if (child is RectTransform rect && (rect.sizeDelta != Vector2.zero || (label != null && label.color.a > 0)))
            {
                Vector3 position = rect.position;
                string value = (label?.text + " " + child.GetComponent<Toggle>()?.isOn + " "
                    + child.GetComponent<Scrollbar>()?.value.ToString("0.00", CultureInfo.InvariantCulture)
                    + child.GetComponent<Image>()?.fillAmount.ToString("0.00", CultureInfo.InvariantCulture)).Trim();
                text.AppendLine(string.Format(CultureInfo.InvariantCulture, "{0} ({1:0}, {2:0}) {3}", child.name, position.x, position.y, value));
            }
            ShowUi(child, text);
        }
    }
}
