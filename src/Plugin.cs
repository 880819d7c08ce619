/*
 * Binds every setting in Awake and then applies the assembly's Harmony patches. BarOverlay reads
 * the static entries on each Hud update, so a changed value takes effect on the next frame.
 * Health, stamina and Eitr each get a height entry and a BarPlacement under their own section.
 */
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;

namespace SidewaysHealthBar;

/// <summary>
/// The same Guid also serves as the Harmony instance id.
/// </summary>
[BepInPlugin(Guid, Name, Version)]
public class Plugin : BaseUnityPlugin
{
    public const string Guid = "elletia.SidewaysHealthBar";
    public const string Name = "Sideways Health Bar";
    public const string Version = "1.2.0";

    internal static ConfigEntry<bool> Enabled;
    internal static ConfigEntry<float> WidthMultiplier;
    internal static ConfigEntry<float> VerticalGap;
    internal static ConfigEntry<float> HealthHeight;

    internal static ConfigEntry<bool> ShowOriginalHealthBar;
    internal static ConfigEntry<float> StaminaHeight;
    internal static ConfigEntry<bool> StaminaAlwaysVisible;
    internal static ConfigEntry<float> EitrHeight;
    internal static ConfigEntry<bool> EitrAlwaysVisible;

    internal static BarPlacement HealthPlacement;
    internal static BarPlacement StaminaPlacement;
    internal static BarPlacement EitrPlacement;

    private void Awake()
    {
        Enabled = Config.Bind("Health bar", "Enabled", true,
            "Show the sideways health bar above the stamina/Eitr bars.");

        // This value scales the fill formula in BarOverlay, 32 px per 25 max health, and its range
        // keeps the width positive.
        WidthMultiplier = Config.Bind("Health bar", "Width multiplier", 1f,
            new ConfigDescription("Scales the health bar width. 1 matches the stamina bar scale (32 px per 25 health). It still grows evenly from the middle as max health increases.",
                new AcceptableValueRange<float>(0.25f, 5f)));

        // All three height entries share this description, whose 0.25 to 4 range keeps BarHeight
        // factors positive.
        HealthHeight = Config.Bind("Health bar", "Height multiplier", 1f, HeightDescription());
        HealthPlacement = new BarPlacement(Config, "Health bar", "With BottomCenter the bar sits above the stamina/Eitr bars; any other anchor places it independently.");
        VerticalGap = Config.Bind("Health bar", "Vertical gap", 4f,
            new ConfigDescription("Gap in pixels between the top of the stamina/Eitr bars and the health bar. Only used when the anchor is BottomCenter.",
                new AcceptableValueRange<float>(-2000, 2000)));

        ShowOriginalHealthBar = Config.Bind("Original health bar", "Show", true,
            "Show the original vertical health bar on the left. Food icons are not affected.");

        StaminaHeight = Config.Bind("Stamina bar", "Height multiplier", 1f, HeightDescription());
        // Stamina and Eitr pass an empty note, so their anchor text ends after the general
        // sentence.
        StaminaPlacement = new BarPlacement(Config, "Stamina bar", "");
        StaminaAlwaysVisible = Config.Bind("Stamina bar", "Always visible", false,
            "Keep the stamina bar on screen when it is full and unused, instead of fading out.");

        EitrHeight = Config.Bind("Eitr bar", "Height multiplier", 1f, HeightDescription());
        EitrPlacement = new BarPlacement(Config, "Eitr bar", "");
        EitrAlwaysVisible = Config.Bind("Eitr bar", "Always visible", false,
            "Keep the Eitr bar on screen when it is full and unused, instead of fading out. Stays hidden while your max Eitr is 0.");

        // Patching comes last, so every entry is bound before the Hud postfix can read one.
        new Harmony(Guid).PatchAll();
    }

    /// <summary>
    /// Each call returns a new ConfigDescription, so every bound entry gets its own instance.
    /// </summary>
    private static ConfigDescription HeightDescription()
    {
        return new ConfigDescription("Scales the bar height. 1 is the vanilla height.",
            new AcceptableValueRange<float>(0.25f, 4f));
    }
}
