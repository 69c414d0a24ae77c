/*
 * Builds SQL fragments from string dictionaries, in the dictionary's enumeration order, escaping
 * values with doubled backslashes and quotes.
 */
using System;
using System.Collections.Generic;

namespace WelnoRio.Helpers
{
    public static class MySQLHelpers
    {
        /// <summary>
        /// Produces "(k1,k2) VALUES ('v1','v2')". Keys go in unquoted, null or empty values become
        /// '', and an empty dictionary gives "() VALUES ()".
        /// </summary>
        public static string DictionaryToSQL(this Dictionary<string, string> dict)
        {
            string s = "(";
            string s2 = "(";
            foreach (KeyValuePair<string, string> kvp in dict)
            {
                s += kvp.Key + ",";
                s2 += string.IsNullOrEmpty(kvp.Value) ? "''," : "'" + Escape(kvp.Value) + "',";
            }

            s2 = s2.TrimEnd(new char[] {','});
            s = s.TrimEnd(new char[] {','});
            return $"{s}) VALUES {s2})";
        }

        /// <summary>
        /// Produces "SET `k1`='v1',`k2`='v2'" with backticks in keys doubled; an empty dictionary
        /// gives "SET ".
        /// </summary>
        public static string DictionaryToUpdateSql(Dictionary<string, string> dict)
        {
            var s = new System.Text.StringBuilder("SET ");

            foreach (KeyValuePair<string, string> kvp in dict)
            {
                s.Append("`" + kvp.Key.Replace("`", "``") + "`=");
                s.Append(string.IsNullOrEmpty(kvp.Value) ? "''," : "'" + Escape(kvp.Value) + "',");
            }

            return s.ToString().TrimEnd(new[] {','});
        }

        private static string Escape(string value)
        {
            return value.Replace("\\", "\\\\").Replace("'", "''");
        }
    }
}
