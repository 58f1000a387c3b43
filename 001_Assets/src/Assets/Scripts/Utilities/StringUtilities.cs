/*
 * Static string helpers for a Unity project: random lowercase strings, English phrasing (articles,
 * list joining with a conjunction, number words), case changes, and a plain-text table builder.
 * JoinAsString is the shared joiner that the list, sentence and table code all call. Reporter
 * collects rows and pads, truncates and aligns them into text, and SideBySide merges several
 * reporters into one keyed on each row's first cell. The number-word methods read fixed lookup
 * tables held in static fields. Encode and Decode are inverse transforms between text and Base64.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Assets.Scripts.Utilities
{
    public static class StringUtilities
    {
        /// <summary>
        /// One generator shared by every call to GenerateRandomString, so calls made close together
        /// still draw from one sequence.
        /// </summary>
        private static System.Random suRNG = new System.Random();

        /// <summary>
        /// Generate a random string of lower-case A-Z
        /// </summary>
        public static string GenerateRandomString (int length)
        {
            var builder = new StringBuilder();

            for (int i = 0; i < length; i++)
            {
                // Next's upper bound is exclusive, so codes 65..90 ('A'..'Z') are produced and
                // lowercased below; a length of zero or less yields "".
                builder.Append((char)suRNG.Next(65, 91));
            }

            return builder.ToString().ToLower();
        }

        private static char[] vowels = new char[]{ 'a', 'e', 'i', 'o', 'u' };
        public static bool StartsWithVowel (this string word)
        {
            // Only the first character is checked against five letters, so "hour" counts as a
            // consonant start and "yellow" does too; an empty string throws on the index and null
            // throws on ToLower.
            return vowels.Contains(word.ToLower()[0]);
        }

        public static string AorAn (this string word, bool appendWord = true)
        {
            // Null or empty input yields "" whether or not appendWord is set.
            if (word != null && word.Length > 0) {
                if (appendWord) {
                    if (word.StartsWithVowel()) {
                        return "an " + word;
                    } else {
                        return "a " + word;
                    }
                } else {
                    if (word.StartsWithVowel()) {
                        return "an";
                    } else {
                        return "a";
                    }
                }
            } else {
                return "";
            }
        }

        /// <summary>
        /// Returns "the word" when the count CountByElement records for the word is exactly 1,
        /// otherwise "a"/"an" via AorAn; a word absent from the counts throws.
        /// </summary>
        public static string AorAnOrThe(this string word, IEnumerable<string> words)
        {
            var counts = words.CountByElement();

            if (!counts.ContainsKey(word)) {
                throw new System.Exception("Can't find word - " + word + " - in word list: " + words.JoinAsString(","));
            }

            if (counts[word] == 1) {
                return "the " + word;
            } else {
                return word.AorAn();
            }
        }

        /// <summary>
        /// Same choice as the overload above, but with appendWord false only the article ("the",
        /// "a" or "an") is returned.
        /// </summary>
        public static string AorAnOrThe(this string word, IEnumerable<string> words, bool appendWord = true)
        {
            var counts = words.CountByElement();

            if (!counts.ContainsKey(word)) {
                throw new System.Exception("Can't find word - " + word + " - in word list: " + words.JoinAsString(","));
            }

            if (counts[word] == 1) {
                if (appendWord) {
                    return "the " + word;
                } else {
                    return "the";
                }
            } else {
                return word.AorAn(appendWord);
            }
        }

        /// <summary>
        /// Built on first use and then reused by later calls.
        /// </summary>
        private static Regex spacedTitlesRegex = null;
        public static string ToSpacedTitles(this string text)
        {
            if (spacedTitlesRegex == null) {
                // The first branch matches an uppercase letter right after a lowercase one; the
                // second matches an uppercase letter followed by a lowercase one, except at the
                // start. So "HealthPoints" becomes "Health Points" and "XMLParser" becomes "XML
                // Parser".
                spacedTitlesRegex = new Regex ("((?<=\\p{Ll})\\p{Lu})|((?!\\A)\\p{Lu}(?>\\p{Ll}))", RegexOptions.Compiled);
            }
            return spacedTitlesRegex.Replace(text, " $0");
        }

        public static bool ContainsIgnoreCase (this string @string, string substring)
        {
            // A null or empty substring returns false, whereas string.Contains returns true for
            // "".
            if (string.IsNullOrEmpty(substring)) {
                return false;
            }

            // Ordinal case-insensitive comparison, so no culture rules apply to the match.
            return @string.IndexOf(substring, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        public static string StringToTitleCase (string word)
        {
            if (string.IsNullOrEmpty(word)) {
                throw new System.Exception("Cannot convert null or zero-length string to proper case.");
            }

            // Only the first character is uppercased and the rest is kept as is, so "mcDonald"
            // becomes "McDonald".
            var firstLetter = word.Substring(0, 1).ToUpper();

            if (word.Length > 1) {
                firstLetter += word.Substring(1);
            }

            return firstLetter;
        }

        public static string SentenceToTitleCase(string sentence, char separator = ' ')
        {
            // Each piece goes through StringToTitleCase, so leading, trailing or doubled
            // separators create empty pieces, and those throw.
            return sentence.Split(separator).Select((substring) => StringToTitleCase(substring)).ToList().JoinAsString(Convert.ToString(separator));
        }

        /// <summary>
        /// FirstCharacterToLowerCase
        /// </summary>
        public static string FirstCharacterToLowerCase(this string s)
        {
            // Covers "" as well as single characters; null throws on Length.
            if (s.Length <= 1)
            {
                return s.ToLower();
            }

            var newChar = Convert.ToChar(s[0].ToString().ToLower());
            return s.ReplaceCharacter(0, newChar);
        }

        /// <summary>
        /// FirstCharacterToUpperCase
        /// </summary>
        public static string Capitalise(this string s)
        {
            if (s.Length <= 1)
            {
                return s.ToUpper();
            }

            var newChar = Convert.ToChar(s[0].ToString().ToUpper());
            return s.ReplaceCharacter(0, newChar);
        }

        /// <summary>
        /// The index must be within the text, or the StringBuilder indexer throws.
        /// </summary>
        public static string ReplaceCharacter(this string text, int index, char c)
        {
            StringBuilder sb = new StringBuilder(text);
            sb[index] = c;
            return sb.ToString();
        }

        public static string ToWrappedString(this string s, string prefix, string suffix, bool trim = true)
        {
            // Only the wrapped string is trimmed; prefix and suffix are used as given.
            return string.Concat(prefix, trim ? s.Trim() : s, suffix);
        }

        public static string ToWrappedString(this string s, System.Collections.Generic.Tuple<string, string> prefixSuffix, bool trim = true)
        {
            return string.Concat(prefixSuffix.First, trim ? s.Trim() : s, prefixSuffix.Second);
        }

        public static string[] ConvertToStringArray<T>(this IEnumerable<T> enumerable)
        {
            return enumerable.Select(x => x.ToString()).ToArray();
        }

        /// <summary>
        /// A null delimiter becomes "". With smartSpacing a non-empty delimiter gets a trailing
        /// space, so "," joins [1,2,3] as "1, 2, 3".
        /// </summary>
        public static string JoinAsString<T>(this IEnumerable<T> enumerable, string delimiter, bool smartSpacing = true)
        {
            if (delimiter == null)
            {
                delimiter = "";
            }
            else if (delimiter.Length > 0)
            {
                delimiter = smartSpacing ? delimiter + " " : delimiter;
            }

            return string.Join(delimiter, ConvertToStringArray(enumerable));
        }

        public static void AppendLineFormat(this StringBuilder sb, string format, params object[] paramObjects)
        {
            sb.AppendLine(string.Format(format, paramObjects));
        }

        /// <returns>The string.</returns>
        /// <param name="enumerable">Enumerable.</param>
        /// <param name="delimiter">Regular list separator.</param>
        /// <param name="conjunction">Conjunction. Applied to last element.</param>
        /// <param name="oxfordComma">If set to <c>true</c> oxford comma.</param>
        public static string JoinAsString<T>(this IEnumerable<T> enumerable, string delimiter, string conjunction, bool oxfordComma = true, bool smartSpacing = true)
        {
            // The sequence is counted, then read again by Take, Last or FirstOrDefault, so a lazy
            // source is enumerated more than once.
            var count = enumerable.Count();

            if (count == 0) {
                // An empty sequence, or a single null element, returns null rather than "".
                return null;
            } else if (count == 1) {
                var first = enumerable.FirstOrDefault();

                if (first == null) {
                    return null;
                }

                return first.ToString();
            } else if (count == 2) {

                if (smartSpacing) {
                    // With two items no delimiter is used: " and" plus the trailing space the
                    // inner join adds gives "x and y".
                    conjunction = " " + conjunction;
                }

                return enumerable.JoinAsString(conjunction, smartSpacing);
            } else {

                // For three or more, all but the last are joined with the regular delimiter, e.g.
                // "a, b".
                var firstNMinusOne = enumerable.Take(count - 1).JoinAsString(delimiter, smartSpacing);

                if (smartSpacing) {
                    if (delimiter.Length > 0) {
                        delimiter += " ";
                    }
                    if (conjunction.Length > 0) {
                        conjunction += " ";
                    }
                }
                
                if (oxfordComma) {
                    // With oxfordComma, ", " + "and " gives "a, b, and c"; without it the
                    // conjunction becomes " and ", giving "a, b and c".
                    conjunction = delimiter + conjunction;
                } else if (smartSpacing && conjunction.Length > 0) {
                    conjunction = " " + conjunction;
                }
                
                return firstNMinusOne + conjunction + enumerable.Last().ToString();
            }
        }

        /// <summary>
        /// Text table. rows holds every row, the header included once SetHeaderRow has run, and
        /// maxRowLength tracks the widest row so GetOutput can pad every row to the same number of
        /// cells.
        /// </summary>
        public class Reporter
        {
            public string title { get; set; }
            private List<string> headerRow { get; set; }
            public List<List<string>> rows { get; set; }
            private bool useMonospaceFlags{ get; set; }
            public string emptyCellContent {get; set;}

            public Reporter(string title = "Reporter Output", bool useMonospaceFlags = false, int defaultColWidth = 20, string colSeparator = " | ", string emptyCellContent = "-")
            {
                this.title = title;
                this.defaultColWidth = defaultColWidth;
                this.colSeparator = colSeparator;
                this.emptyCellContent = emptyCellContent;
                headerRow = new List<string> ();
                rows = new List<List<string>> ();
                this.useMonospaceFlags = useMonospaceFlags;
            }

            public void SetHeaderRow(List<string> row)
            {
                headerRow = row;
                maxRowLength = Math.Max(headerRow.Count, maxRowLength);

                // The header goes in at index 0 of rows, and each call inserts another row, so
                // calling this twice leaves two header rows.
                rows.Insert(0, row);
            }

            public void SetHeaderRow(params string[] row)
            {
                SetHeaderRow(row.ToList());
            }

            Dictionary<int, int> colWidths = new Dictionary<int, int>();
            int defaultColWidth;
            string colSeparator;
            public void SetColWidth(int col, int width)
            {
                // A width of 0 counts as unset, and GetOutput then uses defaultColWidth.
                colWidths[col] = width;
            }

            /// <summary>
            /// Kept current only by SetHeaderRow and AddRow; a row appended straight to rows that
            /// is longer than this would overrun paddedRow in GetOutput.
            /// </summary>
            int maxRowLength = 1;
            public void AddRow(params string[] row)
            {
                AddRow(row.ToList());
            }

            public void AddRow(List<string> row)
            {
                rows.Add(row);
                maxRowLength = Math.Max(row.Count, maxRowLength);
            }

            public string GetOutput ()
            {
                var stringBuilder = new StringBuilder();

                if (useMonospaceFlags) {
                    stringBuilder.AppendLine ("<monospace>");
                }

                stringBuilder.AppendLine (title);

                foreach (var row in rows) {
                    // Every row is widened to maxRowLength cells; cells the row lacks keep what
                    // Fill put there, with emptyCellContent passed.
                    var paddedRow = new string[maxRowLength];
                    paddedRow.Fill(emptyCellContent);

                    for (int i = 0, len = row.Count; i < len; i++) {
                        paddedRow [i] = row [i];
                    }

                    for (int j = 0; j < maxRowLength; j++) {
                        var width = 0;
                        colWidths.TryGetValue(j, out width);

                        if (width == 0) {
                            width = defaultColWidth;
                        }

                        var truncated = paddedRow [j];
                        // The inner Format builds an alignment spec such as "{0,-20}", which
                        // left-aligns; the cell is first cut to width. With width 5, "Health"
                        // becomes "Healt" and "HP" becomes "HP   ".
                        paddedRow [j] = string.Format (string.Format ("{{0,{0}}}", -width), truncated.Substring (0, Math.Min (truncated.Length, width)));
                    }
                        
                    // Separators go between and around the cells, then Trim removes the outer
                    // padding spaces and trailing cell padding.
                    stringBuilder.AppendLine((colSeparator + paddedRow.JoinAsString(colSeparator, false) + colSeparator).Trim());
                }

                if (useMonospaceFlags) {
                    stringBuilder.AppendLine ("</monospace>");
                }

                return stringBuilder.ToString();
            }
        }

        /// <summary>
        /// Combines a list of reporters "Step:   | Health: | Pos: " "0        | 3       | 3            " 
        /// with another similar construct "Health | Position" "3      | 3"
        /// -- into "Step:   | Health: | Pos: | Health | Position " "0        | 3       | 3    | 3      | 3"
        /// </summary>
        public static Reporter SideBySide(this Reporter reporter, params Reporter[] otherReporters)
        {
            // The receiver becomes index 0 and the others follow in order; that index picks each
            // reporter's column in the merged table.
            var all = new List<Reporter>{ reporter }.Concat(otherReporters);

            // Every row's first cell becomes a key, header rows included, and a row with no cells
            // throws here.
            var flattenedAll = all.SelectMany(rep => rep.rows, (rep, r) => r[0]);
            var allRows = all.Select(rep => rep.rows).ToList();

            // map of combined headers to respective row content (for each reporter)
            var orderedMap = new OrderedDictionary();
            foreach (var headerKey in flattenedAll)
            {
                // OrderedDictionary keeps the order in which keys were first seen, and a key
                // shared by several reporters gets a single entry.
                if (!orderedMap.Contains(headerKey)) {
                    var content = new string[all.Count()];
                    // Reporters with no row for a key show the first reporter's emptyCellContent
                    // in that column.
                    content.Fill(reporter.emptyCellContent);
                    orderedMap.Add(headerKey, content);
                }
            }

            for (int repIndex = 0; repIndex < all.Count(); repIndex++)
            {
                foreach (var row in allRows[repIndex])
                {
                    var s = (string[])orderedMap[row[0]];
                    // The remaining cells of the row are joined with "; " into one cell; if a
                    // reporter repeats a key, its later row overwrites the earlier one.
                    s[repIndex] = row.Skip(1).JoinAsString("; ", false);
                }
            }

            var combinedTitle = all.Select(rep => rep.title).JoinAsString("/", false);
            // The merged reporter uses default widths and separator, not the source reporters'
            // settings.
            var combinedReporter = new Reporter(combinedTitle);

            combinedReporter.SetHeaderRow(new List<string> (new List<string> {"Keys"}.Concat(all.Select(rep => rep.title))));

            foreach (var key in orderedMap.Keys)
            {
                var newRow = new List<string>();
                newRow.Add((string)key);

                var contents = ((string[])orderedMap[key]);

                for (int i = 0; i < contents.Length; i++)
                {
                    newRow.Add(contents[i]);
                }

                combinedReporter.AddRow (newRow.ToList());
            }

            return combinedReporter;
        }

        private static Dictionary<int, string> _smallDigits = new Dictionary<int, string>
        { 
            { 0, "zero" },
            { 1, "one" },
            { 2, "two" },
            { 3, "three" },
            { 4, "four" },
            { 5, "five" },
            { 6, "six" },
            { 7, "seven" },
            { 8, "eight" },
            { 9, "nine" },
            { 10, "ten" },
            { 11, "eleven" },
            { 12, "twelve" },
            { 13, "thirteen" },
            { 14, "fourteen" },
            { 15, "fifteen" },
            { 16, "sixteen" },
            { 17, "seventeen" },
            { 18, "eighteen" },
            { 19, "nineteen" }
        };

        /// <summary>
        /// Each range is checked in turn; the ranges don't overlap, so the dictionary's order
        /// doesn't change the result. E.g. 6 gives "half a dozen"; negatives and values over 1000
        /// give "countless".
        /// </summary>
        public static string DigitToWordApproximate(this int digit, bool vowelStart = false)
        {
            foreach (var range in _approximateRanges) {
                var limits = range.Key;
                if (digit >= limits[0] && digit <= limits[1]) {
                    // Only for 1 can vowelStart switch "a" to "an".
                    if (range.Value == "a" && vowelStart) {
                        return "an";
                    }
                    return range.Value;
                }
            }

            return "countless";
        }

        private static Dictionary<int, string> _ordinals = new Dictionary<int, string>
        {
            { 0, "zeroth" },
            { 1, "first" },
            { 2, "second" },
            { 3, "third" },
            { 4, "fourth" },
            { 5, "fifth" },
            { 6, "sixth" },
            { 7, "seventh" },
            { 8, "eighth" },
            { 9, "ninth" },
            { 10, "tenth" }
        };
        /// <summary>
        /// Values outside 0..10 return the substitution, by default "one of the".
        /// </summary>
        public static string DigitToOrdinal(this int digit, string outOfBoundSubstitution = "one of the")
        {
            string word = null;
            if (!_ordinals.TryGetValue(digit, out word)) {
                word = outOfBoundSubstitution;
            }

            return word;
        }

        /// <summary>
        /// Keys are arrays, so lookup by key would compare references; the table is only iterated.
        /// </summary>
        private static Dictionary<int[], string> _tens = new Dictionary<int[], string>
        {
            { new int[]{ 20, 29 }, "twenty" },
            { new int[]{ 30, 39 }, "thirty" },
            { new int[]{ 40, 49 }, "forty" },
            { new int[]{ 50, 59 }, "fifty" },
            { new int[]{ 60, 69 }, "sixty" },
            { new int[]{ 70, 79 }, "seventy" },
            { new int[]{ 80, 89 }, "eighty" },
            { new int[]{ 90, 99 }, "ninety" }
        };

        private static Dictionary<int[], string> _approximateRanges = new Dictionary<int[], string>
        {
            { new int[]{ 0, 0 }, "zero" },
            { new int[]{ 1, 1 }, "a" },
            { new int[]{ 2, 2 }, "a pair of" },
            { new int[]{ 3, 4 }, "a few" },
            { new int[]{ 5, 7 }, "half a dozen" },
            { new int[]{ 8, 12 }, "a dozen" },
            { new int[]{ 13, 1000 }, "many" }
        };

        public static string DigitToWord(this int digit, int? forceNumbersAt = null, bool casualOne = false, bool startsWithVowel = false)
        {
            // The numeral threshold is tested first, so with forceNumbersAt 1 a casualOne request
            // still returns "1".
            if (forceNumbersAt.HasValue && (digit >= forceNumbersAt.GetValueOrDefault())) {
                return digit.ToString ();
            }

            if (digit == 1 && casualOne) {

                if (startsWithVowel) {
                    return "an";
                } else {
                    return "a";
                }
            }

            // Negative values fall in here and throw, because _smallDigits has no such key.
            if (digit < 20)
                return _smallDigits [digit];

            foreach (var range in _tens) {

                var limits = range.Key;
                if (digit >= limits [0] && digit <= limits [1]) {
                    // 42 matches 40..49 and gives "forty-two"; 40 gives "forty". Values of 100 or
                    // more match no range and return null.
                    var remainder = digit % 10;
                    if (remainder > 0) {
                        return range.Value + "-" + _smallDigits [remainder];
                    }
                    return range.Value;
                }
            }

            return null;
        }

        public static string ToLower(this string s, bool ignore)
        {
            // When ignore is true the text comes back unchanged.
            if (!ignore) {
                return s.ToLower();
            }

            return s;
        }

        internal static string Encode (string text) {
            byte[] bytes = Encoding.UTF8.GetBytes (text);
            for (int i = 0; i < bytes.Length; ++i)
            {
                // Each UTF-8 byte is XORed with the same constant, so applying the step twice
                // restores the bytes; Decode relies on this.
                bytes[i] = (byte) (bytes[i] ^ 0x48);
            }
            return Convert.ToBase64String (bytes);
        }

        internal static string Decode (string text)
        {
            // Input that is not valid Base64 throws a FormatException here.
            byte[] bytes = Convert.FromBase64String (text);
            for (int i = 0; i < bytes.Length; ++i)
            {
                bytes[i] = (byte) (bytes[i] ^ 0x48);
            }
            return Encoding.UTF8.GetString (bytes);
        }
    }
}
