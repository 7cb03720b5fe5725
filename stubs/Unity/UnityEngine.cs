// Stand-in for the Unity engine (UnityEngine), which no registry serves: a plain tree of game
// objects and components, the MonoBehaviour messages and coroutines run by a frame loop that the
// host calls, and IMGUI that records what was drawn. Prefabs are kept inactive so they stay out of
// the scene; Instantiate gives an active copy. Only what the plug-in and the example call.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public class Object
    {
        private string _name;
        internal bool destroyed;

        public virtual string name { get => _name; set => _name = value; }

        /// <summary>A destroyed object counts as null, as in Unity.</summary>
        public static implicit operator bool(Object o) => !(o is null) && !o.destroyed;
        public static bool operator ==(Object a, Object b) => ReferenceEquals(a, b) || (!a && !b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => this == other as Object;
        public override int GetHashCode() => RuntimeHelpers.GetHashCode(this);

        /// <summary>Destroyed at the end of the frame.</summary>
        public static void Destroy(Object obj) { if (obj) Engine.pendingDestroy.Add(obj); }
        /// <summary>
        /// Only marks objects destroyed and unhooks them; Unity also sends OnDestroy to the
        /// behaviours, which this stub never calls.
        /// </summary>
        public static void DestroyImmediate(Object obj) { if (obj) obj.OnDestroyed(); }
        internal virtual void OnDestroyed() => destroyed = true;

        public static GameObject Instantiate(GameObject original)
        {
            GameObject copy = original.Clone(null);
            copy.name = original.name + "(Clone)";
            copy.SetActive(true);
            // Awake goes to every behaviour in the copy's tree, including those under inactive
            // children; Unity sends Awake only to behaviours on objects that are active in the
            // hierarchy, holding the rest until they first become active.
            foreach (MonoBehaviour b in copy.GetComponentsInTree<MonoBehaviour>()) b.Message("Awake");
            return copy;
        }

        /// <summary>Components of type T on active objects.</summary>
        public static T[] FindObjectsOfType<T>() where T : Component =>
            GameObject.all.Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<T>()).ToArray();
    }

    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> all = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();
        private bool _active = true;

        public GameObject(string name = "New Game Object", params Type[] components)
        {
            this.name = name;
            all.Add(this);
            AddComponent(components.Contains(typeof(RectTransform)) ? typeof(RectTransform) : typeof(Transform));
            foreach (Type t in components) if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
        }

        public Transform transform => (Transform)components[0];
        public GameObject gameObject => this;
        public bool activeSelf => _active;
        public bool activeInHierarchy => _active && (transform.parent is null || transform.parent.gameObject.activeInHierarchy);
        /// <summary>
        /// Only the flag changes; Unity also sends OnEnable or OnDisable, and Awake on first
        /// activation, none of which happen here.
        /// </summary>
        public void SetActive(bool value) => _active = value;

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            // Awake is sent right after the component is added even when the object is inactive,
            // whereas Unity defers it until the object is first active; no OnEnable is sent
            // either.
            var c = (Component)Activator.CreateInstance(type);
            c.gameObject = this;
            components.Add(c);
            (c as MonoBehaviour)?.Message("Awake");
            return c;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public T[] GetComponents<T>() => components.OfType<T>().ToArray();

        internal IEnumerable<T> GetComponentsInTree<T>() =>
            components.OfType<T>().Concat(transform.children.SelectMany(c => c.gameObject.GetComponentsInTree<T>()));

        internal GameObject Clone(Transform parent)
        {
            var copy = new GameObject(name);
            copy._active = _active;
            copy.components.Clear();
            foreach (Component c in components)
            {
                // MemberwiseClone is shallow, so a field that pointed at an object or component
                // inside the original still points at the original; Unity's Instantiate redirects
                // such references to their counterparts in the copy.
                Component cc = c.Copy();
                cc.gameObject = copy;
                copy.components.Add(cc);
            }
            copy.transform.SetParent(parent);
            foreach (Transform child in transform.children) child.gameObject.Clone(copy.transform);
            return copy;
        }

        internal override void OnDestroyed()
        {
            base.OnDestroyed();
            all.Remove(this);
            transform.parent?.children.Remove(transform);
            foreach (Transform child in transform.children.ToArray()) child.gameObject.OnDestroyed();
            foreach (Component c in components) c.destroyed = true;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T[] GetComponents<T>() => gameObject.GetComponents<T>();

        internal virtual Component Copy() => (Component)MemberwiseClone();

        internal override void OnDestroyed()
        {
            base.OnDestroyed();
            gameObject.components.Remove(this);
        }
    }

    public class Transform : Component, IEnumerable
    {
        internal List<Transform> children = new List<Transform>();
        public Vector3 position;
        public Transform parent { get; private set; }

        /// <summary>
        /// worldPositionStays is ignored, and position is a plain field that parents never affect;
        /// in Unity position is world space and moving a parent moves its children.
        /// </summary>
        public void SetParent(Transform p, bool worldPositionStays = true)
        {
            parent?.children.Remove(this);
            parent = p;
            p?.children.Add(this);
        }

        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();

        internal override Component Copy()
        {
            var t = (Transform)base.Copy();
            t.children = new List<Transform>();
            t.parent = null;
            return t;
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 anchorMin, anchorMax, offsetMin, offsetMax, pivot, sizeDelta, anchoredPosition;
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        private static readonly Dictionary<(Type, string), MethodInfo> Methods = new Dictionary<(Type, string), MethodInfo>();
        internal bool started;
        internal List<IEnumerator> routines = new List<IEnumerator>();

        /// <summary>Runs to the first yield now, then one step a frame.</summary>
        public void StartCoroutine(IEnumerator routine)
        {
            // The yielded value is ignored, so each later step waits exactly one frame; Unity
            // honours wait instructions a routine yields and returns a Coroutine handle.
            if (routine.MoveNext()) routines.Add(routine);
        }

        internal void Message(string message)
        {
            var key = (GetType(), message);
            if (!Methods.TryGetValue(key, out MethodInfo method))
                Methods[key] = method = GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            method?.Invoke(this, null);
        }

        internal override Component Copy()
        {
            var b = (MonoBehaviour)base.Copy();
            b.started = false;
            b.routines = new List<IEnumerator>();
            return b;
        }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject, new() => new T();
    }

    /// <summary>Stand-in only: the frame loop that the host calls, at 60 frames a second.</summary>
    public static class Engine
    {
        internal static readonly List<Object> pendingDestroy = new List<Object>();

        public static void RunFrame()
        {
            Time.unscaledTime += 1f / 60f;
            Each(b =>
            {
                if (!b.started) { b.started = true; b.Message("Start"); }
                b.Message("Update");
            });
            // A disabled behaviour is skipped by Each, so its routines pause; in Unity disabling a
            // behaviour leaves its coroutines running, and only deactivating the object stops
            // them.
            Each(b => b.routines.RemoveAll(r => !r.MoveNext()));
            GUI.drawn.Clear();
            Each(b => b.Message("OnGUI"));
            GUI.tap = null;
            foreach (Object o in pendingDestroy.ToArray()) Object.DestroyImmediate(o);
            pendingDestroy.Clear();
            Input.down.Clear();
        }

        /// <summary>An exception in one behaviour is logged and the frame goes on, as in Unity.</summary>
        private static void Each(Action<MonoBehaviour> action)
        {
            foreach (GameObject go in GameObject.all.ToArray())
                if (go && go.activeInHierarchy)
                    foreach (MonoBehaviour b in go.components.OfType<MonoBehaviour>().ToArray())
                        if (b && b.enabled)
                            try { action(b); }
                            catch (Exception e) { Console.WriteLine("[Exception] " + (e.InnerException ?? e)); }
        }
    }

    public static class Time
    {
        public static float unscaledTime;
        public static float timeScale = 1f;
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127, UpArrow = 273, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
        Mouse0 = 323, Mouse1, Mouse2
    }

    public static class Input
    {
        /// <summary>Stand-in only: keys that went down this frame and keys held, set by the host.</summary>
        public static readonly HashSet<KeyCode> down = new HashSet<KeyCode>(), held = new HashSet<KeyCode>();

        public static bool anyKeyDown => down.Count > 0;
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
        public static bool GetKey(KeyCode key) => held.Contains(key);
    }

    public static class Mathf
    {
        public static int Max(int a, int b) => Math.Max(a, b);
        public static float Clamp(float value, float min, float max) => Math.Min(Math.Max(value, min), max);
    }

    public static class Random
    {
        private static System.Random _rng = new System.Random();
        /// <summary>
        /// Numbers come from System.Random, so a given seed yields a different sequence than
        /// Unity's generator.
        /// </summary>
        public static void InitState(int seed) => _rng = new System.Random(seed);
        public static int Range(int minInclusive, int maxExclusive) => _rng.Next(minInclusive, maxExclusive);
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1f) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color white => new Color(1f, 1f, 1f);
        public static Color red => new Color(1f, 0f, 0f);
        public static Color green => new Color(0f, 1f, 0f);
        public static Color yellow => new Color(1f, 0.92f, 0.016f);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "RGBA({0:F3}, {1:F3}, {2:F3}, {3:F3})", r, g, b, a);
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public static Vector2 zero => new Vector2(0f, 0f);
        public static Vector2 one => new Vector2(1f, 1f);
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0:F1}, {1:F1}, {2:F1})", x, y, z);
    }

    public struct Vector4
    {
        public float x, y, z, w;
        public Vector4(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
        public bool Contains(Vector2 p) => p.x >= x && p.x < x + width && p.y >= y && p.y < y + height;
        /// <summary>
        /// Prints bare rounded numbers; Unity's Rect labels each field with two decimals, as
        /// (x:0.00, y:0.00, width:1.00, height:1.00).
        /// </summary>
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0:F0}, {1:F0}, {2:F0}, {3:F0})", x, y, width, height);
    }

    public class RectOffset
    {
        public int left, right, top, bottom;
        public RectOffset() { }
        public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }
    }

    public class Texture : Object
    {
        public int width, height;
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }

        /// <summary>
        /// The rect and pivot are dropped here, while Unity's sprite keeps them as its area and
        /// pivot.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture, name = texture.name };
    }

    /// <summary>
    /// A bundle here is a text file: each line that is not blank or a # comment names a blank
    /// sprite asset.
    /// </summary>
    public class AssetBundle : Object
    {
        private readonly List<string> _names = new List<string>();

        public static AssetBundle LoadFromStream(Stream stream)
        {
            var bundle = new AssetBundle();
            using var reader = new StreamReader(stream);
            for (string line; (line = reader.ReadLine()) != null;)
                if (line.Trim().Length > 0 && !line.StartsWith("#")) bundle._names.Add(line.Trim());
            return bundle;
        }

        public T LoadAsset<T>(string name) where T : Object =>
            typeof(T) == typeof(Sprite) && _names.Contains(name)
                ? Sprite.Create(new Texture2D(1, 1) { name = name }, new Rect(0, 0, 1, 1), Vector2.zero) as T
                : null;
    }

    public static class Resources
    {
        /// <summary>Stand-in only: the game's loadable assets by path, filled by the host.</summary>
        public static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();

        public static T Load<T>(string path) where T : Object => assets.TryGetValue(path, out Object o) ? o as T : null;
        public static T[] LoadAll<T>(string path) where T : Object =>
            assets.Where(kv => kv.Key.StartsWith(path + "/")).Select(kv => kv.Value).OfType<T>().ToArray();
    }

    public static class Screen
    {
        public static int width = 1920, height = 1080;
    }

    /// <summary>A fixed camera looking down at the world's origin, ten pixels a unit.</summary>
    public class Camera : Behaviour
    {
        public static Camera main { get; } = new Camera();

        public Vector3 WorldToScreenPoint(Vector3 p) => new Vector3(Screen.width / 2f + p.x * 10f, Screen.height / 2f + p.z * 10f, 100f - p.y);
    }

    public class GUIStyle
    {
        public static GUIStyle none { get; } = new GUIStyle();
    }

    public static class GUI
    {
        public static Color color = Color.white;

        /// <summary>Stand-in only: what OnGUI drew this frame, and a click the host made at a screen point.</summary>
        public static readonly List<string> drawn = new List<string>();
        public static Vector2? tap;

        public static bool Button(Rect position, string text) => Draw("button", position, text);
        public static bool Button(Rect position, Texture image, GUIStyle style) => Draw("button", position, "image " + image.name);
        public static void Label(Rect position, string text) => Draw("label", position, text);

        private static bool Draw(string kind, Rect position, string text)
        {
            drawn.Add($"{kind} \"{text}\" at {position} {color}");
            if (kind != "button" || !(tap is Vector2 p) || !position.Contains(p)) return false;
            tap = null;
            return true;
        }
    }

    public enum LogType { Error, Assert, Warning, Log, Exception }
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }
    public enum HorizontalWrapMode { Wrap, Overflow }
    public enum VerticalWrapMode { Truncate, Overflow }
}
