/*
 * Turns a license-plate search string into a regular expression and into a SELECT that uses
 * REGEXP. The bit flags in LPRSearchOption combine. Similar-character flags first widen characters
 * into classes or groups. Then one shape is chosen: OutOfOrder uses lookaheads that require each
 * element's count anywhere, DiscontinuousText allows gaps between elements, and otherwise the
 * pattern is a plain substring match. V/W similarity together with OutOfOrder builds an
 * alternation over every way a W can stand for VV.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace MELTALIX.Search.ObjectDB
{
    /// <summary>
    /// ContinuousText is zero, so it is the result when no other flag is set; every other member is
    /// a distinct bit, tested with &amp; below.
    /// </summary>
    public enum LPRSearchOption
    {
        ContinuousText = 0,
        DiscontinuousText = 1 << 0,
        SimilarCharacters_8B = 1 << 1,
        SimilarCharacters_1I = 1 << 2,
        SimilarCharacters_5S = 1 << 3,
        SimilarCharacters_0OQD = 1 << 4,
        SimilarCharacters_VVW = 1 << 5,
        OutOfOrder = 1 << 6
    }

    public class LPRSearchCommand
    {
        public string TableName { get; set; } = "LicensePlates";
        public string ColumnName { get; set; } = "plate_number";

        /// <summary>
        /// The pattern is placed inside a SQL string literal rather than passed as a parameter, so
        /// single quotes are doubled to keep the literal closed.
        /// </summary>
        public string GetQueryCommand(string input, LPRSearchOption searchOption)
        {
            string regexPattern = GetRegexPattern(input, searchOption);
            if (regexPattern != null)
                regexPattern = regexPattern.Replace("'", "''");
            return $@"SELECT * FROM {TableName} WHERE {ColumnName} REGEXP '{regexPattern}'";
        }

        /// <summary>
        /// Replacements run in this order on the output of the previous one; for example "8B1" with
        /// 8B and 1I gives "[8B][8B][1I]".
        /// </summary>
        public static string GetRegexPattern(string input, LPRSearchOption searchOption)
        {
            string similarCharacterPattern = input;

            if ((searchOption & LPRSearchOption.SimilarCharacters_8B) == LPRSearchOption.SimilarCharacters_8B)
                similarCharacterPattern = Regex.Replace(similarCharacterPattern, @"8|B", "[8B]");

            if ((searchOption & LPRSearchOption.SimilarCharacters_1I) == LPRSearchOption.SimilarCharacters_1I)
                similarCharacterPattern = Regex.Replace(similarCharacterPattern, @"1|I", "[1I]");

            if ((searchOption & LPRSearchOption.SimilarCharacters_5S) == LPRSearchOption.SimilarCharacters_5S)
                similarCharacterPattern = Regex.Replace(similarCharacterPattern, @"5|S", "[5S]");

            if ((searchOption & LPRSearchOption.SimilarCharacters_0OQD) == LPRSearchOption.SimilarCharacters_0OQD)
                similarCharacterPattern = Regex.Replace(similarCharacterPattern, @"0|O|Q|D", "[0OQD]");

            if ((searchOption & LPRSearchOption.SimilarCharacters_VVW) == LPRSearchOption.SimilarCharacters_VVW)
            {
                // This path returns at once, so DiscontinuousText is ignored when VVW and
                // OutOfOrder are both set.
                if ((searchOption & LPRSearchOption.OutOfOrder) == LPRSearchOption.OutOfOrder)
                {
                    // out of order and similar characters
                    similarCharacterPattern = GenerateSimilarAndOutofOrderRegexPatternForVVW(similarCharacterPattern);

                    return similarCharacterPattern;
                }
                else
                    similarCharacterPattern = Regex.Replace(similarCharacterPattern, @"VV|W", "(VV|W)");
            }

            // OutOfOrder takes precedence over DiscontinuousText when both flags are set.
            if ((searchOption & LPRSearchOption.OutOfOrder) == LPRSearchOption.OutOfOrder)
                return ConvertToOutofOrderRegexPattern(similarCharacterPattern);

            // For example "AB1" with no similarity flags gives ".*A.*B.*1.*".
            if ((searchOption & LPRSearchOption.DiscontinuousText) == LPRSearchOption.DiscontinuousText)
                return ".*" + AddWildcardPattern(similarCharacterPattern) + ".*";

            return ".*" + similarCharacterPattern + ".*";
        }

        /// <summary>
        /// A parenthesised group, a bracket class or any single character is one element, so
        /// "[8B]C" gives "[8B].*C" and the class is never split.
        /// </summary>
        private static string AddWildcardPattern(string similarRegexPattern)
        {
            // ex: DEF(b|B|8)3 -> D.*E.*F.*(b|B|8).*3

            // Correct pattern to split properly
            string elementPattern = @"\([^()]*\)|\[[^\[\]]*\]|." ;

            // Match elements
            var matches = Regex.Matches(similarRegexPattern, elementPattern);
            var elements = matches.Cast<Match>().Select(m => m.Value).ToList();

            // Join with '.*'
            return string.Join(".*", elements);
        }

        /// <summary>
        /// Duplicates set a required count; for example "A1A" gives "(?=(?:.*A){2})(?=.*1).+",
        /// which matches text that has two A's and a 1 in any order.
        /// </summary>
        private static string ConvertToOutofOrderRegexPattern(string similarRegexPattern)
        {
            // Correct pattern to split properly
            string elementPattern = @"\([^()]*\)|\[[^\[\]]*\]|.";

            // Match elements
            var matches = Regex.Matches(similarRegexPattern, elementPattern);
            var elements = matches.Cast<Match>().Select(m => m.Value).ToList();

            // Count occurrences of similar elements
            Dictionary<string, int> elementCounts = elements
                .GroupBy(m => m)
                .ToDictionary(g => g.Key, g => g.Count());

            List<string> out_of_order_preconditions = new List<string>();

            foreach (var kvp in elementCounts)
            {
                string matchValue = kvp.Key;
                int repeatCount = kvp.Value;

                if (repeatCount > 1)
                    out_of_order_preconditions.Add($"(?=(?:.*{matchValue}){{{repeatCount}}})");
                else
                    out_of_order_preconditions.Add($"(?=.*{matchValue})");
            }

            // The trailing ".+" gives the lookaheads something to match against, so an empty value
            // never matches.
            return string.Join("", out_of_order_preconditions) + ".+";
        }

        /// <summary>
        /// Builds the same lookaheads as ConvertToOutofOrderRegexPattern but drops bare V and W
        /// elements; multi-character groups stay as single elements.
        /// </summary>
        private static string GenerateRegexWithoutVAndW(string input)
        {
            // Correct pattern to split properly
            string elementPattern = @"\([^()]*\)|\[[^\[\]]*\]|.";

            var matches = Regex.Matches(input, elementPattern);

            var elements = matches.Cast<Match>().Select(m => m.Value)
                          .Where(m => m != "V" && m != "W")
                          .ToList();

            var elementCounts = elements.GroupBy(c => c)
                                        .Select(g => g.Count() == 1 ? $"(?=.*{g.Key})"
                                                                    : $"(?=(?:.*{g.Key}){{{g.Count()}}})").ToArray();

            return string.Join("", elementCounts);
        }

        /// <summary>
        /// Each tuple is (single V, VV groups, W). For every count vv of V pairs, the pairs are
        /// split between VV groups and W. For example vCount=2 with no VV or W gives (2,0,0),
        /// (0,1,0) and (0,0,1).
        /// </summary>
        private static List<(int, int, int)> GenerateVCombinations(int vCount, int vvCount, int wCount)
        {
            Console.WriteLine($"Genereate from V: {vCount}, VV group: {vvCount}, W: {wCount}");
            var result = new List<(int, int, int)>();

            for (int vv = 0; vv <= vCount / 2; vv++)
            {
                int remainingV = vCount - 2 * vv;
                // If at least two V's are allowed, we can form a "VV" group, different distribution of floating v and "VV" group. 

                for (int floatingV = 0; floatingV <= vv; floatingV++)
                {
                    int floating_vv = vv - floatingV;
                    result.Add((remainingV, floating_vv + vvCount, floatingV + wCount));
                }
            }

            foreach (var item in result)
            {
                Console.WriteLine($" V: {item.Item1}, VV group: {item.Item2}, W: {item.Item3}");
            }
            return result;
        }

        /// <summary>
        /// Counts V and W characters anywhere in the input, including inside groups. Each W can be
        /// read as a W or as a VV group, and w is how many are read as VV. For example "W" gives
        /// (0,0,1) and (0,1,0); the HashSet removes repeats across w values.
        /// </summary>
        private static List<(int, int, int)> GenerateVAndWCombinations(string input)
        {
            // ex: DEF(b|B|8)3(7|V|V)-257(V|W|V|0|Q|o)

            int vCount = input.Count(c => c == 'V');
            int wCount = input.Count(c => c == 'W');

            Console.WriteLine($"V: {vCount}, W: {wCount}");

            var result = new HashSet<(int, int, int)>();

            for (int w = 0; w <= wCount; w++)
            {
                int remainingW = wCount - w;
                var vCombinations = GenerateVCombinations(vCount, w, remainingW);

                result.UnionWith(vCombinations); // Merge sets to remove duplicates
            }

            return result.ToList();
        }

        private static string GenerateSimilarAndOutofOrderRegexPatternForVVW(string input)
        {
            // input: ex: DEF(b|B|8)3(7|V|V)-257(V|W|V|0|Q|o)

            List<string> preconditions = new List<string>();

            // The result is the lookaheads for all other elements, then one alternation branch per
            // combination, then ".+". For example "W" gives
            // "((?=(?:.*W){1})|(?=(?:.*V){2})(?=(?:.*VV){1})).+"; the order of the branches does
            // not change what matches.
            string noVAndWRegex = GenerateRegexWithoutVAndW(input);

            var results = GenerateVAndWCombinations(input);
            foreach (var item in results)
            {
                Console.WriteLine($"[Combination] V: {item.Item1}, VV group: {item.Item2}, W: {item.Item3}");

                var vCount = item.Item1;
                var vvCount = item.Item2;
                var wCount = item.Item3;

                List<string> currentRegex = new List<string>();

                // A (0,0,0) combination adds an empty branch, which matches any text, so input
                // without V or W is filtered only by the other lookaheads.
                if (vCount > 0 || vvCount > 0)
                {
                    // The required V total includes two for each VV group, so VV groups and single
                    // V's are counted together.
                    currentRegex.Add($"(?=(?:.*V){{{vCount + vvCount * 2}}})");
                }

                if (vvCount > 0)
                {
                    currentRegex.Add($"(?=(?:.*VV){{{vvCount}}})");
                }

                if (wCount > 0)
                {
                    currentRegex.Add($"(?=(?:.*W){{{wCount}}})");
                }

                preconditions.Add(string.Join("", currentRegex));
            }

            return noVAndWRegex + "(" + string.Join("|", preconditions) + ").+";
        }
    }
}
