// The example host: plays the game and its mod loader for the plug-in, and no more. It builds a
// small run, loads the plug-ins as the loader does, raises the game's onLoad, runs frames at 60 a
// second and reads commands from standard input, one a line, each followed by one frame.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx;
using RoR2;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Networking;
using UnityEngine.UI;
using Zio.FileSystems;
using Object = UnityEngine.Object;

// The player's settings folder stays between runs, so a restart reads them back.
string settings = Path.GetFullPath(Environment.GetEnvironmentVariable("AEROLT_SETTINGS") ?? "settings");
Directory.CreateDirectory(settings);
var disk = new PhysicalFileSystem();
RoR2Application.cloudStorage = new SubFileSystem(disk, disk.ConvertPathFromInternal(settings));

Game.Build();

// The mod loader: each plug-in class gets a component on the loader's object, which runs its Awake.
var loader = new GameObject("BepInEx_Manager");
foreach (Type type in new[] { typeof(Aerolt.Load).Assembly, typeof(Game).Assembly }.SelectMany(a => a.GetTypes()))
    if (type.GetCustomAttribute<BepInPlugin>() != null) loader.AddComponent(type);

RoR2Application.onLoad?.Invoke();
Engine.RunFrame();

for (string line; (line = Console.ReadLine()) != null;)
{
    string[] words = line.Trim().Split(' ', 2);
    string rest = words.Length > 1 ? words[1] : "";
    string last = rest.Split(' ').Last(), allButLast = rest.Contains(' ') ? rest[..rest.LastIndexOf(' ')] : rest;
    int frames = 1;
    try
    {
    switch (words[0])
    {
        case "frames": frames = int.Parse(rest); break;
        case "press": case "hold": Input.down.Add(Key(rest)); Input.held.Add(Key(rest)); break;
        case "release": Input.held.Remove(Key(rest)); break;
        case "click": Act(rest, go => Click(go, PointerEventData.InputButton.Left)); break;
        case "rclick": Act(rest, go => Click(go, PointerEventData.InputButton.Right)); break;
        case "type":
            string path = rest.Split(' ')[0], text = rest.Length > path.Length ? rest[(path.Length + 1)..] : "";
            Act(path, go =>
            {
                InputField field = go.GetComponent<InputField>();
                field.text = text;
                field.onEndEdit.Invoke(text);
            });
            break;
        case "pick": Act(allButLast, go => go.GetComponent<Dropdown>().value = int.Parse(last)); break;
        case "slide": Act(allButLast, go => go.GetComponent<Slider>().value = float.Parse(last, CultureInfo.InvariantCulture)); break;
        case "tap": GUI.tap = new Vector2(float.Parse(rest.Split(' ')[0]), float.Parse(last)); break;
        case "client": NetworkServer.hosting = rest != "on"; break;
        case "quit": return;
        case "screen": case "world": case "": break;
        default: Console.WriteLine("unknown command: " + line); break;
    }
    }
    catch (Exception e) when (e is FormatException || e is ArgumentException)
    {
        Console.WriteLine("bad command: " + line);
    }

    for (int i = 0; i < frames; i++) Engine.RunFrame();
    if (words[0] == "press") Input.held.Remove(Key(rest));
    if (words[0] == "screen") PrintScreen();
    if (words[0] == "world") Game.PrintWorld();
    Console.Out.Flush();
}

static KeyCode Key(string name) => Enum.Parse<KeyCode>(name, true);

// A left click presses a button and flips a toggle; either button reaches the object's event trigger.
static void Click(GameObject go, PointerEventData.InputButton button)
{
    if (button == PointerEventData.InputButton.Left)
    {
        go.GetComponent<Button>()?.onClick.Invoke();
        if (go.GetComponent<Toggle>() is Toggle toggle) toggle.isOn = !toggle.isOn;
    }
    go.GetComponent<EventTrigger>()?.OnPointerClick(new PointerEventData { button = button });
}

// PATH is object names split by '/', matched against the end of an active object's path; a part may
// be a button's label, and PATH#N takes the Nth match.
static void Act(string path, Action<GameObject> action)
{
    string[] hash = path.Split('#');
    string[] parts = hash[0].Split('/');
    int nth = hash.Length > 1 ? int.Parse(hash[1]) : 1;
    GameObject found = Object.FindObjectsOfType<Transform>().Select(t => t.gameObject).Where(go => Matches(go, parts)).Skip(nth - 1).FirstOrDefault();
    if (found == null) Console.WriteLine("no match: " + path);
    else
        try { action(found); }
        catch (Exception e) { Console.WriteLine("[Exception] " + e); }
}

static bool Matches(GameObject go, string[] parts)
{
    Transform t = go.transform;
    for (int i = parts.Length - 1; i >= 0; i--, t = t.parent)
        if (t == null || (t.name != parts[i] && !(t.GetComponent<Button>() && Label(t) == parts[i]))) return false;
    return true;
}

static string Label(Transform t) => t.Cast<Transform>().Select(c => c.GetComponent<Text>()).FirstOrDefault(x => x)?.text;

// What IMGUI drew, then the shown window tree with texts, states and highlight colours.
static void PrintScreen()
{
    Console.WriteLine("-- screen");
    foreach (string drawn in GUI.drawn) Console.WriteLine("gui " + drawn);
    foreach (Transform root in Object.FindObjectsOfType<RectTransform>().Where(t => t.parent == null)) Print(root, "");
}

static void Print(Transform t, string indent)
{
    GameObject go = t.gameObject;
    if (!go.activeSelf) return;
    string state = string.Concat(
        go.GetComponent<Text>() is Text text ? $" \"{text.text}\"" : "",
        go.GetComponent<Button>() is Button button ? $" button {button.colors.normalColor}" : "",
        go.GetComponent<Toggle>() is Toggle toggle ? (toggle.isOn ? " [x]" : " [ ]") : "",
        go.GetComponent<InputField>() is InputField field ? $" input \"{field.text}\"" : "",
        go.GetComponent<Slider>() is Slider slider ? $" slider {slider.value.ToString("0.00", CultureInfo.InvariantCulture)}" : "",
        go.GetComponent<Dropdown>() is Dropdown dropdown ? $" dropdown \"{dropdown.options[dropdown.value].text}\"" : "",
        go.GetComponent<Image>() is Image image && (image.sprite || go.name == "Swatch") ? $" image {image.sprite?.name} {image.color}" : "");
    Console.WriteLine(indent + go.name + state);
    foreach (Transform child in t) Print(child, indent + "  ");
}
