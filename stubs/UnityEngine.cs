// Stand-in for the Unity engine (UnityEngine), which is a host and not rebuilt here: only the
// members that the game's scripts call, doing what the engine does with them, and Engine, the
// host's side, which loads a scene, steps a frame and feeds the mouse and keys. Nothing is drawn.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public virtual string name { get; set; }
        internal bool destroyed;

        /// Copies the object with its children and components and wakes the copy.
        public static GameObject Instantiate(GameObject original, Transform parent) => original.Clone(parent);

        /// <summary>
        /// Takes effect at once and calls no OnDisable or OnDestroy; Unity destroys at the end of
        /// the frame and calls both.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (obj is Component c) { c.gameObject.components.Remove(c); c.destroyed = true; }
            if (obj is GameObject go) { go.destroyed = true; go.transform.SetParent(null); Engine.roots.Remove(go); }
            Engine.StopInactive();
        }

        /// <summary>
        /// Only active MonoBehaviours are searched; Unity's FindObjectOfType also finds other
        /// component types, such as a SpriteRenderer.
        /// </summary>
        public static T FindObjectOfType<T>() where T : Object =>
            Engine.Behaviours().OfType<T>().FirstOrDefault();
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        public Transform transform { get; }
        public bool activeSelf { get; private set; } = true;
        public bool activeInHierarchy =>
            !destroyed && activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            components.Add(transform);
            Engine.roots.Add(this);
        }

        public void SetActive(bool value)
        {
            // No OnEnable or OnDisable is sent, unlike Unity; activating only runs Awake, and only
            // the first time.
            if (activeSelf == value) return;
            activeSelf = value;
            if (value && !Engine.loading) Engine.Wake(this);
            else Engine.StopInactive();
        }

        public T AddComponent<T>() where T : Component, new()
        {
            var c = new T { gameObject = this };
            components.Add(c);
            if (!Engine.loading && activeInHierarchy) Engine.Wake(this);
            return c;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public T[] GetComponents<T>() => components.OfType<T>().ToArray();

        public T GetComponentInChildren<T>()
        {
            if (!activeInHierarchy) return default;
            return components.OfType<T>().Concat(transform.children.Select(t => t.gameObject.GetComponentInChildren<T>()))
                             .FirstOrDefault(c => c != null);
        }

        internal GameObject Clone(Transform parent)
        {
            // Every field is copied, private unserialized ones included, lists and arrays stay
            // shared with the original, and only references held directly in a field are remapped.
            // Unity copies only serialized fields, into new lists and arrays, and remaps
            // references inside them too.
            var map = new Dictionary<object, object>();
            GameObject copy = CopyInto(parent, map, true);
            foreach (Component c in map.Values.OfType<Component>())
                for (Type t = c.GetType(); t != typeof(Object); t = t.BaseType)
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (f.GetValue(c) is object v && map.TryGetValue(v, out object mapped))
                            f.SetValue(c, mapped);
            if (copy.activeInHierarchy) Engine.Wake(copy);
            return copy;
        }

        private GameObject CopyInto(Transform parent, Dictionary<object, object> map, bool top)
        {
            var copy = new GameObject(top ? name + "(Clone)" : name) { activeSelf = activeSelf };
            copy.transform.SetParent(parent);
            copy.transform.localPosition = transform.localPosition;
            map[this] = copy;
            map[transform] = copy.transform;
            foreach (Component c in components.Where(c => c != transform))
            {
                Component cc = c.CloneFor(copy);
                copy.components.Add(cc);
                map[c] = cc;
            }
            foreach (Transform child in transform.children.ToList())
                child.gameObject.CopyInto(copy.transform, map, false);
            return copy;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();

        internal virtual Component CloneFor(GameObject owner)
        {
            var c = (Component)MemberwiseClone();
            c.gameObject = owner;
            return c;
        }
    }

    public class Transform : Component, IEnumerable
    {
        internal readonly List<Transform> children = new List<Transform>();
        private Transform _parent;
        public Vector3 localPosition;

        public Transform parent => _parent;

        public void SetParent(Transform value)
        {
            // Local position stays as it was; Unity's SetParent keeps the world position by
            // default and adjusts the local one.
            if (_parent != null) _parent.children.Remove(this);
            else Engine.roots.Remove(gameObject);
            _parent = value;
            if (value != null) value.children.Add(this);
            else if (!gameObject.destroyed) Engine.roots.Add(gameObject);
        }

        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();
    }

    public class RectTransform : Transform
    {
        public Vector3 anchoredPosition3D { get => localPosition; set => localPosition = value; }
    }

    public class MonoBehaviour : Component
    {
        internal bool awoken, started;

        public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine);

        public void StopCoroutine(Coroutine routine)
        {
            if (routine == null) return;
            routine.stopped = true;
            Engine.coroutines.Remove(routine);
        }

        public void Invoke(string methodName, float time) => Engine.invokes.Add((Time.time + time, this, methodName));

        internal override Component CloneFor(GameObject owner)
        {
            var c = (MonoBehaviour)base.CloneFor(owner);
            c.awoken = c.started = false;
            return c;
        }
    }

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal IEnumerator routine;
        internal MonoBehaviour owner;
        internal float resumeAt;
        internal int frame;
        internal bool stopped;
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    /// The host's side of the stand-in: scenes registered by name, the frame loop and the input.
    public static class Engine
    {
        private static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        internal static readonly List<GameObject> roots = new List<GameObject>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<(float at, MonoBehaviour target, string method)> invokes = new List<(float, MonoBehaviour, string)>();
        private static string pendingScene;
        internal static bool loading;

        public static string sceneName { get; private set; }
        public static bool quitRequested { get; internal set; }
        public static IReadOnlyList<GameObject> Roots => roots;
        /// A coroutine, an Invoke, a scene change or a script's Start is still waiting to run.
        public static bool Busy =>
            coroutines.Count > 0 || invokes.Count > 0 || pendingScene != null || Behaviours().Any(mb => !mb.started);

        public static void RegisterScene(string name, Action build) => scenes[name] = build;
        public static bool HasScene(string name) => scenes.ContainsKey(name);

        /// Keeps an object out of the scene, as a prefab asset is.
        public static void MakePrefab(GameObject go) => roots.Remove(go);

        public static void LoadScene(string name)
        {
            roots.Clear();
            coroutines.Clear();
            invokes.Clear();
            pendingScene = null;
            quitRequested = false;
            sceneName = name;
            loading = true;
            try { scenes[name](); } finally { loading = false; }
            // Every field is set before any Awake, as when a scene file is read.
            foreach (GameObject go in roots.ToList()) Wake(go);
        }

        internal static void RequestScene(string name) => pendingScene = name;

        public static void ClickMouse(int button = 0) => Input.mouseDown.Add(button);
        public static void PressKey(KeyCode key) => Input.keysDown.Add(key);

        public static void Frame(float deltaTime)
        {
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            Time.frameCount++;

            // Only Start and Update are sent; FixedUpdate and LateUpdate, which Unity also calls
            // each frame, never run here.
            foreach (MonoBehaviour mb in Behaviours().ToList())
                if (!mb.started && mb.gameObject.activeInHierarchy) { mb.started = true; Call(mb, "Start"); }
            foreach (MonoBehaviour mb in Behaviours().ToList())
                if (mb.started && mb.gameObject.activeInHierarchy) Call(mb, "Update");

            foreach (var due in invokes.Where(i => i.at <= Time.time).ToList())
            {
                invokes.Remove(due);
                if (!due.target.destroyed) Call(due.target, due.method);
            }
            foreach (Coroutine c in coroutines.ToList())
                if (!c.stopped && c.frame < Time.frameCount && Time.time >= c.resumeAt) Step(c);

            Input.mouseDown.Clear();
            Input.keysDown.Clear();
            if (pendingScene != null) LoadScene(pendingScene);
        }

        /// Every active object of the scene, parents before children.
        public static IEnumerable<GameObject> ActiveObjects() => roots.ToList().SelectMany(Active);

        public static IEnumerable<MonoBehaviour> Behaviours() =>
            ActiveObjects().SelectMany(go => go.components.OfType<MonoBehaviour>().ToList());

        private static IEnumerable<GameObject> Active(GameObject go) =>
            go.activeSelf ? new[] { go }.Concat(go.transform.children.ToList().SelectMany(t => Active(t.gameObject))) : Enumerable.Empty<GameObject>();

        internal static void Wake(GameObject go)
        {
            foreach (MonoBehaviour mb in Active(go).SelectMany(g => g.components.OfType<MonoBehaviour>()).ToList())
                if (!mb.awoken && mb.gameObject.activeInHierarchy) { mb.awoken = true; Call(mb, "Awake"); }
        }

        internal static void StopInactive()
        {
            foreach (Coroutine c in coroutines.Where(c => !c.owner.gameObject.activeInHierarchy || c.owner.destroyed).ToList())
            {
                c.stopped = true;
                coroutines.Remove(c);
            }
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the game object '{owner.name}' is inactive!");
                return null;
            }
            var c = new Coroutine { routine = routine, owner = owner };
            coroutines.Add(c);
            Step(c);
            return c;
        }

        private static void Step(Coroutine c)
        {
            c.frame = Time.frameCount;
            if (!c.routine.MoveNext() || c.stopped) { c.stopped = true; coroutines.Remove(c); return; }
            // Any yield other than WaitForSeconds resumes next frame; in Unity, yielding another
            // Coroutine waits until it has finished.
            c.resumeAt = c.routine.Current is WaitForSeconds w ? Time.time + w.seconds : 0f;
        }

        /// Calls a script's message method (Awake, Start, Update, OnMouseDown...) if it has one.
        public static void Call(MonoBehaviour mb, string method) =>
            mb.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null)
              ?.Invoke(mb, null);
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float time { get; internal set; }
        public static int frameCount { get; internal set; }
    }

    public static class Input
    {
        internal static readonly HashSet<int> mouseDown = new HashSet<int>();
        internal static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();

        public static bool GetMouseButtonDown(int button) => mouseDown.Contains(button);
        public static bool GetKeyDown(KeyCode key) => keysDown.Contains(key);
    }

    /// <summary>
    /// Only None and Escape exist, with Unity's numbers; Unity's KeyCode lists every key.
    /// </summary>
    public enum KeyCode { None = 0, Escape = 27 }

    public static class Random
    {
        private static readonly System.Random rng = new System.Random();

        /// The maximum is left out, as in the engine's integer overload.
        public static int Range(int minInclusive, int maxExclusive) =>
            minInclusive >= maxExclusive ? minInclusive : rng.Next(minInclusive, maxExclusive);
    }

    public static class Mathf
    {
        public static float Clamp01(float value) => value < 0f ? 0f : value > 1f ? 1f : value;
        public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);
        public static int Max(int a, int b) => a > b ? a : b;
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

        public static float Distance(Vector3 a, Vector3 b) =>
            (float)Math.Sqrt((a.x - b.x) * (a.x - b.x) + (a.y - b.y) * (a.y - b.y) + (a.z - b.z) * (a.z - b.z));

        public static Vector3 MoveTowards(Vector3 current, Vector3 target, float maxDistanceDelta)
        {
            float d = Distance(current, target);
            if (d <= maxDistanceDelta || d == 0f) return target;
            float k = maxDistanceDelta / d;
            return new Vector3(current.x + (target.x - current.x) * k, current.y + (target.y - current.y) * k,
                               current.z + (target.z - current.z) * k);
        }
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a = 1f) { this.r = r; this.g = g; this.b = b; this.a = a; }

        public static Color white => new Color(1f, 1f, 1f);
        public static Color black => new Color(0f, 0f, 0f);
        public static Color cyan => new Color(0f, 1f, 1f);

        public override string ToString() => $"RGBA({r:0.000}, {g:0.000}, {b:0.000}, {a:0.000})";
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
        public static void LogError(object message) => Console.WriteLine("Error: " + message);
    }

    public static class Application
    {
        public static void Quit() => Engine.quitRequested = true;
    }

    /// Reads the Resources folder beside the build.
    public static class Resources
    {
        private static string Root => Path.Combine(AppContext.BaseDirectory, "Resources");

        public static T Load<T>(string path) where T : Object
        {
            // Only TextAssets from .txt files load. Unity also reads text assets from .json,
            // .bytes, .csv and other files, and loads sprites, prefabs and other types, all of
            // which give null here.
            string file = Path.Combine(Root, path + ".txt");
            return typeof(T) == typeof(TextAsset) && File.Exists(file)
                ? new TextAsset(File.ReadAllText(file)) { name = Path.GetFileName(path) } as T
                : null;
        }

        /// One Sprite per image file of the folder, named after the file.
        public static T[] LoadAll<T>(string path) where T : Object
        {
            string dir = Path.Combine(Root, path);
            if (typeof(T) != typeof(Sprite) || !Directory.Exists(dir)) return new T[0];
            // Only .png files become sprites, one per file; Unity also imports .jpg and other
            // images, and a sliced sheet gives several sprites.
            return Directory.GetFiles(dir, "*.png").OrderBy(f => f)
                            .Select(f => new Sprite { name = Path.GetFileNameWithoutExtension(f) } as T).ToArray();
        }
    }

    public class TextAsset : Object
    {
        public string text { get; }
        public TextAsset(string text) { this.text = text; }
    }

    public class Sprite : Object { }

    public class SpriteRenderer : Component
    {
        public Sprite sprite;
    }

    public class CanvasGroup : Component
    {
        public float alpha = 1f;
    }

    public class AudioClip : Object { }

    public class AudioSource : MonoBehaviour
    {
        /// No sound is played here.
        public void PlayOneShot(AudioClip clip) { }
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }

    [AttributeUsage(AttributeTargets.Field)]
    public class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }

    [AttributeUsage(AttributeTargets.Field)]
    public class TextAreaAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public class HideInInspector : Attribute { }
}
