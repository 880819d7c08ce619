// The host's part: loads the plugin as BepInEx does, sets the local player from the command line, builds the
// game's HUD, runs two frames and prints what the HUD then shows.
using System;
using System.Globalization;
using System.Linq;
using SidewaysHealthBar;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

float[] values = args.Select(arg => float.TryParse(arg, NumberStyles.Float, CultureInfo.InvariantCulture, out float value) ? value : float.NaN).ToArray();
if (values.Length != 6 || values.Any(float.IsNaN))
{
    Console.Error.WriteLine("usage: dotnet run --project example -- <health> <max health> <stamina> <max stamina> <eitr> <max eitr>");
    return 1;
}

new GameObject("BepInEx").AddComponent<Plugin>();
Player.m_localPlayer = new Player(values[0], values[1], values[2], values[3], values[4], values[5]);
Hud hud = new GameObject("Hud").AddComponent<Hud>();
hud.gameObject.SendMessage("Update");
hud.gameObject.SendMessage("Update");

var canvas = (RectTransform)hud.m_staminaBar2Root.parent;
RectTransform health = canvas.GetComponentsInChildren<RectTransform>(true).FirstOrDefault(rect => rect.gameObject.name == "SidewaysHealthBar");
Console.WriteLine(Show("Sideways health bar", health));
Console.WriteLine(Show("Stamina bar", hud.m_staminaBar2Root));
Console.WriteLine(Show("Eitr bar", hud.m_eitrBarRoot));
Console.WriteLine("Original health bar: " + Shown(hud.m_healthBarRoot.GetComponentsInChildren<Graphic>(true).Where(graphic => !graphic.transform.IsChildOf(hud.m_foodBarRoot)).ToArray()));
Console.WriteLine("Food row: " + Shown(hud.m_foodBarRoot.GetComponentsInChildren<Graphic>(true)));
return 0;

// One line a bar: shown or hidden, its rect from the canvas's bottom left, its text, its fill and its animator.
string Show(string label, RectTransform bar)
{
    if (bar == null)
    {
        return label + ": none";
    }

    Rect rect = bar.rect;
    Vector3 pivot = canvas.InverseTransformPoint(bar.position);
    float left = pivot.x + rect.xMin - canvas.rect.xMin;
    float bottom = pivot.y + rect.yMin - canvas.rect.yMin;
    return string.Format(CultureInfo.InvariantCulture, "{0}: {1}, rect ({2}, {3}, {4} x {5}), text \"{6}\", fill {7}, animator Visible {8}",
        label, bar.gameObject.activeSelf ? "shown" : "hidden", left, bottom, rect.width, rect.height,
        bar.GetComponentsInChildren<TMP_Text>(true)[0].text, bar.GetComponentsInChildren<GuiBar>(true)[0].m_bar.rect.width,
        bar.GetComponent<Animator>().GetBool("Visible"));
}

static string Shown(Graphic[] graphics) => graphics.Count(graphic => graphic.enabled) + " of " + graphics.Length + " graphics shown";
