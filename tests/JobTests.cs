using AlwaysBeSearchin;
using HarmonyLib;
using SSSGame;
using SSSGame.Vegetation;
using SSSGame.Weather;
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Tests;

// One test a job, through Plugin.Load and the stand-in's frame driver.
public sealed class JobTests : IDisposable
{
    static readonly int ValueId = Shader.PropertyToID("Global_ResFinderValue");
    static readonly int RadiusId = Shader.PropertyToID("Global_ResFinderRadius");
    static readonly int ColorId = Shader.PropertyToID("Global_ResFinderColor");
    static readonly Vector4 Red = new(1f, 0f, 0f, 1f);
    static readonly Vector4 Green = new(0f, 1f, 0f, 1f);

    readonly WeatherSystem _weather;
    readonly PlayerInteractionAgent _agent;

    public JobTests()
    {
        // FindObjectsOfType returns an array, so destroying objects while looping does not disturb
        // Live. Destroying a component a second time after its GameObject is harmless.
        foreach (var o in Object.FindObjectsOfType<Object>()) Object.Destroy(o);
        // The registry and pulse flag are static and outlive a test, so they are reset by hand.
        GlowRegistry.List.Clear();
        GlowRegistry.Fresh.Clear();
        AlwaysOnGlow.RoutineActive = false;
        // Without this reset, a value a previous test left behind, such as 0.7, would carry into
        // the next one.
        Shader.SetGlobalFloat(ValueId, 0f);
        _weather = Add<WeatherSystem>();
        Add<SettingsManager>().ResourceFinderColor.Value = new(0f, 1f, 0f, 1f);
        _agent = Add<PlayerInteractionAgent>();
        // Each Load binds new entries from the config file, so values a test set on the old
        // entries do not carry over.
        new Plugin().Load();
    }

    /// <summary>
    /// Unpatching stops the next test's PatchAll from adding a second copy of each patch.
    /// </summary>
    public void Dispose() => new Harmony(Plugin.GUID).UnpatchAll(Plugin.GUID);

    static T Add<T>(int renderers = 1) where T : Component
    {
        var go = new GameObject(typeof(T).Name);
        for (var i = 0; i < renderers; i++) go.AddComponent<Renderer>();
        return go.AddComponent<T>();
    }

    static void Run(float seconds = 1f)
    {
        for (var t = 0f; t < seconds; t += 0.1f) FrameDriver.Step(0.1f);
    }

    static float Global => Shader.GetGlobalFloat(ValueId);

    static Vector4 Colour => Shader.GetGlobalVector(ColorId);

    // Each renderer's own glow value, or null where it follows the global.
    static float?[] Values(Component c) => c.GetComponentsInChildren<Renderer>(true).Select(r =>
    {
        var block = new MaterialPropertyBlock();
        r.GetPropertyBlock(block);
        return block.HasFloat(ValueId) ? block.GetFloat(ValueId) : (float?)null;
    }).ToArray();

    [Fact]
    public void GlowIsAlwaysOn()
    {
        Run();
        // DayNightValue starts at 1, so the full-daylight default of 0.25 applies. GlowRadius
        // defaults to 40.
        Assert.Equal(0.25f, Global);
        Assert.Equal(40f, Shader.GetGlobalFloat(RadiusId));
    }

    [Fact]
    public void StrengthFollowsDayAndNight()
    {
        _weather.DayNightValue = 0f;
        Run();
        Assert.Equal(0.5f, Global);
        _weather.DayNightValue = 0.5f;
        Run();
        // At half daylight the value is 0.5 + (0.25 − 0.5) × 0.5 = 0.375.
        Assert.Equal(0.375f, Global);

        Plugin.DayStrength.Value = 0f;
        _weather.DayNightValue = 1f;
        Run();
        Assert.Equal(0f, Global);
        // Zero is written once, then left to whoever else writes.
        Shader.SetGlobalFloat(ValueId, 0.7f);
        Run();
        // The plugin does not overwrite a global that another writer has set.
        Assert.Equal(0.7f, Global);
    }

    [Fact]
    public void ColourIsOursOrTheGames()
    {
        Plugin.GlowColor.Value = "#FF0000";
        Run();
        Assert.Equal(Red, Colour);
        Plugin.GlowColor.Value = "";
        Run();
        // With GlowColor empty, the colour follows the game's setting, which is green here.
        Assert.Equal(Green, Colour);

        var log = new StringWriter();
        var console = Console.Out;
        Console.SetOut(log);
        try
        {
            Plugin.GlowColor.Value = "red";
            Run();
        }
        finally
        {
            Console.SetOut(console);
        }
        // Ten or so frames read the bad value, but the warning appears exactly once.
        Assert.Single(log.ToString().Split('\n'), l => l.Contains("GlowColor 'red' is not #RRGGBB"));
        // A bad colour falls back to the game's colour.
        Assert.Equal(Green, Colour);
    }

    [Fact]
    public void GamePulseTakesItsTurn()
    {
        Plugin.GlowColor.Value = "#FF0000";
        Run();
        _agent.StartResourceFinder();
        Run(2f);
        // Two seconds into the 5 s pulse, the game's 1 is above the 0.25 baseline. The global
        // stays 1 and the game's green replaces our red.
        Assert.Equal(1f, Global);
        Assert.Equal(Green, Colour);
        // The game's colour is set once when it takes over, not every frame.
        Shader.SetGlobalVector(ColorId, default);
        Run();
        Assert.Equal(default, Colour);

        // This brings the total to 6 s since the pulse began, past its deadline, so the plugin's
        // value and colour return.
        Run(3f);
        Assert.Equal(0.25f, Global);
        Assert.Equal(Red, Colour);
    }

    [Fact]
    public void CharactersCanBeExcluded()
    {
        // Two renderers check that every renderer of a character is set, not just the first.
        var villager = Add<Villager>(2);
        var gone = Add<Villager>();
        var player = Add<PlayerCharacter>();
        var wolf = Add<Creature>();
        var carcass = Add<Creature>();
        carcass.IsDead = true;
        var hut = Add<Structure>();
        // None of these objects called Spawned, yet the asserts below show they are covered. So
        // the glow picks up characters already in the world.
        Plugin.ExcludeVillagers.Value = true;
        Run();
        // An own value of 0 holds the renderer dark, whatever the global is.
        Assert.Equal(new float?[] { 0f, 0f }, Values(villager));
        Assert.Equal(new float?[] { 0f }, Values(player));
        Assert.Equal(new float?[] { 0f }, Values(wolf));
        // The carcass stays null because a dead creature is never excluded. The hut stays null
        // too, since ExcludeVillagers leaves structures alone.
        Assert.Equal(new float?[] { null }, Values(carcass));
        Assert.Equal(new float?[] { null }, Values(hut));

        var deer = Add<Creature>();
        deer.Spawned();
        gone.Despawned();
        // Despawned only marks the entry Removed; it stays in the list.
        Assert.True(GlowRegistry.List.Single(k => k.Comp == gone).Removed);
        Object.Destroy(gone.gameObject);
        Run();
        // The deer is a creature spawned after the first run, and it is excluded on the next
        // frames.
        Assert.Equal(new float?[] { 0f }, Values(deer));

        // Restored renderers follow the global again rather than keep a value of their own.
        Plugin.ExcludeVillagers.Value = false;
        Run();
        Assert.Equal(new float?[] { null, null }, Values(villager));
        Assert.Equal(new float?[] { null }, Values(deer));
        Assert.Equal(new float?[] { null }, Values(carcass));
    }

    [Fact]
    public void StructuresCanBeExcluded()
    {
        var villager = Add<Villager>();
        var hut = Add<Structure>();
        Run();
        var shed = Add<Structure>();
        shed.Spawned();
        Plugin.ExcludeStructures.Value = true;
        Run();
        Assert.Equal(new float?[] { 0f }, Values(hut));
        Assert.Equal(new float?[] { 0f }, Values(shed));
        // ExcludeStructures leaves villagers following the global.
        Assert.Equal(new float?[] { null }, Values(villager));

        Plugin.ExcludeStructures.Value = false;
        Run();
        Assert.Equal(new float?[] { null }, Values(hut));
        Assert.Equal(new float?[] { null }, Values(shed));
    }

    [Fact]
    public void VegetationTypesAreScaledAndRestored()
    {
        var addon = Add<VegetationVFXAddon>();
        foreach (var (name, set, strength) in new[] { ("PineTree", false, 1f), ("BerryBush", true, 0.6f), ("Rock", false, 1f) })
            addon._vfxRenderers.Add(new() { Profile = new() { name = name, overrideHighlightStrength = set, highlightStrength = strength } });
        // This reads the strength each renderer last applied, not the profile's stored value.
        float[] Applied() => addon._vfxRenderers.Select(r => r.HighlightStrength).ToArray();
        Plugin.PlantTypes.Value = "tree, bush";
        Plugin.PlantStrength.Value = 0.5f;
        Plugin.BoostTypes.Value = "berry";
        Plugin.BoostStrength.Value = 2f;
        Run();
        // PineTree matches "tree", giving 1 × 0.5. BerryBush matches boost "berry", giving 0.6 × 2
        // = 1.2. Rock matches neither, so it keeps 1.
        Assert.Equal(new[] { 0.5f, 1.2f, 1f }, Applied());

        Plugin.PlantTypes.Value = Plugin.BoostTypes.Value = "";
        Plugin.PlantStrength.Value = Plugin.BoostStrength.Value = 1f;
        Run();
        Assert.Equal(new[] { 1f, 0.6f, 1f }, Applied());
        // The profiles' own override flags end as they began, so the originals are intact.
        Assert.Equal(new[] { false, true, false }, addon._vfxRenderers.Select(r => r.Profile.overrideHighlightStrength));
    }

    [Fact]
    public void RendererBudgetResumesWhereItStopped()
    {
        // One villager carries 400 renderers, and after about ten frames every one must hold 0. So
        // none is skipped, however the work is split across frames.
        var crowd = Add<Villager>(400);
        Plugin.ExcludeVillagers.Value = true;
        Run();
        Assert.All(Values(crowd), v => Assert.Equal(0f, v));
    }
}
