/*
 * Tracks the components whose glow may be overridden, one Known per instance ID, with a list for
 * sweeps, a dictionary by ID and a queue of entries not yet visited. Seed and Spawned add entries
 * and count them separately, Despawned and Drop mark them removed, and time spent in Spawned and
 * Despawned builds up until TakeTicks returns and resets it.
 */
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;

namespace AlwaysBeSearchin;

internal sealed class Known
{
    public int Kind;
    public int Id;
    public Component Comp;
    public bool Excluded;
    public bool Touched;
    public bool Removed;
    public bool Restoring;
    public Renderer[] Rends;
    public float RendTime;
    /// <summary>
    /// Next renderer to write in Rends; Mode is the choice made when that pass began.
    /// </summary>
    public int Index;
    public int Mode;
}

// Objects are registered as they appear and dropped as they go, instead of being
// searched for on every sweep.
internal static class GlowRegistry
{
    internal static readonly List<Known> List = new();
    internal static readonly Queue<Known> Fresh = new();

    static readonly Dictionary<int, Known> ById = new();
    static long _ticks;
    internal static int Seeded;
    internal static int SpawnedCount;
    internal static int DespawnedCount;

    internal static long TakeTicks()
    {
        var t = _ticks;
        _ticks = 0;
        return t;
    }

    static bool Add(Component c, int kind)
    {
        if (c == null) return false;
        var id = c.GetInstanceID();
        if (ById.ContainsKey(id)) return false;
        var k = new Known { Kind = kind, Id = id, Comp = c };
        List.Add(k);
        ById[id] = k;
        Fresh.Enqueue(k);
        return true;
    }

    internal static void Seed(Component c, int kind)
    {
        if (Add(c, kind)) Seeded++;
    }

    internal static void Spawned(Component c, int kind)
    {
        var t0 = Stopwatch.GetTimestamp();
        if (Add(c, kind)) SpawnedCount++;
        _ticks += Stopwatch.GetTimestamp() - t0;
    }

    internal static void Despawned(Component c)
    {
        var t0 = Stopwatch.GetTimestamp();
        if (c != null && ById.TryGetValue(c.GetInstanceID(), out var k))
        {
            Drop(k);
            DespawnedCount++;
        }
        _ticks += Stopwatch.GetTimestamp() - t0;
    }

    internal static void Drop(Known k)
    {
        k.Removed = true;
        // The ID is released only while it still maps to this entry, so dropping an old entry
        // cannot unregister a newer one with the same ID.
        if (ById.TryGetValue(k.Id, out var cur) && ReferenceEquals(cur, k)) ById.Remove(k.Id);
    }
}
