using System;
using System.Text.RegularExpressions;

namespace Zalraria.Helpers
{
    public static class EmailHelper
    {
        /// <summary>
        /// The match ignores case and is limited to 250 ms; a match that runs past it lets the
        /// email through rather than refusing it.
        /// </summary>
        public static bool HasEmailFormat(string email, string pattern)
        {
            try
            {
                return Regex.IsMatch(email, pattern, RegexOptions.IgnoreCase, TimeSpan.FromMilliseconds(250));
            }
            catch (RegexMatchTimeoutException)
            {
                return true;
            }
        }
    }
}
