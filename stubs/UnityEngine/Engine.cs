// Stand-in for the Unity engine: the frame loop, time, input, the console and scene loading.
// The host starts a scene, holds keys and steps frames; the loop calls the scripts as Unity would.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        private static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
        private static int frame;
        private static int fixedSteps;
        internal static int tick;

        /// <summary>
        /// Unloads everything, sets the clock back to zero and builds the named scene at once.
        /// </summary>
        public static void Start(string sceneName)
        {
            frame = fixedSteps = tick = 0;
            Time.timeAsDouble = 0.0;
            Input.Hold();
            Physics2D.ignored.Clear();
            SceneManager.Load(sceneName);
        }

        public static void Step(int frames = 1)
        {
            for (int i = 0; i < frames; i++)
            {
                Frame();
            }
        }

        private static void Frame()
        {
            frame++;
            Time.timeAsDouble = frame / 60.0;

            // Fixed step k runs once 0.02 k <= frame / 60; counted in whole numbers so it never drifts.
            while (6 * (fixedSteps + 1) <= 5 * frame)
            {
                fixedSteps++;
                tick++;
                Broadcast("FixedUpdate");
                Physics2D.Simulate(Time.fixedDeltaTime);
                Resume(true);
            }

            tick++;

            // Unity runs Start before a script's first FixedUpdate, but here new scripts are
            // started only after this frame's fixed steps, so they miss those steps.
            foreach (MonoBehaviour behaviour in Live<MonoBehaviour>())
            {
                if (!behaviour.started && behaviour.isActiveAndEnabled)
                {
                    behaviour.started = true;

                    if (Send(behaviour, "Start") is IEnumerator routine)
                    {
                        behaviour.StartCoroutine(routine);
                    }
                }
            }

            // Only FixedUpdate and Update are broadcast. LateUpdate and the collision and trigger
            // messages, which Unity sends, are never called here.
            Broadcast("Update");
            Resume(false);

            foreach (Animator animator in Live<Animator>())
            {
                animator.Update(Time.deltaTime);
            }

            Input.EndFrame();
            SceneManager.LoadPending();
        }

        private static List<T> Live<T>() where T : Behaviour => Object.FindObjectsByType<T>().Where(b => b.enabled).ToList();

        private static void Broadcast(string message)
        {
            foreach (MonoBehaviour behaviour in Live<MonoBehaviour>())
            {
                // Checked again per call: an earlier script may have deactivated this one.
                if (behaviour.started && behaviour.isActiveAndEnabled)
                {
                    Send(behaviour, message);
                }
            }
        }

        private static void Resume(bool fixedPhase)
        {
            foreach (Coroutine coroutine in coroutines.ToArray())
            {
                if (coroutine.Ready(fixedPhase))
                {
                    coroutine.Advance();
                }
            }

            coroutines.RemoveAll(c => c.done);
        }

        internal static MethodInfo Find(Type type, string message)
        {
            if (!messages.TryGetValue((type, message), out MethodInfo method))
            {
                method = type.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes);
                messages[(type, message)] = method;
            }

            return method;
        }

        // An exception in a script is logged and the loop goes on, as in Unity.
        internal static object Send(Component target, string message)
        {
            try
            {
                return Find(target.GetType(), message)?.Invoke(target, BindingFlags.DoNotWrapExceptions, null, null, null);
            }
            catch (Exception e)
            {
                Debug.LogError(e);
                return null;
            }
        }

        internal static void Wake(Component component)
        {
            if (component is not MonoBehaviour behaviour || !behaviour.gameObject.activeInHierarchy)
            {
                return;
            }

            if (!behaviour.awake)
            {
                behaviour.awake = true;
                Send(behaviour, "Awake");
            }

            if (behaviour.isActiveAndEnabled)
            {
                Send(behaviour, "OnEnable");
            }
        }

        internal static void ActiveChanged(GameObject gameObject, bool active)
        {
            foreach (Component component in gameObject.components.ToArray())
            {
                if (active)
                {
                    Wake(component);
                }
                else if (component is MonoBehaviour behaviour)
                {
                    Sleep(behaviour);
                }
            }

            foreach (Transform child in gameObject.transform.children.ToArray())
            {
                if (child.gameObject.activeSelf)
                {
                    ActiveChanged(child.gameObject, active);
                }
            }
        }

        // Deactivation stops the behaviour's coroutines, as in Unity.
        private static void Sleep(MonoBehaviour behaviour)
        {
            if (behaviour.awake && behaviour.enabled)
            {
                Send(behaviour, "OnDisable");
            }

            coroutines.ForEach(c => c.done |= c.owner == behaviour);
        }

        internal static void Unload()
        {
            foreach (GameObject root in objects.Where(o => o.transform.parent == null).ToList())
            {
                Destroy(root);
            }

            coroutines.Clear();
        }

        private static void Destroy(GameObject gameObject)
        {
            foreach (Transform child in gameObject.transform.children.ToArray())
            {
                Destroy(child.gameObject);
            }

            bool active = gameObject.activeInHierarchy;

            foreach (Component component in gameObject.components)
            {
                if (component is MonoBehaviour behaviour)
                {
                    if (active)
                    {
                        Sleep(behaviour);
                    }

                    if (behaviour.awake)
                    {
                        Send(behaviour, "OnDestroy");
                    }
                }

                component.destroyed = true;
            }

            gameObject.destroyed = true;
            objects.Remove(gameObject);
        }
    }

    public static class Time
    {
        /// <summary>
        /// This is fixed at one sixtieth. In Unity it follows the real frame time and reads as
        /// fixedDeltaTime inside FixedUpdate, but here FixedUpdate also sees 1/60.
        /// </summary>
        public static float deltaTime => 1f / 60f;
        public static float fixedDeltaTime => 0.02f;
        public static double timeAsDouble { get; internal set; }
        /// <summary>
        /// Inside FixedUpdate, Unity gives the fixed-step time, but here this is always the current
        /// frame's time.
        /// </summary>
        public static float time => (float)timeAsDouble;
    }

    public enum KeyCode
    {
        None = 0,
        Backspace = 8,
        Tab = 9,
        Return = 13,
        Escape = 27,
        Space = 32,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow,
        Mouse0 = 323, Mouse1, Mouse2
    }

    public static class Input
    {
        private static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> pressed = new HashSet<KeyCode>();

        /// <summary>
        /// Host side: these keys are held from the next frame on, and go down on that frame.
        /// </summary>
        public static void Hold(params KeyCode[] keys)
        {
            held.Clear();
            held.UnionWith(keys);
            pressed.Clear();
            pressed.UnionWith(keys);
        }

        internal static void EndFrame() => pressed.Clear();

        public static bool GetKeyDown(KeyCode key) => pressed.Contains(key);

        public static bool GetMouseButtonDown(int button) => pressed.Contains(KeyCode.Mouse0 + button);

        /// <summary>
        /// Only Horizontal is set up, read from A, D and the left and right arrows. Any other axis
        /// throws, even Vertical, which Unity's default input settings define.
        /// </summary>
        public static float GetAxisRaw(string axisName)
        {
            if (axisName != "Horizontal")
            {
                throw new ArgumentException($"Input Axis {axisName} is not setup.");
            }

            bool right = held.Contains(KeyCode.D) || held.Contains(KeyCode.RightArrow);
            bool left = held.Contains(KeyCode.A) || held.Contains(KeyCode.LeftArrow);
            return (right ? 1f : 0f) - (left ? 1f : 0f);
        }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
        public static void LogError(object message) => Console.WriteLine("Error: " + message);
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        private static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        private static string pending;

        /// <summary>
        /// Host side: registers the code that builds a scene, the part the editor's scene files play.
        /// </summary>
        public static void AddScene(string sceneName, Action build) => scenes[sceneName] = build;

        // Takes effect after the current frame.
        public static void LoadScene(string sceneName) => pending = sceneName;

        internal static void LoadPending()
        {
            if (pending != null)
            {
                Load(pending);
            }
        }

        internal static void Load(string sceneName)
        {
            pending = null;

            if (!scenes.TryGetValue(sceneName, out Action build))
            {
                Debug.LogError($"Scene '{sceneName}' couldn't be loaded because it has not been added to the build settings.");
                return;
            }

            Engine.Unload();
            build();
        }
    }
}
