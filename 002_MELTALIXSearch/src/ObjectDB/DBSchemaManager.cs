/*
 * Creates and checks the SQLite schema for the object database. It can count user tables, detect
 * the two feature tables, create every table in a fixed order, or add only the feature tables to
 * an older database. Each DDL string runs in its own transaction through ExecuteSQLiteTransaction,
 * so a failure stops the sequence but leaves earlier steps committed. Failures are reported as -1
 * or false rather than thrown.
 */
using System;
using System.Data.SQLite;

namespace MELTALIX.Search.ObjectDB
{
    /// <summary>
    /// Manages the database schema operations for creating tables and indexes
    /// for the object trace, thumbnail and feature tables.
    /// </summary>
    public static class DBSchemaManager
    {
        /// <summary>
        /// Counts the user tables within the database.
        /// </summary>
        /// <returns>
        /// Returns the number of tables, or -1 if the query fails.
        /// </returns>
        public static int GetTableCount(SQLiteConnection connection)
        {
            try
            {
                int rowCount = 0;
                // Tables whose names match 'sqlite_%' and the sqlean_define table are excluded, so
                // only application tables are counted; in LIKE the underscore matches any single
                // character.
                using (SQLiteCommand command = new SQLiteCommand("SELECT COUNT(*) FROM sqlite_master WHERE type = 'table' AND name NOT LIKE 'sqlite_%' AND name <> 'sqlean_define'", connection))
                {
                    // COUNT(*) comes back as a 64-bit integer and is narrowed with
                    // Convert.ToInt32.
                    rowCount = Convert.ToInt32(command.ExecuteScalar());
                }
                Console.WriteLine(string.Format("Number of tables: {0}", rowCount));
                return rowCount;
            }
            catch (Exception ex)
            {
                return -1;
            }
        }

        public static bool HasFeatureTables(SQLiteConnection connection)
        {
            try
            {
                // Only rows are counted, so the result is true only when both feature tables
                // exist; one table alone returns false.
                string sql = "SELECT name FROM sqlite_master WHERE type='table' AND name IN ('" + FeatureHumanTableSQLCommands.TableName + "', '" + FeatureFaceTableSQLCommands.TableName + "')";
                int rowCount = 0;

                using (SQLiteCommand command = new SQLiteCommand(sql, connection))
                {
                    using (SQLiteDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            rowCount++;
                        }
                    }
                }

                return rowCount == 2;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        public static bool CreateDatabaseSchema(SQLiteConnection connection)
        {
            // The object trace table must exist before its index is created, which is why these
            // steps come first; a false return means every earlier step is already committed.
            if (!ExecuteSQLiteTransaction(connection, ObjectTraceTableSQLCommands.CreateTableCommand()))
                return false;
            if (!ExecuteSQLiteTransaction(connection, ObjectTraceTableSQLCommands.CreateIndexCommand()))
                return false;
            if (!ExecuteSQLiteTransaction(connection, ThumbnailTableSQLCommands.CreateTableCommand()))
                return false;
            if (!ExecuteSQLiteTransaction(connection, FeatureHumanTableSQLCommands.CreateTableCommand()))
                return false;
            if (!ExecuteSQLiteTransaction(connection, FeatureFaceTableSQLCommands.CreateTableCommand()))
                return false;

            return true;
        }

        public static bool UpgradeDatabaseSchema(SQLiteConnection connection)
        {
            // When neither or only one feature table exists, both create commands run; they use
            // CREATE VIRTUAL TABLE IF NOT EXISTS, so a table that already exists is left
            // unchanged.
            if (HasFeatureTables(connection))
            {
                return true;
            }

            if (!ExecuteSQLiteTransaction(connection, FeatureHumanTableSQLCommands.CreateTableCommand()))
                return false;
            if (!ExecuteSQLiteTransaction(connection, FeatureFaceTableSQLCommands.CreateTableCommand()))
                return false;

            return true;
        }

        /// <summary>
        /// Commits on success; on any exception it tries a rollback, ignores any rollback error and
        /// returns false.
        /// </summary>
        private static bool ExecuteSQLiteTransaction(SQLiteConnection connection, string sqliteCommand)
        {
            using (var transaction = connection.BeginTransaction())
            using (var command = connection.CreateCommand())
            {
                command.Transaction = transaction;
                command.CommandText = sqliteCommand;
                try
                {
                    command.ExecuteNonQuery();
                    transaction.Commit();

                    return true;
                }
                catch (Exception ex)
                {
                    try
                    {
                        transaction.Rollback();
                    }
                    catch (Exception ex_rollback)
                    {
                    }

                    return false;
                }
            }
        }
    }
}
