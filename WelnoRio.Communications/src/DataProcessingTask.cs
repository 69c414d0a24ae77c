/*
 * Runs an analyte calculation over many stored sequences, loaded either from files or by id from a
 * MySQL results_sequence table, and turns each sequence into CSV rows. ExecuteDataAnalysis splits
 * the item range into five parallel tasks. Each task loads its own analyte, interprets each
 * sequence through CalculateVariation and collects rows in a VariationDataSet keyed by variation
 * name. When active SpectralFilterParameterVariation entries exist, each sequence is recalculated
 * at every step of each sweep, and the Modify extension sets the named filter property on a
 * deep-copied analyte by reflection. After every task finishes, the rows are written to
 * timestamped CSV files and parsed into a DataTable of expected versus calculated values; Header,
 * HeaderWritten, DataFiles and the database cache are shared by all tasks.
 */
using WelnoRio.Analysis.Analytes;
using WelnoRio.Analysis.FilterSet;
using WelnoRio.Base;
using WelnoRio.Communications.Database;
using WelnoRio.DataStructures;
using WelnoRio.Helpers;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Caching;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Serialization;

namespace WelnoRio.Communications
{
    [Serializable]
    public class DataProcessingTask
    {
        /// <summary>
        /// Marked NonSerialized so the cache is left out when the task object is serialized; every
        /// database task passes this same instance to SequenceSqlDeserialize.
        /// </summary>
        [NonSerialized]
        MemoryCache m_dbCache = new MemoryCache("cache", null);

        /// <summary>
        /// Starts empty; the first CalculateVariation call on any thread fills it with the column
        /// names, and it becomes the first line of each output file.
        /// </summary>
        public string Header { get; set; } = string.Empty;

        /// <summary>
        /// Loaded separately by each worker task through Analyte.Load; a failed load makes that
        /// task return null, so its whole range contributes no rows.
        /// </summary>
        public string AnalyteFilename { get; set; }

        /// <summary>
        /// Inserted as-is into the WHERE clause of the id query built in
        /// GenericDataAnalysisTaskFromDb.
        /// </summary>
        public string Query { get; set; }

        /// <summary>
        /// Flush the database cache - recommended if the query returns sequences from more than one instrument
        /// </summary>
        public bool FlushCache { get; set; }

        /// <summary>
        /// When non-empty, the parameterless overload reads sequences from these paths instead of
        /// the database; a single .txt entry is replaced by that file's lines.
        /// </summary>
        public List<string> DataFiles { get; set; }
        /// <summary>
        /// Sequences whose cartridge number contains any of these substrings are skipped; when
        /// null, the substring "IGNORE" is used instead.
        /// </summary>
        public List<string> Except { get; set; }

        public List<SpectralFilterParameterVariation> Variations { get; set; } = new List<SpectralFilterParameterVariation>();
        /// <summary>
        /// Rebuilt as a new list on every access; a null Variations gives an empty list, which
        /// selects the single default-variation path everywhere.
        /// </summary>
        private List<SpectralFilterParameterVariation> ActiveVariations => Variations?.Where(v => v.Active).ToList() ?? new List<SpectralFilterParameterVariation>();

        public int MaximumEntries { get; set; } =100;

        /// <summary>
        /// Significant figures used by OutputAnalyteResults when formatting averaged analyte
        /// results.
        /// </summary>
        public int SigFigs { get; set; } = 3;

        public string OutputFilename { get; set; }

        public string OutputEmailAddress { get; set; }

        public DatabaseServer DatabaseServer { get; set; }

        /// <summary>
        /// Metadata keys to write to the output file
        /// </summary>
        public List<string> AdditionalMetadataOutput { get; set; } = new List<string>();

        /// <summary>
        /// s1 is the first item index and s2 the number of items; the result may be null when a
        /// task cannot run.
        /// </summary>
        public delegate VariationDataSet DataAnalysisTask(int s1, int s2);

        /// <summary>
        /// Never reset, so on a second call with no active variations the new file gets rows but no
        /// header line.
        /// </summary>
        bool HeaderWritten = false;
        /// <summary>
        /// Execute data analysis for nTotalItems entries, split across parallel tasks
        /// </summary>
        public System.Data.DataTable ExecuteDataAnalysis(DataAnalysisTask task, int nTotalItems)
        {
            if (FlushCache)
            {
                // The old cache is disposed and replaced before any task starts, so sequences
                // cached by an earlier run are read again.
                m_dbCache.Dispose();
                m_dbCache = new MemoryCache("cache");
            }

            int nTaskCount = 5;
            // Example: nTotalItems 23 gives nTaskLength 4 and nLastTaskLength 23 - 16 = 7, so the
            // ranges start at 0, 4, 8, 12 and 16, and the last covers items 16 to 22.
            int nTaskLength = nTotalItems / nTaskCount;
            int nLastTaskLength = nTotalItems - nTaskLength * (nTaskCount - 1);

            // Done before the tasks start because the file tasks index DataFiles; nTotalItems
            // still comes from the caller, not from the new list length.
            if (DataFiles?.Count == 1 && Path.GetExtension(DataFiles[0]) == ".txt")
            {
                var overrideFile = File.ReadAllLines(DataFiles[0]);
                DataFiles.Clear();
                DataFiles.AddRange(overrideFile);
            }

            // All five tasks start at once on the thread pool; each builds its own
            // VariationDataSet but shares this instance's cache, Header and DataFiles.
            var dataAnalysisThreads = new Task<VariationDataSet>[]
            {
                Task<VariationDataSet>.Factory.StartNew(() => task.Invoke(0, nTaskLength)),
                Task<VariationDataSet>.Factory.StartNew(() => task.Invoke(nTaskLength, nTaskLength)),
                Task<VariationDataSet>.Factory.StartNew(() => task.Invoke(nTaskLength * 2, nTaskLength)),
                Task<VariationDataSet>.Factory.StartNew(() => task.Invoke(nTaskLength * 3, nTaskLength)),
                Task<VariationDataSet>.Factory.StartNew(() => task.Invoke(nTaskLength * 4, nLastTaskLength)),
            };

            if (string.IsNullOrEmpty(OutputFilename))
            {
                // A GUID-named .csv in the temp directory; only its directory and file name are
                // used below, because a timestamp prefix is added.
                OutputFilename = GetTempFilePathWithExtension(".csv");
            }

            // Holds every non-empty row list so the DataTable can be built after all files are
            // written.
            var arrays = new List<List<string>>();
            if (ActiveVariations.Count == 0)
            {
                // The prefix uses the yyyyMMdd HHmmss format and is joined to the original file
                // name by a space, so repeated runs in different seconds write separate files.
                var revisedDateTime = DateTime.Now.ToString("yyyyMMdd HHmmss");
                var directory = Path.GetDirectoryName(OutputFilename);
                var newFilename = revisedDateTime + " " + Path.GetFileName(OutputFilename);
                var outputFile = Path.Combine(directory, newFilename);
                for (int i = 0; i < dataAnalysisThreads.Length; i++)
                {
                    // Result blocks until task i finishes, so rows are appended in range order; a
                    // task that returned null yields null here and is skipped.
                    var results = dataAnalysisThreads[i]?.Result?[VariationDataSet.DefaultVariationName];
                    if (results?.Count > 0)
                    {
                        arrays.Add(results);
                        if (!HeaderWritten)
                        {
                            // WriteAllLines creates or truncates the file with the header, and
                            // AppendAllLines then adds the rows after it.
                            File.WriteAllLines(outputFile, new string[] { Header });
                            HeaderWritten = true;
                        }
                        File.AppendAllLines(outputFile, results);
                    }
                }
            }
            else
            {
                foreach (var variation in ActiveVariations)
                {
                    // Each active variation gets its own file named from the timestamp, its
                    // DictionaryName and the original name; the timestamp is taken per variation,
                    // so files from one run can differ.
                    var revisedDateTime = DateTime.Now.ToString("yyyyMMdd HHmmss");
                    var directory = Path.GetDirectoryName(OutputFilename);
                    var newFilename = revisedDateTime + " " + variation.DictionaryName + " " + Path.GetFileName(OutputFilename);
                    var outputFile = Path.Combine(directory, newFilename);

                    // add the header to the top of each data file
                    File.WriteAllLines(outputFile, new string[] { Header });

                    for (int i = 0; i < dataAnalysisThreads.Length; i++)
                    {
                        // Every task built its VariationDataSet from the same active variations,
                        // so this key exists in any non-null result.
                        var results = dataAnalysisThreads[i]?.Result?[variation.DictionaryName];
                        if (results?.Count > 0)
                        {
                            arrays.Add(results);
                            if (!HeaderWritten)
                            {
                                // On the first pass this rewrites the file with the same header
                                // line written just above, so its content is unchanged.
                                File.WriteAllLines(outputFile, new string[] { Header });
                                HeaderWritten = true;
                            }
                            File.AppendAllLines(outputFile, results);
                        }
                    }

                    Console.WriteLine(string.Format("data written for {0} to {1}", variation, outputFile));
                }
            }

            Console.WriteLine("writing complete");

            var expectedVsCalculated = new List<double[]>(); // 0 - expected 
            var dt = new DataTable();
            dt.Columns.Add("Name", typeof(string));
            dt.Columns.Add("Expected", typeof(double));
            dt.Columns.Add("Calculated", typeof(double));

            foreach (var array in arrays)
            {
                foreach (string line in array)
                {
                    var a = new double[2];
                    // Row fields are: variation label, id, cartridge number, timestamp, known
                    // concentration, fit concentration, then one field per analyte result; a row
                    // with fewer than five fields throws here.
                    string[] lines = line.Split(',');
                    double.TryParse(lines[4], out a[0]);
                    // Expected comes from field 4 and Calculated from field 6, the first analyte
                    // result; an unparsable or missing field leaves 0. Example:
                    // "Variation_0,17,C1,t,2.5,2.4,2.47" adds Name "[17] C1", Expected 2.5 and
                    // Calculated 2.47.
                    double.TryParse(lines.Length > 6 ? lines[6] : string.Empty, out a[1]);
                    dt.Rows.Add("[" + lines[1] + "] " + lines[2], a[0], a[1]);
                    expectedVsCalculated.Add(a);
                }
            }

            return dt;
        }

        public System.Data.DataTable ExecuteDataAnalysis(int nTotalItems)
        {
            // File input wins whenever DataFiles holds at least one entry; otherwise sequences
            // come from DatabaseServer using Query.
            if(DataFiles?.Count > 0)
            {
                return ExecuteDataAnalysis(GenericDataAnalysisTaskFromFile, nTotalItems: nTotalItems);
            }
            else
            {
                return ExecuteDataAnalysis(GenericDataAnalysisTaskFromDb, nTotalItems: nTotalItems);
            }
        }

        public static string GetTempFilePathWithExtension(string extension)
        {
            var path = Path.GetTempPath();
            // The GUID keeps the name unique; the extension is appended as given, so it must
            // include its dot.
            var fileName = string.Format("{0}{1}", Guid.NewGuid(), extension);
            return Path.Combine(path, fileName);
        }

        /// <summary>
        /// Copies only the sweep settings; the object initializer runs after the constructor, so
        /// Current is left at zero rather than Min, and callers Reset the clone before use. Each
        /// task works on its own clones, so parallel tasks never share a sweep position.
        /// </summary>
        private static SpectralFilterParameterVariation CloneVariation(SpectralFilterParameterVariation v)
        {
            return new SpectralFilterParameterVariation { SpectralFilterName = v.SpectralFilterName, Parameter = v.Parameter, Min = v.Min, Max = v.Max, Step = v.Step, Active = v.Active };
        }

        /// <summary>
        /// Perform data analysis with the given MySQL query
        /// </summary>
        VariationDataSet GenericDataAnalysisTaskFromDb(int nStart, int nLen)
        {
            MySqlSerialization serializer = new MySqlSerialization(DatabaseServer);
            // LIMIT takes an offset and a count over ids ordered newest first, so the five tasks
            // cover consecutive slices of the newest nTotalItems matching ids.
            var sql = string.Format("SELECT id FROM `results_sequence` WHERE {0} ORDER BY id DESC LIMIT {1}, {2};", Query, nStart, nLen);

            var rawoutput = serializer.RunReaderQuery(sql);
            // nLen becomes the rows actually returned, so a slice past the end of the matching ids
            // yields a shorter loop or none.
            nLen = rawoutput.Rows.Count;
            Console.WriteLine(string.Format("Generated {0} rows from {1}", nLen, sql));

            var an = Analyte.Load(this.AnalyteFilename);
            if (an == null) {
                Console.WriteLine("Unable to load " + AnalyteFilename);
                return null;
            }

            var arrays = new VariationDataSet(ActiveVariations);

            for (int i = 0; i < nLen; i++)
            {
                try
                {
                    // The id column is cast directly to int, so a value of any other type throws
                    // and that row is skipped by the catch below.
                    var id = (int)rawoutput.Rows[i][0];
                    Sequence seq = serializer.SequenceSqlDeserialize(id, false, m_dbCache);

                    if (seq == null)
                        continue;

                    if ((Except == null ? new List<string> { "IGNORE" } : Except).Any(s => seq.m_strCartridgeNum.Contains(s)))
                        continue;

                    if(ActiveVariations.Count == 0)
                    {
                        // Each sequence is calculated against a fresh deep copy of the loaded
                        // analyte.
                        var an1 = an.DeepCopy();
                        var s = VariationDataSet.DefaultVariationName + "," + CalculateVariation(an1, id, seq, VariationDataSet.DefaultVariationName);
                        arrays[VariationDataSet.DefaultVariationName].Add(s);
                    }
                    else
                    {
                        // Cloned per sequence so every sequence restarts each sweep from Min.
                        foreach (var variation in ActiveVariations.Select(CloneVariation))
                        {
                            int varcount = 1;
                            variation.Reset();
                            // Modify returns null once the sweep is complete; a Step of zero or
                            // below with Min not above Max never sets IsComplete, so this loop
                            // does not end.
                            while (!variation.IsComplete)
                            {
                                // Read before Modify advances Current, so the label shows the
                                // value actually applied.
                                var label = variation.ToString();
                                var an2 = variation.Modify(an);
                                if (an2 != null)
                                {
                                    var s = string.Format("Variation_{0}_{1},{2}", variation.SpectralFilterName, label, CalculateVariation(an2, id, seq, variation.DictionaryName));

                                    arrays[variation.DictionaryName].Add(s);
                                    // The shown total comes from Count, which can be lower than
                                    // the steps taken: Min 1, Max 2, Step 0.5 applies 1, 1.5 and 2
                                    // but Count is 2.
                                    Console.WriteLine(string.Format("   > Variation {0} {1} ({2}/{3})", variation.SpectralFilterName, variation, varcount++, variation.Count));
                                }
                            }
                        }
                    }

                    // Integer division computed before the item finishes: i 3 of nLen 8 prints
                    // 37.0, and the last item never prints 100.
                    Console.WriteLine(string.Format("{0} complete ({1:F1}%)", id, i * 100 / nLen));
                }
                catch (Exception e)
                {
                    // A failure on one sequence is logged and skipped, so the rest of the range
                    // still runs.
                    Console.WriteLine("Exception in GenericDataAnalysisTask: " + e.Message);
                }
            }

            Console.WriteLine("Completed a GenericDataAnalysisTask thread");
            return arrays;
        }

        VariationDataSet GenericDataAnalysisTaskFromFile(int nStart, int nLen)
        {
            // A range past the end of the list is rejected whole: with 20 files and nTotalItems
            // 23, the last task covers 16 to 22 and returns null, so files 16 to 19 are not
            // processed.
            if (nStart < 0) return null;
            if (nLen + nStart > DataFiles.Count) return null;

            var an = Analyte.Load(this.AnalyteFilename);
            if (an == null)
            {
                Console.WriteLine("Unable to load " + AnalyteFilename);
                return null;
            }

            Console.WriteLine(string.Format("Loaded analyte file {0}", an));
            var arrays = new VariationDataSet(ActiveVariations);

            // i indexes DataFiles directly and is also written as the row id.
            for (int i = nStart; i < nLen + nStart; i++)
            {
                try
                {
                    Sequence seq = Sequence.Deserialize(DataFiles[i]);
                    
                    if (seq == null)
                        continue;

                    if ((Except == null ? new List<string> { "IGNORE" } : Except).Any(s => seq.m_strCartridgeNum.Contains(s)))
                        continue;

                    if (ActiveVariations.Count == 0)
                    {
                        var an1 = an.DeepCopy();
                        var s = VariationDataSet.DefaultVariationName + "," + CalculateVariation(an1, i, seq, VariationDataSet.DefaultVariationName);
                        arrays[VariationDataSet.DefaultVariationName].Add(s);
                    }
                    else
                    {
                        foreach (var variation in ActiveVariations.Select(CloneVariation))
                        {
                            var varcount = 1;
                            variation.Reset();
                            while (!variation.IsComplete)
                            {
                                var label = variation.ToString();
                                var an2 = variation.Modify(an);
                                if (an2 != null)
                                {
                                    var s = string.Format("Variation_{0}_{1},{2}", variation.SpectralFilterName, label, CalculateVariation(an2, i, seq, variation.DictionaryName));

                                    arrays[variation.DictionaryName].Add(s);
                                    Console.WriteLine(string.Format("   > Variation {0} {1} ({2}/{3})", variation.SpectralFilterName, variation, varcount++, variation.Count));
                                }
                            }
                        }
                    }


                    // Progress is measured from nStart, so each task counts from 0% on its own
                    // range.
                    Console.WriteLine(string.Format("{0} complete ({1:F1}%)", i, (i - nStart) * 100 / nLen));
                }
                
                catch (Exception e)
                {
                    Console.WriteLine("Exception in GenericDataAnalysisTaskFromFile: " + e.Message);
                }
            }

            Console.WriteLine("Completed a GenericDataAnalysisTaskFromFile thread");
            return arrays;
            
        }

        /// <summary>
        /// Performs the data analysis for an analyte based on a sequence and outputs data to a string
        /// </summary>
        /// <param name="an">analyte</param>
        /// <param name="id"></param>
        /// <param name="seq"></param>
        /// <returns>A string that is output in a CSV file</returns>
        string CalculateVariation(Analyte an, int id, Sequence seq, string variation_name)
        {
            var data = new StringBuilder();
            var sbHeader = new StringBuilder();
            Results r1 = new Results();

            // Interpret the spectra
            for (int i=0; i<seq.m_spectraData.Count; i++)
            {
                // r1 gets one entry for each spectrum index i, built from seq.Take(i).
                r1.Add(an, seq.Take(i));
            }

            // Built on every call but kept only when Header is still empty, so the first sequence
            // finished on any thread sets the column names.
            sbHeader.Append("variation,id,cartridge_num,date,known,fit");
            // m_spectraData[0] throws for a sequence with no spectra; the caller catches it and
            // skips that sequence.
            data.Append(string.Format("{0},{1},{2},{3},{4}", id, seq.m_strCartridgeNum, seq.m_spectraData[0].m_dtTimestamp, seq.m_strKnownConc, seq.m_strFitConc));

            var ma = an as MultiAnalyte;
            // A MultiAnalyte gives one column per sub-analyte; a NaN average adds no field, so
            // that row then has fewer fields than the header names.
            if (ma != null)
            {
                foreach (var a in ma.AnalyteList)
                {
                    sbHeader.Append(",");
                    sbHeader.Append(a.Name);
                    data.Append(OutputAnalyteResults(r1, a));
                }
            }
            else
            {
                sbHeader.Append(",");
                sbHeader.Append(an.Name);
                data.Append(OutputAnalyteResults(r1, an));

            }

            // write metadata
            foreach (var a in r1.Items)
            {
                // match this metadata with the additional metadata output structure
                foreach(var pvm in a.analyte.GetMetadata().Items)
                {
                    // Keys are matched by substring, so one metadata key can match several
                    // requested names and add a column for each.
                    foreach(var amo in AdditionalMetadataOutput ?? new List<string>())
                    {
                        if(pvm.Key.Contains(amo))
                        {
                            // The column name joins the result item's ToString with the requested
                            // key.
                            sbHeader.Append(string.Format(",{0}-{1}", a, amo));
                            data.Append("," + pvm.Value);
                        }
                    }
                }
                
            }

            Console.WriteLine(sbHeader.ToString());

            if (string.IsNullOrEmpty(Header))
            {
                Header = sbHeader.ToString();
            }

            return data.ToString();
        }

        string OutputAnalyteResults(Results r1, Analyte analyte)
        {
            var an_nm = analyte.Name;
            // The output value is the average times the scale for this analyte's name, rounded to
            // SigFigs.
            double scale = r1.Scale(an_nm);
            double al = r1.Average(an_nm);
            if (!double.IsNaN(al))
            {
                return "," + Formatters.ToStringWithSignificantFigures(al * scale, this.SigFigs);
            }

            return string.Empty;
        }

        void GetColumnDouble(IEnumerable<string> strs, int colNum)
        {
            Console.WriteLine("Get Column Query:");

            var results = strs.Select(line => new { line = line, elements = line.Split(',') }).Select(a => Convert.ToDouble(a.elements[colNum])).ToList();

            var av = results.Average();
            var sd = results.Stdev();
            Console.WriteLine(string.Format("Average:{0:##.##} +/- {1}", av, sd));
        }
    }

    public static class AnalyteModifierExtensions
    {
        /// <summary>
        /// Returns null once the sweep is complete; otherwise it applies the current value and
        /// advances the sweep by one Step.
        /// </summary>
        public static Analyte Modify(this SpectralFilterParameterVariation pv, Analyte an)
        {
            if (pv.IsComplete)
                return null;

            return ModifyWithValue(pv, an, pv.GetNextValue());
        }

        /// <summary>
        /// Looks for the named filter among the top-level filters, then in the True branch and then
        /// the False branch of the first IfFlowControlFilter. Int properties truncate the value
        /// (2.7 becomes 2) and string properties get five decimals ("2.70000"); properties of other
        /// types are left as they were. A parameter name with no matching property throws.
        /// </summary>
        private static Analyte ModifyWithValue(SpectralFilterParameterVariation pv, Analyte an, double param_new)
        {
            var an_new = an.DeepCopy();
            an.FilterSet.CleanCopy();
            var targetFilter = an_new.FilterSet.SpectralFilterSetList.Where(filter => filter.Name == pv.SpectralFilterName).FirstOrDefault();
            var ffo = an_new.FilterSet.SpectralFilterSetList.OfType<IfFlowControlFilter>().FirstOrDefault();
            if (targetFilter == null)
            {
                targetFilter = ffo?.True.SpectralFilterSetList.Where(filter => filter.Name == pv.SpectralFilterName).FirstOrDefault();
            }

            if (targetFilter == null)
            {
                targetFilter = ffo?.False.SpectralFilterSetList.Where(filter => filter.Name == pv.SpectralFilterName).FirstOrDefault();
            }

            if (targetFilter != null)
            {
                PropertyInfo propertyInfo = targetFilter.GetType().GetProperty(pv.Parameter);
                if (propertyInfo.PropertyType == typeof(int))
                    propertyInfo.SetValue(targetFilter, (int)param_new);
                if (propertyInfo.PropertyType == typeof(double))
                    propertyInfo.SetValue(targetFilter, param_new);
                if (propertyInfo.PropertyType == typeof(string))
                    propertyInfo.SetValue(targetFilter, param_new.ToString("0.00000"));
            }

            var ma = an_new as MultiAnalyte;
            if (ma != null)
            {
                // Each sub-analyte is modified recursively and its modified copy replaces it in
                // the copied list.
                for (int i = 0; i < ma.AnalyteList.Count; i++)
                {
                    var new_analyte = ModifyWithValue(pv, ma.AnalyteList[i], param_new);
                    if (new_analyte != null)
                    {
                        ma.AnalyteList[i] = new_analyte;
                    }
                }
            }

            return an_new;
        }
    }


    /// <summary>
    /// A sweep of one filter parameter from Min to Max in Step increments; the configuration is
    /// stored as XML attributes, while IsComplete and the private Current hold the sweep position.
    /// </summary>
    [Serializable]
    public class SpectralFilterParameterVariation
    {
        [XmlAttribute]
        public string SpectralFilterName { get; set; }

        [XmlAttribute]
        public string Parameter { get; set; }

        [XmlAttribute]
        public double Min { get; set; }

        [XmlAttribute]
        public double Max { get; set; }

        [XmlAttribute]
        public double Step { get; set; }

        [XmlAttribute]
        public bool Active { get; set; } = true;

        [XmlIgnore]
        public bool IsComplete { get; set; }
        double Current { get; set; }

        public SpectralFilterParameterVariation() 
        {
            Current = Min; 
            IsComplete = false;
        }

        public double GetNextValue()
        {
            // Returns the value to apply and then advances, so the first call after Reset gives
            // Min.
            var result = Current;
            this.Increment();
            return result;
        }

        public void Increment()
        {
            // Clamped to Max on overshoot: Min 0, Max 1, Step 0.4 gives 0, 0.4, 0.8 and then 1,
            // after which IsComplete is set.
            Current += Step;
            if (Current > Max)
            {
                Current = Max;
                IsComplete = true;
            }
        }

        public void Reset()
        {
            Current = Min;
            IsComplete = false;
        }

        [XmlIgnore]
        public int Count => (int)((Max - Min) / Step);
        /// <summary>
        /// Used as the VariationDataSet key and in output file names, so two variations of the same
        /// filter and parameter share one key.
        /// </summary>
        public string DictionaryName => SpectralFilterName + "_" + Parameter;

        public override string ToString()
        {
            return string.Format("{0}={1}", Parameter, Current);
        }
    }


    /// <summary>
    /// Always holds the HEADER and Variation_0 keys plus one per active variation; a duplicate
    /// DictionaryName, or one equal to either fixed key, makes Add throw.
    /// </summary>
    public class VariationDataSet : Dictionary<string, List<string>> 
    {
        public static string DefaultVariationName = "Variation_0";
        public static string HeaderName = "HEADER";

        public VariationDataSet(List<SpectralFilterParameterVariation> ActiveVariations)
        {
            this.Add(HeaderName, new List<string>());
            this.Add(DefaultVariationName, new List<string>());
            foreach (var v in ActiveVariations)
            {
                this.Add(v.DictionaryName, new List<string>());
            }
        }
    }

    public class NetworkInformation
    {
        public static List<System.Net.NetworkInformation.IPAddressInformation> GetNetworkAdapterInformation()
        {
            // Adapters whose description contains any of these substrings, with case-sensitive
            // matching, are left out.
            var FilteredAdapaters = new string[] { "TAP", "Windows", "Virtual", "Bluetooth" };

            var results = new List<System.Net.NetworkInformation.IPAddressInformation>();

            try
            {
                var adapters = System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces().Where(n => n.NetworkInterfaceType == System.Net.NetworkInformation.NetworkInterfaceType.Ethernet || n.NetworkInterfaceType == System.Net.NetworkInformation.NetworkInterfaceType.Wireless80211);

                foreach (var nic in adapters.ToArray().Where(n => !FilteredAdapaters.Any(n.Description.Contains)))// WHERE (not excluded description)
                {
                    var properties = nic.GetIPProperties();
                    // Only IPv4 unicast addresses are kept.
                    results.AddRange(properties.UnicastAddresses.Where(a => a.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork).ToList());
                }

            }
            catch(Exception e)
            {
                // An error is printed and whatever addresses were collected before it are still
                // returned.
                Console.WriteLine(e.Message);
            }

            return results;
        }
    }
}
