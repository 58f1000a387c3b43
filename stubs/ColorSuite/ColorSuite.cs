// Stand-in for Colorful ColorSuite (the colour-grading image effect): keeps its settings, draws nothing.
using UnityEngine;

public class ColorSuite : MonoBehaviour
{
    [SerializeField] private float _saturation = 1f;

    /// <summary>Colour saturation of the image: 0 grey, 1 unchanged.</summary>
    public float saturation
    {
        get { return _saturation; }
        set { _saturation = value; }
    }
}
