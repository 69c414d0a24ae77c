/*
 * A key/value pair with a type tag and a sequence id that renders itself either as "key : value"
 * or as an SQL value tuple.
 */
using System;

namespace WelnoRio.DataStructures
{
    [Serializable]
    public class Metadata
    {
        private string
            type; // use this to hold generic types of data like float, double, int, string, and other.  This could help in the future

        private int sequence_id;

        public Metadata()
        {
        }

        public string Value { get => _value;
            set => _value = value;
        }

        public string Key { get => _key;
            set => _key = value;
        }

        #region functions

        public Metadata(string k, string v, string t = "", int s = 0)
        {
            type = t;
            _value = v;
            _key = k;
            sequence_id = s;
        }

        public override string ToString()
        {
            return Key + " : " + Value;
        }

        /// <summary>
        /// Overwrites the stored sequence id with nSeqID, then emits ('key','value','id'); key
        /// it's, value x and id 7 give ('it''s','x','7').
        /// </summary>
        public string ToSql(int nSeqID)
        {
            sequence_id = nSeqID;
            return "(" + "'" + Escape(Key) + "'," +
                   "'" + Escape(Value) + "'," +
                   "'" + sequence_id + "')";
        }

        /// <summary>
        /// Doubles each backslash and each single quote. A null key or value throws here.
        /// </summary>
        private static string Escape(string s)
        {
            return s.Replace("\\", "\\\\").Replace("'", "''");
        }

        #endregion

        #region data

        private string _value;
        private string _key;

        #endregion
    }
}
