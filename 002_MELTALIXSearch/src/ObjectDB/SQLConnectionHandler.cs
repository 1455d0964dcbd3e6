/*
 * Owns one SQLite connection to a database file. OpenDB opens it and loads SpatiaLite,
 * ExecuteTransaction runs writes inside a transaction, GetDataTable runs queries into a DataTable,
 * and CloseDB and DeleteDB release the connection and remove the file. OpenDB must succeed before
 * the other calls, since they use Connection directly.
 */
using System;
using System.Data;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;

namespace MELTALIX.Search.ObjectDB
{
    public class SQLConnectionHandler
    {
        public SQLiteConnection Connection = null;
        public string DatabaseName = "";

        public SQLConnectionHandler()
        {
        }

        /// <summary>
        /// The finalizer closes the connection when the handler is collected without a CloseDB
        /// call.
        /// </summary>
        ~SQLConnectionHandler()
        {
            CloseDB();
        }

        /// <summary>
        /// Creates the connection object once and reuses it, closing and reopening it if it is
        /// already open; each open points it at the database given.
        /// </summary>
        public bool OpenDB(string databaseName)
        {
            try
            {
                if (Connection == null)
                {
                    Connection = new SQLiteConnection();
                }

                if (Connection.State == ConnectionState.Open)
                {
                    Connection.Close();
                }

                Connection.ConnectionString = "Data Source=" + databaseName + ";Version=3;New=False;Compress=True;";
                Connection.Open();

                if (Connection.State != ConnectionState.Open)
                {
                    Trace.WriteLine("Open db fail: " + databaseName);
                    return false;
                }

                // Load Spatialite every time we open the connection
                if (!SqliteExtensionLoader.Load(Connection))
                {
                    Trace.WriteLine("Load Spatialite failed");
                    Connection.Close();
                    return false;
                }

            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("Open db fail: {0}", ex));
                return false;
            }

            // DatabaseName is set only after a successful open, and DeleteDB relies on it.
            this.DatabaseName = databaseName;
            return true;
        }

        public bool CloseDB()
        {
            if (Connection == null)
            {
                return false;
            }

            try
            {
                Connection.Close();
                Connection = null;
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("Close db fail: {0}", ex));
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns false only when no database was ever opened; a missing file still returns true.
        /// </summary>
        public bool DeleteDB()
        {
            if (DatabaseName.Length == 0)
                return false;

            FileInfo metadataFile = new FileInfo(DatabaseName);
            try
            {
                if (metadataFile.Exists)
                {
                    CloseDB();   
                    Connection = null;

                    // Collecting and then waiting for finalizers lets unreferenced SQLite objects
                    // release their file handles before the delete.
                    GC.Collect();
                    GC.WaitForPendingFinalizers();

                    metadataFile.Delete();
                }
            }
            catch (Exception)
            {
                // One more delete attempt; if it throws again, the exception reaches the caller.
                metadataFile.Delete();
            }
            return true;
        }

        // For Write
        public bool ExecuteTransaction(string sqliteCommand)
        {
            // The whole command text, which may hold a multi-row insert, commits as one unit. On
            // any error it is rolled back, a rollback error is ignored, and false is returned
            // instead of an exception.
            using (SQLiteTransaction myTransaction = Connection.BeginTransaction())
            {
                using (SQLiteCommand myCommand = Connection.CreateCommand())
                {
                    myCommand.Connection = Connection;
                    myCommand.Transaction = myTransaction;
                    myCommand.CommandText = sqliteCommand;
                    try
                    {
                        myCommand.ExecuteNonQuery();
                        myTransaction.Commit();
                    }
                    catch (Exception)
                    {
                        try
                        {
                            myTransaction.Rollback();
                        }
                        catch (Exception)
                        {
                        }
                        return false;
                    }
                }
            }
            return true;
        }

        // For Query
        public DataTable GetDataTable(string sqlQuery)
        {
            // Fills a DataSet and returns its first table; errors from the query reach the caller.
            DataSet dataSet = new DataSet();
            using (SQLiteDataAdapter adapter = new SQLiteDataAdapter(sqlQuery, Connection))
                adapter.Fill(dataSet);
            return dataSet.Tables[0];
        }
    }
}
