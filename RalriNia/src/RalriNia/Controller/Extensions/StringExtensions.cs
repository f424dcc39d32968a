/*
 * String helpers: Unicode normalization after StringUtility.ReplaceNonCharacters, hex dumps,
 * containment and prefix tests against lists, repeated suffix trimming, and Base64. ContainsAny
 * uses the Contains overload defined here.
 */
using RalriNia.Controller.Utilities;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using static System.Net.Mime.MediaTypeNames;

namespace RalriNia.Controller.Extensions
{
    public static class StringExtensions
    {
        public static string SafeNormalize(this string input, NormalizationForm normalizationForm = NormalizationForm.FormC)
        {
            try
            {
                return StringUtility.ReplaceNonCharacters(input, '?').Normalize(normalizationForm);
            }
            catch (ArgumentException ex)
            {
                // Normalize throws ArgumentException on invalid code points. This rethrows it as
                // InvalidDataException, whose message holds the input's UTF-32 bytes in hex.
                throw new InvalidDataException("String contains invalid characters. Data: " + Encoding.UTF32.GetBytes(input).ToHexString(), ex);
            }
        }

        public static string ToHexString(this byte[] bytes)
        {
            // BitConverter gives text such as 0A-FF; removing the dashes yields 0AFF.
            string hex = BitConverter.ToString(bytes);
            return hex.Replace("-", "");
        }

        public static bool ContainsAny(this string s, IEnumerable<string> items, StringComparison comparisonType)
        {
            return items.Any(item => s.Contains(item, comparisonType));
        }

        public static bool ContainsAny(this string s, char[] chars)
        {
            return s.IndexOfAny(chars) >= 0;
        }

        public static bool Contains(this string value, string str, StringComparison comparisonType)
        {
            if (value == null)
                throw new ArgumentNullException("value");

            // Ignore-case compares lowercased copies, and any comparison type other than the two
            // ordinal ones returns false.
            switch (comparisonType)
            {
                case StringComparison.Ordinal:
                    return value.Contains(str);
                case StringComparison.OrdinalIgnoreCase:
                    return value.ToLower().Contains(str.ToLower());

            }

            return false;
        }

        public static bool StartsWithAny(this string s, IEnumerable<string> items, StringComparison comparisonType)
        {
            return items.Any(item => s.StartsWith(item, comparisonType));
        }

        /// <summary>
        /// Example with trimmers [Inc, Ltd]: "Foo Ltd, Inc." becomes "Foo Ltd, Inc", then "Foo
        /// Ltd", then "Foo". Each match restarts the scan from the first trimmer. A trimmer as long
        /// as the whole string leaves it empty, and null input gives an empty string.
        /// </summary>
        public static string ExtendedTrimEndAny(this string s, IEnumerable<string> trimmers, StringComparison comparisonType)
        {
            if (String.IsNullOrEmpty(s)) return string.Empty;

            // The trimmers are materialized once because each pass enumerates them again.
            var items = trimmers as IList<string> ?? trimmers.ToList();
            string result = s.Trim().Trim(new char[] { ',', '.', ' ' });

            bool hasChanges = true;
            while (hasChanges)
            {
                hasChanges = false;
                foreach (var item in items)
                {
                    if (!result.EndsWith(item, comparisonType)) continue;

                    var len = result.Length - item.Length;
                    if (len <= 0)
                    {
                        result = string.Empty;
                        break;
                    }

                    result = result.Substring(0, len);
                    result = result.Trim().Trim(new char[] { ',', '.', ' ' });

                    hasChanges = true;
                    break;
                }
            }

            return result;
        }

        public static string ToBase64(this string input)
        {
            var plainTextBytes = Encoding.UTF8.GetBytes(input);
            return System.Convert.ToBase64String(plainTextBytes);
        }
    }
}
