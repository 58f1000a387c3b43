/*
 * Rewrites line breaks in text and joins string lists into one string. Each method builds its
 * result in a pooled SharedStringBuilder taken inside a using block, so the builder goes back to
 * the pool once the method returns. Both line-break methods split on '\n' and '\r' and drop empty
 * pieces, so runs of breaks and blank lines collapse into one separator.
 */
namespace Dalrolin.Text
{
    using System;
    using System.Collections.Generic;

    public static class Formatting
    {
        public static readonly char[] SingleSpaceCharacterArray = new char[] { ' ' };
        public static readonly char[] LineBreakCharacterArray = new char[] { '\n', '\r' };

        public static string SingleToDoubleLineBreaks(this string text)
        {
            // Empty text throws as well as null, and both raise ArgumentNullException.
            if (string.IsNullOrEmpty(text))
            {
                throw new ArgumentNullException("Text cannot be null.");
            }

            // Only '\n' is searched for, so text whose only breaks are '\r' comes back unchanged.
            if (text.IndexOf(LineBreakCharacterArray[0]) < 0)
            {
                return text;
            }

            // Example: "a\r\n\r\nb" splits into "a" and "b" and becomes "a\n\nb".
            string[] brokenText = text.Split(LineBreakCharacterArray, StringSplitOptions.RemoveEmptyEntries);

            using (var sb = SharedStringBuilder.GetSharedStringBuilder())
            {
                for (int i = 0; i < brokenText.Length; i++)
                {
                    sb.Append(brokenText[i]);
                    if (i < brokenText.Length - 1)
                    {
                        sb.Append("\n\n");
                    }
                }

                // ToString runs before the using block disposes the builder, and disposal clears
                // it, so the string has to be taken here.
                return sb.ToString();
            }
        }

        public static string LineBreaksToSpaces(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                throw new ArgumentNullException("Text cannot be null.");
            }

            if (text.IndexOf(LineBreakCharacterArray[0]) < 0)
            {
                return text;
            }

            string[] brokenText = text.Split(LineBreakCharacterArray, StringSplitOptions.RemoveEmptyEntries);

            using (var sb = SharedStringBuilder.GetSharedStringBuilder())
            {
                for (int i = 0; i < brokenText.Length; i++)
                {
                    sb.Append(brokenText[i]);
                    if (i < brokenText.Length - 1)
                    {
                        sb.Append(' ');
                    }
                }

                return sb.ToString();
            }
        }

        public static string StringListToString(this List<string> strings)
        {
            if (strings == null)
            {
                throw new ArgumentNullException("Strings cannot be null.");
            }

            if (strings.Count == 0)
            {
                return string.Empty;
            }

            using (var sb = SharedStringBuilder.GetSharedStringBuilder())
            {
                for (int i = 0; i < strings.Count; i++)
                {
                    sb.Append(strings[i]);
                    sb.AppendLine();
                }
                // Removes the newline after the last entry along with any trailing whitespace of
                // that entry, so ["a", "b "] gives "a\nb".
                sb.TrimEnd();

                return sb.ToString();
            }
        }
    }
}
