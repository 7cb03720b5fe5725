using System.Collections.Generic;
using UnityEngine;
using ZioConfigFile;

namespace Aerolt.Helpers;

/// <summary>The ESP layers' colours, kept in the config file and edited on the Settings page.</summary>
public static class Colors
{
    public static readonly Dictionary<string, ZioConfigEntry<Color>> GlobalColors = new();

    public static void Init()
    {
        Bind("Teleporter", new Color(0.6f, 0.3f, 1f));
        Bind("Interactables", Color.yellow);
        Bind("Monsters", Color.red);
    }

    private static void Bind(string layer, Color color) =>
        GlobalColors[layer] = Load.ConfigFile.Bind("ESP Colors", layer, color, $"Colour of the {layer} ESP labels.");
}
