// Stand-in for Unity's UI module (UnityEngine.UI): the graphics that the plugin hides, recolours and reads.
namespace UnityEngine.UI;

public class Graphic : MonoBehaviour
{
    public Material material;
    public Color color;
}

public sealed class Image : Graphic
{
    public enum Type
    {
        Simple,
        Sliced,
        Tiled,
        Filled,
    }

    public Sprite sprite;
    public Type type;
}
