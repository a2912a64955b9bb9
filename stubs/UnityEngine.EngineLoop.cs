// Stand-in for the Unity player loop: EngineLoop is the stand-in-only entry a host or test uses to
// run frames, load scenes, hold keys and start clean. Also Time, Input and KeyCode.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class EngineLoop
    {
        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<ScriptableObject> assets = new List<ScriptableObject>();
        static readonly List<(Object obj, float at)> pendingDestroys = new List<(Object, float)>();
        internal static string ActiveSceneName = "Airport";

        internal static void Register(GameObject go) => objects.Add(go);
        internal static void RegisterAsset(ScriptableObject so) => assets.Add(so);
        internal static IEnumerable<GameObject> LiveObjects() => objects.Where(o => !o.destroyed).ToArray();
        internal static IEnumerable<ScriptableObject> LiveAssets() => assets.Where(o => !o.destroyed).ToArray();

        /// One frame: time, Start where due, Update, coroutines, OnGUI (recorded text cleared first), pending Destroys.
        public static void Step(float deltaTime = 0.1f)
        {
            Time.frameCount++;
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            Time.unscaledTime += deltaTime;
            Input.BeginFrame();

            foreach (MonoBehaviour b in Behaviours())
                if (!b.started && b.isActiveAndEnabled)
                {
                    b.started = true;
                    if (b.Message("Start") is System.Collections.IEnumerator routine) b.StartCoroutine(routine);
                }
            // Only Start, Update, coroutines and OnGUI run in a frame here; Unity also sends
            // FixedUpdate and LateUpdate, which this loop never calls.
            foreach (MonoBehaviour b in Behaviours())
                if (b.started && b.isActiveAndEnabled) b.Message("Update");
            foreach (MonoBehaviour b in Behaviours())
            {
                foreach (Coroutine c in b.coroutines.ToArray()) c.Advance();
                b.coroutines.RemoveAll(c => c.done);
            }
            GUI.drawn.Clear();
            // OnGUI is called once per frame here; Unity calls it at least twice per frame, for
            // layout and repaint, and again for each input event.
            foreach (MonoBehaviour b in Behaviours())
                if (b.started && b.isActiveAndEnabled) b.Message("OnGUI");

            var due = pendingDestroys.Where(p => p.at <= Time.time).ToList();
            pendingDestroys.RemoveAll(p => p.at <= Time.time);
            foreach (var p in due) DestroyNow(p.obj);
        }

        static List<MonoBehaviour> Behaviours()
        {
            var list = new List<MonoBehaviour>();
            foreach (GameObject go in LiveObjects())
                if (go.activeInHierarchy)
                    foreach (Component c in go.components)
                        if (c is MonoBehaviour b && !b.destroyed) list.Add(b);
            return list;
        }

        /// Makes name the active scene; no object is unloaded.
        public static void LoadScene(string name) => ActiveSceneName = name;

        public static void HoldKey(KeyCode k) => Input.Hold(k);
        public static void ReleaseKey(KeyCode k) => Input.Release(k);

        /// Destroys every object and asset, time back to 0, scene "Airport", no keys held.
        public static void Reset()
        {
            foreach (GameObject go in LiveObjects()) if (go.transform.parent == null) DestroyNow(go);
            foreach (ScriptableObject so in LiveAssets()) DestroyNow(so);
            objects.Clear();
            assets.Clear();
            pendingDestroys.Clear();
            Time.ResetClock();
            Input.Clear();
            GUI.drawn.Clear();
            ActiveSceneName = "Airport";
        }

        internal static void ScheduleDestroy(Object obj, float at) => pendingDestroys.Add((obj, at));

        internal static void DestroyNow(Object obj)
        {
            if (obj is null || obj.destroyed) return;
            switch (obj)
            {
                case GameObject go:
                    foreach (Transform child in go.transform.children.ToArray()) DestroyNow(child.gameObject);
                    bool active = go.activeInHierarchy;
                    foreach (Component c in go.components.ToArray()) DestroyComponent(c, active);
                    go.destroyed = true;
                    go.transform.parent?.children.Remove(go.transform);
                    objects.Remove(go);
                    break;
                case Transform t:
                    DestroyNow(t.gameObject);
                    break;
                case Component c:
                    DestroyComponent(c, c.gameObject.activeInHierarchy);
                    c.gameObject.components.Remove(c);
                    break;
                case ScriptableObject so:
                    MessageCache.Find(so.GetType(), "OnDisable")?.Invoke(so, null);
                    MessageCache.Find(so.GetType(), "OnDestroy")?.Invoke(so, null);
                    so.destroyed = true;
                    assets.Remove(so);
                    break;
                default:
                    obj.destroyed = true;
                    break;
            }
        }

        static void DestroyComponent(Component c, bool active)
        {
            if (c.destroyed) return;
            if (c is Behaviour b && b.enabled && active && c.awakened) c.Message("OnDisable");
            (c as MonoBehaviour)?.StopAllCoroutines();
            if (c.awakened) c.Message("OnDestroy");
            c.destroyed = true;
        }
    }

    /// <summary>
    /// Time moves only when EngineLoop.Step adds its deltaTime argument, and there is no timeScale,
    /// so time and unscaledTime always advance together; Unity measures the real time each frame
    /// takes.
    /// </summary>
    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float time { get; internal set; }
        public static float unscaledTime { get; internal set; }
        public static int frameCount { get; internal set; }
        internal static void ResetClock() { deltaTime = time = unscaledTime = 0f; frameCount = 0; }
    }

    /// Keys the host holds; GetKeyDown/GetKeyUp are true during the one frame after the change.
    public static class Input
    {
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> pressedSinceFrame = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> releasedSinceFrame = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> up = new HashSet<KeyCode>();

        internal static void Hold(KeyCode k) { if (held.Add(k)) pressedSinceFrame.Add(k); }
        internal static void Release(KeyCode k) { if (held.Remove(k)) releasedSinceFrame.Add(k); }
        internal static void BeginFrame()
        {
            down.Clear(); down.UnionWith(pressedSinceFrame); pressedSinceFrame.Clear();
            up.Clear(); up.UnionWith(releasedSinceFrame); releasedSinceFrame.Clear();
        }
        internal static void Clear() { held.Clear(); pressedSinceFrame.Clear(); releasedSinceFrame.Clear(); down.Clear(); up.Clear(); }

        public static bool GetKey(KeyCode key) => held.Contains(key) || down.Contains(key);
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
        public static bool GetKeyUp(KeyCode key) => up.Contains(key);
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Clear = 12, Return = 13, Pause = 19, Escape = 27, Space = 32,
        Exclaim = 33, DoubleQuote = 34, Hash = 35, Dollar = 36, Percent = 37, Ampersand = 38, Quote = 39,
        LeftParen = 40, RightParen = 41, Asterisk = 42, Plus = 43, Comma = 44, Minus = 45, Period = 46, Slash = 47,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        Colon = 58, Semicolon = 59, Less = 60, Equals = 61, Greater = 62, Question = 63, At = 64,
        LeftBracket = 91, Backslash = 92, RightBracket = 93, Caret = 94, Underscore = 95, BackQuote = 96,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127,
        Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
        KeypadPeriod = 266, KeypadDivide, KeypadMultiply, KeypadMinus, KeypadPlus, KeypadEnter, KeypadEquals,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12, F13, F14, F15,
        Numlock = 300, CapsLock, ScrollLock, RightShift, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
        Mouse0 = 323, Mouse1, Mouse2, Mouse3, Mouse4, Mouse5, Mouse6,
    }
}
