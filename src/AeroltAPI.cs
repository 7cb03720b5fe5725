using System.Collections.Generic;
using Aerolt.UI;

namespace Aerolt.API;

/// <summary>For other plug-ins: adds their own sections to the menu, before or after it is built.</summary>
public static class AeroltAPI
{
    private static readonly List<IAeroltSection> PendingSections = new();
    private static AeroltUniverseWindow _window;

    /// <summary>Held until the window exists, then handed straight to it.</summary>
    public static void RegisterSection(IAeroltSection section)
    {
        if (_window != null) _window.RegisterSection(section);
        else PendingSections.Add(section);
    }

    public static void FlushPendingSections(AeroltUniverseWindow window)
    {
        foreach (IAeroltSection section in PendingSections) window.RegisterSection(section);
        PendingSections.Clear();
    }

    public static void NotifyReady(AeroltUniverseWindow window) => _window = window;
}
