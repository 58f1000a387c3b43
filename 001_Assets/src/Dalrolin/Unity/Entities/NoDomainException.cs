/*
 * Defines a serializable exception for when no domain exists, with the three usual constructors,
 * and replaces an empty message with a fixed default text.
 */
using System;

namespace Dalrolin.Unity.Entities
{

    [Serializable]
    public class NoDomainException
        : Exception
    {

        public NoDomainException()
        {

        }

        public NoDomainException(string message)
            : base(message)
        {

        }

        public NoDomainException(string message, Exception inner)
            : base(message, inner)
        {

        }

        public override string Message
        {
            get
            {
                // An empty base message is replaced by the fixed text, and any other message is
                // returned unchanged.
                if (string.IsNullOrEmpty(base.Message))
                {
                    return "No domain exists.";
                }
                else
                {
                    return base.Message;
                }
            }
        }

    }

}
