/*
 * Builds a horizontal health bar by cloning the stamina bar, and adjusts the stamina and Eitr
 * bars' text, height, placement and visibility on every Hud update. Update runs four steps in
 * order: Attach resets the cached state when a different Hud arrives, the original health graphics
 * are hidden or re-enabled, the resource bars are resized and placed, and then the health clone is
 * created if needed and sized, filled and positioned. All state is static and belongs to the last
 * Hud seen. A failed clone attempt sets _failed, so creation is not retried until Attach sees a
 * new Hud.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace SidewaysHealthBar;

// Maintains the sideways health bar: cloned from the stamina bar, driven by the player's health each
// frame, and placed anywhere on screen or anchored above the stamina/Eitr bars.
internal static class BarOverlay
{
    /// <summary>
    /// Extra root width beyond the fill width, so the root is fill + 16 (a 128 px fill gives a 144
    /// px root).
    /// </summary>
    private const float BorderBuffer = 16f;
    /// <summary>
    /// Inset from the canvas edge that SnapTo applies on edge-aligned axes; centred axes ignore it.
    /// </summary>
    private const float EdgeMargin = 10f;

    /// <summary>
    /// Hud the cached state belongs to; Attach compares against it to notice a rebuilt Hud.
    /// </summary>
    private static Hud _hud;
    /// <summary>
    /// Root canvas used as the screen reference by SnapTo; when it is null, SnapTo does nothing.
    /// </summary>
    private static RectTransform _canvas;
    /// <summary>
    /// Set when the clone lacks a needed part; it makes EnsureCreated return false until Attach
    /// clears it.
    /// </summary>
    private static bool _failed;

    /// <summary>
    /// Root of the cloned bar; null means it has not been built for the current Hud.
    /// </summary>
    private static RectTransform _root;
    private static GuiBar _fast;
    private static GuiBar _slow;
    private static TMPro.TMP_Text _text;
    private static Animator _animator;
    private static BarHeight _healthHeight;
    private static BarHeight _staminaHeight;
    private static BarHeight _eitrHeight;

    /// <summary>
    /// Collected lazily the first time hiding is needed, and cleared by Attach.
    /// </summary>
    private static List<Graphic> _originalHealth;
    /// <summary>
    /// Whether the last pass disabled the graphics, so they are re-enabled once after hiding is
    /// switched off.
    /// </summary>
    private static bool _originalHidden;

    /// <summary>
    /// Attach must run first so stale references from an earlier Hud are dropped, and the resource
    /// bars are placed before the health bar because Position reads their final positions.
    /// </summary>
    internal static void Update(Hud hud, Player player)
    {
        Attach(hud);
        UpdateOriginalHealthBar(hud);
        UpdateResourceBars(hud, player);
        UpdateHealthBar(hud, player);
    }

    // Recreate everything when Hud is rebuilt (scene reload), keep it otherwise.
    private static void Attach(Hud hud)
    {
        if (_hud == hud)
        {
            return;
        }

        _hud = hud;

        Canvas canvas = hud.m_staminaBar2Root.GetComponentInParent<Canvas>();
        // The root canvas is used so anchors measure against the whole screen rather than a nested
        // canvas.
        _canvas = canvas != null ? canvas.rootCanvas.transform as RectTransform : null;

        _failed = false;
        // Clearing the root forces EnsureCreated to build a new clone for this Hud.
        _root = null;
        _healthHeight = null;

        _originalHealth = null;
        _originalHidden = false;

        // Each BarHeight records the bar's current heights as its 1.0 baseline; the Eitr root may
        // be absent.
        _staminaHeight = new BarHeight(hud.m_staminaBar2Root);
        _eitrHeight = hud.m_eitrBarRoot != null ? new BarHeight(hud.m_eitrBarRoot) : null;
    }

    // Hide only the original vertical health bar, not the food icons.
    private static void UpdateOriginalHealthBar(Hud hud)
    {
        bool hide = !Plugin.ShowOriginalHealthBar.Value;
        // While the bar is shown and nothing was hidden, this returns before collecting, so the
        // graphics are never gathered unless hiding is requested.
        if (!hide && !_originalHidden)
        {
            return;
        }

        if (_originalHealth == null)
        {
            // Collection happens before the first disable, because CollectOriginalHealth skips
            // graphics that are already disabled.
            _originalHealth = CollectOriginalHealth(hud);
        }

        foreach (Graphic graphic in _originalHealth)
        {
            if (graphic != null)
            {
                graphic.enabled = !hide;
            }
        }

        _originalHidden = hide;
    }

    // Every enabled graphic inside the health bar roots that isn't part of the food row.
    private static List<Graphic> CollectOriginalHealth(Hud hud)
    {
        // Anything under these food transforms is excluded, even when it sits inside a health
        // root.
        var foodParents = new List<Transform>();
        AddTransform(foodParents, hud.m_foodBarRoot);
        AddTransform(foodParents, hud.m_foodBaseBar);
        AddTransform(foodParents, hud.m_foodIcon);
        AddTransform(foodParents, hud.m_foodText);
        AddTransforms(foodParents, hud.m_foodBars);
        AddTransforms(foodParents, hud.m_foodIcons);
        AddTransforms(foodParents, hud.m_foodTime);

        var healthRoots = new List<Component>();
        healthRoots.Add(hud.m_healthBarRoot);
        healthRoots.Add(hud.m_healthBarFast);
        healthRoots.Add(hud.m_healthBarSlow);
        healthRoots.Add(hud.m_healthText);

        // The roots can overlap, so the set stops a graphic reached from two roots being listed
        // twice.
        var graphics = new HashSet<Graphic>();
        var result = new List<Graphic>();
        foreach (Component root in healthRoots)
        {
            if (root == null)
            {
                continue;
            }

            foreach (Graphic graphic in root.GetComponentsInChildren<Graphic>(true))
            {
                // Only graphics enabled at collection time are kept, so re-enabling never shows
                // ones that were off then. IsChildOf also matches the transform itself, so a food
                // transform is excluded as well.
                if (graphic.enabled && !IsUnder(graphic.transform, foodParents) && graphics.Add(graphic))
                {
                    result.Add(graphic);
                }
            }
        }

        return result;
    }

    private static void AddTransform(List<Transform> list, Component component)
    {
        if (component != null)
        {
            list.Add(component.transform);
        }
    }

    private static void AddTransforms(List<Transform> list, IEnumerable<Component> components)
    {
        if (components == null)
        {
            return;
        }

        foreach (Component component in components)
        {
            AddTransform(list, component);
        }
    }

    private static bool IsUnder(Transform transform, List<Transform> parents)
    {
        foreach (Transform parent in parents)
        {
            if (transform.IsChildOf(parent))
            {
                return true;
            }
        }

        return false;
    }

    private static void UpdateResourceBars(Hud hud, Player player)
    {
        if (hud.m_staminaText != null)
        {
            // Both values round up, so 12.3 of 100 shows as "13 / 100".
            hud.m_staminaText.text = Format(player.GetStamina(), player.GetMaxStamina());
        }

        if (hud.m_eitrText != null)
        {
            hud.m_eitrText.text = Format(player.GetEitr(), player.GetMaxEitr());
        }

        _staminaHeight.Apply(Plugin.StaminaHeight.Value);
        Place(hud.m_staminaBar2Root, Plugin.StaminaPlacement);

        if (Plugin.StaminaAlwaysVisible.Value && hud.m_staminaAnimator != null)
        {
            // Setting Visible every frame holds the fade animator in its shown state.
            hud.m_staminaAnimator.SetBool("Visible", true);
        }

        if (_eitrHeight != null)
        {
            _eitrHeight.Apply(Plugin.EitrHeight.Value);
            Place(hud.m_eitrBarRoot, Plugin.EitrPlacement);
        }

        // Leave it hidden when the player has no Eitr.
        if (Plugin.EitrAlwaysVisible.Value && hud.m_eitrAnimator != null && player.GetMaxEitr() > 0f)
        {
            // The max Eitr check keeps the bar hidden while the player has no Eitr.
            hud.m_eitrAnimator.SetBool("Visible", true);
        }
    }

    // Moves a bar by its offset at the vanilla position, or snaps it to another anchor.
    private static void Place(RectTransform bar, BarPlacement placement)
    {
        ScreenAnchor anchor = placement.Anchor.Value;
        float x = placement.OffsetX.Value;
        float y = placement.OffsetY.Value;
        // BottomCenter adds the offsets to the bar's current anchoredPosition; every other anchor
        // computes an absolute position through SnapTo.
        if (anchor == ScreenAnchor.BottomCenter)
        {
            Vector2 position = bar.anchoredPosition;
            position.x += x;
            position.y += y;
            bar.anchoredPosition = position;
            return;
        }

        SnapTo(bar, anchor, x, y);
    }

    // Positions a RectTransform at a named screen point relative to the canvas.
    private static void SnapTo(RectTransform bar, ScreenAnchor anchor, float offsetX, float offsetY)
    {
        if (_canvas == null)
        {
            return;
        }

        Rect screen = _canvas.rect;
        Rect size = bar.rect;
        Vector2 pivot = bar.pivot;
        float x;
        switch (anchor)
        {
            case ScreenAnchor.TopLeft:
            case ScreenAnchor.MiddleLeft:
            case ScreenAnchor.BottomLeft:
                // The left edge lands EdgeMargin inside the canvas, shifted by the pivot's share
                // of the width: with xMin -960, width 200 and pivot 0.5, x = -960 + 10 + 100 =
                // -850.
                x = screen.xMin + EdgeMargin + (pivot.x * size.width);
                break;
            case ScreenAnchor.TopRight:
            case ScreenAnchor.MiddleRight:
            case ScreenAnchor.BottomRight:
                x = screen.xMax - EdgeMargin - ((1f - pivot.x) * size.width);
                break;
            default:
                // Centre anchors place the bar's midpoint on the canvas centre, corrected for the
                // pivot.
                x = screen.center.x + ((pivot.x - 0.5f) * size.width);
                break;
        }

        float y;
        switch (anchor)
        {
            case ScreenAnchor.TopLeft:
            case ScreenAnchor.TopCenter:
            case ScreenAnchor.TopRight:
                // The top edge sits EdgeMargin below the canvas top, by the same pivot logic as
                // the horizontal case.
                y = screen.yMax - EdgeMargin - ((1f - pivot.y) * size.height);
                break;
            case ScreenAnchor.BottomLeft:
            case ScreenAnchor.BottomCenter:
            case ScreenAnchor.BottomRight:
                y = screen.yMin + EdgeMargin + (pivot.y * size.height);
                break;
            default:
                y = screen.center.y + ((pivot.y - 0.5f) * size.height);
                break;
        }

        // The canvas-space point goes through world space into the bar's parent space, so the
        // result holds whatever transforms lie between; the bar's z is kept.
        Vector3 world = _canvas.TransformPoint(new Vector3(x + offsetX, y + offsetY, 0f));
        Vector3 parentLocal = bar.parent.InverseTransformPoint(world);
        bar.localPosition = new Vector3(parentLocal.x, parentLocal.y, bar.localPosition.z);
    }

    private static string Format(float current, float max)
    {
        return Mathf.CeilToInt(current) + " / " + Mathf.CeilToInt(max);
    }

    private static void UpdateHealthBar(Hud hud, Player player)
    {
        if (!Plugin.Enabled.Value)
        {
            if (_root != null)
            {
                _root.gameObject.SetActive(false);
            }

            return;
        }

        if (!EnsureCreated(hud))
        {
            return;
        }

        _root.gameObject.SetActive(true);

        // A floor of 1 keeps health / max from dividing by zero.
        float max = Mathf.Max(player.GetMaxHealth(), 1f);
        float health = player.GetHealth();

        // 32 px per 25 max health, scaled by the width multiplier.
        float fill = Mathf.Ceil((max / 25f) * 32f * Plugin.WidthMultiplier.Value);

        // Max 100 at multiplier 1 gives fill = ceil(4 × 32) = 128 and a root of 144; max 110 gives
        // ceil(140.8) = 141.
        _root.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, fill + BorderBuffer);
        _fast.SetWidth(fill);
        _slow.SetWidth(fill);
        _fast.SetValue(health / max);
        _slow.SetValue(health / max);
        _text.text = Format(health, max);

        // Apply returns at once when the factor is unchanged, so calling it every frame costs
        // little.
        _healthHeight.Apply(Plugin.HealthHeight.Value);

        if (_animator != null)
        {
            _animator.SetBool("Visible", true);
        }

        // Positioning comes last because it reads the root's height, which was just set.
        Position(hud, player);
    }

    private static void Position(Hud hud, Player player)
    {
        BarPlacement placement = Plugin.HealthPlacement;
        if (placement.Anchor.Value != ScreenAnchor.BottomCenter)
        {
            SnapTo(_root, placement.Anchor.Value, placement.OffsetX.Value, placement.OffsetY.Value);
            return;
        }

        Transform space = _root.parent;
        // Edges are measured in the clone's parent space, the same space the clone's localPosition
        // uses.
        float topEdge = TopEdge(space, hud.m_staminaBar2Root);
        // The Eitr bar counts only when the player has Eitr, which matches when its fade is forced
        // visible.
        if (player.GetMaxEitr() > 0f && hud.m_eitrBarRoot != null)
        {
            topEdge = Mathf.Max(topEdge, TopEdge(space, hud.m_eitrBarRoot));
        }

        Vector3 local = _root.localPosition;
        // x follows the stamina root's pivot position, plus the configured offset.
        local.x = space.InverseTransformPoint(hud.m_staminaBar2Root.position).x + placement.OffsetX.Value;
        // Adding the pivot's share of the height puts the bottom edge at topEdge + gap: with
        // topEdge 50, gap 4, pivot 0.5 and height 20, y = 64 and the bottom is at 54.
        local.y = topEdge + Plugin.VerticalGap.Value + placement.OffsetY.Value + (_root.pivot.y * _root.rect.height);
        _root.localPosition = local;
    }

    private static float TopEdge(Transform space, RectTransform bar)
    {
        // The pivot's position plus the part of the rect above the pivot gives the top edge.
        return space.InverseTransformPoint(bar.position).y + ((1f - bar.pivot.y) * bar.rect.height);
    }

    private static bool EnsureCreated(Hud hud)
    {
        if (_failed)
        {
            return false;
        }

        if (_root != null)
        {
            return true;
        }

        // Clone at vanilla height, then restore the configured stamina height.
        RectTransform stamina = hud.m_staminaBar2Root;
        _staminaHeight.Apply(1f);
        // The clone shares the stamina bar's parent, so Position and SnapTo work in the same
        // parent space as the stamina bar.
        GameObject clone = Object.Instantiate(stamina.gameObject, stamina.parent);
        _staminaHeight.Apply(Plugin.StaminaHeight.Value);

        clone.name = "SidewaysHealthBar";
        var root = (RectTransform)clone.transform;

        // The clone has the same hierarchy, so parts are found by following the original's sibling
        // indices.
        GuiBar fast = Mirror(stamina, root, hud.m_staminaBar2Fast);
        GuiBar slow = Mirror(stamina, root, hud.m_staminaBar2Slow);
        TMPro.TMP_Text text = Mirror(stamina, root, hud.m_staminaText);

        // Missing parts destroy the clone, and _failed stops any retry for this Hud.
        if (fast == null || slow == null || text == null)
        {
            Object.Destroy(clone);
            _failed = true;
            return false;
        }

        ApplyHealthLook(fast, hud.m_healthBarFast);
        ApplyHealthLook(slow, hud.m_healthBarSlow);

        _root = root;
        // This baseline is taken from the clone at vanilla height, so a health factor of 1 means
        // vanilla height.
        _healthHeight = new BarHeight(root);
        _fast = fast;
        _slow = slow;
        _text = text;
        // The animator is optional; a null one only skips forcing visibility.
        _animator = Mirror(stamina, root, hud.m_staminaAnimator);

        return true;
    }

    // Give the clone the vanilla health fill's sprite, material and colour.
    private static void ApplyHealthLook(GuiBar target, GuiBar healthBar)
    {
        var image = target.m_bar.GetComponent<Image>();
        var source = healthBar.m_bar.GetComponent<Image>();
        // When either Image is missing, the clone keeps the stamina look.
        if (image == null || source == null)
        {
            return;
        }

        image.sprite = source.sprite;
        image.type = source.type;
        image.material = source.material;
        image.color = source.color;
    }

    // Find the clone of 'original' inside 'cloneRoot', following the same child-index path.
    private static T Mirror<T>(Transform sourceRoot, Transform cloneRoot, T original) where T : Component
    {
        if (original == null)
        {
            return null;
        }

        // Indices are pushed leaf-first and a Stack enumerates last-in first, so the walk starts
        // at the root: child 2 of child 0 is walked 0, then 2.
        var path = new Stack<int>();
        Transform current = original.transform;
        while (current != sourceRoot)
        {
            // Reaching the top without meeting sourceRoot means the original is outside it, so
            // there is no counterpart.
            if (current == null)
            {
                return null;
            }

            path.Push(current.GetSiblingIndex());
            current = current.parent;
        }

        Transform result = cloneRoot;
        foreach (int index in path)
        {
            result = result.GetChild(index);
        }

        return result.GetComponent<T>();
    }
}
