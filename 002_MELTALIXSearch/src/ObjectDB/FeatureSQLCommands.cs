using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;

namespace MELTALIX.Search.ObjectDB
{
    public class FeatureTableData
    {
        public long ID;
        public List<float> Feature;
        public long FirstTime;
        public long LastTime;
    }

    public static class FeatureSerializationHelper
    {
        /// <summary>
        /// Serializes a list of floats into a binary format represented as an array of bytes.
        /// </summary>
        /// <param name="feature">The list of floats representing the feature vector.</param>
        /// <returns>A byte array representing the serialized feature data.</returns>
        public static byte[] SerializeFeatureArray(List<float> feature)
        {
            using (var ms = new MemoryStream())
            using (var writer = new BinaryWriter(ms))
            {
                foreach (var floatValue in feature)
                {
                    writer.Write(floatValue);
                }
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Deserializes a byte array into a list of floats.
        /// </summary>
        /// <param name="serializedFeature">The byte array containing the serialized feature data.</param>
        /// <returns>A list of floats representing the deserialized feature vector.</returns>
        public static List<float> DeserializeFeatureArray(byte[] serializedFeature)
        {
            var featureArray = new List<float>();
            using (var ms = new MemoryStream(serializedFeature))
            using (var reader = new BinaryReader(ms))
            {
                while (ms.Position < ms.Length)
                {
                    featureArray.Add(reader.ReadSingle());
                }
            }
            return featureArray;
        }
    }

    /// <summary>
    /// Provides SQL command generation and data preparation for the feature table in a database.
    /// </summary>
    public class FeatureTableSQLCommands
    {
        /// <summary>
        /// Creates an SQL command to create a virtual table using the vec0 extension with specified fields.
        /// </summary>
        /// <returns>A string representing the SQL command to create the feature table.</returns>
        public static string CreateTableCommand(string tableName)
        {
            return "CREATE VIRTUAL TABLE IF NOT EXISTS " + tableName + " USING vec0(embedding float[512] distance_metric=cosine, first_time INTEGER, last_time INTEGER)";
        }

        /// <summary>
        /// Prepares an SQL command to replace a row of the given feature table using the provided SQLite command and feature data.
        /// </summary>
        /// <param name="command">The SQLite command to configure for data insertion.</param>
        /// <param name="featureTableData">The FeatureTableData containing the object id, feature vector and times to insert.</param>
        public static void PrepareInsertDataCommand(string tableName, SQLiteCommand command, object featureTableData)
        {
            if (!(featureTableData is FeatureTableData))
            {
                throw new ArgumentException("data is not FeatureTableData");
            }

            var actualData = featureTableData as FeatureTableData;
            byte[] serializeFeature = FeatureSerializationHelper.SerializeFeatureArray(actualData.Feature);

            command.CommandText = "DELETE FROM " + tableName + " WHERE rowid=@oid; INSERT INTO " + tableName + "(rowid, embedding, first_time, last_time) VALUES (@oid, @feature, @first_time, @last_time);";
            command.Parameters.AddWithValue("@oid", actualData.ID);
            command.Parameters.AddWithValue("@feature", serializeFeature);
            command.Parameters.AddWithValue("@first_time", actualData.FirstTime);
            command.Parameters.AddWithValue("@last_time", actualData.LastTime);
        }
    }

    /// <summary>
    /// Provides SQL commands for managing the feature table, including its creation and data handling.
    /// </summary>
    public class FeatureHumanTableSQLCommands : FeatureTableSQLCommands
    {
        /// <summary>
        /// The name of the feature human table.
        /// </summary>
        public static string TableName = "feature_human";

        /// <summary>
        /// Creates an SQL command to create the feature human table.
        /// </summary>
        /// <returns>A string representing the SQL command to create the table.</returns>
        public static new string CreateTableCommand()
        {
            return FeatureTableSQLCommands.CreateTableCommand(FeatureHumanTableSQLCommands.TableName);
        }

        /// <summary>
        /// Prepares an SQL command to insert data into the feature human table.
        /// </summary>
        /// <param name="command">The SQLite command to configure for data insertion.</param>
        /// <param name="featureTableData">The FeatureTableData to insert.</param>
        public static new void PrepareInsertDataCommand(SQLiteCommand command, object featureTableData)
        {
            FeatureTableSQLCommands.PrepareInsertDataCommand(FeatureHumanTableSQLCommands.TableName, command, featureTableData);
        }
    }

    /// <summary>
    /// Provides SQL commands for managing the feature table, including its creation and data handling.
    /// </summary>
    public class FeatureFaceTableSQLCommands : FeatureTableSQLCommands
    {
        /// <summary>
        /// The name of the feature face table.
        /// </summary>
        public static string TableName = "feature_face";

        /// <summary>
        /// Creates an SQL command to create the feature face table.
        /// </summary>
        /// <returns>A string representing the SQL command to create the table.</returns>
        public static new string CreateTableCommand()
        {
            return FeatureTableSQLCommands.CreateTableCommand(FeatureFaceTableSQLCommands.TableName);
        }

        /// <summary>
        /// Prepares an SQL command to insert data into the feature face table.
        /// </summary>
        /// <param name="command">The SQLite command to configure for data insertion.</param>
        /// <param name="featureTableData">The FeatureTableData to insert.</param>
        public static new void PrepareInsertDataCommand(SQLiteCommand command, object featureTableData)
        {
            FeatureTableSQLCommands.PrepareInsertDataCommand(FeatureFaceTableSQLCommands.TableName, command, featureTableData);
        }
    }
}
