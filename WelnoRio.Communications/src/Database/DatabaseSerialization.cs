/*
 * Base class that maps Sequence, Analyte and other IDatabaseSerialization<T> objects to SQL rows
 * and back. Subclasses supply the connection, query and transaction primitives through virtual
 * methods whose defaults do nothing and report failure with false, -1 or null. Serialize routes a
 * Sequence through a transaction that writes the sequence row, its metadata, each spectrum with
 * its points and metadata, and the background. An Analyte gets its own transaction, and any other
 * type is a single insert. Deserialize and GetList build SELECT text from each type's TableName
 * and IDColumnName and pass the resulting DataTable to the type's Select. SequenceSqlDeserialize
 * rebuilds spectra from joined spectrum and point rows and can read and fill an ObjectCache keyed
 * by the id string.
 */
using System;
using WelnoRio.Base;
using System.Data;
using System.Text;
using System.Collections.Generic;
using System.Linq;
using WelnoRio.Analysis;
using WelnoRio.Helpers;
using System.Runtime.Caching;
using System.Threading.Tasks;
using WelnoRio.Analysis.Analytes;
using WelnoRio.DataStructures;

namespace WelnoRio.Communications.Database
{
    public class DatabaseSerialization
    {
        /// <summary>
        /// Only subclasses set this; the base class never assigns it.
        /// </summary>
        protected bool m_bConnected;
        public bool IsConnected()
        {
            return m_bConnected;
        }

        public virtual string GetConnectionString()
        {
            return string.Empty;
        }

        /// <summary>
        /// On the base class every insert fails, so Serialize returns -1 or the rollback result.
        /// </summary>
        public virtual bool RunNonQuery(string strQuery)
        {
            return false;
        }

        public virtual int RunScalar(string strQuery)
        {
            return -1;
        }

        /// <summary>
        /// Callers here dereference the result without a null check, so an override has to return a
        /// table, which may be empty.
        /// </summary>
        public virtual DataTable RunReaderQuery(string strQuery)
        {
            return null;
        }

        public virtual int GetLastInsertID()
        {
            return -1;
        }

        public virtual void StartTransaction()
        {
            
        }
        public virtual void CommitTransaction()
        {
            
        }

        /// <summary>
        /// The transactional serializers hand this value straight back as their failure result, and
        /// callers of Serialize treat only negative results as failure.
        /// </summary>
        public virtual int RollbackTransaction()
        {
            return -1;
        }

        /// <summary>
        /// Doubles backslashes and single quotes for use inside a '...' literal, so it's\x becomes
        /// it''s\\x. A null value passes through as null, and concatenation then makes it an empty
        /// literal.
        /// </summary>
        private static string EscapeSqlValue(string value)
        {
            return value?.Replace("\\", "\\\\").Replace("'", "''");
        }

        /// <summary>
        /// Doubles backticks so the name can sit inside backtick quoting; null passes through.
        /// </summary>
        private static string EscapeSqlIdentifier(string identifier)
        {
            return identifier?.Replace("`", "``");
        }

        /// <summary>
        /// Returns the new sequence id after commit. Any negative child id stops the work, rolls
        /// back and returns the rollback value. A null sequence returns -1 before any transaction
        /// starts.
        /// </summary>
        private int TransactionalSequenceSqlSerialize(Sequence seq)
        {
            if (seq == null)
            {
                return -1;
            }

            StartTransaction();

            string seqQuery = seq.Insert();

            if (!RunNonQuery(seqQuery))
            {
                return RollbackTransaction();
            }

            // The id must be read right after the sequence insert, because the metadata and
            // spectrum rows below use it as their parent id.
            int seqId = GetLastInsertID();

            if (seq.Metadata?.Items.Count > 0)
            {
                if (Serialize(seq.Metadata, seqId) < 0)
                {
                    return RollbackTransaction();
                }   
            }

            foreach (var spectrum in seq.m_spectraData)
            {
                int spectraId = Serialize(spectrum, seqId);

                if (spectraId < 0)
                {
                    return RollbackTransaction();
                }

                // Each intensity in m_sData is paired with the sequence's m_nWavenumbers, so every
                // spectrum is stored on the same shared axis.
                SpectrumPointArray points = new SpectrumPointArray(spectrum.m_sData, seq.m_nWavenumbers);

                if (Serialize(points, spectraId) < 0)
                {
                    return RollbackTransaction();
                } 

                if (spectrum.Metadata?.Items.Count > 0)
                {
                    if (Serialize(spectrum.Metadata, spectraId) < 0)
                    {
                        return RollbackTransaction();
                    }
                } 
            }

            // The background is written only when it has more than one value.
            if (seq.m_spectraBackground?.m_sData.Count() > 1)
            {
                // The flag is set on the in-memory object before saving. Deserialization reads it
                // back to separate the background from the data spectra.
                seq.m_spectraBackground.m_bIsBackground = true;

                int spectraId = Serialize(seq.m_spectraBackground, seqId);
                if (spectraId < 0)
                {
                    return RollbackTransaction();
                }

                SpectrumPointArray points = new SpectrumPointArray(seq.m_spectraBackground.m_sData, seq.m_nWavenumbers);

                if (Serialize(points, spectraId) < 0)
                {
                    return RollbackTransaction();
                }
            }

            CommitTransaction();

            return seqId;
        }

        public Sequence SequenceSqlDeserialize(int SeqID)
        {
            return SequenceSqlDeserialize(SeqID, false, null);
        }

        /// <summary>
        /// When Count exceeds 2, the Absorption spectrum is multiplied by 0.0001 after loading, so
        /// a stored value of 5000 becomes 0.5.
        /// </summary>
        public Sequence UvVisSequenceSqlDeserialize(int SeqID)
        {
            Sequence seq = SequenceSqlDeserialize(SeqID);
            if (seq?.Count > 2)
            {
                seq.m_spectraData[UvVisSequence.Absorption] = seq.m_spectraData[UvVisSequence.Absorption] * 0.0001;
            }

            return seq;
        }

        public Sequence SequenceSqlDeserialize(int SeqID, bool metadata)
        {
            return SequenceSqlDeserialize(SeqID, metadata, null);
        }

        /// <summary>
        /// A cache hit returns the cached object as it is, whatever the metadata flag says, and
        /// skips the database entirely.
        /// </summary>
        public Sequence SequenceSqlDeserialize(int SeqID, bool metadata, ObjectCache cache)
        {
            /* If caching enabled include cache in search */
            if (cache != null)
            {
                Sequence seq = cache.Get(SeqID.ToString()) as Sequence;
                if (seq != null)
                {
                    return seq;
                }
            }

            Sequence sequence = Deserialize<Sequence>(SeqID);

            if (sequence == null)
            {
                return null;
            }

            if (metadata)
            {
                sequence.Metadata = Deserialize<SequenceMetadata>(SeqID);
                // A missing metadata row is replaced by an empty SequenceMetadata, so callers can
                // use Metadata without checking for null.
                if (sequence.Metadata == null)
                {
                    sequence.Metadata = new SequenceMetadata();
                }
            }

            string postString = string.Format("SELECT * FROM results_spectrum, results_spectrumpoint WHERE results_spectrum.seq_id='{0}' AND results_spectrumpoint.spectrum_id=results_spectrum.id;", SeqID);

            // Grouping by the "id" column gives one DataTable per spectrum, each holding that
            // spectrum's joined point rows.
            List<DataTable> list = RunReaderQuery(postString).AsEnumerable()
            .GroupBy(row => row.Field<int>("id"))
            .Select(g => g.CopyToDataTable()).ToList();

            bool bFirst = true;

            //convert to spectra
            for (int x = 0; x < list.Count; x++)
            {
                Spectrum spec = ((IDatabaseSerialization<Spectrum>)new Spectrum()).Select(list[x]);
                SpectrumPointArray pts = ((IDatabaseSerialization<SpectrumPointArray>)new SpectrumPointArray()).Select(list[x]);
                spec.m_sData = pts.SpectralData;
                // The first spectrum's wavenumbers become the sequence axis, and later spectra are
                // assumed to share it.
                if (bFirst)
                {
                    sequence.m_nWavenumbers = pts.Wavenumbers;
                    bFirst = false;
                }

                // If several rows are flagged as background, the last one read replaces the
                // earlier ones.
                if (spec.m_bIsBackground)
                {
                    sequence.m_spectraBackground = spec.DeepCopy();
                }
                else
                {
                    sequence.m_spectraData.Add(spec);
                }
            }

            // Each data spectrum gets m_sBkg as a clone of the background values or, with no
            // background, as zeros of matching length, so three points give [0, 0, 0].
            for (int x = 0; x < sequence.m_spectraData.Count; x++)
            {
                Spectrum s = sequence.m_spectraData[x];
                s.m_sBkg = sequence.m_spectraBackground == null
                    ? sequence.m_spectraData[x].m_sBkg = Enumerable.Repeat(0.0, sequence.m_spectraData[x].m_sData.Count).ToList()
                    : sequence.m_spectraData[x].m_sBkg = ObjectCopier.Clone(sequence.m_spectraBackground.m_sData);
            }

            if (cache != null)
            {
                // The entry is cached with a sliding expiration of 2400 hours (100 days), unlike
                // the one hour used when reloading from file.
                cache.Add(SeqID.ToString(), sequence, new CacheItemPolicy() { SlidingExpiration = new TimeSpan(24 * 100, 0, 0) });
            }

            return sequence;
        }

        /// <summary>
        /// Runs the synchronous load on the thread pool without a cache.
        /// </summary>
        public async Task<Sequence> SequenceSqlDeserializeAsync(int SeqID, bool metadata = false)
        {
            return await Task.Run(() => SequenceSqlDeserialize(SeqID, metadata));
        }

        /// <summary>
        /// Loads each sequence row one by one, collects the ids as "(3,8,12)" for a single joined
        /// query, and then hands the spectra out by seq_id. Ids with no row stay as null entries at
        /// their position in the returned list.
        /// </summary>
        public List<Sequence> SequenceSqlDeserialize(List<int> SeqID, bool metadata = false)
        {
            List<Sequence> sequences = new List<Sequence>();

            StringBuilder builder = new StringBuilder();
            builder.Append("(");

            foreach (int id in SeqID)
            {
                Sequence seq = Deserialize<Sequence>(id);
                if (metadata && seq != null)
                {
                    seq.Metadata = Deserialize<SequenceMetadata>(id);
                    if (seq.Metadata == null)
                    {
                        seq.Metadata = new SequenceMetadata();
                    }
                }
                sequences.Add(seq);
                builder.Append(id);
                if (id != SeqID.Last())
                    builder.Append(",");
            }

            builder.Append(")");

            if (sequences == null)
            {
                return null;
            }

            string postString = "SELECT * FROM results_spectrum, results_spectrumpoint " +
            string.Format("WHERE results_spectrum.seq_id IN {0} AND results_spectrumpoint.spectrum_id=results_spectrum.id;", builder);

            List<DataTable> dts = RunReaderQuery(postString).AsEnumerable()
            .GroupBy(row => row.Field<int>("id"))
            .Select(g => g.CopyToDataTable()).ToList();

            // seqIndex keeps the sequences list aligned with SeqID; it still advances past null
            // entries.
            int seqIndex = 0;
            foreach (int id in SeqID)
            {
                if (sequences[seqIndex] == null)
                {
                    seqIndex++;
                    continue;
                }
                bool bFirst = true;
                List<DataTable> specs = new List<DataTable>();
                foreach (DataTable dt in dts)
                {
                    // Each spectrum table is filtered to rows whose seq_id matches the current id,
                    // compared as strings.
                    var rows = dt.Select().Where(r => r["seq_id"].ToString() == id.ToString()).ToArray();
                    if (rows.Count() > 0)
                    {
                        specs.Add(rows.CopyToDataTable());
                    }
                }

                //convert to spectra
                for (int x = 0; x < specs.Count; x++)
                {
                    Spectrum spec = ((IDatabaseSerialization<Spectrum>)new Spectrum()).Select(specs[x]);
                    SpectrumPointArray pts = ((IDatabaseSerialization<SpectrumPointArray>)new SpectrumPointArray()).Select(specs[x]);
                    spec.m_sData = pts.SpectralData;
                    if (bFirst)
                    {
                        sequences[seqIndex].m_nWavenumbers = pts.Wavenumbers;
                        bFirst = false;
                    }

                    if (spec.m_bIsBackground)
                    {
                        sequences[seqIndex].m_spectraBackground = spec.DeepCopy();
                    }
                    else
                    {
                        sequences[seqIndex].m_spectraData.Add(spec);
                    }
                }

                for (int x = 0; x < sequences[seqIndex].m_spectraData.Count; x++)
                {
                    Spectrum s = sequences[seqIndex].m_spectraData[x];
                    s.m_sBkg = sequences[seqIndex].m_spectraBackground == null
                        ? sequences[seqIndex].m_spectraData[x].m_sBkg = Enumerable.Repeat(0.0, sequences[seqIndex].m_spectraData[x].m_sData.Count).ToList()
                        : sequences[seqIndex].m_spectraData[x].m_sBkg = ObjectCopier.Clone(sequences[seqIndex].m_spectraBackground.m_sData);
                }

                seqIndex++;
            }

            return sequences; 
        }

        /// <summary>
        /// Inserts the analyte in its own transaction and returns its new id, or the rollback value
        /// if the insert fails.
        /// </summary>
        private int TransactionalAnalyteSqlSerialize(Analyte an)
        {
            StartTransaction();

            string anQuery = an.Insert();

            if (!RunNonQuery(anQuery))
            {
                return RollbackTransaction();
            }

            int anId = GetLastInsertID();

            CommitTransaction();

            return anId;
        }

        /// <summary>
        /// Dispatches on T. Types other than Sequence and Analyte are inserted with id as the
        /// parent reference (default -1), and the call returns the last insert id or -1.
        /// </summary>
        public int Serialize<T>(IDatabaseSerialization<T> dbs, int id = -1)
        {
            if (typeof(T) == typeof(Sequence))
            {
                return TransactionalSequenceSqlSerialize(dbs as Sequence);
            }
            else if (typeof(T) == typeof(Analyte))
            {
                return TransactionalAnalyteSqlSerialize(dbs as Analyte);
            }
            else if (RunNonQuery(dbs.Insert(id)))
            {
                return GetLastInsertID();
            }
            else
            {
                return -1;
            }
        }

        /// <summary>
        /// Without a non-blank override, the query is SELECT * FROM table WHERE idcolumn='7'; for
        /// ID 7. When no rows come back, the result is default(T), which is null for reference
        /// types.
        /// </summary>
        public T Deserialize<T>(int ID, string strQueryOverride = null) where T : new()
        {
            IDatabaseSerialization<T> dbs = new T() as IDatabaseSerialization<T>;

            string querystring = string.IsNullOrWhiteSpace(strQueryOverride) ? 
                string.Format("SELECT * FROM {0} WHERE {1}='{2}';", dbs.TableName, dbs.IDColumnName, ID.ToString()) 
                : strQueryOverride; 

            DataTable table = RunReaderQuery(querystring);
            
            if (table.Rows.Count == 0)
            {
                return default(T);
            }

            return dbs.Select(table);
        }

        /// <summary>
        /// The column name is backtick-escaped and the value is quote-escaped, while strWhere is
        /// appended after AND verbatim.
        /// </summary>
        public T Deserialize<T>(string column_name, string data, string strWhere = null) where T : new()
        {
            IDatabaseSerialization<T> dbs = new T() as IDatabaseSerialization<T>;

            string querystring = "SELECT * FROM `" + dbs.TableName + "` WHERE `" + EscapeSqlIdentifier(column_name) + "`='" + EscapeSqlValue(data) + "'";
            querystring += strWhere != null ? " AND " + strWhere + ";" : ";";

            DataTable table = RunReaderQuery(querystring);

            if (table.Rows.Count == 0)
            {
                return default(T);
            }

            return dbs.Select(table);
        }

        /// <summary>
        /// Forwards to the other overload, but keeps a default limit of 100 rows instead of no
        /// limit.
        /// </summary>
        public List<T> GetList<T>(IDatabaseSerialization<T> dbs, string strFields = "*", int MaxCount = 100, string strAdditionalClause = "", 
            string strOrderBy = "") where T : class, new()
        {
            return GetList<T>(strFields, MaxCount, strAdditionalClause, strOrderBy);
        }

        /// <summary>
        /// Rows are grouped by the id column so that joined rows of one record become one table for
        /// Select. Any exception is logged and an empty list is returned.
        /// </summary>
        public List<T> GetList<T>(string strFields = "*", int MaxCount = int.MaxValue, string strAdditionalClause = "", 
            string strOrderBy = "") where T : class, new()
        {
            try
            {
                IDatabaseSerialization<T> dbs = new T() as IDatabaseSerialization<T>;

                return GetDataTable<T>(strFields, MaxCount, strAdditionalClause, strOrderBy).AsEnumerable().GroupBy(row => row.Field<int>(dbs.IDColumnName))
                    .Select(g => g.CopyToDataTable()).Select(dt => dbs.Select(dt)).ToList();
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                return new List<T>();
            }
        }

        public DataTable GetDataTable<T>(string strFields = "*", int nLimit = int.MaxValue, string strAdditionalClause = "", string strOrderBy = "") where T : class, new()
        {
            string strOrdering = string.IsNullOrEmpty(strOrderBy) ? string.Empty : "ORDER BY " + strOrderBy;
            IDatabaseSerialization<T> dbs = new T() as IDatabaseSerialization<T>;
            // LIMIT is left out when nLimit is int.MaxValue or negative. With nLimit 10 the query
            // is SELECT * FROM `t` clause ORDER BY x LIMIT 10;. strAdditionalClause goes in
            // verbatim, so it can carry a WHERE.
            string querystring = nLimit == int.MaxValue || nLimit < 0 ? "SELECT " + strFields + " FROM `" + dbs.TableName + "` " + strAdditionalClause + " " + strOrdering + ";"
                : string.Format("SELECT {0} FROM `{1}` {2} {3} LIMIT {4};", strFields, dbs.TableName, strAdditionalClause, strOrdering, nLimit);

            return RunReaderQuery(querystring);
        }

        public int GetFieldValueId<T>(IDatabaseSerialization<T> dbs, string field, string value, string strOrderBy = "") where T : class, new()
        {
            return GetFieldValueId<T>(field, value, strOrderBy);
        }

        /// <summary>
        /// Returns RunScalar's value for the id column where field equals the escaped value. The
        /// field name goes in unquoted, and the base RunScalar gives -1.
        /// </summary>
        public int GetFieldValueId<T>(string field, string value, string strOrderBy = "") where T : class, new()
        {
            IDatabaseSerialization<T> dbs = new T() as IDatabaseSerialization<T>;

            string querystring = string.IsNullOrEmpty(strOrderBy) ? "SELECT `" + dbs.IDColumnName + "` FROM `" + dbs.TableName + "` WHERE " + field + "='" + EscapeSqlValue(value) + "';"
                : "SELECT `" + dbs.IDColumnName + "` FROM `" + dbs.TableName + "` WHERE " + field + "='" + EscapeSqlValue(value) + "' ORDER BY " + strOrderBy + ";";

            return RunScalar(querystring);
        }
    }
}
