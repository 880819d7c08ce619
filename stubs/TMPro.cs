// Stand-in for TextMeshPro (TMPro): a text graphic.
using UnityEngine.UI;

namespace TMPro;

public class TMP_Text : Graphic
{
    public string text;
}
