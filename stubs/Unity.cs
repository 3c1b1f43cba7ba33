// Stand-in for the Unity engine: an in-process scene of GameObjects and components, a frame step and IMGUI.
// No renderer, physics or audio: lights, materials and sounds hold values. `Frame.Step` and `GUI.drawn` are the
// stand-in's own: the host runs frames and reads the HUD through them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine;

/// <summary>
/// Keeps every GameObject in one static list, each with its own component list. Each frame step
/// sends Update, coroutines, LateUpdate and OnGUI in turn to enabled behaviours by reflection, and
/// Start runs before a behaviour's first Update.
/// </summary>
public enum FindObjectsSortMode { None }

/// <summary>
/// Destroyed objects do not compare equal to null here, unlike Unity, whose == operator treats a
/// destroyed object as null.
/// </summary>
public class Object
{
    private static int nextId;
    private readonly int instanceId = ++nextId;

    public int GetInstanceID() => instanceId;

    // live components on active GameObjects only, as in Unity
    public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object
        => GameObject.live.Where(g => g.activeSelf).SelectMany(g => g.components).OfType<T>().ToArray();

    /// <summary>
    /// Removes the object at once, while Unity delays destruction until the end of the current
    /// frame.
    /// </summary>
    public static void Destroy(Object obj)
    {
        if (obj is GameObject gameObject && GameObject.live.Remove(gameObject)) gameObject.components.ToList().ForEach(Destroy);
        else if (obj is Component component && component.gameObject.components.Remove(component)) (component as MonoBehaviour)?.Send("OnDestroy");
    }

    // copies every component's own fields (not the engine's), then wakes the copy
    public static GameObject Instantiate(GameObject original)
    {
        // Private fields are copied too, the copy is always activated, and references are not
        // remapped; Unity copies only serialized fields, keeps the clone of an inactive original
        // inactive and points references inside the clone at the clone.
        var copy = new GameObject { activeSelf = false };
        foreach (Component source in original.components.Where(c => c is not Transform))
        {
            Component target = copy.AddComponent(source.GetType());
            for (Type type = source.GetType(); type.Namespace != nameof(UnityEngine); type = type.BaseType)
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    field.SetValue(target, field.GetValue(source));
        }
        copy.SetActive(true);
        return copy;
    }
}

public class GameObject : Object
{
    internal static readonly List<GameObject> live = new List<GameObject>();
    internal readonly List<Component> components = new List<Component>();

    public GameObject(string name = "GameObject")
    {
        live.Add(this);
        AddComponent<Transform>();
    }

    // an inactive GameObject (a prefab) is not found, not updated, and wakes its components when activated
    public bool activeSelf { get; internal set; } = true;
    public Transform transform => GetComponent<Transform>();

    public void SetActive(bool value)
    {
        activeSelf = value;
        if (value) components.OfType<MonoBehaviour>().ToList().ForEach(b => b.Wake());
    }

    public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

    public Component AddComponent(Type type)
    {
        var component = (Component)Activator.CreateInstance(type, true);
        component.gameObject = this;
        components.Add(component);
        if (activeSelf) (component as MonoBehaviour)?.Wake();
        return component;
    }

    public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
}

public class Component : Object
{
    public GameObject gameObject { get; internal set; }
    public Transform transform => gameObject.transform;
    public T GetComponent<T>() => gameObject.GetComponent<T>();
    // the stand-in's GameObjects have no children
    public T[] GetComponentsInChildren<T>(bool includeInactive) => gameObject.components.OfType<T>().ToArray();
}

public class Transform : Component { public Vector3 position; }

public class Behaviour : Component { public bool enabled = true; }

public record WaitForSeconds(float seconds);

public class MonoBehaviour : Behaviour
{
    private bool awake, started;
    private readonly List<(IEnumerator routine, float resumeAt, int frame)> routines = new();

    internal void Wake() { if (!awake && (awake = true)) Send("Awake"); }

    internal void Send(string message)
    {
        if (message == "Update" && !started && (started = true)) Send("Start");
        try { GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes)?.Invoke(this, null); }
        catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
    }

    // runs to the first yield now, then on from the frame its wait is over
    public void StartCoroutine(IEnumerator routine)
    {
        if (routine.MoveNext()) routines.Add((routine, Time.time + (routine.Current is WaitForSeconds wait ? wait.seconds : 0f), Time.frameCount));
    }

    internal void RunCoroutines()
    {
        foreach (var due in routines.Where(r => r.frame < Time.frameCount && Time.time >= r.resumeAt - 1e-4f).ToList())
        {
            routines.Remove(due);
            StartCoroutine(due.routine);
        }
    }
}

public static class Frame
{
    public static void Step(float deltaTime = 1f / 60f)
    {
        Time.deltaTime = deltaTime;
        Time.time += deltaTime;
        Time.frameCount++;
        foreach (string message in new[] { "Update", "Coroutines", "LateUpdate", "OnGUI" })
        {
            if (message == "OnGUI") GUI.labels.Clear();
            foreach (MonoBehaviour behaviour in Object.FindObjectsByType<MonoBehaviour>(FindObjectsSortMode.None).Where(b => b.enabled))
            {
                if (message == "Coroutines") behaviour.RunCoroutines();
                else behaviour.Send(message);
            }
        }
        InputSystem.Keyboard.current.Release();
    }
}

public static class Time
{
    public static float deltaTime { get; internal set; }
    public static float time { get; internal set; }
    /// <summary>
    /// Equals game time here, unlike Unity, where it is real time since startup.
    /// </summary>
    public static float realtimeSinceStartup => time;
    public static int frameCount { get; internal set; }
}

public static class Mathf
{
    public static float Clamp(float value, float min, float max) => Math.Clamp(value, min, max);
    public static int Clamp(int value, int min, int max) => Math.Clamp(value, min, max);
    public static float Clamp01(float value) => Math.Clamp(value, 0f, 1f);
    public static float Min(float a, float b) => Math.Min(a, b);
    public static float Max(float a, float b) => Math.Max(a, b);
    public static int Max(int a, int b) => Math.Max(a, b);
    public static int RoundToInt(float f) => (int)Math.Round(f, MidpointRounding.ToEven);
    public static int CeilToInt(float f) => (int)Math.Ceiling(f);
    public static int FloorToInt(float f) => (int)Math.Floor(f);
}

public static class Random
{
    private static readonly System.Random random = new System.Random();
    public static float value => (float)random.NextDouble();
    public static int Range(int min, int max) => random.Next(min, max);
}

public record struct Color(float r, float g, float b, float a = 1f)
{
    public static Color white => new Color(1f, 1f, 1f);
    public static Color black => new Color(0f, 0f, 0f);
    public static Color operator *(Color c, float f) => new Color(c.r * f, c.g * f, c.b * f, c.a * f);
    public static Color operator +(Color x, Color y) => new Color(x.r + y.r, x.g + y.g, x.b + y.b, x.a + y.a);
    public static Color Lerp(Color x, Color y, float t) => x + (y + x * -1f) * Mathf.Clamp01(t);
}

public record struct Vector3(float x, float y, float z)
{
    public static Vector3 zero => new Vector3(0f, 0f, 0f);
    public static Vector3 up => new Vector3(0f, 1f, 0f);
    public float magnitude => MathF.Sqrt(x * x + y * y + z * z);
    public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
    public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
    public static Vector3 operator *(Vector3 a, float f) => new Vector3(a.x * f, a.y * f, a.z * f);
    public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;
}

public static class Shader
{
    private static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
    public static int PropertyToID(string name) => ids.TryGetValue(name, out int id) ? id : ids[name] = ids.Count + 1;
}

// holds the colour properties its shader has, white at first
public class Material : Object
{
    private readonly Dictionary<int, Color> colours = new Dictionary<int, Color>();
    public Material(params string[] colourProperties) { foreach (string p in colourProperties) colours[Shader.PropertyToID(p)] = Color.white; }
    public bool HasProperty(int nameID) => colours.ContainsKey(nameID);
    public Color GetColor(int nameID) => colours[nameID];
    public void SetColor(int nameID, Color value) => colours[nameID] = value;
}

public class Renderer : Component { public Material[] materials = new Material[0]; }
public class MeshRenderer : Renderer { }
public class SkinnedMeshRenderer : Renderer { }
public class Light : Behaviour { public float intensity = 1f, range = 10f, spotAngle = 30f; }
public class AudioClip : Object { }
public class CharacterController : Component { public bool isGrounded = true; }

public class AudioSource : Behaviour { public float pitch = 1f, volume = 1f; public void PlayOneShot(AudioClip clip) { } }

public record struct Rect(float x, float y, float width, float height);

public class GUIStyle { public int fontSize; }

// IMGUI: keeps what the last frame's OnGUI drew, as text
public static class GUI
{
    internal static readonly List<string> labels = new List<string>();
    public static IReadOnlyList<string> drawn => labels;
    public static Color color = Color.white;
    public static void Label(Rect position, string text, GUIStyle style) => labels.Add(text);
    /// <summary>
    /// Records only the box width, not its text.
    /// </summary>
    public static void Box(Rect position, string text) => labels.Add($"[bar {position.width:0.#}]");
}
