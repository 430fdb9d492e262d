// Stand-in for the Unity engine's objects, behaviours, textures, time and input. AddComponent calls
// Awake; Frame calls Update and then OnGUI of every live behaviour, once a frame; StartCoroutine runs
// the enumerator through. Time, Input, Screen and Cursor are plain statics that the host sets.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine;

[Flags]
public enum HideFlags { None = 0, DontUnloadUnusedAsset = 32 }

public class Object
{
    public string name = "";
    public HideFlags hideFlags;
    public static void DontDestroyOnLoad(Object target) { }
}

public class GameObject : Object
{
    readonly List<Component> _components = new();

    public GameObject(string name = "")
    {
        this.name = name;
        AddComponent<Transform>();
    }

    public Transform transform => GetComponent<Transform>();
    public T GetComponent<T>() => _components.OfType<T>().FirstOrDefault();
    public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

    public Component AddComponent(Type type)
    {
        var component = (Component)Activator.CreateInstance(type, true);
        component.gameObject = this;
        _components.Add(component);
        if (component is MonoBehaviour behaviour) MonoBehaviour.Wake(behaviour);
        return component;
    }
}

public class Component : Object
{
    public GameObject gameObject;
    public Transform transform => gameObject.transform;
    public T GetComponent<T>() => gameObject.GetComponent<T>();
}

public class Transform : Component
{
    public Vector3 position;
}

public class Behaviour : Component { }

public class Coroutine { }

public class MonoBehaviour : Behaviour
{
    static readonly List<MonoBehaviour> Live = new();

    internal static void Wake(MonoBehaviour behaviour)
    {
        Live.Add(behaviour);
        Call(behaviour, "Awake");
    }

    /// <summary>One frame of the engine: Update of every live behaviour, then OnGUI.</summary>
    public static void Frame()
    {
        // Unity can call OnGUI several times in one frame, once per GUI event such as layout and
        // repaint; here it runs exactly once.
        foreach (var b in Live.ToArray()) Call(b, "Update");
        foreach (var b in Live.ToArray()) Call(b, "OnGUI");
    }

    static void Call(MonoBehaviour b, string method) =>
        b.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes)?.Invoke(b, null);

    public Coroutine StartCoroutine(IEnumerator routine)
    {
        // Unity resumes a coroutine on later frames, after the yielded operation completes. Here
        // each yield is passed over at once, and a yielded IEnumerator runs through as a nested
        // routine.
        while (routine.MoveNext())
            if (routine.Current is IEnumerator inner) StartCoroutine(inner);
        return new Coroutine();
    }
}

public class AsyncOperation { }

public static class Time
{
    public static float time;
}

public static class Screen
{
    public static int width = 1920, height = 1080;
}

public enum CursorLockMode { None, Locked, Confined }

public static class Cursor
{
    public static CursorLockMode lockState = CursorLockMode.Locked;
    public static bool visible;
}

public enum KeyCode
{
    None, Escape,
    A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z
}

public static class Input
{
    public static Vector3 mousePosition;
    /// <summary>The keys pressed this frame.</summary>
    public static readonly HashSet<KeyCode> keysDown = new();
    public static bool GetKeyDown(KeyCode key) => keysDown.Contains(key);
}

public enum TextureFormat { RGBA32 }
public enum FilterMode { Point, Bilinear }
public enum TextureWrapMode { Repeat, Clamp }

public class Texture : Object
{
    public FilterMode filterMode;
    public TextureWrapMode wrapMode;
}

public class Texture2D : Texture
{
    public readonly int width, height;
    public Color32[] pixels;

    public Texture2D(int width, int height, TextureFormat format = TextureFormat.RGBA32, bool mipChain = true)
    {
        this.width = width;
        this.height = height;
        pixels = new Color32[width * height];
    }

    public void SetPixel(int x, int y, Color color) => pixels[y * width + x] = color;
    public void SetPixelData(Color32[] data, int mipLevel) => pixels = (Color32[])data.Clone();
    public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false) { }
}

public class Sprite : Object
{
    public Texture2D texture;
    public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) =>
        new() { texture = texture, name = texture.name };
}
