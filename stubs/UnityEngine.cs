// Stands in for Unity here: a plain host that lets the scripts in src/ run, with only the members
// that they, the example and the tests call. No physics, rendering or scale.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        /// <summary>
        /// Clones the object with fresh components that carry its field values, and runs Awake on
        /// the clone at once.
        /// </summary>
        public static GameObject Instantiate(GameObject original)
        {
            // Only components are copied: the clone's Transform starts at the origin with no
            // children, unlike Unity, which copies the whole hierarchy along with its position and
            // rotation.
            GameObject clone = new GameObject(original.name + "(Clone)");
            foreach (Component source in original.components)
            {
                Component copy = (Component)Activator.CreateInstance(source.GetType());
                for (Type type = source.GetType(); type != typeof(Component); type = type.BaseType)
                {
                    foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public
                        | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        field.SetValue(copy, field.GetValue(source));
                    }
                }
                clone.Attach(copy);
            }
            foreach (MonoBehaviour behaviour in clone.components.OfType<MonoBehaviour>())
            {
                // Only Awake runs here, and OnEnable and Start wait for the next frame, unlike
                // Unity, where OnEnable also runs before Instantiate returns.
                Host.Wake(behaviour);
            }
            return clone;
        }

        /// <summary>
        /// Takes effect at the end of the frame. Until then the object stays among its parent's
        /// children.
        /// </summary>
        public static void Destroy(GameObject obj)
        {
            Host.destroyed.Add(obj);
        }
    }

    public class GameObject : Object
    {
        public string name;
        public readonly Transform transform;
        internal readonly List<Component> components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            // The Transform is not in the components list, so GetComponent<Transform>() gives null
            // in this stub, unlike Unity.
            transform = new Transform();
            transform.gameObject = this;
        }

        public T GetComponent<T>() where T : Component
        {
            return components.OfType<T>().FirstOrDefault();
        }

        /// <summary>
        /// A behaviour added here gets Awake, OnEnable and Start before the next frame, so the
        /// caller can set its fields first, as a scene load does.
        /// </summary>
        public T AddComponent<T>() where T : Component, new()
        {
            // Unity runs Awake and OnEnable before AddComponent returns; this stub waits for the
            // next frame.
            T component = new T();
            Attach(component);
            return component;
        }

        internal void Attach(Component component)
        {
            component.gameObject = this;
            components.Add(component);
            if (component is MonoBehaviour behaviour)
            {
                Host.Add(behaviour);
            }
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }

        public string name
        {
            get { return gameObject.name; }
            set { gameObject.name = value; }
        }

        public T GetComponent<T>() where T : Component
        {
            return gameObject.GetComponent<T>();
        }
    }

    public class MonoBehaviour : Component
    {
    }

    public class Transform : Component, IEnumerable
    {
        public Vector3 localPosition;
        private Quaternion m_LocalRotation = Quaternion.identity;
        private Transform m_Parent;
        private readonly List<Transform> m_Children = new List<Transform>();

        public Vector3 position
        {
            get { return m_Parent == null ? localPosition : m_Parent.position + m_Parent.rotation * localPosition; }
            set { localPosition = m_Parent == null ? value : Quaternion.Inverse(m_Parent.rotation) * (value - m_Parent.position); }
        }

        public Quaternion rotation
        {
            get { return m_Parent == null ? m_LocalRotation : m_Parent.rotation * m_LocalRotation; }
            set { m_LocalRotation = m_Parent == null ? value : Quaternion.Inverse(m_Parent.rotation) * value; }
        }

        /// <summary>
        /// Setting it keeps the world position and rotation, and takes the child out of its old
        /// parent at once.
        /// </summary>
        public Transform parent
        {
            get { return m_Parent; }
            set
            {
                Vector3 oldPosition = position;
                Quaternion oldRotation = rotation;
                m_Parent?.m_Children.Remove(this);
                m_Parent = value;
                m_Parent?.m_Children.Add(this);
                position = oldPosition;
                rotation = oldRotation;
            }
        }

        public int childCount { get { return m_Children.Count; } }

        public Transform GetChild(int index)
        {
            return m_Children[index];
        }

        /// <summary>
        /// The first direct child in child order with that name, or null.
        /// </summary>
        public Transform Find(string childName)
        {
            // The name is matched as a whole, so a path such as "a/b" finds nothing here, unlike
            // Unity's Find, which follows paths.
            return m_Children.Find(child => child.name == childName);
        }

        public void DetachChildren()
        {
            foreach (Transform child in this)
            {
                child.parent = null;
            }
        }

        /// <summary>
        /// Runs over a snapshot, so a Destroy or a new parent inside the loop is safe.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            return m_Children.ToArray().GetEnumerator();
        }

        internal void Remove(HashSet<MonoBehaviour> gone)
        {
            m_Parent?.m_Children.Remove(this);
            m_Parent = null;
            gone.UnionWith(gameObject.components.OfType<MonoBehaviour>());
            foreach (Transform child in this)
            {
                child.Remove(gone);
            }
        }
    }

    public class SpriteRenderer : Component
    {
        public Color color = Color.white;
        public int sortingOrder;
    }

    /// <summary>
    /// The frame loop of this stand-in. Each frame is one fixed step of 0.02 s: the Academy step,
    /// every FixedUpdate, every Update, then the pending Destroys; then Time.time advances.
    /// </summary>
    public static class Host
    {
        internal static readonly List<GameObject> destroyed = new List<GameObject>();
        private static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
        private static readonly List<MonoBehaviour> s_Starting = new List<MonoBehaviour>();
        private static readonly HashSet<MonoBehaviour> s_Waking = new HashSet<MonoBehaviour>();
        private static readonly Dictionary<(Type, string), MethodInfo> s_Messages = new Dictionary<(Type, string), MethodInfo>();
        private static int s_Frame;

        /// <summary>
        /// Empties the scene and sets the clock back to 0, so that what is built next is a fresh
        /// scene.
        /// </summary>
        public static void NewScene()
        {
            destroyed.Clear();
            s_Behaviours.Clear();
            s_Starting.Clear();
            s_Waking.Clear();
            s_Frame = 0;
            Time.time = 0f;
            Unity.MLAgents.Academy.Reset();
        }

        /// <summary>
        /// Runs frames with the given keys held.
        /// </summary>
        public static void RunFrames(int count, params KeyCode[] keys)
        {
            Input.held = new HashSet<KeyCode>(keys);
            for (int i = 0; i < count; i++)
            {
                MonoBehaviour[] starting = s_Starting.ToArray();
                s_Starting.Clear();
                foreach (MonoBehaviour behaviour in starting)
                {
                    Wake(behaviour);
                    Send(behaviour, "OnEnable");
                }
                foreach (MonoBehaviour behaviour in starting)
                {
                    Send(behaviour, "Start");
                }
                try
                {
                    Unity.MLAgents.Academy.Instance.EnvironmentStep();
                }
                catch (Exception e)
                {
                    Debug.LogError(e);
                }
                foreach (MonoBehaviour behaviour in s_Behaviours.ToArray())
                {
                    Send(behaviour, "FixedUpdate");
                }
                foreach (MonoBehaviour behaviour in s_Behaviours.ToArray())
                {
                    Send(behaviour, "Update");
                }
                HashSet<MonoBehaviour> gone = new HashSet<MonoBehaviour>();
                foreach (GameObject obj in destroyed)
                {
                    obj.transform.Remove(gone);
                }
                destroyed.Clear();
                s_Behaviours.RemoveAll(gone.Contains);
                s_Starting.RemoveAll(gone.Contains);
                s_Frame++;
                Time.time = (float)(s_Frame * 0.02);
            }
        }

        internal static void Add(MonoBehaviour behaviour)
        {
            s_Behaviours.Add(behaviour);
            s_Starting.Add(behaviour);
            s_Waking.Add(behaviour);
        }

        internal static void Wake(MonoBehaviour behaviour)
        {
            if (s_Waking.Remove(behaviour))
            {
                Send(behaviour, "Awake");
            }
        }

        /// <summary>
        /// Calls a message by name, private ones too. As in Unity, a message that throws is logged
        /// and the frame goes on.
        /// </summary>
        private static void Send(MonoBehaviour behaviour, string message)
        {
            Type type = behaviour.GetType();
            if (!s_Messages.TryGetValue((type, message), out MethodInfo method))
            {
                method = type.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
                    null, Type.EmptyTypes, null);
                s_Messages[(type, message)] = method;
            }
            try
            {
                method?.Invoke(behaviour, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogError(e.InnerException);
            }
        }
    }

    public static class Time
    {
        public static float time { get; internal set; }
        /// <summary>
        /// Fixed at 0.02 here, unlike Unity, where fixedDeltaTime can be set.
        /// </summary>
        public static float fixedDeltaTime { get { return 0.02f; } }
    }

    public enum KeyCode
    {
        A, D, S, W, Space, Slash, LeftArrow, RightArrow, DownArrow, UpArrow
    }

    public static class Input
    {
        internal static HashSet<KeyCode> held = new HashSet<KeyCode>();

        public static bool GetKey(KeyCode key)
        {
            return held.Contains(key);
        }
    }

    public static class Debug
    {
        public static void LogError(object message)
        {
            Console.Error.WriteLine(message);
        }
    }

    public static class Mathf
    {
        /// <summary>
        /// A .5 goes to the even integer.
        /// </summary>
        public static int RoundToInt(float f)
        {
            return (int)Math.Round(f, MidpointRounding.ToEven);
        }
    }

    public static class Random
    {
        private static readonly System.Random s_Random = new System.Random();

        /// <summary>
        /// The maximum is excluded.
        /// </summary>
        public static int Range(int minInclusive, int maxExclusive)
        {
            return s_Random.Next(minInclusive, maxExclusive);
        }
    }

    public struct Vector2
    {
        public float x;
        public float y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public static implicit operator Vector3(Vector2 v) { return new Vector3(v.x, v.y); }
        public static implicit operator Vector2(Vector3 v) { return new Vector2(v.x, v.y); }
    }

    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public Vector3(float x, float y, float z = 0f)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 zero { get { return new Vector3(0f, 0f); } }
        public static Vector3 down { get { return new Vector3(0f, -1f); } }

        public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
        public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
        /// <summary>
        /// This compares exactly, unlike Unity's Vector3 ==, which treats vectors within a tiny
        /// distance of each other as equal.
        /// </summary>
        public static bool operator ==(Vector3 a, Vector3 b) { return a.x == b.x && a.y == b.y && a.z == b.z; }
        public static bool operator !=(Vector3 a, Vector3 b) { return !(a == b); }
        public override bool Equals(object other) { return other is Vector3 v && this == v; }
        public override int GetHashCode() { return (x, y, z).GetHashCode(); }
    }

    public struct Quaternion
    {
        public float x;
        public float y;
        public float z;
        public float w;

        public Quaternion(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        public static Quaternion identity { get { return new Quaternion(0f, 0f, 0f, 1f); } }

        /// <summary>
        /// Turns by z degrees about the z axis, then x about the x axis, then y about the y axis.
        /// </summary>
        public static Quaternion Euler(Vector3 degrees)
        {
            return Turn(0f, 1f, 0f, degrees.y) * Turn(1f, 0f, 0f, degrees.x) * Turn(0f, 0f, 1f, degrees.z);
        }

        public static Quaternion Inverse(Quaternion q)
        {
            return new Quaternion(-q.x, -q.y, -q.z, q.w);
        }

        public static Quaternion operator *(Quaternion a, Quaternion b)
        {
            return new Quaternion(
                a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
                a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
                a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w,
                a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
        }

        public static Vector3 operator *(Quaternion q, Vector3 v)
        {
            Quaternion turned = q * new Quaternion(v.x, v.y, v.z, 0f) * Inverse(q);
            return new Vector3(turned.x, turned.y, turned.z);
        }

        private static Quaternion Turn(float x, float y, float z, float degrees)
        {
            float half = degrees * (float)Math.PI / 360f;
            float sin = (float)Math.Sin(half);
            return new Quaternion(x * sin, y * sin, z * sin, (float)Math.Cos(half));
        }
    }

    public struct Color
    {
        public float r;
        public float g;
        public float b;
        public float a;

        public Color(float r, float g, float b, float a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color white { get { return new Color(1f, 1f, 1f, 1f); } }
        public static Color gray { get { return new Color(0.5f, 0.5f, 0.5f, 1f); } }

        public static implicit operator Color(Color32 c) { return new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f); }
    }

    public struct Color32
    {
        public byte r;
        public byte g;
        public byte b;
        public byte a;

        public Color32(byte r, byte g, byte b, byte a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static implicit operator Color32(Color c)
        {
            // Components are not clamped to 0..1 first, unlike Unity's conversion, so values
            // outside that range do not saturate to 0 or 255.
            return new Color32((byte)Math.Round(c.r * 255f), (byte)Math.Round(c.g * 255f),
                (byte)Math.Round(c.b * 255f), (byte)Math.Round(c.a * 255f));
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header) { }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class RangeAttribute : Attribute
    {
        public RangeAttribute(float min, float max) { }
    }
}
