using System;
using System.Collections.Generic;
using System.Linq;
using Aerolt.Helpers;
using RoR2;
using UniverseLib.UI;
using UnityEngine;
using ZioConfigFile;
using Object = UnityEngine.Object;

namespace Aerolt.UI.Sections;

/// <summary>
/// One switch per ESP layer, kept in the config file. While a layer is on, Draw labels each of its
/// objects on screen in the layer's colour from Colors.GlobalColors.
/// </summary>
public class EspSection : IAeroltSection
{
    /// <summary>What each layer labels: a name and a world position per object.</summary>
    private static readonly Dictionary<string, Func<IEnumerable<(string Label, Vector3 Position)>>> Layers = new()
    {
        ["Teleporter"] = () => TeleporterInteraction.instance
            ? new[] { ("Teleporter", TeleporterInteraction.instance.transform.position) }
            : Array.Empty<(string, Vector3)>(),
        ["Interactables"] = () => Object.FindObjectsOfType<PurchaseInteraction>()
            .Select(p => (Language.GetString(p.displayNameToken), p.transform.position)),
        ["Monsters"] = () => TeamComponent.GetTeamMembers(TeamIndex.Monster)
            .Where(t => t.body)
            .Select(t => (Language.GetString(t.body.baseNameToken), t.transform.position)),
    };

    private static readonly Dictionary<string, ZioConfigEntry<bool>> Switches = new();

    public GameObject Root { get; private set; }
    public string Title => "ESP";

    public void Build(GameObject contentParent)
    {
        Root = UIFactory.CreateVerticalGroup(contentParent, "EspSection", false, false, true, true, 6,
            new Vector4(4f, 4f, 4f, 4f), new Color(0.14f, 0.14f, 0.14f));
        UIFactory.SetLayoutElement(Root, flexibleWidth: 9999, flexibleHeight: 0);

        foreach (string layer in Layers.Keys)
        {
            ZioConfigEntry<bool> entry = Switches[layer] = Load.ConfigFile.Bind("ESP", layer, false, $"Label every {layer} object on screen.");
            var obj = UIFactory.CreateToggle(Root, "Esp_" + layer, out var toggle, out var label);
            UIFactory.SetLayoutElement(obj, minHeight: 28, flexibleWidth: 9999);
            label.text = layer;
            toggle.isOn = entry.Value;
            toggle.onValueChanged.AddListener(on => entry.Value = on);
        }
    }

    public void OnShown() { }

    /// <summary>Called from Load.OnGUI each frame.</summary>
    public static void Draw()
    {
        Color previous = GUI.color;
        foreach (var (layer, on) in Switches)
        {
            if (!on.Value) continue;
            GUI.color = Colors.GlobalColors[layer].Value;
            foreach (var (label, position) in Layers[layer]())
            {
                Vector3 screen = Camera.main.WorldToScreenPoint(position);
                // Nothing behind the camera is drawn. GUI's y runs down from the top of the screen,
                // the screen point's up from the bottom.
                if (screen.z > 0f) GUI.Label(new Rect(screen.x, Screen.height - screen.y, 200f, 20f), label);
            }
        }
        GUI.color = previous;
    }
}
