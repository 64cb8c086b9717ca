/*
 * Keeps the game's resource-finder shader globals (value, radius, color) set to a configured glow
 * scaled by day and night, and steps aside whenever GlowMath says the game's own pulse has the
 * turn. Update rescales vegetation highlight strength per profile, starting from cached original
 * values. LateUpdate writes the globals and then drives per-object exclusion from GlowRegistry.
 * TickSeed registers existing objects one kind per frame, TickCharacters queues objects as a
 * kind's exclusion turns on or off, and RunBudget writes renderer property blocks within a
 * per-frame budget, resuming across frames through _cur and Known.Index.
 */
using Il2CppInterop.Runtime.Attributes;
using SSSGame;
using SSSGame.Vegetation;
using SSSGame.Weather;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;
using Object = UnityEngine.Object;

namespace AlwaysBeSearchin;

public class AlwaysOnGlow : MonoBehaviour
{
    // True while the game's own highlight pulse is running.
    internal static bool RoutineActive;
    /// <summary>
    /// Update clears RoutineActive once Time.time passes this, so the flag cannot stay set beyond
    /// it.
    /// </summary>
    internal static float RoutineDeadline;


    /// <summary>
    /// Resolved once; the same IDs serve the global writes and the per-renderer property blocks.
    /// </summary>
    static readonly int ValueId = Shader.PropertyToID("Global_ResFinderValue");
    static readonly int RadiusId = Shader.PropertyToID("Global_ResFinderRadius");
    static readonly int ColorId = Shader.PropertyToID("Global_ResFinderColor");

    /// <summary>
    /// LateUpdate returns early until this is found, so neither globals nor exclusion are written
    /// before then.
    /// </summary>
    PlayerInteractionAgent _agent;
    // Failed lookups run every couple of seconds, so throttle them; otherwise we
    // retry FindObjectOfType at the full frame rate.
    float _nextAgentLookup;
    SettingsManager _settings;
    /// <summary>
    /// Whether the previous LateUpdate left the globals to the game; lets the player color and the
    /// zero value be written only on transitions.
    /// </summary>
    bool _wasGameTurn;
    /// <summary>
    /// Set once the value global has been forced to zero for a non-positive baseline, so it is not
    /// rewritten every frame.
    /// </summary>
    bool _zeroWritten;
    /// <summary>
    /// The GlowColor text last parsed; CurrentColor reparses only when the setting differs from it.
    /// </summary>
    string _parsedFrom;
    bool _hasOurColor;
    Vector4 _ourColor;
    /// <summary>
    /// Reused for every renderer write in RunBudget and created on first need.
    /// </summary>
    MaterialPropertyBlock _mpb;
    /// <summary>
    /// Exclusion state of the last TickCharacters call; going from false to true pushes the next
    /// count log back 60 seconds.
    /// </summary>
    bool _wasExcluding;
    float _nextCharLog;
    /// <summary>
    /// Worst per-frame costs in milliseconds since the last exclusion log, reset after each log.
    /// </summary>
    double _worstFrameMs;
    double _worstLookupMs;
    double _worstWriteMs;
    WeatherSystem _weather;
    float _nextWeatherLookup;
    float _nextStrengthLog;
    bool _weatherFailed;

    /// <summary>
    /// TickPlants reruns when a setting changes or every 5 seconds, so profiles of renderers listed
    /// since the last pass get scaled too.
    /// </summary>
    float _nextPlantPass;
    string _lastPlantTypes;
    string _lastBoostTypes;
    bool _plantsLogged;
    /// <summary>
    /// Each failure path logs only its first exception, so a persistent error does not flood the
    /// log.
    /// </summary>
    bool _updateFailed;
    bool _lateFailed;
    bool _colorFailed;
    bool _exclusionFailed;
    bool _plantFailed;

    // The game's own highlight strength per vegetation profile, kept so it can be
    // scaled from the same starting point on every pass.
    readonly Dictionary<int, (bool HadOverride, float Original)> _plantOriginals = new();
    /// <summary>
    /// NaN never equals itself, so the first TickPlants always runs a full pass.
    /// </summary>
    float _lastPlantStrength = float.NaN;
    float _lastBoostStrength = float.NaN;

    public AlwaysOnGlow(nint ptr) : base(ptr)
    {
    }

    void Update()
    {
        try
        {
            // Update runs before LateUpdate, so GameHasTurn sees the expired flag in the same
            // frame.
            if (RoutineActive && Time.time > RoutineDeadline) RoutineActive = false;
        }
        catch (Exception ex)
        {
            if (_updateFailed) return;
            _updateFailed = true;
            Plugin.Logger.LogWarning("Update failed: " + ex);
        }
        try
        {
            TickPlants();
        }
        catch (Exception ex)
        {
            if (!_plantFailed)
            {
                _plantFailed = true;
                Plugin.Logger.LogWarning("Plant strength failed: " + ex);
            }
        }
    }

    void TickPlants()
    {
        float now = Time.time;
        float strength = Plugin.PlantStrength.Value;
        string types = Plugin.PlantTypes.Value;
        string boosted = Plugin.BoostTypes.Value;
        float boost = Plugin.BoostStrength.Value;

        // Example: with settings unchanged, now = 12 s and _nextPlantPass = 15 s, the pass is
        // skipped; it runs at 15 s, or as soon as any of the four settings changes.
        if (strength == _lastPlantStrength && types == _lastPlantTypes
            && boosted == _lastBoostTypes && boost == _lastBoostStrength
            && now < _nextPlantPass) return;
        _nextPlantPass = now + 5f;
        _lastPlantStrength = strength;
        _lastPlantTypes = types;
        _lastBoostTypes = boosted;
        _lastBoostStrength = boost;

        VegetationVFXAddon addon = VegetationVFXAddon.Instance;
        if (addon == null) return;
        var renderers = addon._vfxRenderers;
        if (renderers == null) return;

        // done counts each profile once for the log even when several renderers share it; changed
        // holds profiles written this pass.
        var done = new HashSet<int>();
        var boostedNames = new List<string>();
        var reduced = 0;
        var changed = new HashSet<int>();
        var count = renderers.Count;
        for (var i = 0; i < count; i++)
        {
            VFXItemRenderer renderer = renderers[i];
            VFXVegetationConfig p = renderer?.Profile;
            if (p == null) continue;

            var id = p.GetInstanceID();
            // What the game itself set for this profile.
            if (!_plantOriginals.TryGetValue(id, out var original))
            {
                original = (p.overrideHighlightStrength, p.highlightStrength);
                _plantOriginals[id] = original;
            }
            var desired = GlowMath.TypeMultiplier(
                p.name, original.Original, types, strength, boosted, boost);
            // The override flag stays set if the game had set it or if this type's strength is
            // changed; otherwise it goes back to the game's own choice.
            var on = desired != original.Original;
            var want = on || original.HadOverride;

            if (done.Add(id) && on)
            {
                if (desired > original.Original) boostedNames.Add(p.name);
                else reduced++;
            }
            // Only assign and refresh when something actually changed.
            if (p.overrideHighlightStrength != want || p.highlightStrength != desired)
            {
                p.overrideHighlightStrength = want;
                p.highlightStrength = desired;
                changed.Add(id);
            }
            // Checked against the set rather than the write above, so every renderer sharing a
            // profile changed earlier in the loop is refreshed, not just the first.
            if (changed.Contains(id)) renderer._UpdateHighlightStrength();
        }

        // Logged only on the first pass that sees renderers, naming at most 20 boosted types.
        if (!_plantsLogged && count > 0)
        {
            _plantsLogged = true;
            Plugin.Logger.LogInfo($"vegetation types scaled: {reduced} dimmed, " +
                $"{boostedNames.Count} boosted of {done.Count} " +
                $"({string.Join(", ", boostedNames.GetRange(0, Math.Min(20, boostedNames.Count)))})");
        }
    }

    void LateUpdate()
    {
        try
        {
            if (_agent == null)
            {
                var now = Time.time;
                // Example: a failed lookup at 10 s schedules the next try for 12 s, and frames in
                // between return here.
                if (now < _nextAgentLookup) return;
                _nextAgentLookup = now + 2f;
                _agent = Object.FindObjectOfType<PlayerInteractionAgent>();
                if (_agent == null) return;
                // A new agent restarts seeding at kind 0, so TickSeed registers one kind per frame
                // over the next four frames.
                _seedStep = 0;
            }
            if (_seedStep >= 0) TickSeed();

            var baseline = CurrentBaseline();
            // The value the shader holds now, whether the game wrote it or this method did in the
            // previous frame.
            var g = Shader.GetGlobalFloat(ValueId);
            // While the game has the turn, value and radius are left as the game wrote them.
            if (GlowMath.GameHasTurn(RoutineActive, g, baseline))
            {
                // Written once when the game takes over, not every frame.
                if (!_wasGameTurn)
                {
                    Shader.SetGlobalVector(ColorId, PlayerColor());
                }
                _wasGameTurn = true;
                _zeroWritten = false;
            }
            else if (baseline <= 0)
            {
                // Zero is written once, not every frame.
                if (_wasGameTurn || !_zeroWritten) Shader.SetGlobalFloat(ValueId, 0f);
                _wasGameTurn = false;
                _zeroWritten = true;
            }
            else
            {
                // Written every frame on our turn, so changes in baseline or settings show at
                // once.
                Shader.SetGlobalFloat(ValueId, baseline);
                Shader.SetGlobalFloat(RadiusId, Plugin.GlowRadius.Value);
                Shader.SetGlobalVector(ColorId, CurrentColor());
                _wasGameTurn = false;
                _zeroWritten = false;
            }

            // Runs after the globals are settled, whichever branch above was taken.
            TickCharacters(
                GlowMath.ExcludeKindNow(baseline, Plugin.ExcludeVillagers.Value),
                GlowMath.ExcludeKindNow(baseline, Plugin.ExcludeStructures.Value));
        }
        catch (Exception ex)
        {
            if (!_lateFailed)
            {
                _lateFailed = true;
                Plugin.Logger.LogWarning("LateUpdate failed: " + ex);
            }
        }
    }

    // The glow strength for the current point of the day and night cycle.
    float CurrentBaseline()
    {
        // If no WeatherSystem is found or reading it fails, daylight stays 1 for DayNightStrength.
        var daylight = 1f;
        // NaN when the cycle is unreadable.
        var dayTime = float.NaN;
        var justFound = false;
        try
        {
            var now = Time.time;
            if (_weather == null && now >= _nextWeatherLookup)
            {
                _nextWeatherLookup = now + 2f;
                _weather = Object.FindObjectOfType<WeatherSystem>();
                justFound = _weather != null;
            }
            if (_weather != null)
            {
                daylight = _weather.DayNightValue;
                // Read only for the log line below.
                dayTime = _weather.narmalizedDayTime;
            }
        }
        catch (Exception ex)
        {
            if (!_weatherFailed)
            {
                _weatherFailed = true;
                Plugin.Logger.LogWarning("Reading the day and night failed: " + ex);
            }
        }

        var strength = GlowMath.DayNightStrength(
            Plugin.DayStrength.Value, Plugin.NightStrength.Value, daylight);
        // Logged when the weather system is first found, then every 60 seconds.
        if (_weather != null && (justFound || Time.time >= _nextStrengthLog))
        {
            _nextStrengthLog = Time.time + 60f;
            Plugin.Logger.LogInfo($"daylight {daylight:0.###} time {dayTime:0.###} strength {strength:0.###}");
        }
        return strength;
    }

    Vector4 CurrentColor()
    {
        var text = Plugin.GlowColor.Value;
        // A bad value is warned about once per change of text; an empty one falls back silently.
        if (text != _parsedFrom)
        {
            _parsedFrom = text;
            if (GlowMath.TryParseHexColor(text, out var r, out var gr, out var b))
            {
                _ourColor = new Vector4(r, gr, b, 1f);
                _hasOurColor = true;
            }
            else
            {
                _hasOurColor = false;
                if (!string.IsNullOrEmpty(text))
                    Plugin.Logger.LogWarning(
                        $"GlowColor '{text}' is not #RRGGBB; using the game's Resource Finder color.");
            }
        }

        return _hasOurColor ? _ourColor : PlayerColor();
    }

    Vector4 PlayerColor()
    {
        try
        {
            // While no SettingsManager exists, the lookup repeats on every call.
            if (_settings == null)
                _settings = Object.FindObjectOfType<SettingsManager>();
            if (_settings != null)
            {
                Color c = _settings.ResourceFinderColor.Value;
                return new Vector4(c.r, c.g, c.b, 1f);
            }
        }
        catch (Exception ex)
        {
            if (!_colorFailed)
            {
                _colorFailed = true;
                Plugin.Logger.LogWarning("Reading the Resource Finder color failed: " + ex);
            }
        }
        // White when the player's setting cannot be read.
        return Vector4.one;
    }

    /// <summary>
    /// Kinds double as indexes into _kindOn and the log counts, and as the order TickSeed steps
    /// through.
    /// </summary>
    const int KindCount = 4;

    internal const int K_Villager = 0;
    internal const int K_Player = 1;
    internal const int K_Creature = 2;
    internal const int K_Structure = 3;

    // Changing a renderer's glow is costly, so the work is budgeted per frame and
    // resumes where it stopped on the next frame. Renderer lookups are cached per
    // object for a few seconds.
    const int RendererBudget = 150;    // renderers per frame
    const int MaxVisits = 200;         // registry visits per frame, reads or not
    /// <summary>
    /// Renderer lists older than this are looked up again when an object's pass starts.
    /// </summary>
    const float CacheSeconds = 10f;

    /// <summary>
    /// The object whose renderers are being written; kept across frames so a pass that runs out of
    /// budget continues at its Index.
    /// </summary>
    Known _cur;
    /// <summary>
    /// Seeding time for this frame, added into the lookup total by TickCharacters.
    /// </summary>
    long _frameSeedTicks;

    const int ModeNone = 0;    // renderers skipped this pass
    /// <summary>
    /// ModeZero writes 0 into the object's value property over the global; ModeClear removes the
    /// property block so the renderer reads the global again.
    /// </summary>
    const int ModeZero = 1;
    const int ModeValue = 2;
    const int ModeClear = 3;

    /// <summary>
    /// Position of the sweep in GlowRegistry.List; -1 makes the first sweep start at 0.
    /// </summary>
    int _cursor = -1;
    /// <summary>
    /// Which kinds are excluded as last applied; compared with the settings to detect a kind
    /// turning on or off.
    /// </summary>
    readonly bool[] _kindOn = new bool[KindCount];
    /// <summary>
    /// Objects whose exclusion must be undone; served before anything else, even when no kind is
    /// excluded.
    /// </summary>
    readonly Queue<Known> _restore = new();
    /// <summary>
    /// -1 when not seeding, otherwise the kind TickSeed handles next.
    /// </summary>
    int _seedStep = -1;

    static bool KindExcluded(int kind, bool characters, bool structures)
    {
        // Structures follow their own setting; villagers, players and creatures all follow the
        // character setting.
        return kind == K_Structure ? structures : characters;
    }

    static double Ms(long ticks)
    {
        // Example: at 10,000,000 ticks per second, 25,000 ticks is 2.5 ms.
        return ticks * 1000d / Stopwatch.Frequency;
    }

    // Registers what already exists, one kind per frame.
    void TickSeed()
    {
        var t0 = Stopwatch.GetTimestamp();
        var step = _seedStep;
        // Advances 0, 1, 2, 3 and then to -1, which stops LateUpdate calling this.
        _seedStep = step + 1 >= KindCount ? -1 : step + 1;
        if (step == K_Villager)
        {
            foreach (var v in Object.FindObjectsOfType<Villager>()) GlowRegistry.Seed(v, K_Villager);
        }
        else if (step == K_Player)
        {
            foreach (var p in Object.FindObjectsOfType<PlayerCharacter>()) GlowRegistry.Seed(p, K_Player);
        }
        else if (step == K_Creature)
        {
            foreach (var c in Object.FindObjectsOfType<Creature>()) GlowRegistry.Seed(c, K_Creature);
        }
        else
        {
            foreach (var s in Object.FindObjectsOfType<Structure>()) GlowRegistry.Seed(s, K_Structure);
        }
        _frameSeedTicks += Stopwatch.GetTimestamp() - t0;
    }

    void TickCharacters(bool characters, bool structures)
    {
        var excluding = characters || structures;
        // Nothing excluded, nothing pending and no pass in progress: skip the work, but drop the
        // seed time so it is not charged to a later frame.
        if (!excluding && !_wasExcluding && _restore.Count == 0 && _cur == null)
        {
            _frameSeedTicks = 0;
            return;
        }
        try
        {
            var now = Time.time;
            var sw = Stopwatch.StartNew();
            _mpb ??= new MaterialPropertyBlock();

            var settingsChange = _wasExcluding != excluding;
            for (var kind = 0; kind < KindCount; kind++)
            {
                var wanted = KindExcluded(kind, characters, structures);
                // Turning a kind off queues only objects that were zeroed (Touched, or Excluded
                // for creatures); Restoring makes ModeFor pick a clear for them.
                if (_kindOn[kind] && !wanted)
                    // Queue everything of this kind that was changed for a restore.
                    foreach (var k in GlowRegistry.List)
                    {
                        if (k.Kind != kind || k.Removed || (!k.Touched && !k.Excluded)) continue;
                        k.Restoring = true;
                        _restore.Enqueue(k);
                    }
                else if (!_kindOn[kind] && wanted)
                    foreach (var k in GlowRegistry.List)
                    {
                        // Turning a kind on queues all its live objects ahead of the sweep.
                        if (k.Kind == kind && !k.Removed) GlowRegistry.Fresh.Enqueue(k);
                    }
                _kindOn[kind] = wanted;
            }
            _wasExcluding = excluding;
            if (settingsChange && excluding) _nextCharLog = now + 60f;

            // Seeding and registry spawn and despawn time fall outside the stopwatch, so they are
            // added to the lookup time and to the frame total.
            var seedTicks = _frameSeedTicks + GlowRegistry.TakeTicks();
            var lookupTicks = seedTicks;
            long writeTicks = 0;
            _frameSeedTicks = 0;
            RunBudget(now, excluding, ref lookupTicks, ref writeTicks);
            sw.Stop();
            var lookupMs = Ms(lookupTicks);
            var writeMs = Ms(writeTicks);
            _worstFrameMs = Math.Max(
                _worstFrameMs, sw.Elapsed.TotalMilliseconds + Ms(seedTicks));
            _worstLookupMs = Math.Max(_worstLookupMs, lookupMs);
            _worstWriteMs = Math.Max(_worstWriteMs, writeMs);

            if (excluding && now >= _nextCharLog)
            {
                _nextCharLog = now + 60f;
                var counts = new int[KindCount];
                foreach (var k in GlowRegistry.List)
                    if (!k.Removed && _kindOn[k.Kind]) counts[k.Kind]++;
                Plugin.Logger.LogInfo(
                    $"excluded from glow: {counts[K_Villager]} villagers, {counts[K_Player]} players, " +
                    $"{counts[K_Creature]} creatures, {counts[K_Structure]} structures; " +
                    $"worst frame {_worstFrameMs:0.00} ms (lookup {_worstLookupMs:0.00}, write {_worstWriteMs:0.00}), " +
                    $"seeded {GlowRegistry.Seeded}, spawned {GlowRegistry.SpawnedCount}, despawned {GlowRegistry.DespawnedCount}");
                _worstFrameMs = _worstLookupMs = _worstWriteMs = 0;
            }
        }
        catch (Exception ex)
        {
            // Take the current settings as the per-kind state so they are not applied again next frame.
            _wasExcluding = excluding;
            // Dropping _cur abandons a half-written object until a later sweep reaches it again.
            _cur = null;
            for (var kind = 0; kind < KindCount; kind++)
                _kindOn[kind] = KindExcluded(kind, characters, structures);
            if (!_exclusionFailed)
            {
                _exclusionFailed = true;
                Plugin.Logger.LogWarning("Glow exclusion failed: " + ex);
            }
        }
    }

    [HideFromIl2Cpp]
    void RunBudget(float now, bool anyOn, ref long lookupTicks, ref long writeTicks)
    {
        var budget = RendererBudget;
        var visits = 0;
        var sweptLookups = false;
        // Sampled once per frame rather than per renderer.
        var global = Shader.GetGlobalFloat(ValueId);

        // Stops after 150 renderers or 200 registry visits, whichever comes first.
        while (budget > 0 && visits < MaxVisits)
        {
            if (_cur == null)
            {
                var t0 = Stopwatch.GetTimestamp();
                _cur = NextKnown(anyOn, ref visits);
                lookupTicks += Stopwatch.GetTimestamp() - t0;
                if (_cur == null) break;
                _cur.Index = 0;
            }
            var k = _cur;

            if (k.Removed || k.Comp == null)
            {
                GlowRegistry.Drop(k);
                _cur = null;
                continue;
            }

            if (k.Index == 0)
            {
                // Only one renderer lookup per frame: a second object needing one breaks out with
                // _cur still set at Index 0, so it comes first next frame.
                if (k.Rends == null || now - k.RendTime > CacheSeconds)
                {
                    if (sweptLookups) break; // leave the rest of the lookups for next frame
                    sweptLookups = true;
                    var t0 = Stopwatch.GetTimestamp();
                    k.Rends = k.Comp.GetComponentsInChildren<Renderer>(true);
                    k.RendTime = now;
                    lookupTicks += Stopwatch.GetTimestamp() - t0;
                }
                // Chosen once, at the start of a pass, and held while the pass spans frames.
                k.Mode = ModeFor(k, global);
            }

            var tw = Stopwatch.GetTimestamp();
            var rends = k.Rends;
            // ModeNone writes nothing; otherwise GlowMath.TakeBudget sets the count from what
            // remains of this object and of the frame budget.
            var work = k.Mode == ModeNone ? 0 : GlowMath.TakeBudget(rends.Length - k.Index, budget);
            for (var i = 0; i < work; i++)
            {
                var r = rends[k.Index + i];
                // Destroyed renderers in the cached list are skipped but still use up budget.
                if (r == null) continue;
                if (k.Mode == ModeClear)
                {
                    r.SetPropertyBlock(null);
                    continue;
                }
                // Reading the block first keeps any other properties already set on the renderer.
                r.GetPropertyBlock(_mpb);
                _mpb.SetFloat(ValueId, k.Mode == ModeZero ? 0f : global);
                r.SetPropertyBlock(_mpb);
            }
            writeTicks += Stopwatch.GetTimestamp() - tw;
            k.Index += work;
            budget -= work;

            // Pass finished: the object leaves restore mode and the next loop picks another.
            if (k.Mode == ModeNone || k.Index >= rends.Length)
            {
                k.Restoring = false;
                k.Index = 0;
                _cur = null;
            }
        }
    }

    [HideFromIl2Cpp]
    static int ModeFor(Known k, float global)
    {
        // A restoring object is treated as not excluded, whatever the settings say.
        var anyOn = !k.Restoring;
        if (k.Kind == K_Creature)
        {
            // Creatures also depend on being dead, via GlowMath.ExcludeCreature, and remember
            // being zeroed in Excluded rather than Touched.
            var creature = k.Comp.TryCast<Creature>();
            if (creature == null) return ModeNone;
            if (GlowMath.ExcludeCreature(anyOn, creature.IsDead))
            {
                k.Excluded = true;
                return ModeZero;
            }
            if (!k.Excluded) return ModeNone;
            k.Excluded = false;
            return ModeClear;
        }
        // Other kinds are zeroed while excluded, and cleared on restore only if they were zeroed
        // before.
        if (anyOn)
        {
            k.Touched = true;
            return ModeZero;
        }
        if (!k.Touched) return ModeNone;
        k.Touched = false;
        return ModeClear;
    }

    // Restorations first, then whichever were seeded since the sweeps
    // started, then a sweep over everything if there is still budget.
    [HideFromIl2Cpp]
    Known NextKnown(bool anyOn, ref int visits)
    {
        // Restores ignore the visit limit and are served even when no kind is excluded.
        while (_restore.Count > 0)
        {
            var k = _restore.Dequeue();
            if (!k.Removed) return k;
        }
        if (!anyOn) return null;

        var fresh = GlowRegistry.Fresh;
        // Fresh entries of a kind not excluded are discarded here but stay in List for sweeps.
        while (fresh.Count > 0 && visits < MaxVisits)
        {
            visits++;
            var k = fresh.Dequeue();
            if (!k.Removed && _kindOn[k.Kind]) return k;
        }

        var list = GlowRegistry.List;
        while (list.Count > 0 && visits < MaxVisits)
        {
            visits++;
            // Round-robin over List, wrapping at the end so every entry is revisited over
            // successive frames.
            _cursor = (_cursor + 1) % list.Count;
            var k = list[_cursor];
            if (k.Removed || k.Comp == null)
            {
                GlowRegistry.Drop(k);
                list.RemoveAt(_cursor);
                // Example: removing index 3 sets the cursor to 2, so the next visit is index 3
                // again, now the former index 4.
                _cursor--;
                continue;
            }
            if (_kindOn[k.Kind]) return k;
        }
        return null;
    }
}
