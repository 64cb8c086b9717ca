/*
 * These are Harmony patches that feed game events into the glow. Each Spawned postfix registers
 * the new instance with GlowRegistry under its kind, and each Despawned prefix reports the
 * instance as leaving. A postfix on StartResourceFinder marks the game's own pulse as running
 * until a deadline. Plugin.Load applies the patches through PatchAll, so only calls made after
 * Load reach them.
 */
using HarmonyLib;
using SSSGame;
using UnityEngine;

namespace AlwaysBeSearchin;

// Hands the game's spawns, despawns and Resource Finder pulses on to the glow.
[HarmonyPatch]
internal static class Patches
{
    // How long the game's own Resource Finder pulse runs, in seconds.
    const float PulseSeconds = 5f;

    /// <summary>
    /// As a postfix, this registers the instance only after the game's own Spawned has finished.
    /// </summary>
    [HarmonyPostfix, HarmonyPatch(typeof(Villager), nameof(Villager.Spawned))]
    static void VillagerSpawned(Villager __instance) => GlowRegistry.Spawned(__instance, AlwaysOnGlow.K_Villager);

    [HarmonyPostfix, HarmonyPatch(typeof(PlayerCharacter), nameof(PlayerCharacter.Spawned))]
    static void PlayerSpawned(PlayerCharacter __instance) => GlowRegistry.Spawned(__instance, AlwaysOnGlow.K_Player);

    [HarmonyPostfix, HarmonyPatch(typeof(Creature), nameof(Creature.Spawned))]
    static void CreatureSpawned(Creature __instance) => GlowRegistry.Spawned(__instance, AlwaysOnGlow.K_Creature);

    [HarmonyPostfix, HarmonyPatch(typeof(Structure), nameof(Structure.Spawned))]
    static void StructureSpawned(Structure __instance) => GlowRegistry.Spawned(__instance, AlwaysOnGlow.K_Structure);

    /// <summary>
    /// As a prefix, this runs before the game's own Despawned, so the registry hears of the object
    /// before the game's teardown.
    /// </summary>
    [HarmonyPrefix, HarmonyPatch(typeof(Villager), nameof(Villager.Despawned))]
    static void VillagerDespawned(Villager __instance) => GlowRegistry.Despawned(__instance);

    [HarmonyPrefix, HarmonyPatch(typeof(PlayerCharacter), nameof(PlayerCharacter.Despawned))]
    static void PlayerDespawned(PlayerCharacter __instance) => GlowRegistry.Despawned(__instance);

    [HarmonyPrefix, HarmonyPatch(typeof(Creature), nameof(Creature.Despawned))]
    static void CreatureDespawned(Creature __instance) => GlowRegistry.Despawned(__instance);

    [HarmonyPrefix, HarmonyPatch(typeof(Structure), nameof(Structure.Despawned))]
    static void StructureDespawned(Structure __instance) => GlowRegistry.Despawned(__instance);

    [HarmonyPostfix, HarmonyPatch(typeof(PlayerInteractionAgent), nameof(PlayerInteractionAgent.StartResourceFinder))]
    static void ResourceFinderStarted()
    {
        AlwaysOnGlow.RoutineActive = true;
        // For example, a pulse started at Time.time 7 s runs until 12 s.
        AlwaysOnGlow.RoutineDeadline = Time.time + PulseSeconds;
    }
}
