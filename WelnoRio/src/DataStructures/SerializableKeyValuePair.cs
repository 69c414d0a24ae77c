/*
 * Generic key/value pair with public writable fields and a parameterless constructor, unlike
 * KeyValuePair, whose properties are read-only; the second constructor sets both fields at once.
 */
using System;

namespace WelnoRio.DataStructures
{
    [Serializable()]
    public class SerializableKeyValuePair<TKey, TValue>
    {
        #region Standard properties
        public TKey Key;
        public TValue Value;
        #endregion

        #region Constructor
        /// <summary>
        /// Default constructor 
        /// </summary>
        public SerializableKeyValuePair() { }
        /// <summary>
        /// Contructor
        /// </summary>
        public SerializableKeyValuePair(TKey key, TValue value)
        {
            Key = key;
            Value = value;
        }
        #endregion
    }
}
