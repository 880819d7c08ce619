/*
 * Binds the anchor and two offsets for one bar under the given config section. BarOverlay reads
 * Anchor to choose between shifting the bar from its vanilla position and snapping it to a screen
 * point, and applies the offsets in both cases.
 */
using BepInEx.Configuration;

namespace SidewaysHealthBar;

// Config for moving one hud bar around the screen.
internal sealed class BarPlacement
{
    internal readonly ConfigEntry<ScreenAnchor> Anchor;
    internal readonly ConfigEntry<float> OffsetX;
    internal readonly ConfigEntry<float> OffsetY;

    internal BarPlacement(ConfigFile config, string section, string anchorNote)
    {
        Anchor = config.Bind(section, "Anchor", ScreenAnchor.BottomCenter,
            "Screen position the bar snaps to. BottomCenter is the vanilla position. " + anchorNote);
        // BepInEx clamps both offsets to the ±3000 range.
        OffsetX = config.Bind(section, "Horizontal offset", 0f,
            new ConfigDescription("Moves the bar right (positive) or left (negative), in pixels, from its anchor.",
                new AcceptableValueRange<float>(-3000, 3000)));
        OffsetY = config.Bind(section, "Vertical offset", 0f,
            new ConfigDescription("Moves the bar up (positive) or down (negative), in pixels, from its anchor.",
                new AcceptableValueRange<float>(-3000, 3000)));
    }
}
