/*
 * Keeps the mod context's logger in a static property for other classes and, on each world load,
 * creates a GameObject carrying a PileRunner, which is destroyed again on world or mod unload.
 */
using Railroader.Modding;
using UnityEngine;

namespace LogCraneStorage;

public class ModEntryPoint : IModEntryPoint, IWorldLifecycle
{
    public const string Version = "0.2.0";

    public static IModLogger? Log { get; private set; }

    private GameObject? _runner;

    public void OnModLoad(IModContext context)
    {
        Log = context.Log;
        Log.Info($"LogCraneStorage {Version} loaded");
    }

    public void OnModUnload()
    {
        // Destroying the runner first means it cannot log after Log is cleared.
        OnWorldUnload();
        Log = null;
    }

    // The runner lives with the world: it scans MapObjectManager's root.
    public void OnWorldLoad()
    {
        _runner = new GameObject("LogCraneStorage");
        _runner.AddComponent<PileRunner>();
    }

    public void OnWorldUnload()
    {
        if (_runner != null)
            Object.Destroy(_runner);
        _runner = null;
    }
}
