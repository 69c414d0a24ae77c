/*
 * A string key/value pair that counts as empty when either side is null or empty.
 */
using System;

namespace WelnoRio.DataStructures
{
    [Serializable]
    public class Parameter : SerializableKeyValuePair<string, string>
    {
        public Parameter()
        {
        }

        public Parameter(string key, string value)
        {
            Key = key;
            Value = value;
        }

        public bool IsNullOrEmpty()
        {
            return String.IsNullOrEmpty(Key) || String.IsNullOrEmpty(Value);
        }

        public override string ToString()
        {
            return ($"({Key}, {Value})");
        }
    }
}
