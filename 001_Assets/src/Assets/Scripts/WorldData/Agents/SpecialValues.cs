namespace Assets.Scripts.WorldData.Agents
{
    /// <summary>
    /// Keys of the extra facts a light agent (a survivor turned away) keeps about itself.
    /// </summary>
    public enum SpecialValues
    {
        OCCUPATION,
        REJECTION_REASON
    }
}
