// The example host plays the engine's part for the game on the engine stand-in: it builds each
// scene's few objects (Scenes.cs, as a scene file would), boots MainMenu, then reads commands from
// standard input, one a line, and prints the Debug lines and audio events as they happen.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Program
{
    private const float SettleSeconds = 0.1f;
    private const float InteractDistance = 1.5f;

    public static void Main()
    {
        Console.OutputEncoding = Encoding.UTF8;
        EngineHost.AudioPlayed += line => Console.WriteLine("[Audio] " + line);
        // Saved settings live in one per-user file, as the engine keeps them; deleting it resets them.
        PlayerPrefs.FilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "Game", "PlayerPrefs.txt");
        Scenes.RegisterAll();
        EngineHost.Boot("MainMenu");
        EngineHost.Run(SettleSeconds);
        Console.WriteLine("Commands: wait S | press A | hold A | release A | move X Y S | goto NAME | click TEXT | "
            + "slider I V | set NAME V | scene NAME | screen | quit");

        string line;
        while ((line = Console.ReadLine()) != null)
        {
            line = line.Trim();
            if (line.Length == 0 || line.StartsWith("#"))
                continue;

            Console.WriteLine("> " + line);
            try
            {
                if (!Execute(line))
                    return;
            }
            catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is ArgumentException)
            {
                Console.WriteLine("  bad arguments: " + line);
            }
            EngineHost.Run(SettleSeconds);
        }
    }

    /// <summary>Runs one command; false for quit.</summary>
    public static bool Execute(string line)
    {
        string[] parts = line.Split(' ', 2);
        string arg = parts.Length > 1 ? parts[1].Trim() : string.Empty;
        string[] args = arg.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        switch (parts[0])
        {
            case "wait":
                EngineHost.Run(Number(args[0]));
                break;
            case "press":
                EngineHost.Press(arg);
                EngineHost.Step();
                EngineHost.Release(arg);
                break;
            case "hold":
                EngineHost.Press(arg);
                break;
            case "release":
                EngineHost.Release(arg);
                break;
            case "move":
                EngineHost.SetValue("Move", new Vector2(Number(args[0]), Number(args[1])));
                EngineHost.Run(Number(args[2]));
                EngineHost.SetValue("Move", Vector2.zero);
                break;
            case "goto":
                Goto(arg);
                break;
            case "click":
                Click(arg);
                break;
            case "slider":
                EngineHost.QueueSlider(int.Parse(args[0], CultureInfo.InvariantCulture), Number(args[1]));
                break;
            case "set":
                Set(arg.Substring(0, arg.LastIndexOf(' ')), args[args.Length - 1]);
                break;
            case "scene":
                SceneManager.LoadScene(arg);
                break;
            case "screen":
                PrintScreen();
                break;
            case "quit":
                return false;
            default:
                Console.WriteLine("  unknown command: " + parts[0]);
                break;
        }
        return true;
    }

    private static float Number(string text) => float.Parse(text, CultureInfo.InvariantCulture);

    /// <summary>
    /// Puts the player inside a plain trigger box, or in front of anything else (along its forward),
    /// facing it so the camera's interaction ray hits it. The CharacterController is off while the
    /// transform moves, as TownPlayerSpawn does.
    /// </summary>
    private static void Goto(string name)
    {
        GameObject target = GameObject.Find(name);
        GameObject player = GameObject.FindWithTag("Player");
        if (target == null || player == null)
        {
            Console.WriteLine("  no active object named " + name);
            return;
        }

        Collider box = target.GetComponentInChildren<Collider>();
        Vector3 center = box != null ? box.bounds.center : target.transform.position;
        bool inside = box != null && box.isTrigger && box.gameObject == target
            && !target.GetComponents<MonoBehaviour>().Any(behaviour => behaviour is IInteractable);
        Vector3 front = target.transform.forward;
        front.y = 0f;
        front = front.normalized;

        Vector3 spot = inside ? center : center + front * InteractDistance;
        spot.y = 0f;
        Quaternion facing = inside ? player.transform.rotation : Quaternion.Euler(0f, target.transform.eulerAngles.y + 180f, 0f);

        CharacterController body = player.GetComponent<CharacterController>();
        body.enabled = false;
        player.transform.SetPositionAndRotation(spot, facing);
        body.enabled = true;
        Console.WriteLine($"  player {(inside ? "inside" : "in front of")} {name} at {spot}");
    }

    /// <summary>An IMGUI button drawn with that label, else a UI Button with that object name.</summary>
    private static void Click(string text)
    {
        if (EngineHost.GuiDrawn.Contains("Button: " + text))
        {
            EngineHost.QueueGuiClick(text);
            Console.WriteLine("  clicked IMGUI button " + text);
        }
        else if (EngineHost.ClickButton(text))
        {
            Console.WriteLine("  clicked UI button " + text);
        }
        else
        {
            Console.WriteLine("  no button " + text);
        }
    }

    /// <summary>Sets a UI slider, toggle or dropdown; the settings panel reads it when Apply is clicked.</summary>
    private static void Set(string name, string value)
    {
        GameObject target = GameObject.Find(name);
        if (target?.GetComponent<Slider>() is Slider slider)
            slider.value = Number(value);
        else if (target?.GetComponent<Toggle>() is Toggle toggle)
            toggle.isOn = bool.Parse(value);
        else if (target?.GetComponent<TMP_Dropdown>() is TMP_Dropdown dropdown)
            dropdown.value = int.Parse(value, CultureInfo.InvariantCulture);
        else
        {
            Console.WriteLine("  no slider, toggle or dropdown named " + name);
            return;
        }
        Console.WriteLine($"  {name} = {value}");
    }

    private static void PrintScreen()
    {
        Console.WriteLine($"  scene: {EngineHost.ActiveScene}   story node: {GameManager.Instance?.Story?.CurrentNodeId ?? "-"}");
        foreach (string text in EngineHost.VisibleTexts())
            Console.WriteLine("  text: " + text.Replace("\n", " / "));
        foreach (string drawn in EngineHost.GuiDrawn)
            Console.WriteLine("  gui: " + drawn.Replace("\n", " / "));
        GameObject player = GameObject.FindWithTag("Player");
        if (player != null)
            Console.WriteLine("  player: " + player.transform.position);
        if (TownUIController.Instance != null)
            Console.WriteLine("  prompt: " + EngineHost.GetField<string>(TownUIController.Instance, "interactionPrompt"));
    }
}
