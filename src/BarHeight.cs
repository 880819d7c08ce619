using System.Collections.Generic;
using UnityEngine;

namespace SidewaysHealthBar;

// Scales a hud bar's height by resizing every vertically-anchored RectTransform inside it (background,
// fill, fades, ...) proportionally, and repositioning the non-root ones so they stay anchored to the
// root. 1.0 restores the sizes captured at construction.
internal sealed class BarHeight
{
    private readonly RectTransform _root;
    private readonly List<RectTransform> _rects = new List<RectTransform>();
    private readonly List<float> _sizes = new List<float>();
    private readonly List<float> _positions = new List<float>();

    private float _applied = 1f;

    internal BarHeight(RectTransform root)
    {
        _root = root;
        foreach (RectTransform rect in root.GetComponentsInChildren<RectTransform>(true))
        {
            // Only rects whose vertical anchors coincide carry their height in sizeDelta.y;
            // stretched ones follow their parent and would be scaled twice.
            if (!Mathf.Approximately(rect.anchorMin.y, rect.anchorMax.y))
            {
                continue;
            }

            _rects.Add(rect);
            // Sizes and positions are captured once, so each Apply scales from these originals
            // rather than compounding on the last factor.
            _sizes.Add(rect.sizeDelta.y);
            _positions.Add(rect.anchoredPosition.y);
        }
    }

    internal void Apply(float factor)
    {
        // Skipping repeats keeps the per-frame call cheap and leaves the rects untouched while the
        // factor is unchanged.
        if (Mathf.Approximately(factor, _applied))
        {
            return;
        }

        _applied = factor;
        for (int i = 0; i < _rects.Count; i++)
        {
            RectTransform rect = _rects[i];
            // A captured rect can be destroyed later; Unity's null check covers that and the rest
            // are still scaled.
            if (rect == null)
            {
                continue;
            }

            Vector2 size = rect.sizeDelta;
            size.y = _sizes[i] * factor;
            rect.sizeDelta = size;

            // The root keeps its own position so callers can place it; only its children move with
            // the factor, e.g. a child at y=6 goes to y=12 at 2.0.
            if (rect != _root)
            {
                Vector2 position = rect.anchoredPosition;
                position.y = _positions[i] * factor;
                rect.anchoredPosition = position;
            }
        }
    }
}
