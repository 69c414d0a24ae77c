using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using WelnoRio.DataStructures;
using WelnoRio.Helpers;

namespace WelnoRio.Base
{
    /// <summary>
    /// Key/value entries saved with a sequence, in its XML file and as rows of a metadata table.
    /// Entries are appended, so the same key may appear more than once (one per analyte, say).
    /// </summary>
    [Serializable]
    public class SequenceMetadata : IDatabaseSerialization<SequenceMetadata>
    {
        public List<Metadata> Items { get; set; } = new List<Metadata>();

        public void Add(string key, string value)
        {
            Items.Add(new Metadata(key, value));
        }

        public void Add(IEnumerable<Metadata> items)
        {
            Items.AddRange(items);
        }

        /// <summary>
        /// A null set is ignored.
        /// </summary>
        public void Add(SequenceMetadata metadata)
        {
            if (metadata != null)
            {
                Add(metadata.Items);
            }
        }

        /// <summary>
        /// Adds the entry only when the value is not empty.
        /// </summary>
        public void AddNonEmpty(string key, string value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                Add(key, value);
            }
        }

        public SequenceMetadata DeepCopy()
        {
            return ObjectCopier.Clone(this);
        }

        public static SequenceMetadata operator +(SequenceMetadata m1, SequenceMetadata m2)
        {
            var sum = new SequenceMetadata();
            sum.Add(m1);
            sum.Add(m2);
            return sum;
        }

        #region Database Helpers

        public virtual string TableName => "results_sequencemetadata";

        public virtual string IDColumnName => "seq_id";

        /// <summary>
        /// One row per entry, each written by Metadata.ToSql.
        /// </summary>
        public string Insert(int nID = -1)
        {
            return $"INSERT INTO {TableName} (meta_key, meta_value, {IDColumnName}) VALUES "
                + string.Join(",", Items.Select(m => m.ToSql(nID))) + ";";
        }

        SequenceMetadata IDatabaseSerialization<SequenceMetadata>.Select(DataTable table)
        {
            var metadata = new SequenceMetadata();
            foreach (DataRow row in table.Rows)
            {
                metadata.Add(row["meta_key"].ToString(), row["meta_value"].ToString());
            }
            return metadata;
        }
        #endregion
    }

    /// <summary>
    /// Key/value entries saved with one spectrum.
    /// </summary>
    [Serializable]
    public class SpectrumMetadata : SequenceMetadata
    {
        public override string TableName => "results_spectrummetadata";

        public override string IDColumnName => "spectrum_id";
    }
}
