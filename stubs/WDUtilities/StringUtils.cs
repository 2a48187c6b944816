// Stand-in for the maker's shared utility library (WDUtilities.StringUtils): the checks the
// dashboard runs on the names and e-mail addresses a user types in.
using System.Text.RegularExpressions;

namespace WDUtilities
{
    public static class StringUtils
    {
        private static readonly Regex EmailPattern = new Regex(@"^[A-Za-z0-9_%+\-]+(\.[A-Za-z0-9_%+\-]+)*@[A-Za-z0-9\-]+(\.[A-Za-z0-9\-]+)*\.[A-Za-z]{2,}$");
        private static readonly Regex NamePattern = new Regex(@"^[\p{L}][\p{L} '\.\-]*$");

        /// <summary>
        /// One address: local part, "@", a domain with at least one dot and a top level of letters.
        /// </summary>
        public static bool IsValidEmailAddress(string address)
        {
            return !string.IsNullOrEmpty(address) && EmailPattern.IsMatch(address);
        }

        /// <summary>
        /// A person's name: starts with a letter, then letters, spaces, apostrophes, dots or hyphens.
        /// </summary>
        public static bool IsValidName(string name)
        {
            return !string.IsNullOrEmpty(name) && NamePattern.IsMatch(name);
        }
    }
}
