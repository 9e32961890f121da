// Stand-in for the Unity engine (UnityEngine, .UI, .EventSystems, .Events), which can't be had here: only the
// members that SuperFilter and its host example call. Nothing is rendered. GUI and GUILayout give every control
// drawn in a frame the next number, print the windows and controls of a frame when the host asks, and return
// what the host pressed.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Runtime.Serialization;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;
        public string name;

        public static implicit operator bool(Object obj)
        {
            return obj != null && !obj.destroyed;
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            // Unlike Unity, which copies a whole hierarchy with child objects, this stub copies
            // only the source object's own components, each as a shallow memberwise clone, and
            // runs no Awake on the clones.
            GameObject source = original as GameObject ?? ((Component)(Object)original).gameObject;
            GameObject copy = new GameObject(source.name);
            copy.SetActive(source.activeSelf);
            foreach (Component component in source.components)
            {
                Component clone = (Component)component.MemberwiseClone();
                clone.gameObject = copy;
                copy.components.Add(clone);
            }
            return (T)(original is GameObject ? copy : (Object)copy.components[source.components.IndexOf((Component)(Object)original)]);
        }

        public static void Destroy(Object obj)
        {
            // Unity destroys an object at the end of the frame; this stub marks it destroyed and
            // removes it at once.
            if (!obj)
            {
                return;
            }
            obj.destroyed = true;
            if (obj is GameObject gameObject)
            {
                GameObject.all.Remove(gameObject);
                gameObject.components.ToList().ForEach(Destroy);
            }
            else
            {
                ((Component)obj).gameObject.components.Remove((Component)obj);
                (obj as MonoBehaviour)?.Invoke("OnDestroy", 0);
            }
        }

        // The live components of type T on active game objects (or on all of them), in the order they were made.
        public static T[] FindObjectsOfType<T>(bool includeInactive = false) where T : Object
        {
            return GameObject.all.Where(g => includeInactive || g.activeSelf).SelectMany(g => g.components).OfType<T>().ToArray();
        }
    }

    public class GameObject : Object
    {
        internal static readonly List<GameObject> all = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();

        public bool activeSelf { get; private set; } = true;

        public GameObject(string name)
        {
            this.name = name;
            all.Add(this);
        }

        public void SetActive(bool value)
        {
            activeSelf = value;
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        // As Unity does, a component is made even when its class has no parameterless constructor; Awake runs.
        public Component AddComponent(Type type)
        {
            bool plain = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null;
            Component component = (Component)(plain ? Activator.CreateInstance(type, true) : FormatterServices.GetUninitializedObject(type));
            component.name = name;
            component.gameObject = this;
            components.Add(component);
            (component as MonoBehaviour)?.Invoke("Awake", 0);
            return component;
        }

        public T GetComponent<T>()
        {
            return GetComponents<T>().FirstOrDefault();
        }

        public T[] GetComponents<T>()
        {
            return components.OfType<T>().ToArray();
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            // Unity also searches child objects and honours includeInactive; this stub returns
            // only this object's own components.
            return GetComponents<T>();
        }
    }

    public class Component : Object
    {
        public GameObject gameObject;

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }
    }

    public class MonoBehaviour : Component
    {
        public static void print(object message)
        {
            Console.WriteLine(message);
        }

        // Calls the method of that name, private ones too, as Unity calls Awake, Start, Update, OnGUI and OnDestroy.
        public void Invoke(string methodName, float time)
        {
            // Unity's Invoke runs the method after time seconds; this stub ignores time and calls
            // it at once, searching base classes too.
            for (Type type = GetType(); type != null; type = type.BaseType)
            {
                MethodInfo method = type.GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (method == null)
                {
                    continue;
                }
                try
                {
                    method.Invoke(this, null);
                }
                catch (TargetInvocationException e)
                {
                    ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                }
                return;
            }
        }
    }

    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }
    }

    public struct Rect
    {
        public float x, y, width, height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }

        public float xMin { get { return x; } }

        public float yMin { get { return y; } }

        public void Set(float x, float y, float width, float height)
        {
            this = new Rect(x, y, width, height);
        }

        public bool Contains(Vector2 point)
        {
            return point.x >= x && point.x < x + width && point.y >= y && point.y < y + height;
        }
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color white { get { return new Color(1, 1, 1, 1); } }

        public static Color red { get { return new Color(1, 0, 0, 1); } }

        public static Color black { get { return new Color(0, 0, 0, 1); } }
    }

    public enum TextureFormat { RGBA32 }

    public class Texture : Object
    {
        public int width, height;
    }

    public class Texture2D : Texture
    {
        private Color[] pixels;

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
            pixels = new Color[width * height];
        }

        public Texture2D(int width, int height, TextureFormat format, bool mipChain) : this(width, height) { }

        public void SetPixel(int x, int y, Color color)
        {
            pixels[y * width + x] = color;
        }

        public Color[] GetPixels()
        {
            return (Color[])pixels.Clone();
        }

        public void SetPixels(Color[] colors)
        {
            pixels = (Color[])colors.Clone();
        }

        /// <summary>
        /// Unity uploads the pixels to the GPU here; this stub does nothing.
        /// </summary>
        public void Apply() { }
    }

    public class Material
    {
        public Texture mainTexture;
    }

    public class Renderer : Component
    {
        public Material[] materials;
    }

    public class Event
    {
        public static Event current = new Event();
        public Vector2 mousePosition;
    }

    public class GUIContent
    {
        public string text = "", tooltip = "";
        public Texture image;

        public GUIContent() { }

        public GUIContent(string text, string tooltip = "")
        {
            this.text = text;
            this.tooltip = tooltip;
        }
    }

    public enum TextAnchor { UpperLeft }

    public class GUIStyleState
    {
        public Texture2D background;
    }

    public class GUIStyle
    {
        public float fixedWidth, fixedHeight;
        public bool richText;
        public TextAnchor alignment;
        public GUIStyleState normal = new GUIStyleState();

        public GUIStyle() { }

        public GUIStyle(GUIStyle other)
        {
            // The Unity copy constructor copies every setting, but this stub does not copy normal,
            // so its background is lost.
            fixedWidth = other.fixedWidth;
            fixedHeight = other.fixedHeight;
            richText = other.richText;
            alignment = other.alignment;
        }

        public static implicit operator GUIStyle(string name)
        {
            // Unity looks a style name up in the current skin; this stub ignores the name and
            // returns a blank style.
            return new GUIStyle();
        }

        public Vector2 CalcSize(GUIContent content)
        {
            // Unity measures text with the style's font; this stub gives 8 per character by 20.
            return new Vector2(8 * content.text.Length, 20);
        }
    }

    public class GUISkin
    {
        public GUIStyle button = new GUIStyle(), box = new GUIStyle();
    }

    public class GUILayoutOption { }

    public static class GUI
    {
        public delegate void WindowFunction(int id);

        public static GUISkin skin = new GUISkin();
        public static string tooltip = "";
        public static int depth;

        // The host's side: the control that it presses in the next frame, the text typed or the index picked there.
        public static int pressed = -1, picked;
        public static string typed = "";
        private static TextWriter output;
        private static int count;

        public static void NewFrame(TextWriter printTo)
        {
            output = printTo;
            count = 0;
        }

        internal static void Print(string line)
        {
            output?.WriteLine(line);
        }

        internal static bool Control(string kind, string text)
        {
            int id = count++;
            Print("#" + id + " " + kind + " " + text);
            return id == pressed;
        }

        public static bool Button(Rect position, string text)
        {
            return Control("button", text);
        }

        public static void Box(Rect position, string text, GUIStyle style)
        {
            Print(text);
        }

        public static void DrawTexture(Rect position, Texture image) { }

        public static void DragWindow() { }
    }

    public static class GUILayout
    {
        public static Rect Window(int id, Rect screenRect, GUI.WindowFunction func, string text, params GUILayoutOption[] options)
        {
            GUI.Print("== " + text + " ==");
            func(id);
            // Unity returns the rect as laid out; this stub returns it unchanged.
            return screenRect;
        }

        public static bool Button(string text)
        {
            return GUI.Control("button", text);
        }

        public static bool Button(GUIContent content, GUIStyle style = null)
        {
            return Button(content.text.Length > 0 ? content.text : content.tooltip);
        }

        public static bool Toggle(bool value, string text)
        {
            return GUI.Control(value ? "toggle [x]" : "toggle [ ]", text) ? !value : value;
        }

        public static string TextField(string text, int maxLength)
        {
            return GUI.Control("field", text) ? new string(GUI.typed.Take(maxLength).ToArray()) : text;
        }

        public static int SelectionGrid(int selected, GUIContent[] contents, int xCount, GUIStyle style, params GUILayoutOption[] options)
        {
            return GUI.Control("grid", selected + " of " + contents.Length) ? GUI.picked : selected;
        }

        public static void Label(string text)
        {
            GUI.Print(text);
        }

        public static void Space(float pixels) { }

        public static void BeginHorizontal(GUIStyle style = null) { }

        public static void EndHorizontal() { }

        public static void BeginVertical(GUIStyle style, params GUILayoutOption[] options) { }

        public static void BeginVertical(string text, GUIStyle style, params GUILayoutOption[] options) { }

        public static void EndVertical() { }

        public static GUILayoutOption Width(float width)
        {
            return new GUILayoutOption();
        }

        public static GUILayoutOption Height(float height)
        {
            return new GUILayoutOption();
        }

        public static GUILayoutOption ExpandHeight(bool expand)
        {
            return new GUILayoutOption();
        }
    }

    public static class GUILayoutUtility
    {
        public static Rect GetLastRect()
        {
            return new Rect();
        }

        public static Rect GetRect(float width, float height)
        {
            return new Rect(0, 0, width, height);
        }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();
}

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }

    public interface IInitializePotentialDragHandler : IEventSystemHandler
    {
        void OnInitializePotentialDrag(PointerEventData eventData);
    }

    public class PointerEventData { }
}

namespace UnityEngine.UI
{
    using UnityEngine.EventSystems;

    // The editor's part list scrolls; here a press handed to it is only told.
    public class ScrollRect : MonoBehaviour
    {
        public void OnInitializePotentialDrag(PointerEventData eventData)
        {
            print("[ScrollRect] " + name + " takes the press");
        }

        public void OnBeginDrag(PointerEventData eventData) { }

        public void OnDrag(PointerEventData eventData) { }

        public void OnEndDrag(PointerEventData eventData) { }
    }
}
