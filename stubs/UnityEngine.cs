// Stand-in for the Unity engine's core: game objects, their transform hierarchy and components, and
// a frame loop with coroutines that the host drives. There is one scene, no renderer and no physics.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public class Object
    {
        private string m_name = "";

        public virtual string name { get => m_name; set => m_name = value; }

        // Takes a game object out of the scene, with its children and components.
        public static void Destroy(Object obj)
        {
            // Removal happens at once, while Unity destroys at the end of the current frame. A
            // destroyed object also stays non-null here, whereas Unity's overloaded equality makes
            // it compare equal to null.
            if (obj is GameObject go) go.Remove();
            else if (obj is Component c && c.gameObject != null) c.gameObject.Detach(c);
        }

        // There is one scene and nothing is unloaded.
        public static void DontDestroyOnLoad(Object target)
        {
        }
    }

    public class Component : Object
    {
        internal GameObject m_gameObject;

        public GameObject gameObject => m_gameObject;
        public Transform transform => m_gameObject.transform;
        public override string name { get => m_gameObject.name; set => m_gameObject.name = value; }

        public T GetComponent<T>() => m_gameObject.GetComponent<T>();

        public T GetComponentInChildren<T>(bool includeInactive) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var found = new List<T>();
            m_gameObject.Collect(found, includeInactive);
            return found.ToArray();
        }

        /// <summary>
        /// Inactive parents are searched too, while Unity's overload without includeInactive skips
        /// inactive game objects.
        /// </summary>
        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                T c = t.gameObject.GetComponent<T>();
                if (c != null) return c;
            }
            return default;
        }
    }

    public class Behaviour : Component
    {
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool m_started;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var coroutine = new Coroutine(this, routine);
            Engine.s_coroutines.Add(coroutine);
            coroutine.Step();
            return coroutine;
        }
    }

    public sealed class GameObject : Object
    {
        private readonly List<Component> m_components = new List<Component>();
        private bool m_inScene = true;

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            transform = (Transform)Attach(components.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform());
            foreach (Type type in components)
            {
                if (!typeof(Transform).IsAssignableFrom(type)) AddComponent(type);
            }
        }

        public Transform transform { get; }
        public bool activeSelf { get; private set; } = true;
        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        public Scene scene => new Scene(m_inScene);

        /// <summary>
        /// Only the flag changes; Unity also calls OnEnable or OnDisable and, on first activation,
        /// Awake.
        /// </summary>
        public void SetActive(bool value) => activeSelf = value;

        public T GetComponent<T>() => m_components.OfType<T>().FirstOrDefault();

        public T[] GetComponents<T>() => m_components.OfType<T>().ToArray();

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type) => Attach((Component)Activator.CreateInstance(type, true));

        // Adds a component made elsewhere, such as a copy of a prefab's, and runs its Awake at once.
        internal Component Attach(Component component)
        {
            component.m_gameObject = this;
            m_components.Add(component);
            if (m_inScene) Engine.s_live.Add(component);
            // Awake runs here even when the object or a parent is inactive; Unity holds it back
            // until the object is first active in the hierarchy.
            Engine.Call(component, "Awake");
            return component;
        }

        internal void Detach(Component component)
        {
            m_components.Remove(component);
            Engine.s_live.Remove(component);
        }

        internal void Collect<T>(List<T> found, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) return;
            found.AddRange(m_components.OfType<T>());
            for (int i = 0; i < transform.childCount; i++) transform.GetChild(i).gameObject.Collect(found, includeInactive);
        }

        internal void Remove()
        {
            transform.SetParent(null, false);
            RemoveFromScene();
        }

        private void RemoveFromScene()
        {
            m_inScene = false;
            foreach (Component c in m_components) Engine.s_live.Remove(c);
            for (int i = 0; i < transform.childCount; i++) transform.GetChild(i).gameObject.RemoveFromScene();
        }
    }

    public class Transform : Component
    {
        private readonly List<Transform> m_children = new List<Transform>();

        public Vector3 position { get; set; }
        public Vector3 localScale { get; set; } = new Vector3(1f, 1f, 1f);
        // Nothing is rotated.
        public Vector3 right => new Vector3(1f, 0f, 0f);
        public Transform parent { get; private set; }
        public int childCount => m_children.Count;

        public Vector3 lossyScale
        {
            get
            {
                Vector3 s = parent != null ? parent.lossyScale : new Vector3(1f, 1f, 1f);
                return new Vector3(s.x * localScale.x, s.y * localScale.y, s.z * localScale.z);
            }
        }

        public Transform GetChild(int index) => m_children[index];

        /// <summary>
        /// Only direct children are matched by exact name; Unity's Find also takes a
        /// slash-separated path to deeper descendants.
        /// </summary>
        public Transform Find(string n) => m_children.FirstOrDefault(c => c.name == n);

        /// <summary>
        /// worldPositionStays is ignored and nothing is recomputed; Unity also refuses to make a
        /// transform a child of its own descendant.
        /// </summary>
        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            parent?.m_children.Remove(this);
            parent = newParent;
            newParent?.m_children.Add(this);
        }

        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);

        public void SetSiblingIndex(int index)
        {
            if (parent == null) return;
            parent.m_children.Remove(this);
            parent.m_children.Insert(Math.Min(index, parent.m_children.Count), this);
        }
    }

    public class RectTransform : Transform
    {
        // A new rect is 100 by 100 about its parent's centre, as in the editor.
        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 offsetMin { get; set; } = new Vector2(-50f, -50f);
        public Vector2 offsetMax { get; set; } = new Vector2(50f, 50f);
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);

        // The anchors' share of the parent rect's size plus the offsets; only the size is kept.
        public Rect rect
        {
            get
            {
                Rect outer = parent is RectTransform p ? p.rect : default;
                // x and y stay at 0, while Unity's rect starts at minus the pivot times the size;
                // a 100 by 100 rect with a centred pivot has x and y of -50 there.
                return new Rect(0f, 0f, outer.width * (anchorMax.x - anchorMin.x) + offsetMax.x - offsetMin.x,
                    outer.height * (anchorMax.y - anchorMin.y) + offsetMax.y - offsetMin.y);
            }
        }
    }

    public static class Resources
    {
        // The live components of that type, active or not.
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Engine.s_live.OfType<T>().ToArray();
    }

    public static class Time
    {
        public static float unscaledTime { get; internal set; }
        public static float realtimeSinceStartup { get; internal set; }
    }

    public class YieldInstruction
    {
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        private readonly MonoBehaviour m_owner;
        private readonly Stack<IEnumerator> m_stack = new Stack<IEnumerator>();
        internal bool m_endOfFrame;
        internal int m_frame;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            m_owner = owner;
            m_stack.Push(routine);
        }

        /// <summary>
        /// Deactivating the owner's game object leaves the coroutine running, while Unity stops a
        /// behaviour's coroutines when its game object is deactivated.
        /// </summary>
        internal bool Done => m_stack.Count == 0 || !m_owner.gameObject.scene.IsValid();

        // Runs to the next yield; a yielded IEnumerator runs nested, and the one that yielded it
        // goes on when it ends.
        internal void Step()
        {
            while (m_stack.Count > 0)
            {
                IEnumerator top = m_stack.Peek();
                if (!top.MoveNext())
                {
                    m_stack.Pop();
                    continue;
                }
                if (top.Current is IEnumerator nested)
                {
                    m_stack.Push(nested);
                    continue;
                }
                // A yielded Coroutine is treated like null and resumes on the next frame; Unity
                // waits until that coroutine finishes.
                m_endOfFrame = top.Current is WaitForEndOfFrame;
                m_frame = Engine.Frame;
                return;
            }
        }
    }

    /// <summary>
    /// The frame loop, driven by the host: each frame is 1/60 s of time, with no sleeping.
    /// </summary>
    public static class Engine
    {
        internal static readonly List<Component> s_live = new List<Component>();
        internal static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
        private static readonly Dictionary<(Type, string), MethodInfo> s_methods = new Dictionary<(Type, string), MethodInfo>();

        public static int Frame { get; private set; }

        public static bool HasCoroutines => s_coroutines.Count > 0;

        public static void RunFrame()
        {
            Frame++;
            Time.unscaledTime += 1f / 60f;
            Time.realtimeSinceStartup += 1f / 60f;
            foreach (MonoBehaviour b in s_live.OfType<MonoBehaviour>().ToList())
            {
                if (!b.gameObject.activeInHierarchy || !b.gameObject.scene.IsValid()) continue;
                if (!b.m_started)
                {
                    b.m_started = true;
                    Call(b, "Start");
                }
                Call(b, "Update");
            }
            Resume(false);
            Resume(true);
        }

        public static void RunUntilIdle()
        {
            do RunFrame();
            while (HasCoroutines);
        }

        private static void Resume(bool endOfFrame)
        {
            foreach (Coroutine c in s_coroutines.ToList())
            {
                if (c.m_endOfFrame == endOfFrame && (endOfFrame || c.m_frame < Frame) && !c.Done) c.Step();
            }
            s_coroutines.RemoveAll(c => c.Done);
        }

        // Calls a message method such as Awake, private or public, declared on the type or a base.
        internal static void Call(object target, string method)
        {
            Type type = target.GetType();
            if (!s_methods.TryGetValue((type, method), out MethodInfo info))
            {
                for (Type t = type; t != null && info == null; t = t.BaseType)
                {
                    info = t.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly,
                        null, Type.EmptyTypes, null);
                }
                s_methods[(type, method)] = info;
            }
            info?.Invoke(target, null);
        }
    }

    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public static Vector2 zero => new Vector2(0f, 0f);
        public static Vector2 one => new Vector2(1f, 1f);
        public float sqrMagnitude => x * x + y * y;
        public float magnitude => (float)Math.Sqrt(sqrMagnitude);

        public static float Dot(Vector2 a, Vector2 b) => a.x * b.x + a.y * b.y;
        public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);
        public static Vector2 operator *(Vector2 a, float d) => new Vector2(a.x * d, a.y * d);
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 up => new Vector3(0f, 1f, 0f);

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
    }

    public struct Vector4
    {
        public float x, y, z, w;

        public Vector4(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b) : this(r, g, b, 1f)
        {
        }

        public Color(float r, float g, float b, float a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color white => new Color(1f, 1f, 1f, 1f);

        public static Color operator +(Color x, Color y) => new Color(x.r + y.r, x.g + y.g, x.b + y.b, x.a + y.a);
        public static Color operator *(Color x, float d) => new Color(x.r * d, x.g * d, x.b * d, x.a * d);
        public static Color operator /(Color x, float d) => new Color(x.r / d, x.g / d, x.b / d, x.a / d);
    }

    public struct Rect
    {
        public float x, y, width, height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }
    }

    public static class Mathf
    {
        public static float Abs(float f) => Math.Abs(f);
        public static float Max(float a, float b) => Math.Max(a, b);
        public static float Min(float a, float b) => Math.Min(a, b);
        public static float Clamp01(float value) => Math.Clamp(value, 0f, 1f);
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        private readonly bool m_valid;

        internal Scene(bool valid)
        {
            m_valid = valid;
        }

        public bool IsValid() => m_valid;
    }
}
