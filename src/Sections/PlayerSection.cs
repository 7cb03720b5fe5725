using Aerolt.Managers;
using Aerolt.Messages;
using UniverseLib.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Aerolt.UI.Sections;

/// <summary>
/// The selected player's switches, each kept per player in the config file. The page follows the
/// selection, so it always shows the selected player's own values.
/// </summary>
public class PlayerSection : IAeroltSection
{
    private Toggle _godMode;
    /// <summary>Set while the toggle shows a newly selected player, so showing it sends nothing.</summary>
    private bool _suppress;

    public GameObject Root { get; private set; }
    public string Title => "Player";

    public void Build(GameObject contentParent)
    {
        Root = UIFactory.CreateVerticalGroup(contentParent, "PlayerSection", false, false, true, true, 6,
            new Vector4(4f, 4f, 4f, 4f), new Color(0.14f, 0.14f, 0.14f));
        UIFactory.SetLayoutElement(Root, flexibleWidth: 9999, flexibleHeight: 0);

        var godMode = UIFactory.CreateToggle(Root, "GodMode", out _godMode, out var label);
        UIFactory.SetLayoutElement(godMode, minHeight: 28, flexibleWidth: 9999);
        label.text = "God Mode";
        _godMode.onValueChanged.AddListener(SetGodMode);

        PlayerSelection.SelectionChanged += ShowSelected;
    }

    public void OnShown() => ShowSelected();

    private void ShowSelected()
    {
        _suppress = true;
        _godMode.isOn = PlayerSelection.SelectedBinding?.GodMode.Value ?? false;
        _suppress = false;
    }

    private void SetGodMode(bool on)
    {
        PlayerConfigBinding binding = PlayerSelection.SelectedBinding;
        // With no player selected there is no one to switch, so nothing is saved or sent.
        if (_suppress || binding == null) return;
        binding.GodMode.Value = on;
        new GodModeMessage(PlayerSelection.Selected, on).SendToServer();
    }
}
