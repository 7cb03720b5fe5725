/*
 * Lets the user view and edit every public float instance field of the selected player's
 * CharacterBody, and keeps three saved profiles in the config file plus a "Default" slot that
 * shows live body values. Build binds the selected-profile entry and the profile entries, then
 * creates a row of profile buttons and one input row per field. OnShown loads the saved selection
 * into the inputs and writes the body's current values into the placeholders. An edited value is
 * parsed with the invariant culture, saved into the active profile if one is chosen, and sent to
 * everyone as a BodyStatMessage. Choosing a profile fills the inputs first and then sends each
 * value that parses.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Aerolt.Messages;
using HG;
using RoR2;
using UniverseLib.UI;
using UnityEngine;
using UnityEngine.UI;
using ZioConfigFile;
using Object = UnityEngine.Object;

namespace Aerolt.UI.Sections;

public class BodyStatsSection : IAeroltSection
{
    /// <summary>
    /// Holds one config section per profile, named "PlayerProfile" plus its number, with one float
    /// entry per field in Fields; each entry defaults to 1.
    /// </summary>
    private class StatProfile
    {
        public readonly Dictionary<FieldInfo, ZioConfigEntry<float>> Entries = new();

        public StatProfile(int profileIndex, ZioConfigFile.ZioConfigFile configFile)
        {
            foreach (var field in Fields)
                Entries[field] = configFile.Bind("PlayerProfile" + profileIndex, field.Name, 1f, "");
        }
    }

    private const int ProfileCount = 3;

    /// <summary>
    /// Found once by reflection and limited to fields whose type is exactly float. The same array
    /// order drives both the stat rows and each profile's entries.
    /// </summary>
    private static readonly FieldInfo[] Fields = typeof(CharacterBody)
        .GetFields(BindingFlags.Public | BindingFlags.Instance)
        .Where(x => x.FieldType == typeof(float)).ToArray();

    private readonly Dictionary<FieldInfo, InputFieldRef> _inputs = new();
    private readonly List<StatProfile> _profiles = new();
    /// <summary>
    /// 0 selects Default, which saves nothing; values 1 to ProfileCount pick _profiles at value
    /// minus 1.
    /// </summary>
    private ZioConfigEntry<int> _selectedProfile;
    /// <summary>
    /// OnStatEdited returns early while this is true, and ApplyProfile sets it around its writes to
    /// the inputs.
    /// </summary>
    private bool _suppress;

    public GameObject Root { get; private set; }

    public string Title => "Body Stats";
    public bool ScrollableContent => false;

    public void Build(GameObject contentParent)
    {
        Root = UIFactory.CreateVerticalGroup(contentParent, "BodyStatsSection", false, false, true, true, 4,
            new Vector4(), new Color(0.14f, 0.14f, 0.14f));
        UIFactory.SetLayoutElement(Root, null, null, 9999, 9999, null, null);

        _selectedProfile = Load.ConfigFile.Bind("Player", "Selected Profile", 0,
            "Which body-stat profile is selected.");

        // Profiles are numbered from 1, so _profiles[0] is "PlayerProfile1".
        for (var i = 1; i <= ProfileCount; i++) _profiles.Add(new StatProfile(i, Load.ConfigFile));

        // --- Profile selector row ---
        var profileRow = UIFactory.CreateHorizontalGroup(Root, "Profiles", false, false, true, true, 4);
        UIFactory.SetLayoutElement(profileRow, null, 30, 9999, 0);
        AddProfileButton(profileRow, "Default", 0);
        // Index 0 is the Default button, and every other button index equals its profile number.
        for (var i = 1; i <= ProfileCount; i++) AddProfileButton(profileRow, $"Profile {i}", i);

        // --- Scroll view with one row per float field ---
        UIFactory.CreateScrollView(Root, "Stats", out var content, out _, new Color(0.1f, 0.1f, 0.1f));
        UIFactory.SetLayoutGroup<VerticalLayoutGroup>(content, false, false, true, true, 2, 2, 2, 2, 2);

        foreach (var field in Fields) CreateStatRow(content, field);
    }

    public void OnShown()
    {
        ApplyProfile(_selectedProfile.Value, false);
        RefreshPlaceholders();
    }

    private void AddProfileButton(GameObject parent, string label, int index)
    {
        var btn = UIFactory.CreateButton(parent, $"Profile_{index}", label);
        UIFactory.SetLayoutElement(btn.Component.gameObject, null, 28, 9999);
        btn.OnClick += () =>
        {
            // The choice is stored in the config before it is applied, so OnShown restores it
            // later.
            _selectedProfile.Value = index;
            ApplyProfile(index, true);
        };
    }

    private void CreateStatRow(GameObject parent, FieldInfo field)
    {
        var row = UIFactory.CreateHorizontalGroup(parent, "Stat_" + field.Name, false, false, true, true, 4,
            new Vector4(2, 2, 2, 2));
        UIFactory.SetLayoutElement(row, null, 28, 9999);

        var nameLabel = UIFactory.CreateLabel(row, "Name", field.Name, TextAnchor.MiddleLeft, default);
        UIFactory.SetLayoutElement(nameLabel.gameObject, 180, null, 9999, null, null, null);

        var input = UIFactory.CreateInputField(row, "Value", "");
        UIFactory.SetLayoutElement(input.Component.gameObject, 100, 26, 0, null, null, null);
        input.Component.contentType = InputField.ContentType.DecimalNumber;
        // The lambda captures this row's field, so each input only ever updates its own stat.
        input.Component.onEndEdit.AddListener(text => OnStatEdited(field, text));

        _inputs[field] = input;
    }

    private void OnStatEdited(FieldInfo field, string text)
    {
        if (_suppress || string.IsNullOrWhiteSpace(text)) return;
        var body = GetBody();
        // Input that is blank or does not parse, or a missing body, changes neither the profile
        // nor the body.
        if (!body || !float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var value)) return;

        // With profile 2 selected, for example, the value goes to _profiles[1]. On Default the
        // value is only sent and not saved.
        if (_selectedProfile.Value > 0) _profiles[_selectedProfile.Value - 1].Entries[field].Value = value;
        new BodyStatMessage(body, field.Name, value).SendToEveryone();
    }

    private void ApplyProfile(int index, bool applyToBody)
    {
        var body = GetBody();

        _suppress = true;
        // Default with no body leaves the inputs showing whatever they held before.
        if (index == 0)
        {
            if (body)
                foreach (var (field, input) in _inputs)
                    input.Text = ((float)field.GetValue(body)).ToString(CultureInfo.InvariantCulture);
        }
        else
        {
            var profile = _profiles[index - 1];
            foreach (var (field, input) in _inputs)
                input.Text = profile.Entries[field].Value.ToString(CultureInfo.InvariantCulture);
        }

        _suppress = false;

        // Sends the text of every input that parses. On Default this resends the body's own
        // current values.
        if (applyToBody && body)
            foreach (var (field, input) in _inputs)
                if (float.TryParse(input.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out var value))
                    new BodyStatMessage(body, field.Name, value).SendToEveryone();
    }

    /// <summary>
    /// A placeholder is only visible while its input is empty, so it shows the live value under any
    /// edit.
    /// </summary>
    private void RefreshPlaceholders()
    {
        var body = GetBody();
        if (!body) return;

        foreach (var (field, input) in _inputs)
            if (input.Component.placeholder is Text placeholder)
                placeholder.text = ((float)field.GetValue(body)).ToString(CultureInfo.InvariantCulture);
    }

    private static CharacterBody GetBody()
    {
        var user = PlayerSelection.Selected;
        if (!user || !user.master) return null;
        var body = user.master.GetBody();
        // If GetBody returns nothing while the master reports a body, the CharacterBody is read
        // straight from the body object.
        if (!body && user.master.hasBody) body = user.master.GetBodyObject()?.GetComponent<CharacterBody>();
        // Turns a destroyed Unity object into a real null, so callers get plain null either way.
        return body ? body : null;
    }
}
