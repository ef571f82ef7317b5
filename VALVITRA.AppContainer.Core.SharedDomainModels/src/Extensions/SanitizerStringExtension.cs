/*
 * Strips the characters in the pattern from one string, or from every value of a string
 * dictionary, changing it in place.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace VALVITRA.AppContainer.Core.SharedDomainModels.Extensions
{
    public static class SanitizerStringExtension
    {
        public static string Sanitized(this string inputString)
        {
            if(inputString is null)
            {
                return null;
            }

            // Remove Special Characters
            string pattern = @"[®™©]";
            string emptySpace = "";
            Regex rgx = new Regex(pattern);
            return rgx.Replace(inputString, emptySpace);
        }

        public static IDictionary<string, string> Sanitized(this IDictionary<string, string> dict)
        {
            if (dict is null)
            {
                return dict;
            }

            // Keys are first copied to a list, so the loop never enumerates the live key
            // collection while values are being written.
            foreach (var key in dict.Keys.ToList())
            {
                // Null values stay null, because the string overload returns null for null input.
                dict[key] = Sanitized(dict[key]);
            }

            return dict;
        }
    }
}
