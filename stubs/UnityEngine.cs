/*
 * Stand-in for the Unity engine: vectors, maths, time, game objects with components, coroutines
 * and a frame runner (Frames) in place of the engine's player loop. There is no rendering, physics
 * or rotation: a transform is a position, so local and world directions are the same.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y) { this.x = x; this.y = y; }

        public static float Distance(Vector2 a, Vector2 b) => (float)Math.Sqrt((a.x - b.x) * (a.x - b.x) + (a.y - b.y) * (a.y - b.y));
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

        public float magnitude => (float)Math.Sqrt(x * x + y * y + z * z);

        public void Normalize()
        {
            float length = magnitude;
            this = length > 1E-05f ? this * (1f / length) : new Vector3();
        }

        public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public override string ToString() => $"({x:0.0}, {y:0.0}, {z:0.0})";
    }

    public static class Mathf
    {
        public static float Lerp(float a, float b, float t) => a + (b - a) * Math.Max(0f, Math.Min(1f, t));

        /// <summary>Critically damped spring toward target, over Time.deltaTime.</summary>
        public static float SmoothDamp(float current, float target, ref float currentVelocity, float smoothTime)
        {
            float omega = 2f / Math.Max(0.0001f, smoothTime);
            float x = omega * Time.deltaTime;
            float exp = 1f / (1f + x + 0.48f * x * x + 0.235f * x * x * x);
            float change = current - target;
            float temp = (currentVelocity + omega * change) * Time.deltaTime;
            currentVelocity = (currentVelocity - omega * temp) * exp;
            return target + (change + temp) * exp;
        }
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; } = 0.02f;
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
    }

    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

    public class Object
    {
        /// <summary>Keeps the object when Frames.Reset drops the scene, as the loader's own object is kept.</summary>
        public static void DontDestroyOnLoad(Object target) => Frames.kept.Add(target);
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    /// <summary>A running coroutine; yielding it waits until it has finished.</summary>
    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        private readonly IEnumerator routine;
        private object waiting;
        private float resumeAt;
        internal bool done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            this.routine = routine;
        }

        internal bool Ready => waiting switch
        {
            Coroutine nested => nested.done,
            WaitForSeconds _ => Time.time >= resumeAt,
            _ => true,
        };

        /// <summary>Runs the routine to its next yield; an exception is logged and ends it, as in Unity.</summary>
        internal void Advance()
        {
            try
            {
                done = !routine.MoveNext();
            }
            catch (Exception e)
            {
                Debug.Log(e);
                done = true;
            }
            waiting = done ? null : routine.Current;
            if (waiting is WaitForSeconds wait) resumeAt = Time.time + wait.seconds;
            if (waiting is IEnumerator nested) waiting = owner.StartCoroutine(nested);
        }
    }

    public class Transform
    {
        public Vector3 position;

        public Vector3 InverseTransformDirection(Vector3 direction) => direction;
    }

    public class GameObject : Object
    {
        public string name;
        public readonly Transform transform = new Transform();
        internal readonly List<Component> components = new List<Component>();

        public GameObject(string name = "GameObject")
        {
            this.name = name;
            Frames.objects.Add(this);
        }

        /// <summary>Adds the component and calls its Awake, as Unity does.</summary>
        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this };
            components.Add(component);
            component.Call("Awake");
            return component;
        }

        public T GetComponent<T>() where T : class => components.OfType<T>().FirstOrDefault();

        /// <summary>Calls the method of that name on every component that has one.</summary>
        public void SendMessage(string methodName, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            bool received = components.Aggregate(false, (any, c) => c.Call(methodName) | any);
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.Log($"SendMessage {methodName} has no receiver!");
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public T GetComponent<T>() where T : class => gameObject.GetComponent<T>();

        /// <summary>Invokes a parameterless method by name, public or not; an exception is logged, as in Unity.</summary>
        internal bool Call(string methodName)
        {
            MethodInfo method = null;
            for (var type = GetType(); method == null && type != null; type = type.BaseType)
                method = type.GetMethod(methodName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
            if (method == null) return false;
            try
            {
                method.Invoke(this, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.Log(e.InnerException);
            }
            return true;
        }
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        /// <summary>Runs the routine to its first yield now; Frames resumes it after that.</summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var coroutine = new Coroutine(this, routine);
            if (routine == null) { coroutine.done = true; return coroutine; }
            coroutine.Advance();
            if (!coroutine.done) Frames.coroutines.Add(coroutine);
            return coroutine;
        }
    }

    /// <summary>
    /// The player loop: each frame advances Time, calls FixedUpdate and then Update on every enabled
    /// MonoBehaviour, and then resumes the coroutines whose wait is over.
    /// </summary>
    public static class Frames
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly HashSet<Object> kept = new HashSet<Object>();

        public static void Run(int frames = 1)
        {
            for (int i = 0; i < frames; i++)
            {
                Time.time += Time.deltaTime;
                var behaviours = objects.SelectMany(o => o.components).OfType<MonoBehaviour>().ToList();
                foreach (var behaviour in behaviours.Where(b => b.enabled)) behaviour.Call("FixedUpdate");
                foreach (var behaviour in behaviours.Where(b => b.enabled)) behaviour.Call("Update");
                foreach (var coroutine in coroutines.ToList().Where(c => !c.done && c.Ready)) coroutine.Advance();
                coroutines.RemoveAll(c => c.done);
            }
        }

        /// <summary>Like loading a new scene: drops every object not kept, with its coroutines.</summary>
        public static void Reset()
        {
            objects.RemoveAll(o => !kept.Contains(o));
            coroutines.RemoveAll(c => !objects.Contains(c.owner.gameObject));
        }
    }
}
