namespace Dalrolin.Text
{
    using System;
    using System.Collections.Generic;
    using System.Text;
    using Dalrolin.Core;

    /// <summary>
    /// Filler text made from the content's word families. Words on the banned list are never
    /// generated.
    /// </summary>
    public static class TextGeneration
    {
        private static HashSet<string> bannedWords = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Replaces the banned list; words compare without regard to case.
        /// </summary>
        public static void LoadBannedList(IEnumerable<string> words)
        {
            bannedWords = new HashSet<string>(words, StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Makes sentences of words drawn at random from one themed family.
        /// </summary>
        public class ThemedWords
        {
            private readonly List<string> words = new List<string>();

            public ThemedWords(List<string> themedWords)
            {
                foreach (string word in themedWords)
                {
                    if (!string.IsNullOrEmpty(word) && !bannedWords.Contains(word))
                    {
                        words.Add(word);
                    }
                }
            }

            /// <summary>
            /// A sentence of the given number of words, the first capitalised, with no closing
            /// punctuation; empty when the family has no usable words.
            /// </summary>
            public string GenerateSentence(int wordCount)
            {
                StringBuilder sentence = new StringBuilder();
                for (int i = 0; i < wordCount && words.Count > 0; i++)
                {
                    string word = words[Rng.Range(0, words.Count)];
                    if (i == 0)
                    {
                        word = char.ToUpper(word[0]) + word.Substring(1);
                    }
                    else
                    {
                        sentence.Append(' ');
                    }
                    sentence.Append(word);
                }
                return sentence.ToString();
            }
        }
    }
}
