// Stand-in for the Unity engine's object model: objects that can be destroyed, game objects with
// components and a transform tree, time and input that the host sets each frame, and small maths.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        private string _name;
        internal bool destroyed;

        public virtual string name { get => _name ?? GetType().Name; set => _name = value; }

        /// <summary>
        /// This marks the object dead at once, so == null and the bool conversion already report it
        /// gone straight after the call. Unity instead delays the actual destruction until after
        /// the current Update loop.
        /// </summary>
        public static void Destroy(Object obj) { if ((object)obj != null) obj.destroyed = true; }
        /// <summary>
        /// The body is empty here; in Unity this keeps the object alive when a new scene loads.
        /// </summary>
        public static void DontDestroyOnLoad(Object obj) { }

        private static bool IsNull(Object obj) => (object)obj == null || obj.destroyed;
        public static bool operator ==(Object a, Object b) => IsNull(a) ? IsNull(b) : !IsNull(b) && ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object obj) => !IsNull(obj);
        public override bool Equals(object other) => other is Object o ? this == o : other == null && IsNull(this);
        public override int GetHashCode() => base.GetHashCode();
        public override string ToString() => name;
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        private bool _active = true;

        public GameObject() : this("GameObject") { }

        public GameObject(string name)
        {
            this.name = name;
            // Every new object here gets a RectTransform as its first component, which the
            // transform property casts to. Unity gives a plain Transform.
            var t = new RectTransform();
            t.gameObject = this;
            components.Add(t);
        }

        public Transform transform => (Transform)components[0];
        public bool activeSelf => _active;
        public bool activeInHierarchy => _active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        public void SetActive(bool value) => _active = value;

        public T AddComponent<T>() where T : Component, new()
        {
            var c = new T();
            Attach(c);
            return c;
        }

        /// <summary>Puts an existing component (a game screen, say) on this object.</summary>
        public Component Attach(Component c)
        {
            c.gameObject = this;
            components.Add(c);
            return c;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public T GetComponentInChildren<T>() => transform.FindInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => transform.FindAllInChildren<T>(includeInactive);
    }

    public class Component : Object
    {
        private GameObject _gameObject;

        /// <summary>A component made on its own gets an object of its own.</summary>
        public GameObject gameObject
        {
            get
            {
                if (_gameObject == null && !(this is Transform)) new GameObject(GetType().Name).Attach(this);
                return _gameObject;
            }
            internal set => _gameObject = value;
        }

        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
        public bool isActiveAndEnabled => enabled && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour { }

    public class Transform : Component
    {
        private Transform _parent;
        private readonly List<Transform> _children = new List<Transform>();

        public Vector3 localPosition;

        public Transform parent { get => _parent; set => SetParent(value); }
        public int childCount => _children.Count;
        public Transform GetChild(int index) => _children[index];

        public void SetParent(Transform newParent)
        {
            _parent?._children.Remove(this);
            _parent = newParent;
            newParent?._children.Add(this);
        }

        /// <summary>Finds a child by name, or a descendant by a path such as "a/b".</summary>
        public Transform Find(string path)
        {
            Transform current = this;
            foreach (var part in path.Split('/'))
            {
                current = current._children.FirstOrDefault(c => c.gameObject.name == part);
                if (current == null) return null;
            }
            return current;
        }

        /// <summary>Makes (or finds) the child at a path such as "a/b", for the host and tests.</summary>
        public Transform Add(string path)
        {
            Transform current = this;
            foreach (var part in path.Split('/'))
            {
                var next = current.Find(part);
                if (next == null) { next = new GameObject(part).transform; next.SetParent(current); }
                current = next;
            }
            return current;
        }

        internal T FindInChildren<T>()
        {
            if (!gameObject.activeSelf) return default;
            var own = gameObject.GetComponent<T>();
            if (own != null) return own;
            foreach (var child in _children)
            {
                var found = child.FindInChildren<T>();
                if (found != null) return found;
            }
            return default;
        }

        internal T[] FindAllInChildren<T>(bool includeInactive)
        {
            var list = new List<T>();
            Collect(list, includeInactive);
            return list.ToArray();
        }

        private void Collect<T>(List<T> list, bool includeInactive)
        {
            if (!includeInactive && !gameObject.activeSelf) return;
            list.AddRange(gameObject.components.OfType<T>());
            foreach (var child in _children) child.Collect(list, includeInactive);
        }
    }

    public class RectTransform : Transform { }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
    }

    public static class Time
    {
        public static float deltaTime { get; private set; }
        public static float time { get; private set; }
        /// <summary>
        /// Here this follows the game time that the host advances. In Unity it is real time since
        /// startup.
        /// </summary>
        public static float realtimeSinceStartup => time;
        public static int frameCount { get; private set; }

        /// <summary>The host moves time on by one frame.</summary>
        public static void Advance(float seconds)
        {
            deltaTime = seconds;
            time += seconds;
            frameCount++;
        }
    }

    public static class Input
    {
        private static HashSet<KeyCode> _down = new HashSet<KeyCode>();

        /// <summary>The host sets the keys pressed in this frame.</summary>
        public static void SetKeys(params KeyCode[] keys) => _down = new HashSet<KeyCode>(keys);
        /// <summary>
        /// GetKeyDown and GetKey both answer from the keys set for the frame, so a key set over
        /// several frames counts as down in each one. In Unity, GetKeyDown is true only on the
        /// frame the key is first pressed.
        /// </summary>
        public static bool GetKeyDown(KeyCode key) => _down.Contains(key);
        public static bool GetKey(KeyCode key) => _down.Contains(key);
    }

    public enum KeyCode
    {
        None, A, C, D, E, F, G, H, M, N, Q, S, V, X,
        Alpha1, Alpha2, Alpha3, Space, Tab, Return, KeypadEnter, Escape, Delete,
        UpArrow, DownArrow, LeftArrow, RightArrow, PageUp, PageDown,
        F1, F10, F11, LeftControl, RightControl
    }

    public static class Mathf
    {
        public static int Clamp(int value, int min, int max) => value < min ? min : value > max ? max : value;
        public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;
        public static float Clamp01(float value) => Clamp(value, 0f, 1f);
        public static float Abs(float value) => Math.Abs(value);
        public static int Abs(int value) => Math.Abs(value);
        public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);
        public static int FloorToInt(float value) => (int)Math.Floor(value);
    }

    public class YieldInstruction { }

    public class WaitForSeconds : YieldInstruction
    {
        public float Seconds { get; }
        public WaitForSeconds(float seconds) { Seconds = seconds; }
    }
}
