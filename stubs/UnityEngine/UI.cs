// A plain stand-in for Unity's UI, not Unity's code: the meters and pictures the scripts fill in.
namespace UnityEngine.UI;

public class Image : Behaviour
{
    float fill = 1;
    public Sprite sprite;

    public float fillAmount { get => fill; set => fill = Mathf.Clamp(value, 0, 1); }
}

public class Slider : Behaviour
{
    /// <summary>
    /// Unity's Slider clamps value to its range; this field takes any number.
    /// </summary>
    public float value;
}
