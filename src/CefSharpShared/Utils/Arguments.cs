/*
 * Parses command-line tokens into a name-to-value table. A token that starts with one or two
 * dashes or a slash begins a name, and an equals sign or colon inside it introduces an inline
 * value. A bare name waits for the next token as its value, and a name that never gets one is
 * stored as "true". Only the first value given for a name is kept. Lookups return null for absent
 * names, and GetTyped and GetBoolean both test for that.
 */
using System;
using System.Collections.Immutable;
using System.Collections.Specialized;
using System.Text.RegularExpressions;

namespace CefSharpShared.Utils
{
    public class Arguments
    {
        /// <summary>
        /// StringDictionary stores keys lowercased, so "-Port" and "-port" name the same entry, and
        /// its indexer returns null for a missing key.
        /// </summary>
        private StringDictionary Parameters;

        public string this[string name] => Parameters[name];

        public Arguments(string[] Args)
        {
            Parameters = new System.Collections.Specialized.StringDictionary();
            // Splitting on this gives the empty text before the prefix, then the name, then the
            // value; the limit of 3 keeps any later separators inside the value, e.g.
            // "/param3:a:b" gives "", "param3", "a:b".
            Regex Splitter = new Regex(@"^-{1,2}|^/|=|:",
                RegexOptions.IgnoreCase | RegexOptions.Compiled);

            // The lazy group drops one optional leading and one optional trailing quote, e.g.
            // "'abc'" becomes abc.
            Regex Remover = new Regex(@"^['""]?(.*?)['""]?$",
                RegexOptions.IgnoreCase | RegexOptions.Compiled);

            string Parameter = null;
            string[] Parts;

            // Valid parameters forms:
            // {-,/,--}param{ ,=,:}((",')value(",'))
            // Examples: 
            // -param1 value1 --param2 /param3:"Test-:-work" 
            //   /param4=happy -param5 '--=nice=--'
            foreach (string Txt in Args)
            {
                // Look for new parameters (-,/ or --) and a
                // possible enclosed value (=,:)
                Parts = Splitter.Split(Txt, 3);

                // The part count says what the token was: 1 is a plain value, 2 is a name alone, 3
                // is a name with an inline value.
                switch (Parts.Length)
                {
                    // Found a value (for the last parameter 
                    // found (space separator))
                    case 1:
                        // A plain value belongs to the name from the previous token; with no name
                        // pending it is dropped.
                        if (Parameter != null)
                        {
                            // ContainsKey guards Add, which throws on a duplicate key, so a
                            // repeated name keeps its first value.
                            if (!Parameters.ContainsKey(Parameter))
                            {
                                Parts[0] =
                                    Remover.Replace(Parts[0], "$1");
                                Parameters.Add(Parameter, Parts[0]);
                            }
                            Parameter = null;
                        }
                        // else Error: no parameter waiting for a value (skipped)
                        break;

                    // Found just a parameter
                    case 2:
                        // A new name arrives while an earlier one still waits, so the earlier one
                        // had no value and becomes a "true" flag.
                        if (Parameter != null)
                        {
                            if (!Parameters.ContainsKey(Parameter))
                                Parameters.Add(Parameter, "true");
                        }
                        // Parts[0] is the empty text before the prefix; Parts[1] is the name,
                        // which now waits for a value.
                        Parameter = Parts[1];
                        break;

                    // Found a parameter and a value
                    case 3:
                        if (Parameter != null)
                        {
                            if (!Parameters.ContainsKey(Parameter))
                                Parameters.Add(Parameter, "true");
                        }

                        // For "/param4=happy" the parts are "", "param4" and "happy".
                        Parameter = Parts[1];

                        // Remove possible enclosing characters (",')
                        if (!Parameters.ContainsKey(Parameter))
                        {
                            Parts[2] = Remover.Replace(Parts[2], "$1");
                            Parameters.Add(Parameter, Parts[2]);
                        }

                        // The inline value has been used, so no name is left waiting for the next
                        // token.
                        Parameter = null;
                        break;
                }
            }

            // In case a parameter is still waiting
            if (Parameter != null)
            {
                // The last token was a name with no value after it, so it becomes a flag.
                if (!Parameters.ContainsKey(Parameter))
                    Parameters.Add(Parameter, "true");
            }
        }

        /// <summary>
        /// Converts the stored text with Convert.ChangeType, so a flag's "true" reads as bool true.
        /// An absent name returns false with default(T), and text that doesn't parse as T throws.
        /// </summary>
        public bool GetTyped<T>(string name, out T result)
        {
            string param = Parameters[name];
            if (param != null)
            {
                result = (T)Convert.ChangeType(param, typeof(T));
                return true;
            }
            result = default(T);
            return false;
        }

        public bool GetBoolean(string name)
        {
            // Any name that is present counts as true, even one given the value "false".
            return Parameters[name] != null;
        }
    }
}
