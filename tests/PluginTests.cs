/*
 * Loads the plugin once against a config file written beforehand, resets its entries and the local
 * player before each test, then builds a fresh Hud per test and drives it with
 * SendMessage("Update") frames. Assertions read the result off the HUD: the clone found by name
 * under the canvas, bar edges measured in canvas space, texts, fill widths and animator flags.
 */
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The tests share the plugin's config entries and BarOverlay's state.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SidewaysHealthBar.Tests;

// Each job through the plugin as BepInEx loads it and the game's HUD runs its frames.
public sealed class PluginTests
{
    private const string ConfigPath = "BepInEx/config/elletia.SidewaysHealthBar.cfg";

    // Loaded once: loading it twice would patch Hud.Update twice. The file already holds two values,
    // one of them out of range.
    static PluginTests()
    {
        Directory.CreateDirectory(Path.GetDirectoryName(ConfigPath));
        // Bind reads these before any test resets the entries, and since setting Value never
        // rewrites the file, it keeps the gap of 6 and the clamped width of 5 for the whole run.
        File.WriteAllText(ConfigPath, "[Health bar]\nVertical gap = 6\nWidth multiplier = 9\n");
        new GameObject("BepInEx").AddComponent<Plugin>();
    }

    // Every test starts from the defaults, with full stamina and no Eitr.
    public PluginTests()
    {
        // The entries are static and shared, so every value any test changes is put back here.
        Plugin.Enabled.Value = true;
        Plugin.WidthMultiplier.Value = 1f;
        Plugin.VerticalGap.Value = 4f;
        Plugin.ShowOriginalHealthBar.Value = true;
        Plugin.HealthHeight.Value = 1f;
        Plugin.StaminaHeight.Value = 1f;
        Plugin.EitrHeight.Value = 1f;
        Plugin.StaminaAlwaysVisible.Value = false;
        Plugin.EitrAlwaysVisible.Value = false;
        foreach (BarPlacement placement in new[] { Plugin.HealthPlacement, Plugin.StaminaPlacement, Plugin.EitrPlacement })
        {
            placement.Anchor.Value = ScreenAnchor.BottomCenter;
            placement.OffsetX.Value = 0f;
            placement.OffsetY.Value = 0f;
        }

        // Health 80 of 125 gives the clone a fill of 0.64.
        Player.m_localPlayer = new Player(80f, 125f, 100f, 100f, 0f, 0f);
    }

    [Fact]
    public void LoadWritesTheConfigFileAndPatchesHudUpdate()
    {
        string file = File.ReadAllText(ConfigPath);
        // Each bound entry is saved as one key = value line, so this expects 18 entries.
        Assert.Equal(18, file.Split('\n').Count(line => line.Contains(" = ")));
        Assert.Contains("[Original health bar]\n\n## Show the original vertical health bar on the left. Food icons are not affected.\n# Default value: True\nShow = True\n", file);
        Assert.Contains("[Eitr bar]", file);
        Assert.Contains("\nVertical gap = 6\n", file);
        // The file's 9 was clamped to the range's top, 5, and written back by Bind.
        Assert.Contains("\nWidth multiplier = 5\n", file);

        // Without a local player the postfix does nothing; with one it runs after the frame.
        Player player = Player.m_localPlayer;
        Player.m_localPlayer = null;
        Hud hud = Run(NewHud());
        // The HUD's own Update returns early without a player, so no clone exists and the stamina
        // text stays null.
        Assert.Null(Clone(hud));
        Assert.Null(hud.m_staminaText.text);

        Player.m_localPlayer = player;
        Run(hud);
        Assert.NotNull(Clone(hud));
        Assert.Equal("100 / 100", hud.m_staminaText.text);
    }

    [Fact]
    public void HealthBarIsAStaminaBarCloneWithTheHealthLook()
    {
        Hud hud = Run(NewHud());
        RectTransform clone = Clone(hud);
        Image vanilla = hud.m_healthBarFast.m_bar.GetComponent<Image>();

        // 176 matches the stamina sizing for max 125: ceil(125 / 25 × 32) = 160 px of fill width
        // plus 16 px of border.
        Assert.Equal(176f, clone.rect.width);
        Assert.Equal("80 / 125", clone.GetComponentsInChildren<TMP_Text>(true)[0].text);
        Assert.True(clone.GetComponent<Animator>().GetBool("Visible"));
        Assert.All(clone.GetComponentsInChildren<GuiBar>(true), bar =>
        {
            Image fill = bar.m_bar.GetComponent<Image>();
            // 160 × 80 / 125 = 102.4, checked to three decimals on both the fast and the slow
            // fill.
            Assert.Equal(102.4f, bar.m_bar.rect.width, 3);
            Assert.Same(vanilla.sprite, fill.sprite);
            Assert.Same(vanilla.material, fill.material);
            Assert.Equal(vanilla.color, fill.color);
        });
        // The stamina fill keeps its own sprite; only the clone took the health look.
        Assert.NotSame(vanilla.sprite, hud.m_staminaBar2Fast.m_bar.GetComponent<Image>().sprite);

        // Turning the plugin off hides the clone instead of removing it, so the same object shows
        // again.
        Plugin.Enabled.Value = false;
        Run(hud);
        Assert.False(clone.gameObject.activeSelf);
        Plugin.Enabled.Value = true;
        Run(hud);
        Assert.True(clone.gameObject.activeSelf);

        // A scene reload builds a new Hud, which gets its own clone.
        RectTransform next = Clone(Run(NewHud()));
        Assert.NotNull(next);
        Assert.NotSame(clone, next);
    }

    [Fact]
    public void HealthBarSitsAboveStaminaOrEitrOrSnapsToItsAnchor()
    {
        Plugin.HealthPlacement.OffsetX.Value = 5f;
        Plugin.HealthPlacement.OffsetY.Value = 3f;
        Hud hud = Run(NewHud());
        RectTransform clone = Clone(hud);

        // The Eitr bar reaches higher, but counts only while max Eitr > 0.
        Assert.Equal(Top(hud.m_staminaBar2Root) + 4f + 3f, Bottom(clone));
        Assert.Equal(hud.m_staminaBar2Root.localPosition.x + 5f, clone.localPosition.x);
        Player.m_localPlayer = new Player(80f, 125f, 100f, 100f, 30f, 60f);
        Run(hud);
        // With max Eitr 60 the Eitr bar's top, −540 + 150 + 24 = −366, is used instead, putting
        // the bottom at −359.
        Assert.Equal(Top(hud.m_eitrBarRoot) + 4f + 3f, Bottom(clone));

        Plugin.HealthPlacement.Anchor.Value = ScreenAnchor.TopLeft;
        Run(hud);
        // Snapped to the top left: left edge at −960 plus a 10 px margin plus OffsetX 5, top at
        // 540 less 10 plus OffsetY 3.
        Assert.Equal(-960f + 10f + 5f, clone.localPosition.x + clone.rect.xMin);
        Assert.Equal(540f - 10f + 3f, Top(clone));
    }

    [Fact]
    public void HeightMultipliersScaleFixedHeightPartsAndOneRestores()
    {
        Plugin.StaminaHeight.Value = 2f;
        // One frame: the next would put the stamina bar back on its vanilla spot anyway.
        Hud hud = Run(NewHud(), 1);
        RectTransform stamina = hud.m_staminaBar2Root;
        var background = (RectTransform)stamina.GetChild(0);
        var fast = (RectTransform)hud.m_staminaBar2Fast.transform;

        // The root keeps its place while its children move; the stretched background follows the root
        // and is not scaled again.
        Assert.Equal(48f, stamina.rect.height);
        Assert.Equal(-540f + 120f, Bottom(stamina));
        // Parts of fixed height double with StaminaHeight 2: the fast bar's y goes from 12 to 24
        // and its fill from 16 to 32 px.
        Assert.Equal(24f, fast.anchoredPosition.y);
        Assert.Equal(32f, hud.m_staminaBar2Fast.m_bar.rect.height);
        // Stretched, the background is 48 plus its 4 px sizeDelta; doubling that 4 as well would
        // give 56.
        Assert.Equal(48f + 4f, background.rect.height);
        // The clone is made at vanilla height, whatever the stamina bar's.
        Assert.Equal(24f, Clone(hud).rect.height);

        Plugin.HealthHeight.Value = 2f;
        Plugin.EitrHeight.Value = 2f;
        Run(hud);
        Assert.Equal(48f, Clone(hud).rect.height);
        Assert.Equal(48f, hud.m_eitrBarRoot.rect.height);

        Plugin.HealthHeight.Value = 1f;
        Plugin.StaminaHeight.Value = 1f;
        Plugin.EitrHeight.Value = 1f;
        Run(hud);
        // Back at 1, every part returns to its vanilla size instead of keeping the doubled one.
        Assert.Equal(24f, stamina.rect.height);
        Assert.Equal(12f, fast.anchoredPosition.y);
        Assert.Equal(16f, hud.m_staminaBar2Fast.m_bar.rect.height);
        Assert.Equal(24f, Clone(hud).rect.height);
        Assert.Equal(24f, hud.m_eitrBarRoot.rect.height);
    }

    [Fact]
    public void OriginalHealthBarHidesAndBringsBackOnlyItsOwnGraphics()
    {
        Hud hud = NewHud();
        Graphic[] all = hud.m_healthBarRoot.GetComponentsInChildren<Graphic>(true);
        Graphic[] food = hud.m_foodBarRoot.GetComponentsInChildren<Graphic>(true);
        // One the game keeps disabled is never switched on.
        hud.m_healthText.enabled = false;

        Plugin.ShowOriginalHealthBar.Value = false;
        Run(hud);
        // While hidden, exactly the food row's graphics are enabled.
        Assert.All(all, graphic => Assert.Equal(food.Contains(graphic), graphic.enabled));

        Plugin.ShowOriginalHealthBar.Value = true;
        Run(hud);
        // Shown again, every graphic is back on except the health text, which was off before
        // hiding and so is not turned on.
        Assert.All(all, graphic => Assert.Equal(graphic != hud.m_healthText, graphic.enabled));
    }

    [Fact]
    public void StaminaBarShowsItsTextMovesWithoutDriftAndStaysVisible()
    {
        Plugin.StaminaPlacement.OffsetX.Value = 30f;
        Plugin.StaminaPlacement.OffsetY.Value = 20f;
        Plugin.StaminaAlwaysVisible.Value = true;
        Hud hud = Run(NewHud(), 3);
        RectTransform stamina = hud.m_staminaBar2Root;

        Assert.Equal("100 / 100", hud.m_staminaText.text);
        // 30 and 120 + 20: after three frames the offset is applied once, not once per frame.
        Assert.Equal(30f, stamina.anchoredPosition.x);
        Assert.Equal(140f, stamina.anchoredPosition.y);
        // The HUD's own Update sets Visible false at full stamina (100 < 100 fails), so this true
        // comes from StaminaAlwaysVisible.
        Assert.True(hud.m_staminaAnimator.GetBool("Visible"));

        Plugin.StaminaPlacement.Anchor.Value = ScreenAnchor.BottomRight;
        Run(hud);
        // Bottom right: right edge at 960 − 10 + 30, bottom at −540 + 10 + 20; the offsets keep
        // their sign at this corner too.
        Assert.Equal(960f - 10f + 30f, stamina.localPosition.x + stamina.rect.xMax);
        Assert.Equal(-540f + 10f + 20f, Bottom(stamina));
    }

    [Fact]
    public void EitrBarShowsItsTextMovesAndStaysHiddenWithoutEitr()
    {
        Plugin.EitrPlacement.OffsetY.Value = 10f;
        Plugin.EitrAlwaysVisible.Value = true;
        Hud hud = Run(NewHud());
        // With max Eitr 0 the bar stays hidden even though EitrAlwaysVisible is on.
        Assert.Equal("0 / 0", hud.m_eitrText.text);
        Assert.False(hud.m_eitrAnimator.GetBool("Visible"));

        Player.m_localPlayer = new Player(80f, 125f, 100f, 100f, 60f, 60f);
        Run(hud, 3);
        Assert.Equal("60 / 60", hud.m_eitrText.text);
        Assert.Equal(160f, hud.m_eitrBarRoot.anchoredPosition.y);
        // At 60 of 60 the HUD alone would set Visible false; EitrAlwaysVisible keeps it true, at
        // 150 + 10.
        Assert.True(hud.m_eitrAnimator.GetBool("Visible"));
    }

    [Fact]
    public void CloneLackingAPartIsRemovedAndNotRetriedUntilANewHud()
    {
        Hud hud = NewHud();
        TMP_Text text = hud.m_staminaText;
        // A text outside the stamina bar has no counterpart in the clone.
        hud.m_staminaText = hud.m_eitrText;
        Run(hud);
        Assert.Null(Clone(hud));

        hud.m_staminaText = text;
        Run(hud);
        // Restoring the text does not bring a clone back on this Hud; only a new Hud gets one.
        Assert.Null(Clone(hud));
        Assert.NotNull(Clone(Run(NewHud())));
    }

    [Fact]
    public void WidthRangeKeepsTheBarWiderThanItsBorderAndMaxHealthZeroDividesByOne()
    {
        Plugin.WidthMultiplier.Value = 0f;
        Player.m_localPlayer = new Player(0.3f, 0f, 100f, 100f, 0f, 0f);
        RectTransform clone = Clone(Run(NewHud()));

        // 0 is clamped up to the range's bottom, 0.25.
        Assert.Equal(0.25f, Plugin.WidthMultiplier.Value);
        // 17 is 16 px of border around a 1 px fill width, and 0.3 is that width times health 0.3
        // over a max of 1, so the zero max divides by one.
        Assert.Equal(17f, clone.rect.width);
        Assert.Equal(0.3f, clone.GetComponentsInChildren<GuiBar>(true)[0].m_bar.rect.width, 3);
        Assert.Equal("1 / 1", clone.GetComponentsInChildren<TMP_Text>(true)[0].text);
    }

    private static Hud NewHud() => new GameObject("Hud").AddComponent<Hud>();

    /// <summary>
    /// Sends Update to every behaviour on the Hud's object, as one frame would.
    /// </summary>
    private static Hud Run(Hud hud, int frames = 2)
    {
        for (int i = 0; i < frames; i++)
        {
            hud.gameObject.SendMessage("Update");
        }

        return hud;
    }

    private static RectTransform Clone(Hud hud)
    {
        // Searches only the canvas's descendants, so a clone no longer under the canvas is not
        // found.
        return hud.m_staminaBar2Root.parent.GetComponentsInChildren<RectTransform>(true).FirstOrDefault(rect => rect.gameObject.name == "SidewaysHealthBar");
    }

    // Edges in the canvas's space, which holds every bar.
    private static float Bottom(RectTransform bar) => bar.localPosition.y + bar.rect.yMin;

    private static float Top(RectTransform bar) => bar.localPosition.y + bar.rect.yMax;
}
