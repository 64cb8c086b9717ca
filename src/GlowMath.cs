using System;
using System.Globalization;
using System.Linq;

namespace AlwaysBeSearchin;

// The rules AlwaysOnGlow rests on, apart from the game so they can be checked alone.
internal static class GlowMath
{
    // Night strength in the dark, day strength in full daylight, the blend in between.
    internal static float DayNightStrength(float day, float night, float daylight)
    {
        return Math.Clamp(night + (day - night) * daylight, 0f, 1f);
    }

    // The game's pulse wins while it is brighter than our glow.
    internal static bool GameHasTurn(bool routineActive, float current, float baseline)
    {
        return routineActive && current > baseline;
    }

    // Nothing is excluded while our glow is off.
    internal static bool ExcludeKindNow(float baseline, bool setting)
    {
        return setting && baseline > 0;
    }

    // Carcasses keep their glow so they can still be found.
    internal static bool ExcludeCreature(bool anyOn, bool isDead)
    {
        return anyOn && !isDead;
    }

    internal static int TakeBudget(int remaining, int budget)
    {
        return Math.Max(0, Math.Min(remaining, budget));
    }

    internal static bool TryParseHexColor(string text, out float r, out float g, out float b)
    {
        r = g = b = 0f;
        text = text?.Trim();
        if (text is not { Length: 7 } || text[0] != '#'
            || !int.TryParse(text.AsSpan(1), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out var rgb))
            return false;
        r = (rgb >> 16 & 0xFF) / 255f;
        g = (rgb >> 8 & 0xFF) / 255f;
        b = (rgb & 0xFF) / 255f;
        return true;
    }

    // Boosted types first, then the plant types (all of them when none are named).
    internal static float TypeMultiplier(
        string name, float original, string types, float strength, string boosted, float boost)
    {
        if (Matches(name, Entries(boosted))) return original * boost;
        var plants = Entries(types);
        return plants.Length == 0 || Matches(name, plants) ? original * strength : original;
    }

    static string[] Entries(string list)
    {
        return (list ?? "").Split(',', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries);
    }

    static bool Matches(string name, string[] entries)
    {
        return entries.Any(e => name.Contains(e, StringComparison.OrdinalIgnoreCase));
    }
}
