/*
 * Drives stock piles built from stacked slice objects: Update scans for marked groups every
 * fifteen seconds and refreshes them every two, both on unscaled time. On the first frame both
 * timers are due, and the scan runs first so new piles are drawn at once. Scan and Refresh share
 * the _piles list, and each Pile remembers the slice count last shown so small stock changes do
 * not make it flicker.
 */
using System;
using System.Collections.Generic;
using Game;
using Helpers;
using Model.Ops;
using Model.Ops.Definition;
using UnityEngine;

namespace LogCraneStorage;

/// <summary>
/// Makes every group with a  "storage|{industryId}|{loadId}"  name show the stock of the
/// nearest industry storing that load. Where no industry nearby stores the load, the pile
/// is left full.
/// </summary>
public class PileRunner : MonoBehaviour
{
    private const string Marker = "storage|";

    /// <summary>
    /// Hysteresis widens the half-slice rounding band, so a pile only changes once its target is
    /// 0.65 slices or more from what is shown.
    /// </summary>
    private const float UpdateEvery = 2f, ScanEvery = 15f, Hysteresis = 0.15f;
    private float _nextUpdate, _nextScan;

    /// <summary>
    /// An industry storing the load counts only within this many metres of the
    /// pile, measured in the horizontal plane.
    /// </summary>
    private const float MaxDistance = 500f;

    private void Update()
    {
        float now = Time.unscaledTime;
        if (now >= _nextScan) { _nextScan = now + ScanEvery; Scan(); }
        if (now >= _nextUpdate) { _nextUpdate = now + UpdateEvery; Refresh(); }
    }

    private sealed class Pile
    {
        public Transform Group = null!;
        public string IndustryId = null!, LoadId = null!;
        public Transform[] Slices = null!, Caps = null!;
        /// <summary>
        /// -1 means nothing has been applied yet, so the next refresh draws regardless of
        /// hysteresis.
        /// </summary>
        public int Shown = -1;
        public bool Warned;
    }

    private readonly List<Pile> _piles = new();

    /// <summary>Find marked groups under the map object root.</summary>
    private void Scan()
    {
        // Destroyed groups compare equal to null under Unity, so their piles are dropped before
        // rescanning.
        _piles.RemoveAll(p => p.Group == null);

        GameObject? root = MapObjectManager.Shared?.Root;
        if (root == null) return;
        foreach (Transform tr in root.GetComponentsInChildren<Transform>(true))
        {
            if (!tr.name.StartsWith(Marker, StringComparison.Ordinal)) continue;
            if (_piles.Exists(p => p.Group == tr)) continue;
            string[] bits = tr.name.Split('|');                   // storage|{industryId}|{loadId}
            if (bits.Length != 3) continue;
            var slices = new List<Transform>();
            // Slices must be numbered from seg-0 without gaps; the first missing index ends the
            // list.
            for (int i = 0; ; i++)
            {
                var seg = tr.Find("seg-" + i);
                if (seg == null) break;
                slices.Add(seg);
            }
            if (slices.Count < 2) continue;
            // Indexes 0 and Count are never assigned, so no cap shows when the pile is empty or
            // full.
            var caps = new Transform[slices.Count + 1];          // caps[i] between slices i-1 and i
            for (int i = 1; i < slices.Count; i++) caps[i] = tr.Find("cap-" + i);
            _piles.Add(new Pile { Group = tr, IndustryId = bits[1], LoadId = bits[2],
                                  Slices = slices.ToArray(), Caps = caps });
            ModEntryPoint.Log?.Info($"LogCraneStorage: {bits[1]} {bits[2]} pile with {slices.Count} slices at {tr.position}");
        }
    }

    /// <summary>The industry storing the load that sits nearest to the world position, within MaxDistance.</summary>
    private static Industry? NearestStoring(OpsController ops, Load load, Vector3 worldPos, out float capacity)
    {
        capacity = 0f;
        Industry? best = null;
        // Starting at the squared limit admits only industries strictly closer than 500 m, and on
        // a tie the earlier one is kept.
        float bestD = MaxDistance * MaxDistance;   // squared metres
        Vector3 gamePos = WorldTransformer.WorldToGame(worldPos);
        foreach (Industry ind in ops.AllIndustries)
        {
            if (ind is null) continue;
            float cap = 0f;
            if (!ind.TryGetStorageCapacity(load, ref cap) || cap <= 0f) continue;
            float dx = ind.Position.x - gamePos.x, dz = ind.Position.z - gamePos.z;
            float d = dx * dx + dz * dz;
            if (d >= bestD) continue;
            bestD = d;
            best = ind;
            capacity = cap;
        }
        return best;
    }

    private void Refresh()
    {
        OpsController ops = OpsController.Shared;
        if (ops == null || ops.AllIndustries == null) return;
        foreach (Pile p in _piles)
        {
            if (p.Group == null) continue;
            Load? load = CarLoadLibrary.GetLoad(p.LoadId);
            Industry? ind = load is null ? null : NearestStoring(ops, load, p.Group.position, out float capacity);
            capacity = 0f;
            if (ind is null || !ind.TryGetStorageCapacity(load!, ref capacity) || capacity <= 0f)
            {
                // The warning is logged once per pile, and its slices are left as they are.
                if (!p.Warned) ModEntryPoint.Log?.Warning($"LogCraneStorage: no industry storing {p.LoadId} within {MaxDistance:0} m of the pile at {p.Group.position}; pile left full");
                p.Warned = true;
                continue;
            }
            // The pile follows whichever industry is nearest, replacing the id from its name;
            // resetting Shown forces a redraw.
            if (p.IndustryId != ind.identifier)
            {
                ModEntryPoint.Log?.Info($"LogCraneStorage: pile at {p.Group.position} follows '{ind.identifier}' ({p.LoadId})");
                p.IndustryId = ind.identifier;
                p.Shown = -1;
            }
            float fill = Mathf.Clamp01(ind.Storage.QuantityInStorage(load!) / capacity);
            // For example, 300 stored of 400 capacity on 8 slices gives a fill of 0.75 and a
            // target of 6.
            float target = fill * p.Slices.Length;
            if (p.Shown >= 0 && Mathf.Abs(target - p.Shown) < 0.5f + Hysteresis) continue;   // within the hysteresis band, keep what is shown

            // With 8 slices and 4 shown, a target of 4.6 is kept, while 4.7 differs by 0.7 and
            // rounds to 5.
            int n = Mathf.RoundToInt(target);
            for (int i = 0; i < p.Slices.Length; i++) p.Slices[i].gameObject.SetActive(i < n);
            for (int i = 0; i < p.Caps.Length; i++)
                if (p.Caps[i] != null) p.Caps[i].gameObject.SetActive(i == n);
            if (n != p.Shown)
                ModEntryPoint.Log?.Info($"LogCraneStorage: {p.IndustryId} {p.LoadId} at {fill:P0} of {capacity:N0} -> {n}/{p.Slices.Length} slices");
            p.Shown = n;
        }
    }
}
