// Stand-in for the Unity engine: GameObjects in a tree, their destruction, and the frame loop.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine;

public class Object
{
    private bool _destroyed;
    internal virtual bool Destroyed => _destroyed;
    public virtual string name { get; set; }

    // A GameObject takes its children along.
    public static void Destroy(Object obj)
    {
        // Marks the object as destroyed at once. Unity instead defers destruction until the end of
        // the frame.
        obj._destroyed = true;
        if (obj is not GameObject go) return;
        go.transform.SetParent(null);
        foreach (var t in go.GetComponentsInChildren<Transform>(true)) t.gameObject._destroyed = true;
    }

    // As in the engine, a destroyed object equals null.
    public static bool operator ==(Object a, Object b) => ReferenceEquals(Alive(a), Alive(b));
    public static bool operator !=(Object a, Object b) => !(a == b);
    private static Object Alive(Object o) => o is null || o.Destroyed ? null : o;
}

public class Component : Object
{
    public GameObject gameObject { get; internal set; }
    public override string name => gameObject.name;
    internal override bool Destroyed => gameObject.Destroyed;
}

public class MonoBehaviour : Component
{
    internal static readonly List<MonoBehaviour> Running = new();
}

public class Transform : Component
{
    private readonly List<Transform> _children = new();
    private Transform _parent;
    /// <summary>
    /// Position is a plain stored value here. Moving a parent never moves its children, unlike
    /// Unity, where child positions follow the parent.
    /// </summary>
    public Vector3 position { get; set; }

    public void SetParent(Transform parent)
    {
        _parent?._children.Remove(this);
        (_parent = parent)?._children.Add(this);
    }

    /// <summary>
    /// Matches only a direct child's exact name. Unity's Find also accepts '/'-separated paths.
    /// </summary>
    public Transform Find(string n) => _children.FirstOrDefault(c => c.name == n);

    internal IEnumerable<Transform> Subtree() => _children.SelectMany(c => c.Subtree()).Prepend(this);
}

public class GameObject : Object
{
    private readonly List<Component> _components = new();
    public Transform transform { get; }
    public bool activeSelf { get; private set; } = true;

    public GameObject(string name)
    {
        this.name = name;
        transform = AddComponent<Transform>();
    }

    public T AddComponent<T>() where T : Component, new()
    {
        var c = new T { gameObject = this };
        _components.Add(c);
        if (c is MonoBehaviour m) MonoBehaviour.Running.Add(m);
        return c;
    }

    /// <summary>
    /// Only sets this object's flag. Unlike Unity, children are not deactivated, and Step still
    /// runs Update on inactive objects.
    /// </summary>
    public void SetActive(bool value) => activeSelf = value;

    // Every caller takes inactive objects too.
    public T[] GetComponentsInChildren<T>(bool includeInactive) =>
        transform.Subtree().SelectMany(t => t.gameObject._components.OfType<T>()).ToArray();
}

public static class Time
{
    public static float unscaledTime { get; private set; }

    // One frame: time moves on, then each live MonoBehaviour's Update runs.
    public static void Step(float seconds)
    {
        unscaledTime += seconds;
        MonoBehaviour.Running.RemoveAll(m => m == null);
        foreach (var m in MonoBehaviour.Running.ToArray())
            m.GetType().GetMethod("Update", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(m, null);
    }
}

public static class Mathf
{
    public static float Clamp01(float v) => System.Math.Clamp(v, 0f, 1f);
    public static float Abs(float v) => System.Math.Abs(v);
    public static int RoundToInt(float v) => (int)System.Math.Round(v);
}

public struct Vector3
{
    public float x, y, z;

    public Vector3(float x, float y, float z) => (this.x, this.y, this.z) = (x, y, z);

    public override string ToString() => $"({x:F2}, {y:F2}, {z:F2})";
}
