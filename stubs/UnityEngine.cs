// Stand-in for the Unity engine: the members the plugin and its example call, in plain
// .NET, with no renderer behind them.
using Il2CppInterop.Runtime.InteropTypes;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine;

public class Object : Il2CppObjectBase
{
    static int _lastId;
    static readonly List<Object> Live = new();
    readonly int _id = ++_lastId;
    bool _destroyed;

    public string name = "";

    public Object() => Live.Add(this);

    public int GetInstanceID() => _id;

    public static T FindObjectOfType<T>() where T : Object => Live.OfType<T>().FirstOrDefault();

    /// <summary>
    /// This returns objects in creation order, whereas Unity promises no order.
    /// </summary>
    public static T[] FindObjectsOfType<T>() where T : Object => Live.OfType<T>().ToArray();

    /// <summary>
    /// Destruction takes effect at once, for the GameObject's components too. Unity destroys the
    /// object only after the current Update loop.
    /// </summary>
    public static void Destroy(Object obj)
    {
        if (obj is GameObject go) go.Components.ForEach(Destroy);
        obj._destroyed = true;
        Live.Remove(obj);
    }

    // As in Unity, a destroyed object compares equal to null.
    static bool Alive(Object o) => o is not null && !o._destroyed;
    public static bool operator ==(Object a, Object b) => Alive(a) ? ReferenceEquals(a, b) : !Alive(b);
    public static bool operator !=(Object a, Object b) => !(a == b);
    public override bool Equals(object other) => ReferenceEquals(this, other);
    public override int GetHashCode() => _id;
}

public sealed class GameObject : Object
{
    internal readonly List<Component> Components = new();

    public GameObject(string name) => this.name = name;

    public T AddComponent<T>() where T : Component
    {
        // Plugin components take the IL2CPP pointer constructor; the rest a plain one.
        var withPtr = typeof(T).GetConstructor(new[] { typeof(nint) });
        var c = (T)(withPtr?.Invoke(new object[] { (nint)0 }) ?? Activator.CreateInstance(typeof(T)));
        c.gameObject = this;
        c.name = name;
        Components.Add(c);
        return c;
    }
}

public class Component : Object
{
    public GameObject gameObject { get; internal set; }

    // No hierarchy here: an object's children are the components of its own GameObject.
    public T[] GetComponentsInChildren<T>(bool includeInactive) => gameObject.Components.OfType<T>().ToArray();
}

public class MonoBehaviour : Component
{
    public MonoBehaviour()
    {
    }

    public MonoBehaviour(nint ptr)
    {
    }
}

public class ScriptableObject : Object
{
}

public class Renderer : Component
{
    Dictionary<int, float> _floats = new();

    public void GetPropertyBlock(MaterialPropertyBlock block) => block.Floats = new(_floats);

    public void SetPropertyBlock(MaterialPropertyBlock block) => _floats = block == null ? new() : new(block.Floats);
}

public sealed class MaterialPropertyBlock
{
    internal Dictionary<int, float> Floats = new();

    public void SetFloat(int nameID, float value) => Floats[nameID] = value;

    public float GetFloat(int nameID) => Floats.GetValueOrDefault(nameID);

    public bool HasFloat(int nameID) => Floats.ContainsKey(nameID);
}

public static class Shader
{
    static readonly Dictionary<string, int> Ids = new();
    static readonly Dictionary<int, float> Floats = new();
    static readonly Dictionary<int, Vector4> Vectors = new();

    public static int PropertyToID(string name) => Ids.TryGetValue(name, out var id) ? id : Ids[name] = Ids.Count + 1;

    public static float GetGlobalFloat(int nameID) => Floats.GetValueOrDefault(nameID);

    public static void SetGlobalFloat(int nameID, float value) => Floats[nameID] = value;

    public static Vector4 GetGlobalVector(int nameID) => Vectors.GetValueOrDefault(nameID);

    public static void SetGlobalVector(int nameID, Vector4 value) => Vectors[nameID] = value;
}

public static class Time
{
    public static float time { get; internal set; }
}

public struct Vector4
{
    public float x, y, z, w;

    public Vector4(float x, float y, float z, float w) => (this.x, this.y, this.z, this.w) = (x, y, z, w);

    public static Vector4 one => new(1f, 1f, 1f, 1f);
}

public struct Color
{
    public float r, g, b, a;

    public Color(float r, float g, float b, float a) => (this.r, this.g, this.b, this.a) = (r, g, b, a);
}

// Not a Unity API: the stand-in's own frame driver, doing what the engine's player loop does.
public static class FrameDriver
{
    // Advances Time.time, then calls Update on every live MonoBehaviour and LateUpdate on each.
    public static void Step(float seconds)
    {
        Time.time += seconds;
        var behaviours = Object.FindObjectsOfType<MonoBehaviour>();
        Send(behaviours, "Update");
        Send(behaviours, "LateUpdate");
    }

    static void Send(MonoBehaviour[] behaviours, string message)
    {
        foreach (var b in behaviours)
            if (b != null)
                b.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
                    null, Type.EmptyTypes, null)?.Invoke(b, null);
    }
}
