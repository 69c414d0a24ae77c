/*
 * Runs SQL text against the server in a DatabaseServer, opening a fresh connection for each call.
 * The exception is between StartTransaction and CommitTransaction or RollbackTransaction, when
 * RunNonQuery reuses one held connection. RunScalar and RunReaderQuery always open their own
 * connections, even during a transaction. Most failures are printed to the console and returned as
 * false, -1 or an empty table rather than thrown. The inherited m_bConnected only records whether
 * the last test open worked, and Disconnect just clears it.
 */
using System;
using System.Data;
using System.Data.Common;
using MySql.Data.MySqlClient;



namespace WelnoRio.Communications.Database
{
    public class MySqlSerialization : DatabaseSerialization
    {
        /// <summary>
        /// Returned by RunScalar and RollbackTransaction on failure, and held as the last insert id
        /// until an insert succeeds.
        /// </summary>
        private static readonly int ERROR_ID = -1;

        private DatabaseServer m_dbServer = null;
        private int m_nLastInsertID = ERROR_ID;
        /// <summary>
        /// Non-null only between StartTransaction and EndTransaction.
        /// </summary>
        private MySqlConnection m_connTransaction;
        private bool m_bSuppressErrorMessages;
        public bool SuppressErrorMessages
        {
            get => m_bSuppressErrorMessages;
            set => m_bSuppressErrorMessages = value;
        }

        /// <summary>
        /// Leaves m_dbServer null, so GetConnectionString throws until SetServer is called.
        /// </summary>
        protected MySqlSerialization()
        {
        }

        public MySqlSerialization(DatabaseServer db)
        {
            m_dbServer = db;
        }

        /// <summary>
        /// Only clears the flag; no connection is held between calls.
        /// </summary>
        ~MySqlSerialization()
        {
            Disconnect();
        }

        public override string GetConnectionString()
        {
            // Preferred uses TLS when the server offers it and falls back to an unencrypted
            // connection otherwise.
            MySqlConnectionStringBuilder builder = new MySqlConnectionStringBuilder
            {
                Server = m_dbServer.Server,
                Database = m_dbServer.Database,
                UserID = m_dbServer.Username,
                Password = m_dbServer.Password,
                SslMode = MySqlSslMode.Preferred
            };
            return builder.ConnectionString;
        }

        /// <summary>
        /// A probe: it opens and at once closes a connection, so m_bConnected says the server was
        /// reachable, not that a connection is kept.
        /// </summary>
        private bool Connect()
        {
            using (MySqlConnection connection = new MySqlConnection(GetConnectionString()))
            {
                try
                {
                    connection.Open();
                    m_bConnected = true;
                    connection.Close();
                }
                catch (Exception e)
                {
                    if (!m_bSuppressErrorMessages)
                    {
                        Console.WriteLine("ERROR: " + e.Message);
                    }
                    m_bConnected = false;
                }
            }
            return m_bConnected;
        }

        public void SetServer(DatabaseServer dbServer)
        {
            m_dbServer = dbServer;
        }

        public void Disconnect()
        {
            m_bConnected = false;
        }


        public bool ConnectionAvailable()
        {
            // Afterwards the flag is false even if the caller had set it true, as WriteAll does.
            SuppressErrorMessages = true;
            bool bReturn = Connect();
            Disconnect();
            SuppressErrorMessages = false;
            return bReturn;
        }

        public override bool RunNonQuery(string strQuery)
        {
            if (string.IsNullOrEmpty(strQuery))
            {
                return false;
            }

            // Inside a transaction every statement runs on the transaction's connection.
            MySqlConnection connection = m_connTransaction ?? new MySqlConnection(GetConnectionString());
            try
            {
                // The transaction connection is created closed and first opens here, on START
                // TRANSACTION.
                if (connection.State != ConnectionState.Open)
                    connection.Open();
                MySqlCommand command = new MySqlCommand(strQuery, connection);
                command.ExecuteNonQuery();
                // Every successful statement overwrites this, including COMMIT, so read
                // GetLastInsertID straight after the insert.
                m_nLastInsertID = (int)command.LastInsertedId;
            }
            catch (MySqlException e)
            {
                Console.WriteLine("SQL error: " + e.Message);
                return false;
            }
            catch (Exception e)
            {
                Console.WriteLine("ERROR: " + e.Message);
                return false;
            }
            finally
            {
                // The transaction connection is left open for later statements; EndTransaction
                // disposes it.
                if (connection != m_connTransaction)
                    connection.Dispose();
            }

            return true;
        }

        // Used on inserts with returns.
        public override int RunScalar(string strQuery)
        {
            // ExecuteScalar returns the first column of the first row, parsed as an int. "42"
            // gives 42, while "4.5", an empty result or a DBNull (whose ToString is "") gives -1.
            if (string.IsNullOrEmpty(strQuery))
            {
                return ERROR_ID;
            }

            int id = ERROR_ID;
            // A separate connection, so inside a transaction this runs outside it.
            using (MySqlConnection connection = new MySqlConnection(GetConnectionString()))
            {
                try
                {
                    connection.Open();
                }
                catch (MySqlException e)
                {
                    Console.WriteLine(e.Message);
                    return ERROR_ID;
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.Message);
                    return ERROR_ID;
                }

                using (MySqlCommand command = new MySqlCommand(strQuery, connection))
                {
                    try
                    {
                        object strID = command.ExecuteScalar();
                        if (strID == null)
                        {
                            return ERROR_ID;
                        }

                        if (!Int32.TryParse(strID.ToString(), out id))
                        {
                            return ERROR_ID;
                        }
                    }
                    catch (MySqlException e)
                    {
                        Console.WriteLine("SQL error: " + e.Message);
                        return ERROR_ID;
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine(e.Message);
                        return ERROR_ID;
                    }
                }
            }

            return id;
        }

        public override DataTable RunReaderQuery(string strQuery)
        {
            // A failed open or query returns an empty or partly loaded table, which looks the same
            // as a query with no rows.
            DataTable dataTable = new DataTable();
            using (MySqlConnection cnn = new MySqlConnection(GetConnectionString()))
            {
                try
                {
                    cnn.Open();
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.Message);
                    return dataTable;
                }

                try
                {
                    MySqlCommand cmd = new MySqlCommand(strQuery, cnn);
                    dataTable.Load(cmd.ExecuteReader());
                }
                catch(Exception e)
                {
                    Console.WriteLine(e.Message);
                }
            }
            return dataTable;
        }

        /// <summary>
        /// The id that the last RunNonQuery insert generated, taken on that insert's own
        /// connection (LAST_INSERT_ID is per connection).
        /// </summary>
        public override int GetLastInsertID()
        {
            return m_nLastInsertID;
        }


        /// <summary>
        /// Holds one connection until the commit or rollback, so the transaction spans the
        /// statements run in between.
        /// </summary>
        public override void StartTransaction()
        {
            // Created closed; the RunNonQuery call below opens it and then keeps it because it is
            // m_connTransaction.
            m_connTransaction = new MySqlConnection(GetConnectionString());
            RunNonQuery("START TRANSACTION;");
        }

        public override void CommitTransaction()
        {
            // A failed COMMIT is only printed; EndTransaction still runs and drops the connection.
            RunNonQuery("COMMIT;");
            EndTransaction();
        }

        private void EndTransaction()
        {
            // The null check lets EndTransaction run when no transaction was started.
            m_connTransaction?.Dispose();
            m_connTransaction = null;
        }

        /// <summary>
        /// Returns ERROR_ID, the result of the write that is rolled back.
        /// </summary>
        public override int RollbackTransaction()
        {
            // With no transaction open, m_connTransaction is null and this ROLLBACK runs on a
            // fresh connection.
            RunNonQuery("ROLLBACK;");
            EndTransaction();
            return ERROR_ID;
        }
    }
}
