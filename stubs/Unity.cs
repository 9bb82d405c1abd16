// Stand-in for the Unity engine: a scene of GameObjects and components that StandIn.Frame runs frame by frame.
// Nothing is rendered, OnGUI is not drawn and no scene is loaded.
using System.Collections;
using System.Reflection;

namespace UnityEngine;

public class Object
{
    public string name;
    internal bool destroyed;

    // As in Unity, a destroyed object compares equal to null.
    public static bool operator ==(Object a, Object b) => a is null || a.destroyed ? b is null || b.destroyed : ReferenceEquals(a, b);
    public static bool operator !=(Object a, Object b) => !(a == b);

    public static T Instantiate<T>(T original) where T : Object => Instantiate(original, null);

    // Clones the original's whole GameObject, inactive until the public fields are copied; those that point
    // inside it point at the clones.
    public static T Instantiate<T>(T original, Transform parent) where T : Object
    {
        var map = new Dictionary<Object, Object>();
        var clone = Clone(original as GameObject ?? (original as Component).gameObject, map);
        foreach (var (from, to) in map)
        {
            if (from is GameObject g) ((GameObject)to).activeSelf = g.activeSelf;
            // Only the public fields of MonoBehaviours and Transforms are copied; Unity also
            // copies private fields marked SerializeField and the state of its own built-in
            // components.
            if (from is MonoBehaviour || from is Transform)
                foreach (var field in from.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
                    field.SetValue(to, Copy(field.GetValue(from), map));
        }
        clone.name += "(Clone)";
        clone.transform.SetParent(parent);
        return (T)map[original];
    }

    static GameObject Clone(GameObject original, Dictionary<Object, Object> map)
    {
        var clone = new GameObject(original.name, original.transform.GetType()) { activeSelf = false };
        map[original] = clone;
        map[original.transform] = clone.transform;
        foreach (var component in original.components.Skip(1)) map[component] = clone.Attach(component.GetType());
        foreach (Transform child in original.transform) Clone(child.gameObject, map).transform.SetParent(clone.transform);
        return clone;
    }

    static object Copy(object value, Dictionary<Object, Object> map)
    {
        if (value is Object o && map.TryGetValue(o, out var clone)) return clone;
        if (value is not IList list || !value.GetType().IsGenericType) return value;
        var copy = (IList)Activator.CreateInstance(value.GetType());
        foreach (var item in list) copy.Add(Copy(item, map));
        return copy;
    }

    // Takes effect at the end of the frame.
    public static void Destroy(Object obj) => StandIn.doomed.Add(obj);

    /// <summary>
    /// Empty here: Unity keeps the object through scene loads, and here no scene ever changes.
    /// </summary>
    public static void DontDestroyOnLoad(Object target) { }
}

public class GameObject : Object
{
    internal static readonly List<GameObject> all = new List<GameObject>();
    internal readonly List<Component> components = new List<Component>();

    public Transform transform { get; }
    public bool activeSelf { get; internal set; } = true;
    public bool activeInHierarchy => activeSelf && (transform.parent is null || transform.parent.gameObject.activeInHierarchy);

    public GameObject(string name, params Type[] components)
    {
        this.name = name;
        all.Add(this);
        transform = (Transform)Attach(components.FirstOrDefault(t => t.IsAssignableTo(typeof(Transform))) ?? typeof(Transform));
        foreach (var type in components.Where(t => !t.IsAssignableTo(typeof(Transform)))) Attach(type);
        StandIn.Wake(this);
    }

    internal Component Attach(Type type)
    {
        var component = (Component)Activator.CreateInstance(type);
        component.gameObject = this;
        components.Add(component);
        return component;
    }

    public T AddComponent<T>() where T : Component
    {
        var component = (T)Attach(typeof(T));
        StandIn.Wake(this);
        return component;
    }

    public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
    public T[] GetComponents<T>() => components.OfType<T>().ToArray();

    public void SetActive(bool value)
    {
        // No OnEnable or OnDisable is sent, unlike Unity; turning an object on only wakes it.
        activeSelf = value;
        StandIn.Wake(this);
    }

    /// <summary>
    /// Matches the name alone; Unity also takes a name with slashes as a path through the
    /// hierarchy.
    /// </summary>
    public static GameObject Find(string name) => all.FirstOrDefault(g => g.name == name && g.activeInHierarchy);
}

public class Component : Object
{
    public GameObject gameObject { get; internal set; }
    public Transform transform => gameObject.transform;
    public T GetComponent<T>() => gameObject.GetComponent<T>();
}

public class MonoBehaviour : Component
{
    internal bool awoken, started;

    public void InvokeRepeating(string methodName, float time, float repeatRate) =>
        StandIn.invokes.Add((this, methodName, StandIn.time + time, repeatRate));

    public void CancelInvoke() => StandIn.invokes.RemoveAll(i => i.target == this);
}

public class Transform : Component, IEnumerable
{
    internal readonly List<Transform> children = new List<Transform>();
    public Vector3 position;
    public Vector3 localScale = Vector3.one;
    public Transform parent { get; private set; }

    public void SetParent(Transform p)
    {
        parent?.children.Remove(this);
        parent = p;
        p?.children.Add(this);
        StandIn.Wake(gameObject);
    }

    // Turns the object for the renderer, which isn't rebuilt here.
    public void LookAt(Transform target) { }

    public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();
}

public class RectTransform : Transform { }

public record struct Vector3(float x, float y, float z)
{
    public static Vector3 one => new Vector3(1, 1, 1);
    public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);

    public static Vector3 Lerp(Vector3 a, Vector3 b, float t)
    {
        t = Math.Clamp(t, 0, 1);
        return new Vector3(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.z + (b.z - a.z) * t);
    }
}

/// <summary>
/// Prints as a record, for example Color { r = 1, g = 0, b = 0, a = 1 }, unlike Unity's RGBA(1.000,
/// 0.000, 0.000, 1.000).
/// </summary>
public record struct Color(float r, float g, float b, float a)
{
    public static Color red => new Color(1, 0, 0, 1);
    public static Color green => new Color(0, 1, 0, 1);
    public static Color white => new Color(1, 1, 1, 1);
}

public class Texture : Object
{
    public int width, height;
}

public enum TextureFormat { RGBA32 = 4 }

public class Texture2D : Texture
{
    byte[] data;

    /// <summary>
    /// The format, mipChain and linear arguments are ignored; only the size is kept.
    /// </summary>
    public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear) => (this.width, this.height) = (width, height);

    /// <summary>
    /// Keeps the array as given with no size check; Unity reports an error when the data is too
    /// small for the texture.
    /// </summary>
    public void LoadRawTextureData(byte[] data) => this.data = data;

    // Sends the texture to the graphics card, which isn't rebuilt here.
    public void Apply() { }
}

public static class Debug
{
    public static void Log(object message) => Console.WriteLine(message);
}

public static class Time
{
    public static float deltaTime { get; internal set; }
}

public class ExecuteInEditMode : Attribute { }
public class TooltipAttribute(string tooltip) : Attribute { }
public class HeaderAttribute(string header) : Attribute { }

// Stand-in only: the host program calls Frame once a frame with the time since the last one.
public static class StandIn
{
    internal static float time;
    internal static readonly List<(MonoBehaviour target, string method, float due, float rate)> invokes = new();
    internal static readonly List<Object> doomed = new List<Object>();

    public static void Frame(float deltaTime)
    {
        Time.deltaTime = deltaTime;
        time += deltaTime;
        var live = GameObject.all.Where(g => g.activeInHierarchy).SelectMany(g => g.GetComponents<MonoBehaviour>()).ToList();
        foreach (var m in live.Where(m => !m.started))
        {
            m.started = true;
            Send(m, "Start");
        }
        live.ForEach(m => Send(m, "Update"));
        live.ForEach(m => Send(m, "LateUpdate"));
        foreach (var invoke in invokes.Where(i => i.due <= time).ToList())
            if (invokes.Remove(invoke))
            {
                invokes.Add(invoke with { due = invoke.due + invoke.rate });
                Send(invoke.target, invoke.method);
            }
        doomed.Where(o => o is not null).ToList().ForEach(Kill);
        doomed.Clear();
    }

    // Awake, once, for the components of an object that is active in the hierarchy, and of its children.
    internal static void Wake(GameObject g)
    {
        if (!g.activeInHierarchy) return;
        foreach (var m in g.GetComponents<MonoBehaviour>().Where(m => !m.awoken))
        {
            m.awoken = true;
            Send(m, "Awake");
        }
        foreach (Transform child in g.transform) Wake(child.gameObject);
    }

    // Calls a message by name on the component's class or its bases. An exception is logged, as in Unity.
    static void Send(MonoBehaviour m, string message)
    {
        for (var type = m.GetType(); type != typeof(MonoBehaviour); type = type.BaseType)
            if (type.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, Type.EmptyTypes) is { } method)
            {
                try { method.Invoke(m, null); }
                catch (TargetInvocationException e) { Debug.Log(e.InnerException); }
                return;
            }
    }

    static void Kill(Object obj)
    {
        obj.destroyed = true;
        if (obj is Component component) component.gameObject.components.Remove(component);
        if (obj is not GameObject g) return;
        GameObject.all.Remove(g);
        g.transform.parent?.children.Remove(g.transform);
        g.components.OfType<MonoBehaviour>().Where(m => m.awoken).ToList().ForEach(m => Send(m, "OnDestroy"));
        g.components.ForEach(c => c.destroyed = true);
        invokes.RemoveAll(i => i.target.destroyed);
        foreach (Transform child in g.transform) Kill(child.gameObject);
    }
}
