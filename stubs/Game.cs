// Stand-in for the game's HUD and player, which can't be had here: a plain vanilla layout (a vertical health
// bar with its food row, and the horizontal stamina and Eitr bars) and the frame that drives the bars.
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Awake builds the vanilla layout on a 1920 × 1080 canvas: a health root at the bottom left
/// holding two health GuiBars, a text and a food row of three slots, then the stamina and Eitr bars
/// from HorizontalBar, which share one fill sprite and material, while health has its own. Update
/// reads Player.m_localPlayer each frame and, for stamina and Eitr only, has UpdateBar set a fill
/// width of ceil(max / 25 × 32), add 16 px of border to the root, fill to current / max(max, 1),
/// write ceil(current) as text, set Visible while current &lt; max and put the root back on its
/// spot. For max 100 that is 128 px of fill in a 144 px root.
/// </summary>
public class GuiBar : MonoBehaviour
{
    public RectTransform m_bar;
    private float _width;
    private float _value = 1f;

    public void SetWidth(float width)
    {
        _width = width;
        Resize();
    }

    public void SetValue(float value)
    {
        _value = value;
        Resize();
    }

    // The fill's width is width × value.
    private void Resize() => m_bar.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, _width * _value);
}

public class Player
{
    public static Player m_localPlayer;

    private readonly float _health;
    private readonly float _maxHealth;
    private readonly float _stamina;
    private readonly float _maxStamina;
    private readonly float _eitr;
    private readonly float _maxEitr;

    public Player(float health, float maxHealth, float stamina, float maxStamina, float eitr, float maxEitr)
    {
        _health = health;
        _maxHealth = maxHealth;
        _stamina = stamina;
        _maxStamina = maxStamina;
        _eitr = eitr;
        _maxEitr = maxEitr;
    }

    public float GetHealth() => _health;
    public float GetMaxHealth() => _maxHealth;
    public float GetStamina() => _stamina;
    public float GetMaxStamina() => _maxStamina;
    public float GetEitr() => _eitr;
    public float GetMaxEitr() => _maxEitr;
}

public class Hud : MonoBehaviour
{
    private const float BarHeight = 24f;
    private static readonly Vector2 StaminaSpot = new Vector2(0f, 120f);
    private static readonly Vector2 EitrSpot = new Vector2(0f, 150f);

    public RectTransform m_healthBarRoot;
    public GuiBar m_healthBarFast;
    public GuiBar m_healthBarSlow;
    public TMP_Text m_healthText;
    public RectTransform m_foodBarRoot;
    public Image m_foodBaseBar;
    public Image m_foodIcon;
    public TMP_Text m_foodText;
    public Image[] m_foodBars = new Image[3];
    public Image[] m_foodIcons = new Image[3];
    public TMP_Text[] m_foodTime = new TMP_Text[3];

    public RectTransform m_staminaBar2Root;
    public Animator m_staminaAnimator;
    public GuiBar m_staminaBar2Fast;
    public GuiBar m_staminaBar2Slow;
    public TMP_Text m_staminaText;

    public RectTransform m_eitrBarRoot;
    public Animator m_eitrAnimator;
    public GuiBar m_eitrBarFast;
    public GuiBar m_eitrBarSlow;
    public TMP_Text m_eitrText;

    private void Awake()
    {
        var canvas = (RectTransform)new GameObject("HudRoot", typeof(RectTransform), typeof(Canvas)).transform;
        canvas.SetParent(transform);
        canvas.sizeDelta = new Vector2(1920f, 1080f);

        // The vertical health bar at the bottom left, its food row inside it.
        var health = new Sprite { name = "HealthFill" };
        var healthMaterial = new Material { name = "HealthMaterial" };
        var red = new Color(0.8f, 0.1f, 0.1f, 1f);
        m_healthBarRoot = Place(Add<Image>("HealthBar", canvas).transform, new Vector2(0f, 0f), new Vector2(60f, 160f), new Vector2(40f, 250f));
        m_healthBarFast = Bar("HealthFast", m_healthBarRoot, health, healthMaterial, red, 0f);
        m_healthBarSlow = Bar("HealthSlow", m_healthBarRoot, health, healthMaterial, red, 0f);
        m_healthText = Add<TMP_Text>("HealthText", m_healthBarRoot);
        m_foodBarRoot = (RectTransform)Add<Image>("FoodBar", m_healthBarRoot).transform;
        m_foodBaseBar = m_foodBarRoot.GetComponent<Image>();
        m_foodIcon = Add<Image>("FoodIcon", m_foodBarRoot);
        m_foodText = Add<TMP_Text>("FoodText", m_foodBarRoot);
        for (int i = 0; i < 3; i++)
        {
            m_foodBars[i] = Add<Image>("Food" + i, m_foodBarRoot);
            m_foodIcons[i] = Add<Image>("Icon", m_foodBars[i].transform);
            m_foodTime[i] = Add<TMP_Text>("Time", m_foodBars[i].transform);
        }

        var stamina = new Sprite { name = "StaminaFill" };
        var staminaMaterial = new Material { name = "StaminaMaterial" };
        m_staminaBar2Root = HorizontalBar("StaminaBar", canvas, StaminaSpot, stamina, staminaMaterial, new Color(1f, 0.8f, 0.2f, 1f),
            out m_staminaAnimator, out m_staminaBar2Fast, out m_staminaBar2Slow, out m_staminaText);
        m_eitrBarRoot = HorizontalBar("EitrBar", canvas, EitrSpot, stamina, staminaMaterial, new Color(0.6f, 0.3f, 1f, 1f),
            out m_eitrAnimator, out m_eitrBarFast, out m_eitrBarSlow, out m_eitrText);
    }

    // Anchored at bottom centre: a background that stretches over it with a 2 px border, then fast, slow and
    // text, each of a fixed height and so anchored vertically at one point.
    private static RectTransform HorizontalBar(string name, Transform canvas, Vector2 spot, Sprite sprite, Material material, Color color,
        out Animator animator, out GuiBar fast, out GuiBar slow, out TMP_Text text)
    {
        var root = (RectTransform)new GameObject(name, typeof(RectTransform), typeof(Animator)).transform;
        root.SetParent(canvas);
        Place(root, new Vector2(0.5f, 0f), spot, new Vector2(176f, BarHeight)).pivot = new Vector2(0.5f, 0f);
        RectTransform background = Place(Add<Image>("Background", root).transform, new Vector2(0f, 0f), new Vector2(0f, 0f), new Vector2(4f, 4f));
        background.anchorMax = new Vector2(1f, 1f);
        animator = root.GetComponent<Animator>();
        fast = Bar("Fast", root, sprite, material, color, BarHeight / 2f);
        slow = Bar("Slow", root, sprite, material, color, BarHeight / 2f);
        text = Add<TMP_Text>("Text", root);
        Stretch(text.transform, BarHeight / 2f, BarHeight);
        return root;
    }

    // A GuiBar 8 px in from its parent's sides, with its fill growing from the left.
    private static GuiBar Bar(string name, Transform parent, Sprite sprite, Material material, Color color, float y)
    {
        var bar = Add<GuiBar>(name, parent);
        Stretch(bar.transform, y, 16f).sizeDelta = new Vector2(-16f, 16f);
        var fill = Add<Image>("Fill", bar.transform);
        fill.sprite = sprite;
        fill.material = material;
        fill.color = color;
        bar.m_bar = Place(fill.transform, new Vector2(0f, 0.5f), new Vector2(0f, 0f), new Vector2(0f, 16f));
        bar.m_bar.pivot = new Vector2(0f, 0.5f);
        return bar;
    }

    private static T Add<T>(string name, Transform parent) where T : Component
    {
        var part = new GameObject(name, typeof(RectTransform), typeof(T));
        part.transform.SetParent(parent);
        return part.GetComponent<T>();
    }

    private static RectTransform Place(Transform part, Vector2 anchor, Vector2 position, Vector2 size)
    {
        var rect = (RectTransform)part;
        rect.anchorMin = anchor;
        rect.anchorMax = anchor;
        rect.anchoredPosition = position;
        rect.sizeDelta = size;
        return rect;
    }

    // Stretched across its parent's width, anchored vertically at the parent's bottom.
    private static RectTransform Stretch(Transform part, float y, float height)
    {
        RectTransform rect = Place(part, new Vector2(0f, 0f), new Vector2(0f, y), new Vector2(0f, height));
        rect.anchorMax = new Vector2(1f, 0f);
        return rect;
    }

    // As the game does each frame; with no local player it does nothing.
    private void Update()
    {
        Player player = Player.m_localPlayer;
        if (player == null)
        {
            return;
        }

        UpdateBar(m_staminaBar2Root, m_staminaBar2Fast, m_staminaBar2Slow, m_staminaText, m_staminaAnimator, player.GetStamina(), player.GetMaxStamina(), StaminaSpot);
        UpdateBar(m_eitrBarRoot, m_eitrBarFast, m_eitrBarSlow, m_eitrText, m_eitrAnimator, player.GetEitr(), player.GetMaxEitr(), EitrSpot);
    }

    private static void UpdateBar(RectTransform root, GuiBar fast, GuiBar slow, TMP_Text text, Animator animator, float current, float max, Vector2 spot)
    {
        float width = Mathf.Ceil(max / 25f * 32f);
        root.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, width + 16f);
        fast.SetWidth(width);
        slow.SetWidth(width);
        float value = current / Mathf.Max(max, 1f);
        fast.SetValue(value);
        slow.SetValue(value);
        text.text = Mathf.CeilToInt(current).ToString();
        animator.SetBool("Visible", current < max);
        // Each bar goes back to its own vanilla spot every frame.
        root.anchoredPosition = spot;
    }
}
