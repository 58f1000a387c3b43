namespace Dalrolin.Unity
{
    /// <summary>
    /// Names for the engine's numbered inputs.
    /// </summary>
    public static class UnityInput
    {
        public static class Mouse
        {
            /// <summary>
            /// The button numbers Input.GetMouseButton takes.
            /// </summary>
            public enum MouseButtons
            {
                LeftButton = 0,
                RightButton = 1
            }
        }
    }
}
