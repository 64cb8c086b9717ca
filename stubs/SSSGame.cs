// Stand-in for the game's own classes: the members the plugin calls, with no game behind them.
// The game calls Spawned and Despawned as it spawns and despawns one; the plugin patches them,
// so they are kept from being inlined.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace SSSGame
{
    public class PlayerInteractionAgent : MonoBehaviour
    {
        // The game's own Resource Finder pulse: full glow over a wide radius.
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void StartResourceFinder()
        {
            Shader.SetGlobalFloat(Shader.PropertyToID("Global_ResFinderValue"), 1f);
            Shader.SetGlobalFloat(Shader.PropertyToID("Global_ResFinderRadius"), 150f);
        }
    }

    public class GameSetting<T>
    {
        public T Value;
    }

    public class SettingsManager : MonoBehaviour
    {
        public GameSetting<Color> ResourceFinderColor = new();
    }

    public class Villager : MonoBehaviour
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Spawned() { }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Despawned() { }
    }

    public class PlayerCharacter : MonoBehaviour
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Spawned() { }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Despawned() { }
    }

    public class Structure : MonoBehaviour
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Spawned() { }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Despawned() { }
    }

    public class Creature : MonoBehaviour
    {
        public bool IsDead;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Spawned() { }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Despawned() { }
    }
}

namespace SSSGame.Weather
{
    public class WeatherSystem : MonoBehaviour
    {
        // 1 by day, 0 at night.
        public float DayNightValue = 1f;
        public float narmalizedDayTime;
    }
}

namespace SSSGame.Vegetation
{
    public class VegetationVFXAddon : MonoBehaviour
    {
        public static VegetationVFXAddon Instance;
        public List<VFXItemRenderer> _vfxRenderers = new();

        public VegetationVFXAddon() => Instance = this;
    }

    public class VFXVegetationConfig : ScriptableObject
    {
        public bool overrideHighlightStrength;
        public float highlightStrength;
    }

    public class VFXItemRenderer
    {
        public VFXVegetationConfig Profile;

        // The strength the renderer last applied; 1 where its profile sets none.
        public float HighlightStrength = 1f;

        public void _UpdateHighlightStrength() =>
            HighlightStrength = Profile.overrideHighlightStrength ? Profile.highlightStrength : 1f;
    }
}
