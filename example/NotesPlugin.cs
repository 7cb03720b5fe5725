using Aerolt.API;
using Aerolt.UI;
using BepInEx;
using UniverseLib.UI;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Another plug-in beside Aerolt, as a player may have: it adds one section to the menu through
/// AeroltAPI before the menu is built, and one after.
/// </summary>
[BepInPlugin("example.notes", "Notes", "1.0.0")]
public class NotesPlugin : BaseUnityPlugin
{
    private bool _lateAdded;

    private void Awake() => AeroltAPI.RegisterSection(new NoteSection("Early Notes"));

    private void Update()
    {
        if (_lateAdded || !AeroltUniverseUI.IsReady) return;
        _lateAdded = true;
        AeroltAPI.RegisterSection(new NoteSection("Late Notes"));
    }
}

/// <summary>A section with a button that counts its clicks.</summary>
public class NoteSection : IAeroltSection
{
    private int _clicks;

    public NoteSection(string title) => Title = title;

    public string Title { get; }
    public GameObject Root { get; private set; }

    public void Build(GameObject contentParent)
    {
        Root = UIFactory.CreateVerticalGroup(contentParent, "NoteSection", false, false, true, true, 4);
        Text label = UIFactory.CreateLabel(Root, "Clicks", "No clicks yet");
        UIFactory.CreateButton(Root, "Note", "Note").OnClick += () => label.text = $"Clicks: {++_clicks}";
    }

    public void OnShown() { }
}
