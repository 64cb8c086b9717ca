/*
 * This is the BepInEx entry point. Load binds every option to BepInEx/config/AlwaysBeSearchin.cfg
 * under its section and key, then patches the game and starts AlwaysOnGlow. The options sit in
 * static ConfigEntry fields that the rest of the plugin reads. A new Load replaces every entry
 * with one freshly read from the file, falling back to the defaults given here.
 */
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using BepInEx.Unity.IL2CPP;
using HarmonyLib;

namespace AlwaysBeSearchin;

[BepInPlugin(GUID, "AlwaysBeSearchin", "1.0.0")]
public class Plugin : BasePlugin
{
    /// <summary>
    /// This ID serves as the Harmony id and the config file name, and tests pass it to UnpatchAll.
    /// </summary>
    internal const string GUID = "AlwaysBeSearchin";

    /// <summary>
    /// Holding the logger in a static field lets code without a plugin instance log.
    /// </summary>
    internal static ManualLogSource Logger;
    internal static ConfigEntry<float> DayStrength;
    internal static ConfigEntry<float> NightStrength;
    internal static ConfigEntry<float> GlowRadius;
    internal static ConfigEntry<string> GlowColor;
    internal static ConfigEntry<bool> ExcludeVillagers;
    internal static ConfigEntry<bool> ExcludeStructures;
    internal static ConfigEntry<float> PlantStrength;
    internal static ConfigEntry<string> PlantTypes;
    internal static ConfigEntry<float> BoostStrength;
    internal static ConfigEntry<string> BoostTypes;

    public override void Load()
    {
        Logger = Log;
        DayStrength = Config.Bind("Glow", "DayStrength", 0.25f, "Glow strength in full daylight, 0 to 1.");
        NightStrength = Config.Bind("Glow", "NightStrength", 0.5f, "Glow strength at night, 0 to 1.");
        GlowRadius = Config.Bind("Glow", "GlowRadius", 40f, "Glow radius around the player.");
        // When this is empty, the game's colour is used. When it is not in #RRGGBB form, a warning
        // goes to the log and the game's colour is used as well.
        GlowColor = Config.Bind("Glow", "GlowColor", "", "Glow colour as #RRGGBB; empty: the game's Resource Finder colour.");
        ExcludeVillagers = Config.Bind("Exclude", "ExcludeVillagers", false,
            "Keep villagers, players and living creatures out of the glow.");
        ExcludeStructures = Config.Bind("Exclude", "ExcludeStructures", false, "Keep structures out of the glow.");
        PlantStrength = Config.Bind("Plants", "PlantStrength", 1f, "Multiplier on the highlight of the plant types.");
        // Each comma-separated entry is trimmed and matched as a case-insensitive part of a
        // profile name. A list with no entries covers every plant.
        PlantTypes = Config.Bind("Plants", "PlantTypes", "",
            "Comma-separated parts of vegetation profile names; empty: all.");
        BoostStrength = Config.Bind("Plants", "BoostStrength", 1f, "Multiplier on the highlight of the boosted types.");
        // Boost entries are checked first, so a name that matches both lists takes BoostStrength.
        BoostTypes = Config.Bind("Plants", "BoostTypes", "",
            "Comma-separated parts of vegetation profile names to boost instead.");

        // The options are bound before patching and before the component starts, so no patch or
        // frame ever reads an unbound entry.
        new Harmony(GUID).PatchAll();
        AddComponent<AlwaysOnGlow>();
    }
}
