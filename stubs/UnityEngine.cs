// A plain stand-in for the Unity engine: the members the game's scripts call, with the behaviour
// Unity gives them, and the host's part (scenes, frames, keys, native messages) that the example
// drives. It is not Unity: it renders nothing and plays no sound.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute { }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0:0.#}, {1:0.#}, {2:0.#})", x, y, z);
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "RGBA({0:0.##}, {1:0.##}, {2:0.##}, {3:0.##})", r, g, b, a);
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
    }

    public static class Mathf
    {
        public const float PI = (float)Math.PI;
        public static float Clamp01(float v) => v < 0 ? 0 : v > 1 ? 1 : v;
        public static float Sin(float f) => (float)Math.Sin(f);
        public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);
    }

    public static class Random
    {
        static readonly System.Random random = new System.Random();
        public static float Range(float min, float max) => min + (float)random.NextDouble() * (max - min);
        public static int Range(int min, int max) => max <= min ? min : random.Next(min, max);
    }

    public class MissingReferenceException : Exception
    {
        public MissingReferenceException(string message) : base(message) { }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogError(object message) => Console.WriteLine("ERROR: " + message);
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float time { get; internal set; }
    }

    public enum ScreenOrientation { Unknown, Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight, Landscape = LandscapeLeft }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    /// <summary>Set by the host as the device gives them.</summary>
    public static class Screen
    {
        /// <summary>
        /// Here these can be set and start at 640 by 1136. Unity's Screen.width and Screen.height
        /// are read-only and report the device's real screen.
        /// </summary>
        public static int width { get; set; } = 640;
        public static int height { get; set; } = 1136;
        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.Portrait;
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
    }

    public enum SystemLanguage { English, Russian, Spanish, Ukrainian, Unknown }

    public static class Application
    {
        /// <summary>
        /// Always false in this stub; Unity gives true when the game runs inside the Editor.
        /// </summary>
        public static bool isEditor => false;

        /// <summary>From the machine's locale; the host may set it as a device's settings would.</summary>
        public static SystemLanguage systemLanguage { get; set; } = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName switch
        {
            "en" => SystemLanguage.English,
            "ru" => SystemLanguage.Russian,
            "es" => SystemLanguage.Spanish,
            "uk" => SystemLanguage.Ukrainian,
            _ => SystemLanguage.Unknown
        };

        public static void LoadLevel(string name) => Host.levelToLoad = name;

        /// <summary>There is no browser here: the address is printed.</summary>
        public static void OpenURL(string url) => Console.WriteLine("[browser] opens " + url);
    }

    /// <summary>
    /// Only two keys exist here, and Escape has the value 1, where Unity's KeyCode.Escape is 27.
    /// </summary>
    public enum KeyCode { None, Escape }

    public static class Input
    {
        public static bool GetKeyDown(KeyCode key) => Host.keysDown.Contains(key);
    }

    public static class PlayerPrefs
    {
        static string path = Path.Combine(AppContext.BaseDirectory, "PlayerPrefs.txt");
        static Dictionary<string, string> values;

        /// <summary>The host's storage file, read again when set.</summary>
        public static string FilePath { get => path; set { path = value; values = null; } }

        static Dictionary<string, string> Values => values ??= File.Exists(path)
            ? File.ReadAllLines(path).Select(l => l.Split('=', 2)).ToDictionary(p => p[0], p => p[1])
            : new Dictionary<string, string>();

        public static int GetInt(string key, int defaultValue = 0) =>
            Values.TryGetValue(key, out var v) ? int.Parse(v, CultureInfo.InvariantCulture) : defaultValue;

        public static float GetFloat(string key, float defaultValue = 0) =>
            Values.TryGetValue(key, out var v) ? float.Parse(v, CultureInfo.InvariantCulture) : defaultValue;

        public static void SetInt(string key, int value) => Values[key] = value.ToString(CultureInfo.InvariantCulture);

        /// <summary>
        /// Only this call writes the file in this stub. Unity also writes PlayerPrefs to storage by
        /// itself when the application quits.
        /// </summary>
        public static void Save() => File.WriteAllLines(path, Values.Select(p => p.Key + "=" + p.Value));

        internal static void Reload() => values = null;
    }

    public class Object
    {
        internal bool destroyed;
        string objectName;

        /// <summary>As in Unity, a destroyed object's name can no longer be read.</summary>
        public virtual string name
        {
            get => destroyed ? throw new MissingReferenceException("The object of type " + GetType().Name + " has been destroyed.") : objectName;
            set => objectName = value;
        }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.destroyed, bNull = b is null || b.destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => other is Object o ? this == o : other == null && this == null;
        public override int GetHashCode() => RuntimeHelpers.GetHashCode(this);
        public override string ToString() => destroyed ? "null" : name;

        /// <summary>Destroyed at the end of the frame; a GameObject takes its children with it.</summary>
        public static void Destroy(Object obj)
        {
            if (obj != null)
            {
                Host.toDestroy.Add(obj);
            }
        }

        public static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.gameObject;
            while (go.transform.parent != null)
            {
                go = go.transform.parent.gameObject;
            }
            Host.kept.Add(go);
        }

        /// <summary>
        /// Copies a GameObject with its children and components into the scene. As in Unity, only
        /// serialized fields (public or [SerializeField], no delegates) are copied, and references
        /// to objects inside the original point into the copy.
        /// </summary>
        public static Object Instantiate(Object original)
        {
            // Only a GameObject can be copied here; any other object fails the cast. Unity's
            // Instantiate also clones a component, along with its GameObject, or an asset.
            var source = (GameObject)original;
            var map = new Dictionary<Object, Object>();
            var copy = Host.Copy(source, null, map);
            copy.name = source.name + "(Clone)";
            copy.transform.localPosition = source.transform.position;
            foreach (var pair in map.Where(p => p.Key is Component && !(p.Key is Transform)))
            {
                for (var type = pair.Key.GetType(); type != typeof(Component); type = type.BaseType)
                {
                    foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if ((field.IsPublic || field.IsDefined(typeof(SerializeField))) && !typeof(Delegate).IsAssignableFrom(field.FieldType))
                        {
                            var value = field.GetValue(pair.Key);
                            field.SetValue(pair.Value, value is Object o && map.TryGetValue(o, out var mapped) ? mapped : value);
                        }
                    }
                }
            }
            Host.AwakeAll(map.Values.OfType<MonoBehaviour>());
            return copy;
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            components.Add(transform);
            Host.roots.Add(this);
        }

        public Transform transform { get; }
        public bool activeSelf { get; private set; } = true;
        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        /// <summary>
        /// Only the flag changes here. Unity also sends OnEnable or OnDisable, and on deactivation
        /// stops the coroutines of the object's behaviours; this stub keeps stepping them.
        /// </summary>
        public void SetActive(bool value) => activeSelf = value;

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            var component = (Component)Activator.CreateInstance(type, true);
            component.gameObject = this;
            components.Add(component);
            if (component is MonoBehaviour behaviour && Host.InScene(this))
            {
                Host.AwakeAll(new[] { behaviour });
            }
            return component;
        }

        public T GetComponent<T>() where T : class => components.OfType<T>().FirstOrDefault();

        /// <summary>The first active scene object of that name.</summary>
        public static GameObject Find(string name) => Host.SceneObjects().FirstOrDefault(go => go.name == name);
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public T GetComponent<T>() where T : class => gameObject.GetComponent<T>();
    }

    public class Transform : Component
    {
        [SerializeField] Vector3 local;
        Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();

        public Vector3 localPosition { get => local; set => local = value; }

        public Vector3 position
        {
            // The world position is the parent's position plus the local one. Unity also applies
            // the parents' rotation and scale.
            get => parentTransform == null ? local : parentTransform.position + local;
            set => local = parentTransform == null ? value : value - parentTransform.position;
        }

        /// <summary>Setting the parent keeps the world position.</summary>
        public Transform parent
        {
            get => parentTransform;
            set
            {
                var world = position;
                if (parentTransform == null) Host.roots.Remove(gameObject); else parentTransform.children.Remove(this);
                parentTransform = value;
                if (value == null) Host.roots.Add(gameObject); else value.children.Add(this);
                position = world;
            }
        }
    }

    public class Behaviour : Component
    {
        [field: SerializeField] public bool enabled { get; set; } = true;
    }

    public class Collider : Component
    {
        [field: SerializeField] public bool enabled { get; set; } = true;
    }

    public class BoxCollider : Collider
    {
        [field: SerializeField] public Vector3 center { get; set; }
        [field: SerializeField] public Vector3 size { get; set; }
    }

    public sealed class Coroutine
    {
        internal IEnumerator routine;
        internal MonoBehaviour owner;
        internal string methodName;
        internal bool done;
        internal int frame;
        internal float until;
        internal Coroutine inner;
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started;

        public Coroutine StartCoroutine(IEnumerator routine) => Host.StartCoroutine(this, routine, null);

        /// <summary>Finds the method on this class or a base class, private ones too.</summary>
        public Coroutine StartCoroutine(string methodName)
        {
            for (var type = GetType(); type != null; type = type.BaseType)
            {
                var method = type.GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, Type.EmptyTypes);
                if (method != null)
                {
                    return Host.StartCoroutine(this, (IEnumerator)method.Invoke(this, null), methodName);
                }
            }
            throw new MissingMethodException(GetType().Name, methodName);
        }

        public void StopCoroutine(string methodName) => Host.StopCoroutines(this, methodName);
        public void StopAllCoroutines() => Host.StopCoroutines(this, null);
    }

    public class Texture2D : Object
    {
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
        public int width { get; internal set; }
        public int height { get; internal set; }
        internal byte[] pixels;
    }

    /// <summary>A real HTTP GET that answers on a later frame; the frame is never blocked.</summary>
    public class WWW
    {
        static readonly HttpClient http = new HttpClient();
        readonly Task<byte[]> request;
        readonly int frame = Host.frameCount;

        public WWW(string url)
        {
            request = Task.Run(async () =>
            {
                using var response = await http.GetAsync(url);
                if (!response.IsSuccessStatusCode)
                {
                    throw new HttpRequestException((int)response.StatusCode + " " + response.ReasonPhrase);
                }
                return await response.Content.ReadAsByteArrayAsync();
            });
        }

        public bool isDone => request.IsCompleted && Host.frameCount > frame;
        public string error => isDone && !request.IsCompletedSuccessfully ? request.Exception.GetBaseException().Message : null;
        public byte[] bytes => isDone && request.IsCompletedSuccessfully ? request.Result : null;
        public string text => bytes == null ? "" : Encoding.UTF8.GetString(bytes);

        /// <summary>Decodes the picture into the texture, which takes the picture's size.</summary>
        public void LoadImageIntoTexture(Texture2D texture)
        {
            var image = StbImageSharp.ImageResult.FromMemory(bytes, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
            texture.width = image.Width;
            texture.height = image.Height;
            texture.pixels = image.Data;
        }
    }

    public class AudioClip : Object
    {
        public float length { get; internal set; }
    }

    /// <summary>Plays nothing aloud: the host has no speaker, so each start is printed.</summary>
    public class AudioSource : Behaviour
    {
        float startedAt;
        bool playing;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1;
        public bool loop { get; set; }

        float Elapsed => Time.time - startedAt;

        public bool isPlaying => playing && clip != null && gameObject.activeInHierarchy && (loop || Elapsed < clip.length);

        public float time
        {
            get => !isPlaying ? 0 : loop && clip.length > 0 ? Elapsed % clip.length : Elapsed;
            set => startedAt = Time.time - value;
        }

        public void Play()
        {
            startedAt = Time.time;
            playing = true;
            Console.WriteLine("[audio] " + name + " plays " + clip.name);
        }

        public void Stop() => playing = false;
    }

    public static class Resources
    {
        static readonly Dictionary<string, AudioClip> loaded = new Dictionary<string, AudioClip>();

        /// <summary>
        /// Reads a WAV from the Resources folder beside the program once, as one asset; its length
        /// comes from the header.
        /// </summary>
        public static T Load<T>(string path) where T : Object
        {
            var file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ".wav");
            // Any type other than AudioClip gives null here, and only WAV files are read. Unity
            // loads any asset type stored under Resources.
            if (typeof(T) != typeof(AudioClip) || !File.Exists(file))
            {
                return null;
            }
            if (loaded.TryGetValue(path, out var clip))
            {
                return clip as T;
            }
            var data = File.ReadAllBytes(file);
            int byteRate = 0, size = 0;
            for (int at = 12; at + 8 <= data.Length; at += 8 + BitConverter.ToInt32(data, at + 4))
            {
                var id = Encoding.ASCII.GetString(data, at, 4);
                if (id == "fmt ") byteRate = BitConverter.ToInt32(data, at + 16);
                if (id == "data") size = BitConverter.ToInt32(data, at + 4);
            }
            return (loaded[path] = new AudioClip { name = Path.GetFileName(path), length = byteRate == 0 ? 0 : (float)size / byteRate }) as T;
        }

        /// <summary>
        /// Does nothing in this stub. Unity frees assets that nothing references and returns an
        /// AsyncOperation.
        /// </summary>
        public static void UnloadUnusedAssets() { }
    }

    /// <summary>
    /// The host's part, driven by the example: scenes in build order, frames, key presses, the
    /// native store's messages, and a restart that clears the game's static state.
    /// </summary>
    public static class Host
    {
        internal static readonly List<GameObject> roots = new List<GameObject>();
        internal static readonly HashSet<GameObject> kept = new HashSet<GameObject>();
        internal static readonly List<Object> toDestroy = new List<Object>();
        internal static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
        internal static string levelToLoad;
        static readonly List<(string name, Action build)> scenes = new List<(string, Action)>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly HashSet<KeyCode> keysPressed = new HashSet<KeyCode>();
        static readonly ConcurrentQueue<string[]> messages = new ConcurrentQueue<string[]>();
        static readonly HashSet<Assembly> resolved = new HashSet<Assembly>();
        static List<MonoBehaviour> building;

        public static int frameCount { get; private set; }
        public static int loadedLevel { get; private set; } = -1;

        static Host()
        {
            AppDomain.CurrentDomain.AssemblyLoad += (s, e) => ResolveInternal(e.LoadedAssembly);
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                ResolveInternal(assembly);
            }
        }

        /// <summary>
        /// A new start of the program: every object goes, and the statics of the game and of the
        /// plug-in stand-ins (all types outside UnityEngine) go back to their defaults.
        /// </summary>
        public static void Restart(Assembly game)
        {
            foreach (var go in roots.ToList())
            {
                DestroyNow(go);
            }
            roots.Clear();
            kept.Clear();
            toDestroy.Clear();
            coroutines.Clear();
            scenes.Clear();
            messages.Clear();
            levelToLoad = null;
            loadedLevel = -1;
            PlayerPrefs.Reload();
            foreach (var field in game.GetTypes().Concat(typeof(Host).Assembly.GetTypes().Where(t => t.Namespace != "UnityEngine")).SelectMany(t => t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)))
            {
                if (!field.IsLiteral && !field.IsInitOnly && !field.DeclaringType.ContainsGenericParameters)
                {
                    field.SetValue(null, null);
                }
            }
        }

        public static void AddScene(string name, Action build) => scenes.Add((name, build));

        public static void PressKey(KeyCode key) => keysPressed.Add(key);

        /// <summary>Active scene objects, parents before children.</summary>
        public static IEnumerable<GameObject> SceneObjects()
        {
            var stack = new Stack<GameObject>(roots.Where(r => r.activeSelf).Reverse());
            while (stack.Count > 0)
            {
                var go = stack.Pop();
                yield return go;
                foreach (var child in Enumerable.Reverse(go.transform.children).Where(c => c.gameObject.activeSelf))
                {
                    stack.Push(child.gameObject);
                }
            }
        }

        internal static bool InScene(GameObject go)
        {
            while (go.transform.parent != null) go = go.transform.parent.gameObject;
            return roots.Contains(go);
        }

        /// <summary>Loads a scene at once, as the first scene of a start is loaded.</summary>
        public static void LoadLevel(int index)
        {
            foreach (var go in roots.Where(r => !kept.Contains(r)).ToList())
            {
                DestroyNow(go);
            }
            bool first = loadedLevel < 0;
            loadedLevel = index;
            building = new List<MonoBehaviour>();
            scenes[index].build();
            var awake = building;
            building = null;
            AwakeAll(awake);
            if (!first)
            {
                foreach (var behaviour in Behaviours())
                {
                    Call(behaviour, "OnLevelWasLoaded", index);
                }
            }
        }

        /// <summary>Runs frames for the given time, paced in real time.</summary>
        public static void RunFor(float seconds)
        {
            var clock = System.Diagnostics.Stopwatch.StartNew();
            double last = 0;
            do
            {
                Thread.Sleep(15);
                double now = clock.Elapsed.TotalSeconds;
                Frame((float)(now - last));
                last = now;
            }
            while (last < seconds);
        }

        public static void Frame(float deltaTime)
        {
            frameCount++;
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            keysDown.Clear();
            keysDown.UnionWith(keysPressed);
            keysPressed.Clear();
            while (messages.TryDequeue(out var message))
            {
                var target = GameObject.Find(message[0]);
                foreach (var behaviour in target == null ? Enumerable.Empty<MonoBehaviour>() : target.components.OfType<MonoBehaviour>())
                {
                    Call(behaviour, message[1], message[2]);
                }
            }
            var behaviours = Behaviours().ToList();
            foreach (var behaviour in behaviours.Where(b => !b.started))
            {
                behaviour.started = true;
                Call(behaviour, "Start");
            }
            foreach (var behaviour in behaviours.Where(b => !b.destroyed))
            {
                Call(behaviour, "Update");
            }
            foreach (var c in coroutines.ToList())
            {
                if (!c.done && (c.inner != null ? c.inner.done : frameCount > c.frame && Time.time >= c.until))
                {
                    Step(c);
                }
            }
            coroutines.RemoveAll(c => c.done);
            foreach (var obj in toDestroy.ToList())
            {
                DestroyNow(obj);
            }
            toDestroy.Clear();
            if (levelToLoad != null)
            {
                int index = scenes.FindIndex(s => s.name == levelToLoad);
                levelToLoad = null;
                LoadLevel(index);
            }
        }

        static IEnumerable<MonoBehaviour> Behaviours() =>
            SceneObjects().SelectMany(go => go.components.OfType<MonoBehaviour>()).Where(b => b.enabled && !b.destroyed);

        internal static void AwakeAll(IEnumerable<MonoBehaviour> behaviours)
        {
            if (building != null)
            {
                building.AddRange(behaviours);
                return;
            }
            // Awake runs here for every listed behaviour not yet awoken, whether its GameObject is
            // active or not. Unity waits to call Awake on an inactive GameObject until it is first
            // activated.
            foreach (var behaviour in behaviours.Where(b => !b.awoken).ToList())
            {
                behaviour.awoken = true;
                Call(behaviour, "Awake");
            }
        }

        /// <summary>Calls a message method, private ones too; an exception is logged, as Unity does.</summary>
        static void Call(MonoBehaviour behaviour, string method, params object[] args)
        {
            for (var type = behaviour.GetType(); type != typeof(MonoBehaviour); type = type.BaseType)
            {
                var found = type.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly,
                    args.Select(a => a.GetType()).ToArray());
                if (found != null)
                {
                    try { found.Invoke(behaviour, args); }
                    catch (TargetInvocationException e) { Debug.LogError(e.InnerException); }
                    return;
                }
            }
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            var c = new Coroutine { owner = owner, routine = routine, methodName = methodName };
            coroutines.Add(c);
            Step(c);
            return c;
        }

        /// <summary>Runs a coroutine up to its next yield and notes what it waits for.</summary>
        static void Step(Coroutine c)
        {
            try
            {
                if (c.done || !c.routine.MoveNext())
                {
                    c.done = true;
                    return;
                }
            }
            catch (Exception e)
            {
                c.done = true;
                Debug.LogError(e);
                return;
            }
            c.frame = frameCount;
            // Only a Coroutine or WaitForSeconds is waited on here. Any other yielded value, a WWW
            // included, resumes on the next frame, whereas Unity resumes after a yielded WWW only
            // once it is done.
            c.inner = c.routine.Current as Coroutine;
            c.until = c.routine.Current is WaitForSeconds wait ? Time.time + wait.seconds : 0;
        }

        internal static void StopCoroutines(MonoBehaviour owner, string methodName)
        {
            foreach (var c in coroutines.Where(c => c.owner == owner && (methodName == null || c.methodName == methodName)))
            {
                c.done = true;
            }
        }

        static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            if (obj is GameObject go)
            {
                foreach (var child in go.transform.children.ToList())
                {
                    DestroyNow(child.gameObject);
                }
                foreach (var component in go.components.ToList())
                {
                    DestroyNow(component);
                }
                if (go.transform.parent == null) roots.Remove(go); else go.transform.parent.children.Remove(go.transform);
                kept.Remove(go);
            }
            else if (obj is Component component)
            {
                component.gameObject.components.Remove(component);
                StopCoroutines(component as MonoBehaviour, null);
            }
            // No OnDisable or OnDestroy message is sent here. Unity calls OnDestroy on each
            // behaviour it destroys.
            obj.destroyed = true;
        }

        internal static GameObject Copy(GameObject source, Transform parent, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(source.name);
            copy.SetActive(source.activeSelf);
            if (parent != null) copy.transform.parent = parent;
            copy.transform.localPosition = source.transform.localPosition;
            map[source] = copy;
            map[source.transform] = copy.transform;
            foreach (var component in source.components.Where(c => !(c is Transform)))
            {
                var added = (Component)Activator.CreateInstance(component.GetType(), true);
                added.gameObject = copy;
                copy.components.Add(added);
                map[component] = added;
            }
            foreach (var child in source.transform.children)
            {
                Copy(child.gameObject, copy.transform, map);
            }
            return copy;
        }

        /// <summary>The prefab is kept out of the scene, as a prefab asset is.</summary>
        public static void KeepOutOfScene(GameObject prefab) => roots.Remove(prefab);

        // DllImport("__Internal") is the app binary on iOS; here it is the native store stand-in,
        // which answers through UnitySendMessage, delivered on the next frame.
        static void ResolveInternal(Assembly assembly)
        {
            lock (resolved)
            {
                if (assembly.IsDynamic || !assembly.GetReferencedAssemblies().Any(a => a.Name == typeof(Host).Assembly.GetName().Name) || !resolved.Add(assembly)) return;
            }
            NativeLibrary.SetDllImportResolver(assembly, (name, asm, path) => name == "__Internal" ? Native.Value : IntPtr.Zero);
        }

        static readonly Lazy<IntPtr> Native = new Lazy<IntPtr>(() =>
        {
            var library = NativeLibrary.Load(Path.Combine(AppContext.BaseDirectory, "libstorebridge.so"));
            unsafe
            {
                var setSender = (delegate* unmanaged<delegate* unmanaged<IntPtr, IntPtr, IntPtr, void>, void>)NativeLibrary.GetExport(library, "store_set_send_message");
                setSender(&UnitySendMessage);
            }
            return library;
        });

        [UnmanagedCallersOnly]
        static void UnitySendMessage(IntPtr obj, IntPtr method, IntPtr message) =>
            messages.Enqueue(new[] { Marshal.PtrToStringUTF8(obj), Marshal.PtrToStringUTF8(method), Marshal.PtrToStringUTF8(message) });
    }
}
