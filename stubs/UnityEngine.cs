/*
 * Stand-in for the Unity engine, which is not rebuilt here: the members of UnityEngine that src/
 * calls, plain enough to let its scripts run. There is no physics and no rendering: a trigger
 * message reaches a behaviour through GameObject.SendMessage, GUI.Box keeps the text it was given,
 * and Rigidbody.MovePosition moves the object at once. PlayerLoop.cs runs the scene.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;

        /// <summary>False for null and for an object that has been destroyed.</summary>
        public static implicit operator bool(Object obj)
        {
            return !ReferenceEquals(obj, null) && !obj.destroyed;
        }

        /// <summary>Copies the object and its components, with their field values, into the scene.</summary>
        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
        {
            var copy = new GameObject(original.name + "(Clone)");
            copy.transform.position = position;
            copy.transform.rotation = rotation;
            foreach (var component in original.components)
                copy.components.Add(component.CloneTo(copy));
            return copy;
        }

        /// <summary>Destroys the object at the end of the frame.</summary>
        public static void Destroy(Object obj)
        {
            PlayerLoop.Destroy(obj);
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            return PlayerLoop.Components().OfType<T>().ToArray();
        }
    }

    public class GameObject : Object
    {
        public string name;
        public readonly Transform transform = new Transform();
        internal readonly List<Component> components = new List<Component>();

        /// <summary>A new object is in the scene; a prefab (inScene false) is not, but its Instantiate copies are.</summary>
        public GameObject(string name = "GameObject", bool inScene = true)
        {
            this.name = name;
            transform.gameObject = this;
            if (inScene)
                PlayerLoop.Add(this);
        }

        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T();
            component.gameObject = this;
            components.Add(component);
            return component;
        }

        public T GetComponent<T>()
        {
            return components.OfType<T>().FirstOrDefault();
        }

        /// <summary>Calls the method of that name, private ones too, on every behaviour of the object.</summary>
        public void SendMessage(string methodName, object value)
        {
            foreach (var component in components.ToArray())
                PlayerLoop.Call(component, methodName, value);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform
        {
            get { return gameObject.transform; }
        }

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }

        internal virtual Component CloneTo(GameObject owner)
        {
            var copy = (Component)MemberwiseClone();
            copy.gameObject = owner;
            return copy;
        }
    }

    public class MonoBehaviour : Component
    {
        /// <summary>A coroutine: the routine and the ones it waits on, innermost on top.</summary>
        internal sealed class Routine : Stack<IEnumerator>
        {
            public int yieldedAt;
        }

        internal bool started;
        private List<Routine> routines = new List<Routine>();

        /// <summary>Runs the routine at once up to its first yield; the player loop resumes it each frame.</summary>
        public void StartCoroutine(IEnumerator routine)
        {
            var coroutine = new Routine();
            coroutine.Push(routine);
            routines.Add(coroutine);
            Resume(coroutine);
        }

        public void StopAllCoroutines()
        {
            foreach (var coroutine in routines)
                coroutine.Clear();
            routines.Clear();
        }

        /// <summary>Resumes every coroutine that yielded in an earlier frame.</summary>
        internal void ResumeCoroutines()
        {
            foreach (var coroutine in routines.ToArray())
                if (coroutine.yieldedAt < PlayerLoop.frameCount)
                    Resume(coroutine);
            routines.RemoveAll(coroutine => coroutine.Count == 0);
        }

        private static void Resume(Routine coroutine)
        {
            try
            {
                while (coroutine.Count > 0)
                {
                    var top = coroutine.Peek();
                    if (!top.MoveNext())
                    {
                        coroutine.Pop();
                        continue;
                    }
                    // A yielded IEnumerator runs to its end before this routine goes on; anything
                    // else, null included, waits for the next frame.
                    var inner = top.Current as IEnumerator;
                    if (inner == null)
                    {
                        coroutine.yieldedAt = PlayerLoop.frameCount;
                        return;
                    }
                    coroutine.Push(inner);
                }
            }
            catch (Exception e)
            {
                Debug.Log(e);
                coroutine.Clear();
            }
        }

        internal override Component CloneTo(GameObject owner)
        {
            var copy = (MonoBehaviour)base.CloneTo(owner);
            copy.started = false;
            copy.routines = new List<Routine>();
            return copy;
        }
    }

    public class Transform : Component
    {
        public Transform parent;
        public Vector3 localPosition;
        public Vector3 localEulerAngles;
        public Quaternion rotation;

        public Vector3 position
        {
            get { return parent == null ? localPosition : parent.position + localPosition; }
            set { localPosition = parent == null ? value : value - parent.position; }
        }

        public void Translate(Vector3 translation)
        {
            position = position + translation;
        }
    }

    public class Rigidbody : Component
    {
        public void MovePosition(Vector3 position)
        {
            transform.position = position;
        }
    }

    public class Rigidbody2D : Component
    {
        public float gravityScale = 1;
    }

    public class Collider2D : Component
    {
    }

    public class SpriteRenderer : Component
    {
        public Color color = new Color(1, 1, 1, 1);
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

        public static Vector2 Lerp(Vector2 a, Vector2 b, float t)
        {
            t = Mathf.Clamp01(t);
            return new Vector2(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t);
        }
    }

    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 zero
        {
            get { return new Vector3(0, 0, 0); }
        }

        /// <summary>0 is x, 1 is y and 2 is z.</summary>
        public float this[int index]
        {
            get { return index == 0 ? x : index == 1 ? y : index == 2 ? z : throw new IndexOutOfRangeException(); }
            set
            {
                if (index == 0) x = value;
                else if (index == 1) y = value;
                else if (index == 2) z = value;
                else throw new IndexOutOfRangeException();
            }
        }

        public float magnitude
        {
            get { return (float)Math.Sqrt(x * x + y * y + z * z); }
        }

        public Vector3 normalized
        {
            get { float m = magnitude; return m > 1e-5f ? this * (1 / m) : zero; }
        }

        public static Vector3 operator +(Vector3 a, Vector3 b)
        {
            return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        }

        public static Vector3 operator -(Vector3 a, Vector3 b)
        {
            return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        }

        public static Vector3 operator *(Vector3 a, float d)
        {
            return new Vector3(a.x * d, a.y * d, a.z * d);
        }
    }

    public struct Quaternion
    {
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

        public static Color Lerp(Color a, Color b, float t)
        {
            t = Mathf.Clamp01(t);
            return new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);
        }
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

        public static implicit operator Color(Color32 c)
        {
            return new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f);
        }

        public override string ToString()
        {
            return "RGBA(" + r + ", " + g + ", " + b + ", " + a + ")";
        }
    }

    public struct Rect
    {
        public float x;
        public float y;
        public float width;
        public float height;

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
        public static float Min(float a, float b) { return Math.Min(a, b); }
        public static float Max(float a, float b) { return Math.Max(a, b); }
        public static float Abs(float f) { return Math.Abs(f); }
        public static int RoundToInt(float f) { return (int)Math.Round(f); }
        public static float Clamp01(float value) { return Math.Max(0, Math.Min(1, value)); }

        /// <summary>Goes from 0 up to length and back down as t grows.</summary>
        public static float PingPong(float t, float length)
        {
            t -= (float)Math.Floor(t / (length * 2)) * length * 2;
            return length - Math.Abs(t - length);
        }
    }

    public static class Random
    {
        private static readonly System.Random random = new System.Random();

        public static float value
        {
            get { return (float)random.NextDouble(); }
        }

        public static int Range(int minInclusive, int maxExclusive)
        {
            return random.Next(minInclusive, maxExclusive);
        }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }
    }

    public static class Time
    {
        /// <summary>Seconds since the first frame, as the start of this frame.</summary>
        public static float time { get; internal set; }
        /// <summary>The real length of the last frame, at most a third of a second as in Unity.</summary>
        public static float deltaTime { get; internal set; }
    }

    /// <summary>The joystick is a device: the host sets its axes, and each reads 0 until set.</summary>
    public static class Input
    {
        private static readonly Dictionary<string, float> axes = new Dictionary<string, float>();

        public static float GetAxis(string axisName)
        {
            float value;
            axes.TryGetValue(axisName, out value);
            return value;
        }

        public static void SetAxis(string axisName, float value)
        {
            axes[axisName] = value;
        }
    }

    /// <summary>No screen: a fixed window height.</summary>
    public static class Screen
    {
        public static int height
        {
            get { return 600; }
        }
    }

    /// <summary>No screen: Box keeps its text, and drawn holds what the last frame drew.</summary>
    public static class GUI
    {
        public static readonly List<string> drawn = new List<string>();

        public static void Box(Rect position, string text)
        {
            drawn.Add(text);
        }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction<T0>(T0 arg0);

    public abstract class UnityEvent<T0>
    {
        private readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call)
        {
            listeners.Add(call);
        }

        public void Invoke(T0 arg0)
        {
            foreach (var listener in listeners.ToArray())
                listener(arg0);
        }
    }
}

namespace UnityEngine.UI
{
    public class Text : Component
    {
        public string text = "";
    }

    public class Slider : Component
    {
        public float value;
    }
}
