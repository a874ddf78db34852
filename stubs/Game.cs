// Stand-ins for the game's types that the mod reads; the host fills them.
using System.Collections.Generic;
using Model.Ops.Definition;
using UnityEngine;

namespace Game
{
    public class MapObjectManager
    {
        public static MapObjectManager Shared { get; set; }
        public GameObject Root { get; } = new("MapObjects");
    }
}

namespace Helpers
{
    public static class WorldTransformer
    {
        // Game space is world space moved by the floating origin.
        public static Vector3 Origin;
        public static Vector3 WorldToGame(Vector3 p) => new(p.x + Origin.x, p.y + Origin.y, p.z + Origin.z);
    }
}

namespace Model.Ops
{
    public class OpsController
    {
        public static OpsController Shared { get; set; }
        public List<Industry> AllIndustries { get; } = new();
    }

    public class Industry
    {
        public string identifier;
        public Vector3 Position;
        public readonly Dictionary<Load, float> Capacities = new();
        public readonly IndustryStorage Storage = new();

        public bool TryGetStorageCapacity(Load load, ref float capacity) => Capacities.TryGetValue(load, out capacity);
    }

    public class IndustryStorage : Dictionary<Load, float>
    {
        public float QuantityInStorage(Load load) => TryGetValue(load, out float q) ? q : 0f;
    }
}

namespace Model.Ops.Definition
{
    public class Load { }

    public static class CarLoadLibrary
    {
        public static readonly Dictionary<string, Load> Loads = new();
        public static Load GetLoad(string id) => Loads.TryGetValue(id, out var load) ? load : null;
    }
}
