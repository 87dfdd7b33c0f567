using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace CefSharpShared.Utils
{
    /// <summary>
    /// Matches a whole url; "*" matches any run of characters.
    /// </summary>
    public class UrlPattern
    {
        private readonly Regex Regex;

        public UrlPattern(string pattern)
        {
            Regex = new Regex("^" + string.Join(".*", pattern.Split('*').Select(Regex.Escape)) + "$");
        }

        public bool IsMatch(Uri uri)
        {
            return Regex.IsMatch(uri.AbsoluteUri);
        }
    }
}
