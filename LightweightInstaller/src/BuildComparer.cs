/*
 * Decides whether a candidate build string is newer than an existing one by comparing, in order,
 * the runs of digits found in each.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace LightweightInstaller
{
    class BuildComparer
    {
        /// <summary>
        /// Compares the numbers in both builds part by part ("17.06.1-ce" is 17, 6, 1); a missing
        /// part counts as 0.
        /// </summary>
        public bool IsVersionSuperior(string existing, string candidate)
        {
            var existingParts = Parts(existing);
            var candidateParts = Parts(candidate);
            // Example: "17.06" against "17.06.1-ce" gives 17,6 against 17,6,1; the third part is 0
            // against 1, so the candidate is superior. Equal builds, or two null or empty ones,
            // return false.
            for (var i = 0; i < Math.Max(existingParts.Length, candidateParts.Length); i++)
            {
                var e = i < existingParts.Length ? existingParts[i] : 0;
                var c = i < candidateParts.Length ? candidateParts[i] : 0;
                if (e != c)
                {
                    return c > e;
                }
            }
            return false;
        }

        static long[] Parts(string build) =>
            Regex.Matches(build ?? "", @"\d+").Cast<Match>().Select(m => long.Parse(m.Value)).ToArray();
    }
}
