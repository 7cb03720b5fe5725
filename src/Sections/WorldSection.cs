/*
 * Builds the World page: a label above a time-scale slider that runs from 0 to 2. OnShown loads
 * Time.timeScale into the slider while _suppress is set, so the listener only refreshes the label.
 * A change the user makes refreshes the label and sends a TimeScaleMessage to every machine.
 */
using System.Globalization;
using Aerolt.Messages;
using UniverseLib.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Aerolt.UI.Sections;

/// <summary>The run's time scale, from 0 to 2; a change is sent to every machine.</summary>
public class WorldSection : IAeroltSection
{
    private Slider _timeScale;
    private Text _timeScaleLabel;
    /// <summary>Set while the slider shows the current scale, so showing it sends nothing.</summary>
    private bool _suppress;

    public GameObject Root { get; private set; }
    public string Title => "World";

    public void Build(GameObject contentParent)
    {
        Root = UIFactory.CreateVerticalGroup(contentParent, "WorldSection", false, false, true, true, 6,
            new Vector4(4f, 4f, 4f, 4f), new Color(0.14f, 0.14f, 0.14f));
        UIFactory.SetLayoutElement(Root, flexibleWidth: 9999, flexibleHeight: 0);

        _timeScaleLabel = UIFactory.CreateLabel(Root, "TimeScaleLabel", "");
        UIFactory.SetLayoutElement(_timeScaleLabel.gameObject, minHeight: 24, flexibleWidth: 9999);

        UIFactory.CreateSlider(Root, "TimeScale", out _timeScale);
        UIFactory.SetLayoutElement(_timeScale.gameObject, minHeight: 20, flexibleWidth: 9999);
        _timeScale.minValue = 0f;
        _timeScale.maxValue = 2f;
        _timeScale.onValueChanged.AddListener(value =>
        {
            ShowValue(value);
            if (!_suppress) new TimeScaleMessage(value).SendToEveryone();
        });
    }

    public void OnShown()
    {
        _suppress = true;
        // The slider clamps to its range, so a time scale of 3 shows as 2 and the label reads
        // "Time Scale: 2.00".
        _timeScale.value = Time.timeScale;
        _suppress = false;
        // The label is refreshed here as well, because Unity's Slider raises no onValueChanged
        // when the value it is given equals the one it already holds.
        ShowValue(_timeScale.value);
    }

    /// <summary>
    /// Invariant culture keeps the decimal point, so 1.5 reads "1.50" and never "1,50".
    /// </summary>
    private void ShowValue(float value) =>
        _timeScaleLabel.text = "Time Scale: " + value.ToString("0.00", CultureInfo.InvariantCulture);
}
