namespace Dalrolin.Rendering
{
    /// <summary>
    /// The kind of value a material property holds, so a queued value is sent to the matching
    /// setter. None marks an unused slot.
    /// </summary>
    public enum MaterialProperties
    {
        None,
        Float,
        Colour,
        Texture,
        Vector,
        Matrix
    }
}
