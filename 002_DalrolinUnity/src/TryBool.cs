namespace Dalrolin.Core
{
    using System;

    /// <summary>
    /// A vote passed to the listeners of a "try" event: any listener can add false to veto the
    /// action, which goes ahead only when nobody did.
    /// </summary>
    public class TryBool
    {
        private bool vetoed;

        public static TryBool operator +(TryBool tryBool, bool vote)
        {
            if (!vote)
            {
                tryBool.vetoed = true;
            }
            return tryBool;
        }

        /// <summary>
        /// Raises the event with a fresh vote and reports whether any listener vetoed it.
        /// </summary>
        public static bool Fails(Action<TryBool> raise)
        {
            var tryBool = new TryBool();
            raise(tryBool);
            return tryBool.vetoed;
        }
    }
}
