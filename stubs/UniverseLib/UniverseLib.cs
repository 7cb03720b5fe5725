// Stand-in for UniverseLib, which no registry serves: a small working replacement that builds its
// widgets as real objects in the engine stand-in's tree, ticks the registered UIs each frame and
// runs coroutines. Only what the plug-in calls.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UniverseLib.Config;
using UniverseLib.Runtime;
using UniverseLib.UI;
using UniverseLib.UI.Models;
using UniverseLib.UI.Widgets;
using UniverseLib.UI.Widgets.ScrollView;

namespace UniverseLib.Config
{
    public class UniverseLibConfig
    {
        public bool? Force_Unlock_Mouse;
    }
}

namespace UniverseLib.Runtime
{
    /// <summary>Finishes the init after its delay, ticks the registered UIs and runs coroutines.</summary>
    public class UniversalBehaviour : MonoBehaviour
    {
        internal float initAt;
        internal Action onInit;
        internal Action<string, LogType> log;

        private void Update()
        {
            if (onInit != null && Time.unscaledTime >= initAt)
            {
                Action init = onInit;
                onInit = null;
                log?.Invoke("UniverseLib initialized.", LogType.Log);
                init();
            }
            foreach (UIBase ui in UniversalUI.registered.ToArray()) ui.Tick();
        }
    }
}

namespace UniverseLib
{
    public static class Universe
    {
        internal static UniversalBehaviour behaviour;

        /// <summary>Calls back once the delay, in seconds of frame time, has passed.</summary>
        public static void Init(float startupDelay, Action onInitialized, Action<string, LogType> logHandler, UniverseLibConfig config)
        {
            // config is never read, so Force_Unlock_Mouse has no effect here, whereas UniverseLib
            // uses it to control unlocking the cursor while its UI is shown.
            behaviour = new GameObject("UniverseLibBehaviour").AddComponent<UniversalBehaviour>();
            behaviour.initAt = Time.unscaledTime + startupDelay;
            behaviour.onInit = onInitialized;
            behaviour.log = logHandler;
        }
    }

    public static class RuntimeHelper
    {
        public static void StartCoroutine(IEnumerator routine) => Universe.behaviour.StartCoroutine(routine);

        public static void SetColorBlock(Selectable selectable, Color normal)
        {
            ColorBlock colors = selectable.colors;
            colors.normalColor = normal;
            selectable.colors = colors;
        }
    }
}

namespace UniverseLib.UI
{
    public class UIBase
    {
        internal readonly List<Panels.PanelBase> panels = new List<Panels.PanelBase>();
        internal Action updateMethod;

        public GameObject RootObject { get; internal set; }

        /// <summary>Shows or hides everything under the UI.</summary>
        public bool Enabled { get => RootObject.activeSelf; set => RootObject.SetActive(value); }

        internal void Tick()
        {
            if (!Enabled) return;
            updateMethod?.Invoke();
            foreach (Panels.PanelBase panel in panels.ToArray())
                if (panel.Enabled) panel.Update();
        }
    }

    public static class UniversalUI
    {
        internal static readonly List<UIBase> registered = new List<UIBase>();

        public static UIBase RegisterUI(string id, Action updateMethod)
        {
            var ui = new UIBase { RootObject = new GameObject(id, typeof(RectTransform)), updateMethod = updateMethod };
            registered.Add(ui);
            return ui;
        }
    }

    public class InputFieldRef
    {
        public InputFieldRef(InputField component)
        {
            Component = component;
            component.onValueChanged.AddListener(text => OnValueChanged?.Invoke(text));
        }

        public InputField Component { get; }
        public string Text { get => Component.text; set => Component.text = value; }
        public event Action<string> OnValueChanged;
    }

    public static class UIFactory
    {
        public static GameObject CreateUIObject(string name, GameObject parent, Vector2 sizeDelta = default)
        {
            var obj = new GameObject(name, typeof(RectTransform));
            if (parent) obj.transform.SetParent(parent.transform, false);
            ((RectTransform)obj.transform).sizeDelta = sizeDelta;
            return obj;
        }

        public static GameObject CreateVerticalGroup(GameObject parent, string name, bool forceWidth, bool forceHeight,
            bool childControlWidth, bool childControlHeight, int spacing = 0, Vector4 padding = default, Color bgColor = default,
            TextAnchor? childAlignment = null) =>
            CreateGroup<VerticalLayoutGroup>(parent, name, forceWidth, forceHeight, childControlWidth, childControlHeight, spacing, padding, bgColor, childAlignment);

        public static GameObject CreateHorizontalGroup(GameObject parent, string name, bool forceExpandWidth, bool forceExpandHeight,
            bool childControlWidth, bool childControlHeight, int spacing = 0, Vector4 padding = default, Color bgColor = default,
            TextAnchor? childAlignment = null) =>
            CreateGroup<HorizontalLayoutGroup>(parent, name, forceExpandWidth, forceExpandHeight, childControlWidth, childControlHeight, spacing, padding, bgColor, childAlignment);

        private static GameObject CreateGroup<T>(GameObject parent, string name, bool forceWidth, bool forceHeight, bool childControlWidth,
            bool childControlHeight, int spacing, Vector4 padding, Color bgColor, TextAnchor? childAlignment) where T : HorizontalOrVerticalLayoutGroup
        {
            GameObject group = CreateUIObject(name, parent);
            group.AddComponent<Image>().color = bgColor;
            SetLayoutGroup<T>(group, forceWidth, forceHeight, childControlWidth, childControlHeight, spacing,
                (int)padding.x, (int)padding.y, (int)padding.z, (int)padding.w, childAlignment);
            return group;
        }

        public static T SetLayoutGroup<T>(GameObject gameObject, bool? forceWidth = null, bool? forceHeight = null,
            bool? childControlWidth = null, bool? childControlHeight = null, int? spacing = null, int? padTop = null,
            int? padBottom = null, int? padLeft = null, int? padRight = null, TextAnchor? childAlignment = null)
            where T : HorizontalOrVerticalLayoutGroup
        {
            T group = gameObject.GetComponent<T>() ?? gameObject.AddComponent<T>();
            group.childForceExpandWidth = forceWidth ?? group.childForceExpandWidth;
            group.childForceExpandHeight = forceHeight ?? group.childForceExpandHeight;
            group.childControlWidth = childControlWidth ?? group.childControlWidth;
            group.childControlHeight = childControlHeight ?? group.childControlHeight;
            group.spacing = spacing ?? group.spacing;
            group.padding = new RectOffset(padLeft ?? group.padding.left, padRight ?? group.padding.right,
                padTop ?? group.padding.top, padBottom ?? group.padding.bottom);
            group.childAlignment = childAlignment ?? group.childAlignment;
            return group;
        }

        public static LayoutElement SetLayoutElement(GameObject gameObject, int? minWidth = null, int? minHeight = null,
            int? flexibleWidth = null, int? flexibleHeight = null, int? preferredWidth = null, int? preferredHeight = null)
        {
            LayoutElement layout = gameObject.GetComponent<LayoutElement>() ?? gameObject.AddComponent<LayoutElement>();
            layout.minWidth = minWidth ?? layout.minWidth;
            layout.minHeight = minHeight ?? layout.minHeight;
            layout.flexibleWidth = flexibleWidth ?? layout.flexibleWidth;
            layout.flexibleHeight = flexibleHeight ?? layout.flexibleHeight;
            layout.preferredWidth = preferredWidth ?? layout.preferredWidth;
            layout.preferredHeight = preferredHeight ?? layout.preferredHeight;
            return layout;
        }

        public static Text CreateLabel(GameObject parent, string name, string defaultText, TextAnchor alignment = TextAnchor.MiddleLeft,
            Color color = default, bool supportRichText = true, int fontSize = 14)
        {
            Text text = CreateUIObject(name, parent).AddComponent<Text>();
            text.text = defaultText;
            text.alignment = alignment;
            text.color = color.Equals(default(Color)) ? Color.white : color;
            text.supportRichText = supportRichText;
            text.fontSize = fontSize;
            return text;
        }

        public static ButtonRef CreateButton(GameObject parent, string name, string text, Color? normalColor = null)
        {
            GameObject obj = CreateUIObject(name, parent);
            obj.AddComponent<Image>();
            var button = obj.AddComponent<Button>();
            RuntimeHelper.SetColorBlock(button, normalColor ?? new Color(0.25f, 0.25f, 0.25f));
            return new ButtonRef(button, CreateLabel(obj, "Text", text, TextAnchor.MiddleCenter));
        }

        public static InputFieldRef CreateInputField(GameObject parent, string name, string placeHolderText)
        {
            GameObject obj = CreateUIObject(name, parent);
            obj.AddComponent<Image>();
            var field = obj.AddComponent<InputField>();
            field.placeholder = CreateLabel(obj, "Placeholder", placeHolderText);
            return new InputFieldRef(field);
        }

        public static GameObject CreateToggle(GameObject parent, string name, out Toggle toggle, out Text text)
        {
            GameObject obj = CreateUIObject(name, parent);
            toggle = obj.AddComponent<Toggle>();
            text = CreateLabel(obj, "Label", "");
            return obj;
        }

        public static GameObject CreateSlider(GameObject parent, string name, out Slider slider)
        {
            GameObject obj = CreateUIObject(name, parent);
            slider = obj.AddComponent<Slider>();
            return obj;
        }

        public static GameObject CreateDropdown(GameObject parent, string name, out Dropdown dropdown, string defaultText, int fontSize,
            Action<int> onValueChanged, string[] defaultOptions = null)
        {
            GameObject obj = CreateUIObject(name, parent);
            dropdown = obj.AddComponent<Dropdown>();
            CreateLabel(obj, "Label", defaultText, fontSize: fontSize);
            foreach (string option in defaultOptions ?? new string[0]) dropdown.options.Add(new Dropdown.OptionData(option));
            if (onValueChanged != null) dropdown.onValueChanged.AddListener(value => onValueChanged(value));
            return obj;
        }

        /// <summary>A scroll view whose content holds a vertical layout; the returned object is its root.</summary>
        public static GameObject CreateScrollView(GameObject parent, string name, out GameObject content, out AutoSliderScrollbar autoScrollbar,
            Color color = default)
        {
            GameObject root = CreateUIObject(name, parent);
            root.AddComponent<Image>().color = color;
            // Content is a direct child of the root; UniverseLib places it under a viewport with a
            // ScrollRect and a scrollbar, so the object path from root to content is longer there.
            content = CreateUIObject("Content", root);
            SetLayoutGroup<VerticalLayoutGroup>(content, false, false, true, true);
            autoScrollbar = new AutoSliderScrollbar();
            return root;
        }

        public static ScrollPool<T> CreateScrollPool<T>(GameObject parent, string name, out GameObject uiRoot, out GameObject content,
            Color? bgColor = null) where T : ICell, new()
        {
            uiRoot = CreateScrollView(parent, name, out content, out _, bgColor ?? default);
            return new ScrollPool<T>(content);
        }
    }
}

namespace UniverseLib.UI.Models
{
    public class ButtonRef
    {
        public ButtonRef(Button button, Text text)
        {
            Component = button;
            ButtonText = text;
            button.onClick.AddListener(() => OnClick?.Invoke());
        }

        public Button Component { get; }
        public Text ButtonText { get; }
        public event Action OnClick;
    }
}

namespace UniverseLib.UI.Panels
{
    /// <summary>A window: a title bar with its name and a close button, then ContentRoot.</summary>
    public abstract class PanelBase
    {
        protected PanelBase(UIBase owner)
        {
            owner.panels.Add(this);
            UIRoot = UIFactory.CreateVerticalGroup(owner.RootObject, Name, false, false, true, true, 0, default, new Color(0.1f, 0.1f, 0.1f));
            var rect = (RectTransform)UIRoot.transform;
            rect.anchorMin = DefaultAnchorMin;
            rect.anchorMax = DefaultAnchorMax;
            rect.anchoredPosition = DefaultPosition;
            rect.sizeDelta = new Vector2(MinWidth, MinHeight);

            // No drag or resize handling is attached; in UniverseLib the panel can be dragged by
            // its title bar and resized from its edges.
            GameObject titleBar = UIFactory.CreateHorizontalGroup(UIRoot, "TitleBar", false, false, true, true, 4);
            UIFactory.CreateLabel(titleBar, "Title", Name);
            UIFactory.CreateButton(titleBar, "CloseButton", "X").OnClick += OnClosePanelClicked;
            ContentRoot = UIFactory.CreateVerticalGroup(UIRoot, "Content", false, false, true, true, 4);
            ConstructPanelContent();
        }

        public GameObject UIRoot { get; }
        public GameObject ContentRoot { get; }
        public bool Enabled => UIRoot.activeSelf;

        public abstract string Name { get; }
        public abstract int MinWidth { get; }
        public abstract int MinHeight { get; }
        public abstract Vector2 DefaultAnchorMin { get; }
        public abstract Vector2 DefaultAnchorMax { get; }
        public abstract Vector2 DefaultPosition { get; }

        public virtual void SetActive(bool active) => UIRoot.SetActive(active);
        public virtual void Update() { }
        protected abstract void ConstructPanelContent();
        protected virtual void OnClosePanelClicked() => SetActive(false);
    }
}

namespace UniverseLib.UI.ObjectPool
{
    public interface IPooledObject
    {
        GameObject UIRoot { get; set; }
        float DefaultHeight { get; }
        GameObject CreateContent(GameObject parent);
    }
}

namespace UniverseLib.UI.Widgets
{
    /// <summary>A scroll view's bar; nothing is drawn here, so there is no handle to move.</summary>
    public class AutoSliderScrollbar
    {
        public void UpdateSliderHandle() { }
    }
}

namespace UniverseLib.UI.Widgets.ScrollView
{
    public interface ICell : ObjectPool.IPooledObject
    {
        bool Enabled { get; }
        RectTransform Rect { get; set; }
        void Enable();
        void Disable();
    }

    public interface ICellPoolDataSource<T> where T : ICell
    {
        int ItemCount { get; }
        void OnCellBorrowed(T cell);
        void SetCell(T cell, int index);
    }

    /// <summary>Shows every row: borrows one cell per row and binds each; spare cells get an index past the end.</summary>
    public class ScrollPool<T> where T : ICell, new()
    {
        private readonly GameObject _content;
        private readonly List<T> _cells = new List<T>();
        private ICellPoolDataSource<T> _source;

        internal ScrollPool(GameObject content) => _content = content;

        public void Initialize(ICellPoolDataSource<T> dataSource)
        {
            _source = dataSource;
            Refresh(true, true);
        }

        public void Refresh(bool setCellsDirty, bool jumpToTop)
        {
            // One cell is made per item and none is ever released, so the list only grows to the
            // largest item count seen, and setCellsDirty and jumpToTop change nothing;
            // UniverseLib's ScrollPool keeps only enough cells to fill the viewport and rebinds
            // them as the view scrolls.
            while (_cells.Count < _source.ItemCount)
            {
                var cell = new T();
                cell.CreateContent(_content);
                _cells.Add(cell);
                _source.OnCellBorrowed(cell);
            }
            for (int i = 0; i < _cells.Count; i++) _source.SetCell(_cells[i], i);
        }
    }
}
