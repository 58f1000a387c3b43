/*
 * Pools StringBuilder wrappers in a static stack so callers can borrow one, append into it and
 * hand it back by disposing it. The first Get fills the stack with four builders of capacity 1024,
 * and Get adds another whenever the stack runs dry, so borrowing never fails. A set of lent-out
 * wrappers ensures that only those go back to the stack, and each is cleared on the way in.
 * Callers must read ToString before disposing, because release empties the builder.
 */
namespace Dalrolin.Text
{
    using Core;
    using System;
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;
    using System.Text;

    public class SharedStringBuilder : IDisposable
    {
        private static Stack<SharedStringBuilder> sharedStringBuilders;
        /// <summary>
        /// Holds the builders currently lent out. Release removes the wrapper from this set, so a
        /// second Dispose of the same wrapper finds nothing and returns without pushing it twice.
        /// </summary>
        private static HashSet<SharedStringBuilder> liveSharedStringBuilders = new HashSet<SharedStringBuilder>();

        private static bool initialised = false;

        public readonly StringBuilder StringBuilder;

        /// <summary>
        /// With addOneIfEmpty false it creates the stack if needed but never adds a builder.
        /// </summary>
        private static void InitialiseSharedStringBuilders(bool addOneIfEmpty = true)
        {
            if (!initialised)
            {
                sharedStringBuilders = new Stack<SharedStringBuilder>(8);
                for (int i = 0; i < 4; i++)
                {
                    sharedStringBuilders.Push(new SharedStringBuilder(new StringBuilder(1024)));
                }

                initialised = true;
            }

            if (addOneIfEmpty && sharedStringBuilders.Count == 0)
            {
                sharedStringBuilders.Push(new SharedStringBuilder(new System.Text.StringBuilder(1024)));
            }
        }

        private SharedStringBuilder() { }
        private SharedStringBuilder(StringBuilder sb)
        {
            this.StringBuilder = sb;
        }

        public void Dispose()
        {
            ReleaseSharedStringBuilder(this);
        }

        public static SharedStringBuilder GetSharedStringBuilder()
        {
            InitialiseSharedStringBuilders();

            // Pop cannot fail here because the call above pushed a new builder if the stack was
            // empty.
            var sb = sharedStringBuilders.Pop();
            liveSharedStringBuilders.Add(sb);

            return sb;
        }

        public static void ReleaseSharedStringBuilder(SharedStringBuilder sb)
        {
            if (!liveSharedStringBuilders.Remove(sb))
            {
                // This should be false when shutting down (coming from OnDestroy), or
                // if a component that has created a SharedStringBuilder is not attached
                // to a game object that has been deactivated
                return;
            }

            InitialiseSharedStringBuilders(false);
            // Clearing sets Length to 0, which keeps the builder's capacity for the next borrower.
            sb.Clear();
            sharedStringBuilders.Push(sb);
        }

        public SharedStringBuilder Append(string value)
        {
            this.StringBuilder.Append(value);
            return this;
        }

        public SharedStringBuilder Append(char value)
        {
            this.StringBuilder.Append(value);
            return this;
        }

        public SharedStringBuilder AppendFormat(string format, object arg0)
        {
            this.StringBuilder.AppendFormat(format, arg0);
            return this;
        }

        public SharedStringBuilder AppendFormat(string format, object arg0, object arg1)
        {
            this.StringBuilder.AppendFormat(format, arg0, arg1);
            return this;
        }

        public SharedStringBuilder AppendFormat(string format, object arg0, object arg1, object arg2)
        {
            this.StringBuilder.AppendFormat(format, arg0, arg1, arg2);
            return this;
        }

        public SharedStringBuilder AppendFormat(string format, params object[] args)
        {
            this.StringBuilder.AppendFormat(format, args);
            return this;
        }

        public SharedStringBuilder AppendLine()
        {
            // Appends only '\n', not the platform newline, on every platform.
            this.StringBuilder.Append("\n");
            return this;
        }

        public SharedStringBuilder AppendLines(int count)
        {
            // Zero or negative counts append nothing.
            if (count <= 0)
            {
                return this;
            }

            for (var i = 0; i < count; i++)
            {
                AppendLine();
            }
            return this;
        }

        public SharedStringBuilder TrimEnd()
        {
            // Scans back from the last character to the last non-whitespace one. For "ab \n", i
            // stops at 1 and Length becomes 2, giving "ab". Content that is all whitespace ends
            // with i at -1 and Length 0.
            int i = this.StringBuilder.Length - 1;
            for (; i >= 0; i--)
            {
                if (!char.IsWhiteSpace(this.StringBuilder[i]))
                {
                    break;
                }
            }

            // When nothing trails, i stays at Length - 1 and the builder is left untouched. An
            // empty builder also skips this, since -1 is not less than -1.
            if (i < this.StringBuilder.Length - 1)
            {
                this.StringBuilder.Length = i + 1;
            }

            return this;
        }

        public int Length
        {
            get { return this.StringBuilder.Length; }
            set { this.StringBuilder.Length = value; }
        }

        public bool IsEmpty
        {
            get { return this.StringBuilder.Length == 0; }
        }

        public void Clear()
        {
            this.StringBuilder.Length = 0;
        }

        public override string ToString()
        {
            return this.StringBuilder.ToString();
        }
    }
}
