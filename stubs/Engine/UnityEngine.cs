// Stand-in for the Unity engine: only the members that the game's scripts call, and the host's frame
// loop (Engine) that the example and the tests run. A console line stands in for the renderer.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;

namespace UnityEngine
{
    public class Object
    {
        public string name { get; set; }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }

        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                T found = t.gameObject.GetComponent<T>();
                if (found != null) return found;
            }
            return default(T);
        }
    }

    public class MonoBehaviour : Component
    {
        internal bool awoken, started;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            // Unlike Unity, the coroutine is not tied to this object here: it keeps running after
            // the object is deactivated, until Engine.Quit clears it.
            return Engine.StartCoroutine(routine);
        }
    }

    public class ScriptableObject : Object { }

    /// <summary>A blank placeholder: the project ships no art.</summary>
    public class Sprite : Object
    {
        public Sprite(string name)
        {
            this.name = name;
        }
    }

    public class Transform : Component
    {
        Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();

        public Transform parent
        {
            get { return parentTransform; }
            set
            {
                parentTransform?.children.Remove(this);
                parentTransform = value;
                value?.children.Add(this);
            }
        }
    }

    public class GameObject : Object
    {
        public readonly List<Component> components = new List<Component>();
        public Transform transform { get; }
        public bool activeSelf { get; private set; } = true;

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            Engine.objects.Add(this);
        }

        internal bool activeInHierarchy
        {
            get { return activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T { gameObject = this };
            components.Add(component);
            // Unity runs the new component's Awake inside AddComponent. Here, AwakeActive sends
            // Awake and OnEnable to every active behaviour not yet woken, on any object.
            Engine.AwakeActive();
            return component;
        }

        public T GetComponent<T>()
        {
            return components.OfType<T>().FirstOrDefault();
        }

        /// <summary>This object's components and its children's, in hierarchy order.</summary>
        public T[] GetComponentsInChildren<T>()
        {
            // Includes components on inactive objects, unlike Unity's default, which skips them.
            return components.OfType<T>().Concat(transform.children.SelectMany(c => c.gameObject.GetComponentsInChildren<T>())).ToArray();
        }

        public void SetActive(bool value)
        {
            // Unity sends OnEnable and OnDisable on each change; here only a first activation
            // wakes a behaviour, and later changes send neither.
            activeSelf = value;
            Debug.Log("[screen] " + name + (value ? " shown" : " hidden"));
            Engine.AwakeActive();
        }

        /// <summary>Finds inactive objects too.</summary>
        public static GameObject Find(string name)
        {
            // Unity's Find returns only active objects; here the first object created with the
            // name is returned.
            return Engine.objects.Find(o => o.name == name);
        }
    }

    public class Coroutine
    {
        internal IEnumerator routine;
        internal bool done;
    }

    public abstract class CustomYieldInstruction
    {
        public abstract bool keepWaiting { get; }
    }

    /// <summary>An HTTP GET that runs beside the frame loop.</summary>
    public class WWW : CustomYieldInstruction
    {
        static readonly HttpClient client = new HttpClient();
        volatile bool done;

        public WWW(string url)
        {
            Get(url);
        }

        public string error { get; private set; }
        public string text { get; private set; }
        public override bool keepWaiting { get { return !done; } }

        async void Get(string url)
        {
            try
            {
                HttpResponseMessage response = await client.GetAsync(url);
                text = await response.Content.ReadAsStringAsync();
                if (!response.IsSuccessStatusCode) error = (int)response.StatusCode + " " + response.ReasonPhrase;
            }
            catch (Exception e)
            {
                error = e.Message;
            }
            done = true;
        }
    }

    public static class Debug
    {
        public static void Log(object message) { Console.WriteLine(message); }
        public static void LogWarning(object message) { Console.WriteLine("Warning: " + message); }
        public static void LogError(object message) { Console.WriteLine("Error: " + message); }
        public static void LogException(Exception exception) { Console.WriteLine("Exception: " + exception); }
    }

    /// <summary>Kept in a small file beside the program, so values survive a restart.</summary>
    public static class PlayerPrefs
    {
        static readonly string path = Path.Combine(AppContext.BaseDirectory, "PlayerPrefs.txt");

        static Dictionary<string, int> Read()
        {
            return File.Exists(path) ? File.ReadAllLines(path).Select(l => l.Split('=')).ToDictionary(p => p[0], p => int.Parse(p[1])) : new Dictionary<string, int>();
        }

        public static int GetInt(string key)
        {
            return Read().TryGetValue(key, out int value) ? value : 0;
        }

        public static void SetInt(string key, int value)
        {
            Dictionary<string, int> values = Read();
            values[key] = value;
            File.WriteAllLines(path, values.Select(p => p.Key + "=" + p.Value));
        }
    }

    public static class Time
    {
        public static float unscaledDeltaTime;
        /// <summary>
        /// A plain field here: nothing in this file reads it, whereas Unity scales game time by it.
        /// </summary>
        public static float timeScale = 1;
    }

    public static class Application
    {
        public static string version = "1.0";
        /// <summary>
        /// Fixed to true here; in Unity it is false in a built player.
        /// </summary>
        public static bool isEditor = true;
        public static bool runInBackground;
    }

    public static class SystemInfo
    {
        /// <summary>
        /// Derived here from the machine name, so it stays the same on every run on one machine.
        /// </summary>
        public static string deviceUniqueIdentifier = MD5.Md5Sum(Environment.MachineName);
        public static string deviceModel = RuntimeInformation.OSDescription;
    }

    public static class Resources
    {
        /// <summary>The project ships no resources.</summary>
        public static Object Load(string path) { return null; }
    }

    public static class Mathf
    {
        public static float Min(float a, float b) { return Math.Min(a, b); }
    }

    public class HideInInspectorAttribute : Attribute { }

    /// <summary>The host: the frame loop, the messages it sends to the scripts, and calls from other threads.</summary>
    public static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly ConcurrentQueue<Action> posted = new ConcurrentQueue<Action>();
        static DateTime last = DateTime.Now;

        /// <summary>Runs the action in the next frame, on the loop's thread.</summary>
        public static void Post(Action action)
        {
            posted.Enqueue(action);
        }

        /// <summary>Runs frames until the condition holds (true) or the time bound passes (false).</summary>
        public static bool RunUntil(Func<bool> condition, double seconds)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (!condition())
            {
                if (DateTime.Now > end) return false;
                Frame();
                Thread.Sleep(10);
            }
            return true;
        }

        static void Frame()
        {
            DateTime now = DateTime.Now;
            Time.unscaledDeltaTime = (float)(now - last).TotalSeconds;
            last = now;
            while (posted.TryDequeue(out Action action)) Run(action);

            List<MonoBehaviour> active = Behaviours().FindAll(b => b.gameObject.activeInHierarchy);
            foreach (MonoBehaviour b in active.FindAll(b => !b.started))
            {
                b.started = true;
                Send(b, "Start");
            }
            foreach (MonoBehaviour b in active) Send(b, "Update");

            foreach (Coroutine c in coroutines.ToArray()) Step(c);
            coroutines.RemoveAll(c => c.done);
        }

        /// <summary>Sends a message such as OnApplicationPause to every script.</summary>
        public static void Broadcast(string message, params object[] args)
        {
            foreach (MonoBehaviour b in Behaviours()) Send(b, message, args);
        }

        /// <summary>Ends the scene as quitting does.</summary>
        public static void Quit()
        {
            Broadcast("OnApplicationQuit");
            Broadcast("OnDisable");
            Broadcast("OnDestroy");
            objects.Clear();
            coroutines.Clear();
        }

        /// <summary>Runs the action; what it throws is logged and the loop goes on.</summary>
        public static void Run(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Debug.LogException(e is TargetInvocationException ? e.InnerException : e);
            }
        }

        internal static void AwakeActive()
        {
            foreach (MonoBehaviour b in Behaviours().FindAll(b => !b.awoken && b.gameObject.activeInHierarchy))
            {
                b.awoken = true;
                Send(b, "Awake");
                Send(b, "OnEnable");
            }
        }

        internal static Coroutine StartCoroutine(IEnumerator routine)
        {
            Coroutine coroutine = new Coroutine { routine = routine };
            coroutines.Add(coroutine);
            Step(coroutine);
            return coroutine;
        }

        static void Step(Coroutine c)
        {
            object current = c.routine.Current;
            if (c.done || current is Coroutine waited && !waited.done || current is CustomYieldInstruction i && i.keepWaiting) return;
            try
            {
                c.done = !c.routine.MoveNext();
            }
            catch (Exception e)
            {
                c.done = true;
                Debug.LogException(e);
            }
        }

        static List<MonoBehaviour> Behaviours()
        {
            return objects.SelectMany(o => o.components.OfType<MonoBehaviour>()).ToList();
        }

        static void Send(MonoBehaviour b, string message, params object[] args)
        {
            MethodInfo method = b.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (method != null) Run(() => method.Invoke(b, args));
        }
    }
}
