namespace System
{
    /// <summary>
    /// A switch on an object's type: <c>TypeStatements.Switch(x).Case&lt;A&gt;(...).Default(...)</c>.
    /// The first Case whose type the object is an instance of runs, and no later one does;
    /// Default runs only when no Case matched.
    /// </summary>
    public static class TypeStatements
    {
        public static TypeSwitch Switch(object value)
        {
            return new TypeSwitch(value);
        }

        public sealed class TypeSwitch
        {
            private readonly object value;
            private bool matched;

            internal TypeSwitch(object value)
            {
                this.value = value;
            }

            public TypeSwitch Case<T>(Action action)
            {
                return Run(value is T, action);
            }

            /// <summary>
            /// Matches an instance of either type.
            /// </summary>
            public TypeSwitch Case<T1, T2>(Action action)
            {
                return Run(value is T1 || value is T2, action);
            }

            public void Default(Action action)
            {
                Run(true, action);
            }

            private TypeSwitch Run(bool isMatch, Action action)
            {
                if (!matched && isMatch)
                {
                    matched = true;
                    action();
                }
                return this;
            }
        }
    }
}
