/*
 * Buffers each Sequence result as an XML file in a local folder and uploads it to MySQL, deleting
 * the file only once its insert returns a positive count. DataSynchronizationService writes the
 * file first and then tries a direct insert. Its ten-second timer calls DataSync.WriteAll to retry
 * whatever files remain. The folder must exist before writing or scanning, because
 * Directory.GetFiles throws on a missing directory.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Serialization;
using WelnoRio.Base;

namespace WelnoRio.Communications.Database
{
    public static class DataSync
    {
        /// <summary>
        /// Static and writable, so changing it moves both where results are buffered and where the
        /// timer looks for them.
        /// </summary>
        public static string DataSyncDirectory = @"c:\temp\ov";

        public static void CreateDataSyncFolder()
        {
            // CreateDirectory has no effect when the folder already exists, so repeated calls are
            // fine.
            Directory.CreateDirectory(DataSyncDirectory);
        }

        /// <summary>
        /// The name is an MD5 hash of a string shaped "(cartridge) &lt;date&gt; -- &lt;time&gt;",
        /// so two calls for the same cartridge within the resolution of the formats give the same
        /// file name.
        /// </summary>
        public static string FileNameHash(string cartridge, string dateFormat, string timeFormat)
        {
            // Now is read once so the date and time parts come from the same instant; two reads
            // could straddle midnight.
            DateTime dateTime = DateTime.Now;
            string ss = "(" + cartridge + ") " + dateTime.ToString(dateFormat) + " -- " + dateTime.ToString(timeFormat);
            return Encryption.ComputeHash(ss, "MD5");
        }

        public static bool DataAvailable()
        {
            // Only top-level .xml files count.
            if (Directory.GetFiles(DataSyncDirectory, "*.xml", SearchOption.TopDirectoryOnly).Count() > 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// The timer is off for the whole pass so a slow upload cannot overlap the next tick; it
        /// comes back on when the pass ends, even if an exception escapes.
        /// </summary>
        public static void WriteAll(ref System.Timers.Timer t, DatabaseServer dbServer)
        {
            t.Enabled = false;

            // Declared outside the try so the finally disconnects only an object that was actually
            // created.
            MySqlSerialization mysql = null;
            try
            {
                mysql = new MySqlSerialization(dbServer) { SuppressErrorMessages = true };
                // The list is taken once, so files written during the pass wait for the next tick.
                var files = Directory.GetFiles(DataSyncDirectory, "*.xml", SearchOption.TopDirectoryOnly);
                foreach (var f in files)
                {
                    // A null result leaves the file in place, so it is tried again on every later
                    // tick.
                    var sequenceFile = Sequence.Deserialize(f);
                    if (sequenceFile != null)
                    {
                        // An exception here ends the pass, and the remaining files wait for the
                        // next tick.
                        if (mysql.Serialize(sequenceFile) > 0)
                        {
                            File.Delete(f);
                        }
                    }
                }
            }
            finally
            {
                if (mysql != null)
                {
                    mysql.Disconnect();
                }
                t.Enabled = true;
            }
        }
    }

    /// <summary>
    /// Pairs one server with one timer, writing new results both locally and to the database.
    /// </summary>
    public class DataSynchronizationService
    {
        private DatabaseServer m_dbServer = null;
        /// <summary>
        /// Created here but given its interval and handler only by StartDataSyncService.
        /// </summary>
        private System.Timers.Timer m_timerDataSync = new System.Timers.Timer();

        public DataSynchronizationService(DatabaseServer dbServer) 
        {
            m_dbServer = dbServer;
        }

        // Write to XMl file, and to DB.
        public bool WriteDataSyncService(Sequence seq, string dateFormat, string timeFormat)
        {
            string fileName = DataSync.FileNameHash(seq.m_strCartridgeNum, dateFormat, timeFormat);
            // The local file is written before the database attempt so the result survives an
            // unreachable server; the timer uploads it later if the direct insert does not succeed.
            string filePath = Path.Combine(DataSync.DataSyncDirectory, fileName + ".xml");
            seq.SerializeXml(filePath);

            MySqlSerialization mysqlSer = new MySqlSerialization(m_dbServer);
            try
            {
                // If Serialize throws, the finally still disconnects, the exception reaches the
                // caller, and the file stays for the timer.
                if (mysqlSer.Serialize<Sequence>(seq) > 0)
                {
                    File.Delete(filePath);
                }
            }
            finally
            {
                mysqlSer.Disconnect();
            }

            // True whenever no exception escapes, whether or not the insert stored the row.
            return true;
        }

        /// <summary>
        /// Each call subscribes the handler again, so after two calls every tick runs WriteAll
        /// twice.
        /// </summary>
        public void StartDataSyncService(bool enable)
        {
            // 10 * 1000 ms gives a tick every 10 seconds.
            m_timerDataSync.Interval = 10 * 1000;
            m_timerDataSync.Elapsed += new System.Timers.ElapsedEventHandler(this.m_timerDataSync_Tick);
            m_timerDataSync.Enabled = enable;
        }

        private void m_timerDataSync_Tick(object sender, System.Timers.ElapsedEventArgs e)
        {
            // With no server, ticks do nothing and files accumulate.
            if (m_dbServer == null)
            {
                return;
            }
            // System.Timers raises Elapsed on a thread-pool thread, so the upload runs off the
            // caller's thread.
            DataSync.WriteAll(ref m_timerDataSync, m_dbServer);
        }
    }


}
