/*
 * These are unit tests of GlowMath's rules, needing no world or frames. They cover the day and
 * night blend and its clamp, when the game's pulse takes over, when kinds and creatures are
 * excluded, the budget, hex colour parsing and the plant multiplier.
 */
using AlwaysBeSearchin;
using Xunit;

// The host is static state: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests;

public class GlowMathTests
{
    [Fact]
    public void DayNightStrengthBlendsAndClamps()
    {
        Assert.Equal(0.25f, GlowMath.DayNightStrength(0.25f, 0.5f, 1f));
        Assert.Equal(0.5f, GlowMath.DayNightStrength(0.25f, 0.5f, 0f));
        // The blend gives 0.5 + (0.25 − 0.5) × 0.5 = 0.375.
        Assert.Equal(0.375f, GlowMath.DayNightStrength(0.25f, 0.5f, 0.5f));
        // The blend gives 0.5 + (2 − 0.5) × 1 = 2, which is clamped to 1.
        Assert.Equal(1f, GlowMath.DayNightStrength(2f, 0.5f, 1f));
        // In full dark the night strength of −1 is used directly, and it clamps up to 0.
        Assert.Equal(0f, GlowMath.DayNightStrength(0.25f, -1f, 0f));
    }

    [Fact]
    public void GameAndExclusionRules()
    {
        Assert.True(GlowMath.GameHasTurn(true, 1f, 0.25f));
        // A pulse only as bright as the baseline is not brighter, so the plugin keeps its turn.
        Assert.False(GlowMath.GameHasTurn(true, 0.25f, 0.25f));
        Assert.False(GlowMath.GameHasTurn(false, 1f, 0.25f));

        Assert.True(GlowMath.ExcludeKindNow(0.25f, true));
        Assert.False(GlowMath.ExcludeKindNow(0f, true));
        Assert.False(GlowMath.ExcludeKindNow(0.25f, false));

        Assert.True(GlowMath.ExcludeCreature(true, false));
        Assert.False(GlowMath.ExcludeCreature(true, true));
        Assert.False(GlowMath.ExcludeCreature(false, false));
    }

    [Fact]
    public void TakeBudgetStopsAtTheBudgetAndNeverGoesBelowZero()
    {
        Assert.Equal(150, GlowMath.TakeBudget(400, 150));
        Assert.Equal(7, GlowMath.TakeBudget(7, 150));
        Assert.Equal(0, GlowMath.TakeBudget(7, 0));
        // A negative remaining count yields 0, never a negative take.
        Assert.Equal(0, GlowMath.TakeBudget(-3, 150));
    }

    [Fact]
    public void HexColorsParseAndBadOnesDoNot()
    {
        Assert.True(GlowMath.TryParseHexColor(" #FF8000 ", out var r, out var g, out var b));
        // Hex 80 is 128, so green comes out as 128/255.
        Assert.Equal((1f, 128 / 255f, 0f), (r, g, b));
        // Only surrounding spaces are trimmed, and AllowHexSpecifier allows no sign or inner
        // space. That is why "# F8000" and "#-F8000" fail.
        foreach (var bad in new[] { "", null, "FF8000", "#FF800", "#FF80001", "#GG8000", "# F8000", "#-F8000" })
            Assert.False(GlowMath.TryParseHexColor(bad, out _, out _, out _));
    }

    [Fact]
    public void TypeMultiplierBoostsBeforeTypesAndEmptyTypesMeanAll()
    {
        // Boost wins over a type match; entries are trimmed, empty ones ignored, case ignored.
        Assert.Equal(2f, GlowMath.TypeMultiplier("BerryBush", 1f, "bush", 0.5f, " , berry", 2f));
        Assert.Equal(0.5f, GlowMath.TypeMultiplier("PineTree", 1f, " ,TREE , bush", 0.5f, "berry", 2f));
        // Rock matches neither list, so its original value comes back unscaled.
        Assert.Equal(1f, GlowMath.TypeMultiplier("Rock", 1f, "tree,bush", 0.5f, "berry", 2f));
        // A list holding only blanks has no entries, so it counts as all plants: 0.6 × 0.5 = 0.3.
        Assert.Equal(0.3f, GlowMath.TypeMultiplier("Rock", 0.6f, " , ", 0.5f, "", 2f));
    }
}
