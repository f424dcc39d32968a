/*
 * Copies a string while replacing every Unicode noncharacter (U+FDD0 to U+FDEF and any code point
 * ending in FFFE or FFFF) with the given character, treating surrogate pairs as single code
 * points.
 */
using System.Text;

namespace RalriNia.Controller.Utilities
{
    public static class StringUtility
    {
        public static string ReplaceNonCharacters(string input, char replacement)
        {
            var sb = new StringBuilder(input.Length);

            for (var i = 0; i < input.Length; i++)
            {
                if (char.IsSurrogatePair(input, i))
                {
                    var codePoint = char.ConvertToUtf32(input, i);

                    // Steps past the low surrogate already consumed together with the high one.
                    i++;

                    if (IsValidCodePoint(codePoint)) sb.Append(char.ConvertFromUtf32(codePoint));
                    else sb.Append(replacement);
                }
                else
                {
                    var codePoint = input[i];

                    if (IsValidCodePoint(codePoint)) sb.Append(codePoint);
                    else sb.Append(replacement);
                }
            }

            return sb.ToString();

            // Example: U+1FFFE has low 16 bits FFFE, so it is replaced; an unpaired surrogate lies
            // below U+FDD0 and is kept.
            static bool IsValidCodePoint(int point)
                => point < 0xFDD0
                || (0xFDEF < point
                    && (point & 0xFFFF) != 0xFFFF
                    && (point & 0xFFFE) != 0xFFFE
                    && point <= 0x10FFFF);
        }
    }
}
