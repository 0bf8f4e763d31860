// Stand-in for the Unity engine: game objects and their components, the keyboard, the clock, and a renderer that
// prints one line for each label drawn. The host advances the clock and presses the keys.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class MonoBehaviour
    {
        public GameObject gameObject { get; internal set; }
    }

    public class GameObject
    {
        public string name;
        readonly List<MonoBehaviour> _components = new List<MonoBehaviour>();

        public GameObject(string name) { this.name = name; }

        public T AddComponent<T>() where T : MonoBehaviour, new()
        {
            var c = new T { gameObject = this };
            _components.Add(c);
            Call(c, "Awake");
            return c;
        }

        public T GetComponent<T>() where T : MonoBehaviour
        {
            foreach (MonoBehaviour c in _components)
                if (c is T) return (T)c;
            return null;
        }

        // Runs the method of that name on each component that has one, private ones too.
        public void SendMessage(string methodName)
        {
            foreach (MonoBehaviour c in _components.ToArray()) Call(c, methodName);
        }

        static void Call(MonoBehaviour c, string methodName)
        {
            c.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null)?.Invoke(c, null);
        }
    }

    public enum KeyCode { None, F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12 }

    public static class Input
    {
        // the key the host presses in this frame
        public static KeyCode pressed;

        public static bool GetKeyDown(KeyCode key) { return key != KeyCode.None && key == pressed; }
    }

    public static class Time
    {
        public static float unscaledTime;
    }

    public static class Screen
    {
        public static int width = 1920;
        public static int height = 1080;
    }

    public struct Rect
    {
        public float x, y, width, height;

        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }

        public static Color black { get { return new Color(0f, 0f, 0f, 1f); } }
        public static Color white { get { return new Color(1f, 1f, 1f, 1f); } }

        public override string ToString() { return "RGBA(" + r + ", " + g + ", " + b + ", " + a + ")"; }
    }

    public enum TextAnchor { UpperLeft, MiddleCenter }

    public enum FontStyle { Normal, Bold }

    public class GUIStyleState
    {
        public Color textColor;
    }

    public class GUIStyle
    {
        public int fontSize;
        public TextAnchor alignment;
        public FontStyle fontStyle;
        public GUIStyleState normal = new GUIStyleState();

        public GUIStyle() { }

        public GUIStyle(GUIStyle other)
        {
            fontSize = other.fontSize;
            alignment = other.alignment;
            fontStyle = other.fontStyle;
            normal.textColor = other.normal.textColor;
        }
    }

    public class GUISkin
    {
        public GUIStyle label = new GUIStyle { fontSize = 14, normal = { textColor = Color.white } };
    }

    public static class GUI
    {
        public static GUISkin skin = new GUISkin();

        public static void Label(Rect position, string text, GUIStyle style)
        {
            Console.WriteLine("[screen] label at (" + position.x + ", " + position.y + ") " + style.normal.textColor + " " + style.fontStyle + " " + style.fontSize + "px: " + text);
        }
    }
}
