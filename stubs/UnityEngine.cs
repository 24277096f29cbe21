// Stand-in for the Unity engine (namespace UnityEngine): only the members that the game calls, and
// a frame loop that calls the scripts' callbacks as a loaded scene would. Its screen is printed as
// text and typed lines click, hover, select and press (see README).
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.Json;
using System.Threading;
using UnityEngine.UIElements;

namespace UnityEngine
{
    public class Object
    {
        public string name { get; set; }

        /// <summary>
        /// Removes the object at once; Unity destroys it only at the end of the current frame.
        /// </summary>
        public static void Destroy(Object obj) => Engine.live.RemoveAll(c => c == obj || c.gameObject == obj);

        /// <summary>
        /// Does nothing in this stub; Unity moves the object into a scene kept across scene loads.
        /// </summary>
        public static void DontDestroyOnLoad(Object target) { }
    }

    public class GameObject : Object
    {
        private readonly List<Component> components = new();

        public GameObject(string name) => this.name = name;

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T { gameObject = this };
            components.Add(component);
            Engine.live.Add(component);
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public T GetComponent<T>() => gameObject.GetComponent<T>();
    }

    public class MonoBehaviour : Component
    {
        /// <summary>
        /// The delay is measured in wall-clock seconds and checked once a frame; Unity uses scaled
        /// game time.
        /// </summary>
        public void Invoke(string methodName, float time) => Engine.invokes.Add((DateTime.Now.AddSeconds(time), this, methodName));

        /// <summary>
        /// Returns nothing here, where Unity returns a Coroutine. A yielded value that is not an
        /// IEnumerator waits one frame, as null does in Unity.
        /// </summary>
        public void StartCoroutine(IEnumerator routine)
        {
            var stack = new Stack<IEnumerator>(new[] { routine });
            if (Engine.Step(stack)) Engine.coroutines.Add(stack);
        }
    }

    public class SerializeField : Attribute { }

    public class AddComponentMenu : Attribute
    {
        public AddComponentMenu(string menuName) { }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
    }

    public static class Time
    {
        public static int frameCount { get; internal set; }
    }

    public static class Random
    {
        public static int Range(int minInclusive, int maxExclusive) => System.Random.Shared.Next(minInclusive, maxExclusive);
    }

    public static class Application
    {
        public static bool isBatchMode { get; } = Environment.GetCommandLineArgs().Contains("-batchmode");

        public static void Quit() => Engine.quitting = true;
    }

    public readonly record struct Color(float r, float g, float b, float a = 1)
    {
        public static Color white => new(1, 1, 1);
        public static Color green => new(0, 1, 0);
        public static Color red => new(1, 0, 0);

        public override string ToString() => this == white ? "white" : this == green ? "green" : this == red ? "red" : $"RGBA({r}, {g}, {b}, {a})";
    }

    public class AudioClip : Object
    {
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) => new AudioClip { name = name };
    }

    /// <summary>The speaker's stand-in: a clip played is a printed line.</summary>
    public class AudioSource : Component
    {
        public void PlayOneShot(AudioClip clip) => Console.WriteLine($"♪ {clip.name}");
    }

    public class TextAsset : Object
    {
        public TextAsset(string text) => this.text = text;

        public string text { get; }
    }

    public static class Resources
    {
        /// <summary>The file of that name under Resources/ beside the program, as T (TextAsset or VisualTreeAsset).</summary>
        public static T Load<T>(string path) where T : Object
        {
            string file = Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "Resources"), path + ".*").FirstOrDefault();
            return file == null ? null : (T)Activator.CreateInstance(typeof(T), File.ReadAllText(file));
        }
    }

    public static class JsonUtility
    {
        /// <summary>
        /// System.Text.Json also fills public properties, which Unity's JsonUtility ignores.
        /// </summary>
        public static T FromJson<T>(string json) => JsonSerializer.Deserialize<T>(json, new JsonSerializerOptions { IncludeFields = true });
    }

    /// <summary>The frame loop: what the engine does for a loaded scene, about 30 frames a second.</summary>
    public static class Engine
    {
        internal static readonly List<Component> live = new();
        internal static readonly List<(DateTime due, MonoBehaviour target, string method)> invokes = new();
        internal static readonly List<Stack<IEnumerator>> coroutines = new();
        internal static bool quitting;

        public static void Run()
        {
            // Awake, OnEnable and Start reach only the components that exist at this point; Unity
            // calls Awake as soon as a component is added, but one added later here never gets
            // these calls.
            foreach (Component component in live.ToList())
            {
                Call(component, "Awake");
                Call(component, "OnEnable");
            }
            CallAll("Start");

            var typed = new BlockingCollection<string>();
            if (!Application.isBatchMode)
            {
                new Thread(() =>
                {
                    for (string line; (line = Console.ReadLine()) != null;) typed.Add(line);
                    typed.CompleteAdding();
                }) { IsBackground = true }.Start();
            }

            string shown = null;
            while (!quitting)
            {
                Time.frameCount++;
                if (typed.TryTake(out string line)) Guard(() => Command(line));
                else if (typed.IsCompleted) break;

                CallAll("Update");
                CallAll("LateUpdate");
                foreach (var invoke in invokes.Where(invoke => invoke.due <= DateTime.Now).ToList())
                {
                    invokes.Remove(invoke);
                    if (live.Contains(invoke.target)) Call(invoke.target, invoke.method);
                }
                foreach (Stack<IEnumerator> routine in coroutines.ToList())
                {
                    Guard(() => { if (!Step(routine)) coroutines.Remove(routine); });
                }

                if (!Application.isBatchMode)
                {
                    var screen = new StringBuilder("==========\n");
                    foreach (UIDocument document in live.OfType<UIDocument>()) document.rootVisualElement?.Render(screen, 0);
                    if (screen.ToString() != shown) Console.Write(shown = screen.ToString());
                }
                Thread.Sleep(33);
            }
        }

        /// <summary>Runs a coroutine to its next `yield return null`; a yielded IEnumerator runs first. False once it ends.</summary>
        internal static bool Step(Stack<IEnumerator> stack)
        {
            while (stack.Count > 0)
            {
                if (!stack.Peek().MoveNext()) stack.Pop();
                else if (stack.Peek().Current is IEnumerator inner) stack.Push(inner);
                else return true;
            }
            return false;
        }

        internal static void Guard(Action action)
        {
            try { action(); }
            catch (Exception e) { Console.WriteLine(e is TargetInvocationException ? e.InnerException : e); }
        }

        private static void CallAll(string method)
        {
            foreach (Component component in live.ToList())
            {
                if (live.Contains(component)) Call(component, method);
            }
        }

        /// <summary>Calls the callback of that name, public or not, declared on the class or its nearest base.</summary>
        private static void Call(object target, string method)
        {
            for (Type type = target.GetType(); type != null; type = type.BaseType)
            {
                MethodInfo info = type.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, Type.EmptyTypes);
                if (info != null)
                {
                    Guard(() => info.Invoke(target, null));
                    return;
                }
            }
        }

        private static void Command(string line)
        {
            string[] word = line.Split(' ', StringSplitOptions.RemoveEmptyEntries).Concat(new[] { "", "", "" }).ToArray();
            var shown = live.OfType<UIDocument>().SelectMany(document => document.rootVisualElement.Shown()).ToList();
            Button button = shown.OfType<Button>().FirstOrDefault(b => b.name == word[1] && (word[0] == "hover" || b.enabledSelf));
            MultiColumnListView list = shown.OfType<MultiColumnListView>().FirstOrDefault();

            if (word[0] == "quit") quitting = true;
            else if (word[0] == "click" && button != null) button.Send(new ClickEvent());
            else if (word[0] == "hover" && button != null) button.Send(new PointerEnterEvent());
            else if (word[0] == "select" && list != null)
            {
                list.selectedIndex = int.TryParse(word[1], out int row) && row < (list.itemsSource?.Count ?? 0) ? row : -1;
                list.Send(new ClickEvent());
            }
            else if (word[0] == "press" && int.TryParse(word[1], out int player) && Rewired.ReInput.players.GetPlayer(player) != null)
            {
                Rewired.ReInput.players.GetPlayer(player).Press(word[2]);
            }
            else Console.WriteLine($"? {line}");
        }
    }
}
