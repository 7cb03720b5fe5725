// Stand-in for Unity's UI widgets (UnityEngine.UI), their events (UnityEngine.Events) and the
// event system's triggers (UnityEngine.EventSystems): plain components holding their state and
// raising their events as Unity does. Layout is kept as set and never computed.
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public class UnityEvent
    {
        private readonly List<UnityAction> _calls = new List<UnityAction>();
        public void AddListener(UnityAction call) => _calls.Add(call);
        public void Invoke() { foreach (UnityAction call in _calls.ToArray()) call(); }
    }

    public class UnityEvent<T0>
    {
        private readonly List<UnityAction<T0>> _calls = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) => _calls.Add(call);
        public void Invoke(T0 arg0) { foreach (UnityAction<T0> call in _calls.ToArray()) call(arg0); }
    }
}

namespace UnityEngine.EventSystems
{
    public class UIBehaviour : MonoBehaviour { }

    public class BaseEventData { }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton { Left, Right, Middle }
        public InputButton button;
    }

    public enum EventTriggerType { PointerEnter, PointerExit, PointerDown, PointerUp, PointerClick }

    public class EventTrigger : MonoBehaviour
    {
        public class TriggerEvent : UnityEvent<BaseEventData> { }

        public class Entry
        {
            public EventTriggerType eventID;
            public TriggerEvent callback = new TriggerEvent();
        }

        public List<Entry> triggers = new List<Entry>();

        /// <summary>
        /// Only PointerClick entries are ever invoked, and only when this method is called
        /// directly; Unity's EventTrigger also fires the enter, exit, down and up entries from the
        /// event system, which this stub never does.
        /// </summary>
        public void OnPointerClick(PointerEventData eventData)
        {
            foreach (Entry entry in triggers.ToArray())
                if (entry.eventID == EventTriggerType.PointerClick) entry.callback.Invoke(eventData);
        }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : UIBehaviour
    {
        public Color color = Color.white;
        public bool raycastTarget = true;
    }

    public class Image : Graphic
    {
        public Sprite sprite;
        public bool preserveAspect;
    }

    public class Text : Graphic
    {
        public string text = "";
        public int fontSize = 14, resizeTextMinSize, resizeTextMaxSize;
        public FontStyle fontStyle;
        public TextAnchor alignment;
        public bool supportRichText, resizeTextForBestFit;
        public HorizontalWrapMode horizontalOverflow;
        public VerticalWrapMode verticalOverflow;
    }

    public struct ColorBlock
    {
        public Color normalColor;
    }

    public class Selectable : UIBehaviour
    {
        public ColorBlock colors;
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick = new ButtonClickedEvent();
    }

    public class Toggle : Selectable
    {
        public class ToggleEvent : UnityEvent<bool> { }
        public ToggleEvent onValueChanged = new ToggleEvent();
        private bool _isOn;

        public bool isOn
        {
            get => _isOn;
            set { if (_isOn == value) return; _isOn = value; onValueChanged.Invoke(value); }
        }
    }

    public class Slider : Selectable
    {
        public class SliderEvent : UnityEvent<float> { }
        public SliderEvent onValueChanged = new SliderEvent();
        public float minValue, maxValue = 1f;
        private float _value;

        public float value
        {
            get => _value;
            set
            {
                value = Mathf.Clamp(value, minValue, maxValue);
                if (_value == value) return;
                _value = value;
                onValueChanged.Invoke(value);
            }
        }
    }

    public class Dropdown : Selectable
    {
        public class OptionData
        {
            public string text;
            public OptionData(string text) => this.text = text;
        }

        public class DropdownEvent : UnityEvent<int> { }
        public DropdownEvent onValueChanged = new DropdownEvent();
        public List<OptionData> options = new List<OptionData>();
        private int _value;

        public int value
        {
            get => _value;
            // Any int is stored and reported here, even with no options or an index outside them;
            // Unity's Dropdown ignores the set while there are no options, clamps the value to the
            // option indices and refreshes its caption.
            set { if (_value == value) return; _value = value; onValueChanged.Invoke(value); }
        }
    }

    public class InputField : Selectable
    {
        public enum ContentType { Standard, IntegerNumber, DecimalNumber }
        public class OnChangeEvent : UnityEvent<string> { }
        public class SubmitEvent : UnityEvent<string> { }

        public ContentType contentType;
        public Graphic placeholder;
        public OnChangeEvent onValueChanged = new OnChangeEvent();
        public SubmitEvent onEndEdit = new SubmitEvent();
        private string _text = "";

        public string text
        {
            get => _text;
            set { value ??= ""; if (_text == value) return; _text = value; onValueChanged.Invoke(value); }
        }
    }

    public class LayoutGroup : UIBehaviour
    {
        public RectOffset padding = new RectOffset();
        public TextAnchor childAlignment;
    }

    public class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        public float spacing;
        public bool childForceExpandWidth, childForceExpandHeight, childControlWidth, childControlHeight;
    }

    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }
    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup { }

    public class GridLayoutGroup : LayoutGroup
    {
        public enum Corner { UpperLeft, UpperRight, LowerLeft, LowerRight }
        public enum Axis { Horizontal, Vertical }
        public enum Constraint { Flexible, FixedColumnCount, FixedRowCount }

        public Vector2 cellSize, spacing;
        public Corner startCorner;
        public Axis startAxis;
        public Constraint constraint;
    }

    public class ContentSizeFitter : UIBehaviour
    {
        public enum FitMode { Unconstrained, MinSize, PreferredSize }
        public FitMode horizontalFit, verticalFit;
    }

    public class LayoutElement : UIBehaviour
    {
        public float minWidth, minHeight, preferredWidth, preferredHeight, flexibleWidth, flexibleHeight;
        public bool ignoreLayout;
    }

    public static class LayoutRebuilder
    {
        /// <summary>Nothing is laid out here: nothing is drawn but the host's text view.</summary>
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
    }
}
