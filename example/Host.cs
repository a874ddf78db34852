// The game's part: loads the mod, builds the world a world file describes, runs frames and prints the piles.
using System.Globalization;
using Game;
using Helpers;
using Model.Ops;
using Model.Ops.Definition;
using Railroader.Modding;
using UnityEngine;

namespace LogCraneStorage.Example;

/// <summary>
/// Serves as both the mod's context and its logger, because Log returns this, so the mod's info and
/// warning lines go to the same writer as the pile listings.
/// </summary>
public class Host(TextWriter output) : IModContext, IModLogger
{
    public IModLogger Log => this;
    public void Info(string message) => output.WriteLine("info: " + message);
    public void Warning(string message) => output.WriteLine("warning: " + message);

    public static void Main(string[] args) => Run(File.OpenText(args[0]), Console.Out);

    /// <summary>
    /// Runs the world file's commands in file order. An industry must come before any stock line
    /// that names it, and a pile before any remove line that names it, or First throws.
    /// </summary>
    public static void Run(TextReader world, TextWriter output)
    {
        var mod = new ModEntryPoint();
        mod.OnModLoad(new Host(output));
        // Resets the shared statics so that a second Run in the same process starts from an empty
        // world.
        MapObjectManager.Shared = new MapObjectManager();
        OpsController.Shared = new OpsController();
        CarLoadLibrary.Loads.Clear();
        WorldTransformer.Origin = default;
        var groups = new List<GameObject>();
        bool loaded = false;
        for (string? line; (line = world.ReadLine()) != null;)
        {
            string[] w = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            float F(int i) => float.Parse(w[i], CultureInfo.InvariantCulture);
            // Reads two numbers as x and z and always sets y to 0, so "origin 3 4" gives (3, 0,
            // 4). The invariant culture means '.' is the decimal point on every machine.
            Vector3 At(int i) => new(F(i), 0, F(i + 1));
            if (w.Length == 0 || w[0].StartsWith('#')) continue;
            switch (w[0])
            {
                case "origin":
                    WorldTransformer.Origin = At(1);
                    break;
                case "industry":
                    // An industry line takes its name at index 1, position at 2 and 3, load name
                    // at 4, capacity at 5 and starting stock at 6. A load name that is already
                    // known reuses its Load, so industries with the same load share one dictionary
                    // key.
                    var load = CarLoadLibrary.GetLoad(w[4]) ?? (CarLoadLibrary.Loads[w[4]] = new Load());
                    OpsController.Shared.AllIndustries.Add(new Industry
                        { identifier = w[1], Position = At(2), Capacities = { [load] = F(5) }, Storage = { [load] = F(6) } });
                    break;
                case "stock":
                    // Overwrites the stock rather than adding to it. A load name that no industry
                    // line created gives null, and a Dictionary throws on a null key.
                    OpsController.Shared.AllIndustries.First(i => i.identifier == w[1]).Storage[CarLoadLibrary.GetLoad(w[2])] = F(3);
                    break;
                case "pile":
                    var group = new GameObject(w[1]);
                    group.transform.SetParent(MapObjectManager.Shared.Root.transform);
                    group.transform.position = At(2);
                    // Tokens from index 4 on become child objects of the group. Children whose
                    // names start with "cap-" begin inactive.
                    foreach (string name in w.Skip(4))
                    {
                        var child = new GameObject(name);
                        child.transform.SetParent(group.transform);
                        child.SetActive(!name.StartsWith("cap-"));
                    }
                    groups.Add(group);
                    break;
                case "remove":
                    // The destroyed group stays in the list but compares equal to null, so later
                    // runs skip it.
                    UnityEngine.Object.Destroy(groups.First(g => g.name == w[1]));
                    break;
                case "unload":
                    mod.OnModUnload();
                    break;
                case "run":
                    // The world loads only on the first run. Later runs continue the same world.
                    if (!loaded) mod.OnWorldLoad();
                    loaded = true;
                    // Steps in 0.5-second frames while the elapsed time is below the argument:
                    // "run 2" gives 4 frames and "run 1.2" gives 3.
                    for (float t = 0; t < F(1); t += 0.5f) Time.Step(0.5f);
                    foreach (var g in groups.Where(g => g != null))
                        output.WriteLine(g.name + ":" + string.Concat(g.GetComponentsInChildren<Transform>(true).Skip(1).Where(c => c.gameObject.activeSelf).Select(c => " " + c.name)));
                    break;
            }
        }
        // Unloads the world and the mod when the file ends, even if an unload line has already
        // called OnModUnload.
        mod.OnWorldUnload();
        mod.OnModUnload();
    }
}
