// Plays the host's part: builds a small stand-in world, loads the plugin as BepInEx does and
// steps frames through a few phases. Options come from BepInEx/config/AlwaysBeSearchin.cfg.
using AlwaysBeSearchin;
using SSSGame;
using SSSGame.Vegetation;
using SSSGame.Weather;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

var value = Shader.PropertyToID("Global_ResFinderValue");
var weather = Add<WeatherSystem>("Weather", 0);
weather.narmalizedDayTime = 0.5f;
// This is the game's Resource Finder colour. While GlowColor is empty, the plugin shows this
// colour.
Add<SettingsManager>("Settings", 0).ResourceFinderColor.Value = new(0.2f, 0.9f, 1f, 1f);
var agent = Add<PlayerInteractionAgent>("Player agent", 0);
var leaving = Add<Villager>("Villager B", 1);
var dead = Add<Creature>("Dead boar", 1);
// A dead creature keeps its glow even when ExcludeVillagers is on, so the boar should keep
// following the global value.
dead.IsDead = true;
var shown = new List<Component>
{
    Add<Villager>("Villager A", 2), leaving, Add<PlayerCharacter>("Player", 2),
    Add<Creature>("Wolf", 1), dead, Add<Structure>("Hut", 3),
};
var addon = Add<VegetationVFXAddon>("Vegetation", 0);
// Only BerryBush sets its own highlight (0.6). The other two apply 1, so PlantStrength and
// BoostStrength scale the 0.6 or the 1.
foreach (var (name, set, strength) in new[] { ("PineTree", false, 1f), ("BerryBush", true, 0.6f), ("Fern", false, 1f) })
    addon._vfxRenderers.Add(new() { Profile = new() { name = name, overrideHighlightStrength = set, highlightStrength = strength } });

// Load binds the options, patches Spawned and Despawned, and adds AlwaysOnGlow. From here on, each
// FrameDriver step runs the glow.
new Plugin().Load();
Phase("day", 2f);

var deer = Add<Creature>("Deer", 1);
// Spawned is patched now, so this call registers the deer with GlowRegistry as a creature.
deer.Spawned();
shown.Add(deer);
Phase("a deer spawned", 1f);

// Despawned comes before Destroy so that the registry's prefix sees the villager while it still
// compares non-null.
leaving.Despawned();
Object.Destroy(leaving.gameObject);
shown.Remove(leaving);
Phase("villager B despawned", 1f);

// DayNightValue 0 means night. With the default options, the global value moves from 0.25 to
// NightStrength 0.5.
weather.DayNightValue = 0f;
weather.narmalizedDayTime = 0.9f;
Phase("night", 1f);

// The stub sets value 1 and radius 150. The patch then marks the routine active for 5 s, and the
// plugin leaves the values to the game while 1 is above its own baseline.
agent.StartResourceFinder();
Phase("the game's Resource Finder pulse", 1f);
// Six seconds after the pulse started, its deadline has passed, so the plugin's own value, radius
// and colour should be back.
Phase("after the pulse", 5f);

static T Add<T>(string name, int renderers) where T : Component
{
    var go = new GameObject(name);
    for (var i = 0; i < renderers; i++) go.AddComponent<Renderer>();
    return go.AddComponent<T>();
}

void Phase(string title, float seconds)
{
    // Each Step moves time on by 0.1 s and runs Update and LateUpdate.
    for (var t = 0f; t < seconds; t += 0.1f) FrameDriver.Step(0.1f);
    var c = Shader.GetGlobalVector(Shader.PropertyToID("Global_ResFinderColor"));
    Console.WriteLine($"--- {title} (t = {Time.time:0.0} s)");
    Console.WriteLine($"global value {Shader.GetGlobalFloat(value):0.###}, " +
        $"radius {Shader.GetGlobalFloat(Shader.PropertyToID("Global_ResFinderRadius")):0.#}, " +
        $"colour ({c.x:0.##}, {c.y:0.##}, {c.z:0.##})");
    foreach (var s in shown)
        Console.WriteLine($"  {s.name}: " + string.Join(", ", s.GetComponentsInChildren<Renderer>(true).Select(r =>
        {
            var block = new MaterialPropertyBlock();
            r.GetPropertyBlock(block);
            // "follows global" means the plugin has left no value of its own on that renderer.
            return block.HasFloat(value) ? $"{block.GetFloat(value):0.###}" : "follows global";
        })));
    foreach (var r in addon._vfxRenderers)
        Console.WriteLine($"  {r.Profile.name}: highlight {r.Profile.highlightStrength:0.###}");
}
