namespace Engineer.PostProcess
{
    /// <summary>
    /// Named passes of the "Hidden/Engineer/Perception Effects Shader". Passes 0, 3 and 4 (bleach
    /// bypass, chromatic aberration and radial blur) are used by number in
    /// PlayerPerceptionImageEffects.
    /// </summary>
    public enum ShaderPasses
    {
        BlurPass = 1,
        ReturnPass = 2,
        TransitionPass = 5,
        MultiplyPass = 6,
        BlurredVisionPass = 7
    }
}
