// Stand-in for the Unity engine, which can't be had here. It holds only the members that
// src/Plugin.cs calls and those the example needs to play the host. Nothing is rendered: the scene
// is a list of live objects, and IMGUI records what was drawn in GUI.drawn, which is the screen.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        private string objectName = "";

        public virtual string name
        {
            get { return objectName; }
            set { objectName = value; }
        }

        /// <summary>
        /// Removal happens at once here, while Unity destroys at the end of the current frame.
        /// Destroying a Transform is silently ignored here, while Unity refuses it with an error.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (obj is GameObject objeto) objeto.Remove();
            else if (obj is Component componente && !(obj is Transform)) componente.gameObject.components.Remove(componente);
        }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject, new()
        {
            return new T();
        }
    }

    public class GameObject : Object
    {
        // Every object alive in the scene, for Find. The host clears it for a new scene.
        public static readonly List<GameObject> live = new List<GameObject>();

        internal readonly List<Component> components = new List<Component>();
        public readonly Transform transform;

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform();
            transform.gameObject = this;
            components.Add(transform);
            live.Add(this);
        }

        public static GameObject Find(string name)
        {
            return live.Find(objeto => objeto.name == name);
        }

        /// <summary>
        /// Only a plain Collider and Renderer are added here; Unity's primitive also gets a mesh
        /// filter and a collider shaped to the primitive.
        /// </summary>
        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            GameObject objeto = new GameObject(type.ToString());
            objeto.AddComponent<Collider>();
            objeto.AddComponent<Renderer>();
            return objeto;
        }

        public T AddComponent<T>() where T : Component, new()
        {
            // Only Awake is called here; Unity would also call OnEnable, and Start before the
            // object's first Update.
            T componente = new T();
            componente.gameObject = this;
            components.Add(componente);
            // Unity wakes a behaviour as soon as it is added.
            componente.Call("Awake");
            return componente;
        }

        public T GetComponent<T>() where T : Component
        {
            foreach (Component componente in components)
                if (componente is T achado) return achado;
            return null;
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive) where T : Component
        {
            List<T> achados = new List<T>();
            Juntar(transform, achados);
            return achados.ToArray();
        }

        private static void Juntar<T>(Transform pai, List<T> achados) where T : Component
        {
            foreach (Component componente in pai.gameObject.components)
                if (componente is T achado) achados.Add(achado);
            foreach (Transform filho in pai.children) Juntar(filho, achados);
        }

        public void SendMessage(string methodName)
        {
            // A method that no component has is passed over in silence here, while Unity's default
            // SendMessage logs an error when nothing receives it.
            foreach (Component componente in components.ToArray()) componente.Call(methodName);
        }

        internal void Remove()
        {
            live.Remove(this);
            foreach (Transform filho in transform.children.ToArray()) filho.gameObject.Remove();
            transform.parent = null;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform
        {
            get { return gameObject.transform; }
        }

        public override string name
        {
            get { return gameObject.name; }
            set { gameObject.name = value; }
        }

        public T GetComponent<T>() where T : Component
        {
            return gameObject.GetComponent<T>();
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive) where T : Component
        {
            return gameObject.GetComponentsInChildren<T>(includeInactive);
        }

        // Messages reach private methods and those of base classes, as Unity's do.
        internal void Call(string methodName)
        {
            for (Type tipo = GetType(); tipo != null; tipo = tipo.BaseType)
            {
                MethodInfo metodo = tipo.GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (metodo == null) continue;
                metodo.Invoke(this, BindingFlags.DoNotWrapExceptions, null, null, null);
                return;
            }
        }
    }

    public class MonoBehaviour : Component
    {
    }

    public class Transform : Component
    {
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = new Vector3(1f, 1f, 1f);
        internal readonly List<Transform> children = new List<Transform>();
        private Transform parentTransform;

        // Setting the parent keeps the local position and rotation.
        public Transform parent
        {
            get { return parentTransform; }
            // Unity's parent setter keeps the world position instead.
            set
            {
                if (parentTransform != null) parentTransform.children.Remove(this);
                parentTransform = value;
                if (value != null) value.children.Add(this);
            }
        }

        public Vector3 position
        {
            // The parent's scale is ignored here, while Unity's world position is also scaled by
            // it.
            get { return parent == null ? localPosition : parent.position + parent.rotation * localPosition; }
            set { localPosition = parent == null ? value : Quaternion.Inverse(parent.rotation) * (value - parent.position); }
        }

        public Quaternion rotation
        {
            get { return parent == null ? localRotation : parent.rotation * localRotation; }
            set { localRotation = parent == null ? value : Quaternion.Inverse(parent.rotation) * value; }
        }

        public Vector3 forward
        {
            get { return rotation * Vector3.forward; }
        }
    }

    public class Collider : Component
    {
    }

    public class Renderer : Component
    {
        public Material material = new Material(Shader.Find("Standard"));
    }

    public class LineRenderer : Renderer
    {
        private Vector3[] points = new Vector3[0];
        public float startWidth, endWidth;
        public Color startColor, endColor;

        public int positionCount
        {
            get { return points.Length; }
            set { Array.Resize(ref points, value); }
        }

        public void SetPosition(int index, Vector3 position)
        {
            points[index] = position;
        }

        public Vector3 GetPosition(int index)
        {
            return points[index];
        }
    }

    public class Shader : Object
    {
        // Every name is taken as one of the engine's own shaders.
        public static Shader Find(string name)
        {
            Shader sombreador = new Shader();
            sombreador.name = name;
            return sombreador;
        }
    }

    public class Material : Object
    {
        public Shader shader;
        public Color color = Color.white;

        public Material(Shader shader)
        {
            this.shader = shader;
        }
    }

    public class Texture2D : Object
    {
        private readonly int width;
        private readonly Color[] pixels;

        public Texture2D(int width, int height)
        {
            this.width = width;
            pixels = new Color[width * height];
        }

        public void SetPixel(int x, int y, Color color)
        {
            pixels[y * width + x] = color;
        }

        // There is no graphics card to send the pixels to.
        public void Apply()
        {
        }
    }

    public class Sprite : Object
    {
    }

    public struct Vector2
    {
        public float x, y;
        public static readonly Vector2 zero = new Vector2(0f, 0f);

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }
    }

    public struct Vector3
    {
        public float x, y, z;
        public static readonly Vector3 zero = new Vector3(0f, 0f, 0f);
        public static readonly Vector3 up = new Vector3(0f, 1f, 0f);
        public static readonly Vector3 forward = new Vector3(0f, 0f, 1f);

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public float sqrMagnitude
        {
            get { return x * x + y * y + z * z; }
        }

        public void Normalize()
        {
            float tamanho = (float)Math.Sqrt(sqrMagnitude);
            this = tamanho > 1e-5f ? this / tamanho : zero;
        }

        public static Vector3 Lerp(Vector3 a, Vector3 b, float t)
        {
            t = Mathf.Clamp(t, 0f, 1f);
            return a + (b - a) * t;
        }

        public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
        public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
        public static Vector3 operator *(Vector3 a, float d) { return new Vector3(a.x * d, a.y * d, a.z * d); }
        public static Vector3 operator *(float d, Vector3 a) { return a * d; }
        public static Vector3 operator /(Vector3 a, float d) { return new Vector3(a.x / d, a.y / d, a.z / d); }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "({0:F2}, {1:F2}, {2:F2})", x, y, z);
        }
    }

    public struct Quaternion
    {
        public float x, y, z, w;
        public static readonly Quaternion identity = new Quaternion(0f, 0f, 0f, 1f);

        public Quaternion(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        // Unity turns about z first, then x, then y.
        public static Quaternion Euler(float x, float y, float z)
        {
            return Eixo(y, 0f, 1f, 0f) * Eixo(x, 1f, 0f, 0f) * Eixo(z, 0f, 0f, 1f);
        }

        private static Quaternion Eixo(float graus, float ex, float ey, float ez)
        {
            double meio = graus * Math.PI / 360.0;
            float s = (float)Math.Sin(meio);
            return new Quaternion(ex * s, ey * s, ez * s, (float)Math.Cos(meio));
        }

        public static Quaternion Inverse(Quaternion q)
        {
            return new Quaternion(-q.x, -q.y, -q.z, q.w);
        }

        public static float Angle(Quaternion a, Quaternion b)
        {
            Quaternion d = Inverse(a) * b;
            return (float)(2.0 * Math.Acos(Math.Min(1.0, Math.Abs(d.w))) * 180.0 / Math.PI);
        }

        public static Quaternion operator *(Quaternion a, Quaternion b)
        {
            return new Quaternion(
                a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
                a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
                a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w,
                a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
        }

        public static Vector3 operator *(Quaternion q, Vector3 v)
        {
            Quaternion r = q * new Quaternion(v.x, v.y, v.z, 0f) * Inverse(q);
            return new Vector3(r.x, r.y, r.z);
        }
    }

    public struct Color
    {
        public float r, g, b, a;
        public static readonly Color white = new Color(1f, 1f, 1f);

        public Color(float r, float g, float b, float a = 1f)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color Lerp(Color c1, Color c2, float t)
        {
            t = Mathf.Clamp(t, 0f, 1f);
            return new Color(c1.r + (c2.r - c1.r) * t, c1.g + (c2.g - c1.g) * t, c1.b + (c2.b - c1.b) * t, c1.a + (c2.a - c1.a) * t);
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
    }

    public static class Mathf
    {
        public const float PI = (float)Math.PI;

        public static float Sin(float f) { return (float)Math.Sin(f); }
        public static float Abs(float f) { return Math.Abs(f); }
        public static float Clamp(float value, float min, float max) { return value < min ? min : value > max ? max : value; }
        public static float Lerp(float a, float b, float t) { return a + (b - a) * Clamp(t, 0f, 1f); }

        public static float MoveTowards(float current, float target, float maxDelta)
        {
            if (Math.Abs(target - current) <= maxDelta) return target;
            return current + Math.Sign(target - current) * maxDelta;
        }
    }

    public static class Random
    {
        private static System.Random gerador = new System.Random();

        public static void InitState(int seed)
        {
            gerador = new System.Random(seed);
        }

        public static float value
        {
            // The result is never 1 here, while Unity's Random.value and float Range can return
            // their upper bound.
            get { return (float)gerador.NextDouble(); }
        }

        public static float Range(float min, float max)
        {
            return min + (max - min) * value;
        }

        // The upper bound is left out, as in Unity.
        public static int Range(int min, int max)
        {
            return max <= min ? min : gerador.Next(min, max);
        }
    }

    // The host sets these each frame.
    public static class Time
    {
        public static float deltaTime;
        public static float time;
    }

    public static class Screen
    {
        /// <summary>
        /// The size is fixed at 1920 by 1080, while Unity reports the size of the real window.
        /// </summary>
        public static int width = 1920;
        public static int height = 1080;
    }

    public enum KeyCode { None, Escape }
    public enum PrimitiveType { Sphere, Capsule }
    public enum TextAnchor { UpperLeft, MiddleCenter }
    public enum FontStyle { Normal, Bold }

    public class GUIStyleState
    {
        public Color textColor;
    }

    public class GUIStyle
    {
        public TextAnchor alignment;
        public int fontSize;
        public bool wordWrap;
        public FontStyle fontStyle;
        public GUIStyleState normal = new GUIStyleState();

        public GUIStyle()
        {
        }

        public GUIStyle(GUIStyle other)
        {
            alignment = other.alignment;
            fontSize = other.fontSize;
            wordWrap = other.wordWrap;
            fontStyle = other.fontStyle;
            normal.textColor = other.normal.textColor;
        }
    }

    public class GUISkin
    {
        public GUIStyle label = new GUIStyle();
    }

    public static class GUI
    {
        // One thing drawn: a text, or a box of colour (text null).
        public struct Drawn
        {
            public Rect rect;
            public string text;
            public Color color;
        }

        // The screen: what OnGUI drew, cleared by the host before each OnGUI.
        public static readonly List<Drawn> drawn = new List<Drawn>();
        public static GUISkin skin = new GUISkin();
        public static Color color = Color.white;

        public static void Label(Rect position, string text, GUIStyle style)
        {
            drawn.Add(new Drawn { rect = position, text = text, color = style.normal.textColor });
        }

        public static void DrawTexture(Rect position, Texture2D image)
        {
            drawn.Add(new Drawn { rect = position, color = color });
        }
    }
}
