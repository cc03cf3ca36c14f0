// Stand-in for the Unity engine (UnityEngine.dll): a plain scene of GameObjects and their
// components, held keys, and an asset bundle that reads the mod's placeholder bundle format.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

namespace UnityEngine
{
    public class Object
    {
        public virtual string name { get; set; }

        /// <summary>
        /// Only null gives false here; in Unity a destroyed object also tests false.
        /// </summary>
        public static implicit operator bool(Object o) => o is not null;

        /// <summary>Live scene objects only; bundle and prefab assets are never in the scene.</summary>
        public static T[] FindObjectsOfType<T>() where T : Object =>
            GameObject.scene.ToList().SelectMany(g => g.components).OfType<T>().ToArray();

        /// <summary>
        /// Removal is immediate and only from the scene list; Unity destroys at the end of the
        /// frame and takes any Object, not only a GameObject.
        /// </summary>
        public static void Destroy(GameObject go) { GameObject.scene.Remove(go); }
    }

    public class GameObject : Object
    {
        internal static readonly List<GameObject> scene = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();
        public Transform transform { get; }

        public GameObject(string name) : this(name, true) { }

        /// <summary>An asset (prefab or bundle object) when inScene is false.</summary>
        internal GameObject(string name, bool inScene)
        {
            this.name = name;
            transform = AddComponent<Transform>();
            if (inScene) { scene.Add(this); }
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        /// <summary>Creates the component and runs its Awake, as Unity does.</summary>
        public Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            components.Add(c);
            type.GetMethod("Awake", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                ?.Invoke(c, BindingFlags.DoNotWrapExceptions, null, null, null);
            return c;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        /// <summary>
        /// Only this object's own components are searched; Unity also searches its children.
        /// </summary>
        public T GetComponentInChildren<T>() => GetComponent<T>();
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public T GetComponent<T>() => gameObject.GetComponent<T>();
    }

    public class Transform : Component
    {
        public Vector3 position;
    }

    public class Behaviour : Component { }

    public class MonoBehaviour : Behaviour { }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

        public static float Distance(Vector3 a, Vector3 b) =>
            MathF.Sqrt((a.x - b.x) * (a.x - b.x) + (a.y - b.y) * (a.y - b.y) + (a.z - b.z) * (a.z - b.z));
    }

    public struct Color { }

    public enum KeyCode
    {
        None, Space, Tab, Return, LeftShift, RightShift, LeftControl, RightControl, LeftAlt, RightAlt,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z
    }

    public static class Input
    {
        /// <summary>The keys that the host holds down.</summary>
        public static readonly HashSet<KeyCode> heldKeys = new HashSet<KeyCode>();

        public static bool GetKey(KeyCode key) => heldKeys.Contains(key);

        public static bool GetKey(string name) => heldKeys.Contains(KeyOf(name));

        /// <summary>
        /// True for as long as the key is held; Unity's GetKeyDown is true only in the frame the
        /// key went down.
        /// </summary>
        public static bool GetKeyDown(string name) => heldKeys.Contains(KeyOf(name));

        // Unity's key names: "left alt" for LeftAlt, "a" for A.
        private static KeyCode KeyOf(string name)
        {
            foreach (KeyCode key in Enum.GetValues(typeof(KeyCode)))
            {
                var spaced = new StringBuilder();
                foreach (var ch in key.ToString())
                {
                    if (char.IsUpper(ch) && spaced.Length > 0) { spaced.Append(' '); }
                    spaced.Append(char.ToLowerInvariant(ch));
                }
                if (spaced.ToString() == name) { return key; }
            }
            throw new ArgumentException("Input Key named: " + name + " is unknown");
        }
    }

    public class AudioSource : Behaviour
    {
        public Audio.AudioMixerGroup outputAudioMixerGroup;
    }

    /// <summary>
    /// Reads the placeholder bundle: one line per prefab, "name variant radius", each prefab
    /// getting a Piece and a TerrainOp whose settings have that variant and radius.
    /// </summary>
    public class AssetBundle : Object
    {
        private readonly List<GameObject> assets = new List<GameObject>();

        public static AssetBundle LoadFromMemory(byte[] binary)
        {
            var bundle = new AssetBundle();
            foreach (var line in new StreamReader(new MemoryStream(binary)).ReadToEnd().Split('\n'))
            {
                var parts = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length != 3 || parts[0].StartsWith("#")) { continue; }
                var prefab = new GameObject(parts[0], false);
                prefab.AddComponent<Piece>();
                var s = new TerrainOp.Settings();
                var radius = float.Parse(parts[2], System.Globalization.CultureInfo.InvariantCulture);
                switch (parts[1])
                {
                    case "level": s.m_level = true; s.m_levelRadius = radius; break;
                    case "raise": s.m_raise = true; s.m_raiseRadius = radius; break;
                    case "smooth": s.m_smooth = true; s.m_smoothRadius = radius; break;
                    case "paintCleared": s.m_paintCleared = true; s.m_paintRadius = radius; break;
                    default: throw new InvalidDataException("unknown terrain op variant: " + parts[1]);
                }
                prefab.AddComponent<TerrainOp>().m_settings = s;
                bundle.assets.Add(prefab);
            }
            return bundle;
        }

        public T LoadAsset<T>(string name) where T : Object => assets.Find(a => a.name == name) as T;

        public T[] LoadAllAssets<T>() where T : Object => assets.OfType<T>().ToArray();
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixerGroup : Object { }
}
