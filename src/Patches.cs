using HarmonyLib;

namespace SidewaysHealthBar;

// Named screen points a bar can be snapped to.
internal enum ScreenAnchor
{
    /// <summary>
    /// The order only matters to config; SnapTo groups the values by column and row.
    /// </summary>
    TopLeft, TopCenter, TopRight,
    MiddleLeft, MiddleCenter, MiddleRight,
    BottomLeft, BottomCenter, BottomRight,
}

[HarmonyPatch(typeof(Hud), "Update")]
internal static class HudUpdatePatch
{
    // Runs after Hud.Update has driven the vanilla bars, so the clone follows the same values.
    private static void Postfix(Hud __instance)
    {
        Player player = Player.m_localPlayer;
        // The HUD updates in menus and loading without a local player, so nothing runs then.
        if (player != null)
        {
            BarOverlay.Update(__instance, player);
        }
    }
}
