// Stand-in for Unity's engine: GUILayout, GUILayoutOption (not the engine; only what src/ calls).
// Nothing is drawn: each control is recorded for Host.GuiControls; Host.ClickButton/TypeInto answer for the user.
namespace UnityEngine
{
    public sealed class GUILayoutOption { internal GUILayoutOption() { } }

    public static class GUILayout
    {
        public static bool Button(string text, params GUILayoutOption[] options) => Host.GuiButton(text);
        public static void Label(string text, params GUILayoutOption[] options) => Host.GuiLabel(text);
        public static string TextField(string text, params GUILayoutOption[] options) => Host.GuiTextField(text);
        public static void BeginArea(Rect screenRect) { }
        public static void EndArea() { }
        public static void BeginHorizontal(params GUILayoutOption[] options) { }
        public static void EndHorizontal() { }
        public static void BeginVertical(params GUILayoutOption[] options) { }
        public static void EndVertical() { }
    }
}
