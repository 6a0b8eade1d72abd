/*
 * Plays a scene from console input: Main starts the scene named by the first argument, or Menu,
 * then passes each line to Do until input ends or the game quits. Do turns one command into an
 * engine call or a direct call on scripts of a named active object. Run then steps fixed frames
 * and prints Screen, the indented tree of what is visible.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Does the engine's part: loads a scene, then plays it from commands typed one a line, and prints
/// the screen after each.
/// </summary>
public static class Player
{
    /// <summary>
    /// Seconds per frame; wait 1 runs 50 frames.
    /// </summary>
    public const float Step = 0.02f;

    public static void Main(string[] args)
    {
        Start(args.Length > 0 ? args[0] : "Menu");
        string line;
        // Quit is checked before each read, so nothing more is read once a command has quit the
        // game.
        while (!Engine.quitRequested && (line = Console.ReadLine()) != null)
        {
            Console.WriteLine("> " + line);
            Do(line);
        }
    }

    public static void Start(string scene)
    {
        Scenes.Register();
        Engine.LoadScene(scene);
        Run(null);
    }

    /// One command: click [NAME], press NAME, hover NAME, leave NAME, key KEY, wait S; a number of
    /// seconds may follow it.
    public static void Do(string line)
    {
        var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries).ToList();
        if (words.Count == 0) return;
        string command = words[0];
        float? seconds = null;
        // A trailing number becomes the seconds to run only when another word precedes it: wait 2
        // gives seconds 2 and no name, while a lone 2 is an unknown command.
        if (words.Count > 1 && float.TryParse(words[^1], NumberStyles.Float, CultureInfo.InvariantCulture, out float s))
        {
            seconds = s;
            words.RemoveAt(words.Count - 1);
        }
        string name = string.Join(" ", words.Skip(1));
        GameObject target = name.Length > 0 ? Engine.ActiveObjects().FirstOrDefault(go => go.name == name) : null;

        // Cases are tried in order, so a click, hover or leave whose name matches nothing falls
        // through to the shared message below, and a wait that has a name reaches default.
        switch (command)
        {
            case "wait" when seconds != null && name.Length == 0:
                break;
            case "click" when name.Length == 0:
                Engine.ClickMouse(0);
                break;
            case "click" when target != null:
                foreach (MonoBehaviour mb in target.GetComponents<MonoBehaviour>()) Engine.Call(mb, "OnMouseDown");
                break;
            case "press":
                // Matches the object name or the first label text under it, so press Play finds a
                // button labelled Play whatever its object is called.
                Button button = Engine.ActiveObjects().Select(go => go.GetComponent<Button>())
                    .FirstOrDefault(b => b != null && (b.name == name || b.GetComponentInChildren<TMP_Text>()?.text == name));
                // Returning here, as each error case does, skips Run: no frames run and no screen
                // is printed.
                if (button == null) { Console.WriteLine($"No button '{name}' on screen."); return; }
                button.onClick.Invoke();
                break;
            case "hover" when target != null:
                foreach (var handler in target.GetComponents<IPointerEnterHandler>()) handler.OnPointerEnter(new PointerEventData());
                break;
            case "leave" when target != null:
                foreach (var handler in target.GetComponents<IPointerExitHandler>()) handler.OnPointerExit(new PointerEventData());
                break;
            // The parse is case-sensitive, so key escape is an unknown command.
            case "key" when Enum.TryParse(name, out KeyCode key):
                Engine.PressKey(key);
                break;
            case "click": case "hover": case "leave":
                Console.WriteLine($"Nothing named '{name}' on screen.");
                return;
            default:
                Console.WriteLine($"Unknown command: {line}");
                return;
        }
        Run(seconds);
    }

    // Runs frames for the given seconds, or until nothing is pending (30 s at most).
    private static void Run(float? seconds)
    {
        float elapsed = 0f;
        // At least one frame runs, even for wait 0; stopping within half a step of the target
        // absorbs rounding in the running sum.
        do
        {
            Engine.Frame(Step);
            elapsed += Step;
        } while (seconds != null ? elapsed < seconds - Step / 2 : Engine.Busy && elapsed < 30f);
        if (Engine.quitRequested) Console.WriteLine("Application.Quit: the program ends.");
        else Console.Write(Screen());
    }

    /// Every active object, with what a player sees of it.
    public static string Screen()
    {
        var lines = new List<string> { $"--- {Engine.sceneName} ---" };
        foreach (GameObject root in Engine.Roots) Describe(root, "", lines);
        return string.Join("\n", lines) + "\n";
    }

    /// <summary>
    /// Adds the object's line only if something on it shows or a descendant was listed, and returns
    /// whether it did, so empty containers drop out.
    /// </summary>
    private static bool Describe(GameObject go, string indent, List<string> lines)
    {
        if (!go.activeSelf) return false;
        var seen = new List<string>();
        if (go.GetComponent<Button>() != null) seen.Add("[button]");
        if (go.GetComponent<TMP_Text>() is TMP_Text t) seen.Add("\"" + t.text.Replace("\n", "\n" + indent + "    ") + "\"");
        if (go.GetComponent<SpriteRenderer>() is SpriteRenderer r) seen.Add($"sprite {r.sprite?.name ?? "none"}");
        // White images and fully transparent ones are left out.
        if (go.GetComponent<Image>() is Image i && !i.color.Equals(Color.white) && i.color.a > 0f) seen.Add($"colour {i.color}");
        if (go.transform.localPosition.x != 0f) seen.Add($"at x {go.transform.localPosition.x:0.0}");
        if (go.GetComponent<CanvasGroup>() is CanvasGroup g && g.alpha != 1f) seen.Add($"alpha {g.alpha:0.00}");
        if (go.GetComponent<MistakeAudioEffect>() is MistakeAudioEffect m)
            seen.Add(string.Join(", ", new[] { m.delayParam, m.decayParam, m.wetmixParam }
                .Select(p => m.audioMixer.GetFloat(p, out float v) ? $"{p} {v:0.###}" : p)));

        // The position is taken before the children are described, so the parent's line lands
        // above theirs.
        int at = lines.Count;
        bool shown = false;
        // |= rather than || so every child is described.
        foreach (Transform child in go.transform) shown |= Describe(child.gameObject, indent + "  ", lines);
        if (seen.Count == 0 && !shown) return false;
        lines.Insert(at, indent + go.name + (seen.Count > 0 ? ": " + string.Join(" ", seen) : ""));
        return true;
    }

    /// Any object of the scene by name, shown or not.
    public static GameObject Find(string name) => All(Engine.Roots).FirstOrDefault(go => go.name == name);

    private static IEnumerable<GameObject> All(IEnumerable<GameObject> gos) =>
        gos.SelectMany(go => All(go.transform.Cast<Transform>().Select(t => t.gameObject)).Prepend(go));
}
