// Stand-in for the running engine's device side: the host's touches, keys, location, screen size and GUI clicks/typing.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed record GuiControl(string Kind, string Label, string Value);

    public static partial class Host
    {
        static readonly Queue<Touch[]> touchFrames = new();
        static List<(KeyCode key, bool hold)> keysNext = new(), keysLater = new();
        static readonly List<string> clicksPending = new(), clicksNow = new();
        static readonly Dictionary<int, string> typingPending = new(), typingNow = new();
        static List<GuiControl> guiNow = new();
        static string lastLabel;

        static IReadOnlyList<GuiControl> guiLast = new List<GuiControl>();
        public static IReadOnlyList<GuiControl> GuiControls { get { HookInput(); return guiLast; } }

        static bool inputHooked;
        static void HookInput()   // on the first use of any of these members
        {
            if (inputHooked) return;
            inputHooked = true;
            BeforeFrame += () =>
            {
                Input.current = touchFrames.Count > 0 ? touchFrames.Dequeue() : new Touch[0];
                Input.down.Clear(); Input.up.Clear();
                foreach (var (key, hold) in keysNext)
                    if (hold) { if (Input.held.Add(key)) Input.down.Add(key); }
                    else if (Input.held.Remove(key)) Input.up.Add(key);
                keysNext = keysLater; keysLater = new();
            };
            BeforeGui += () =>
            {
                guiNow = new(); lastLabel = null;
                clicksNow.Clear(); clicksNow.AddRange(clicksPending); clicksPending.Clear();
                typingNow.Clear(); foreach (var kv in typingPending) typingNow[kv.Key] = kv.Value; typingPending.Clear();
            };
            AfterFrame += () => { guiLast = guiNow; clicksNow.Clear(); typingNow.Clear(); };
            Resetting += () =>
            {
                touchFrames.Clear(); keysNext.Clear(); keysLater.Clear(); Input.current = new Touch[0];
                Input.held.Clear(); Input.down.Clear(); Input.up.Clear();
                clicksPending.Clear(); typingPending.Clear(); guiNow = new(); guiLast = guiNow;
            };
        }

        public static void SetLocation(float latitude, float longitude) => Input.location.fix = new LocationInfo { latitude = latitude, longitude = longitude };

        // Touches for one frame each: every call queues one more frame (the next frame without queued touches).
        public static void SetTouches(params Touch[] touches) { HookInput(); touchFrames.Enqueue(touches ?? new Touch[0]); }

        // A one-finger swipe over steps + 2 frames: Began at from, Moved towards to, Ended at to.
        public static void Swipe(Vector2 from, Vector2 to, int steps = 5)
        {
            steps = Mathf.Max(steps, 1);
            float dt = (float)FrameStep;
            Touch T(TouchPhase p, Vector2 at, Vector2 d) => new Touch { phase = p, position = at, deltaPosition = d, deltaTime = dt, tapCount = 1 };
            SetTouches(T(TouchPhase.Began, from, Vector2.zero));
            Vector2 prev = from;
            for (int i = 1; i <= steps; i++) { var at = Vector2.Lerp(from, to, (float)i / steps); SetTouches(T(TouchPhase.Moved, at, at - prev)); prev = at; }
            SetTouches(T(TouchPhase.Ended, to, Vector2.zero));
        }

        // PressKey: down (and held) in the next frame, up in the frame after. HoldKey: down and held until ReleaseKey.
        public static void PressKey(KeyCode key) { HookInput(); keysNext.Add((key, true)); keysLater.Add((key, false)); }
        public static void HoldKey(KeyCode key) { HookInput(); keysNext.Add((key, true)); }
        public static void ReleaseKey(KeyCode key) { HookInput(); keysNext.Add((key, false)); }

        // The next OnGUI pass's first GUILayout.Button with this label returns true.
        public static void ClickButton(string label) { HookInput(); clicksPending.Add(label); }

        // The next OnGUI pass's text field (by index among the last frame's text fields) returns text.
        public static void TypeInto(int index, string text) { HookInput(); typingPending[index] = text; }

        internal static bool GuiButton(string text)
        {
            HookInput();
            guiNow.Add(new GuiControl("Button", text, null));
            return clicksNow.Remove(text);
        }
        internal static void GuiLabel(string text) { HookInput(); guiNow.Add(new GuiControl("Label", text, null)); lastLabel = text; }
        internal static string GuiTextField(string text)
        {
            HookInput();
            int index = guiNow.Count(c => c.Kind == "TextField");
            if (typingNow.Remove(index, out var typed)) text = typed;
            guiNow.Add(new GuiControl("TextField", lastLabel, text));
            return text;
        }
    }
}
