/*
 * Checks the SQL that LPRSearchCommand builds for each plate-matching option by running it against
 * a throwaway SQLite file filled with ten plates. The constructor creates the folder, the database
 * and the LicensePlates table before the handler is made. Each theory row gives the input, the
 * option flags and the exact set of plates expected. Dispose closes the handler's connection to
 * the file, then deletes the folder.
 */
using System;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using MELTALIX.Search.ObjectDB;
using MELTALIX.Search.Query;
using MELTALIX.Search.QueryMessage;
using Xunit;

namespace MELTALIX.Search.Tests
{
    public class LPRSearchTests : IDisposable
    {
        /// <summary>
        /// The plates give each option near-misses: one look-alike character swapped (A8C123 for
        /// ABC123), letters split by other characters, reversed order, and VV against W.
        /// </summary>
        private static readonly string[] Plates = { "ABC123", "A8C123", "AXBXC123", "CBA321", "I23D5", "123O5", "VV7", "W7", "7VW", "7V" };
        /// <summary>
        /// A fresh random folder for each test instance keeps runs from sharing or reusing a
        /// database file.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "meltalix-lpr-" + Guid.NewGuid().ToString("N"));
        private readonly DBQueryRequestHandler _handler;

        public LPRSearchTests()
        {
            // Nothing in the project creates LicensePlates: the test makes the table the query reads.
            Directory.CreateDirectory(_folder);
            using (var connection = new SQLiteConnection("Data Source=" + Path.Combine(_folder, "lpr.db")))
            {
                connection.Open();
                new SQLiteCommand("CREATE TABLE LicensePlates (plate_number TEXT)", connection).ExecuteNonQuery();
                foreach (var plate in Plates)
                {
                    var insert = new SQLiteCommand("INSERT INTO LicensePlates VALUES (@plate)", connection);
                    insert.Parameters.AddWithValue("@plate", plate);
                    insert.ExecuteNonQuery();
                }
            }
            _handler = new DBQueryRequestHandler { DatabaseFolder = _folder };
        }

        [Theory]
        [InlineData("ABC", LPRSearchOption.ContinuousText, "ABC123")]
        [InlineData("ABC", LPRSearchOption.DiscontinuousText, "ABC123 AXBXC123")]
        [InlineData("ABC", LPRSearchOption.SimilarCharacters_8B, "ABC123 A8C123")]
        [InlineData("I23", LPRSearchOption.SimilarCharacters_1I, "ABC123 A8C123 AXBXC123 I23D5 123O5")]
        [InlineData("DS", LPRSearchOption.SimilarCharacters_5S, "I23D5")]
        [InlineData("D5", LPRSearchOption.SimilarCharacters_0OQD, "I23D5 123O5")]
        [InlineData("W7", LPRSearchOption.SimilarCharacters_VVW, "VV7 W7")]
        [InlineData("321ABC", LPRSearchOption.OutOfOrder, "ABC123 AXBXC123 CBA321")]
        [InlineData("7W", LPRSearchOption.SimilarCharacters_VVW | LPRSearchOption.OutOfOrder, "VV7 W7 7VW")]
        [InlineData("ABI", LPRSearchOption.SimilarCharacters_1I | LPRSearchOption.DiscontinuousText, "ABC123 AXBXC123")]
        public void LPRQuery_SelectsExactlyTheMatchingPlates(string input, LPRSearchOption option, string expected)
        {
            // The query text comes only from GetQueryCommand, and the database name is looked up
            // under the handler's DatabaseFolder, where lpr.db was just created.
            var request = new QueryRequestData { SessionId = "lpr", Database = "lpr.db", Query = new LPRSearchCommand().GetQueryCommand(input, option) };

            var message = _handler.QueryDatabase(request, out var results);

            var plates = results.Select(row => (string)row["plate_number"]).OrderBy(p => p);
            // Both sides are sorted, so only the set of plates counts, not the order the query
            // returns them in. For example, ABC with SimilarCharacters_8B splits to ABC123 and
            // A8C123.
            Assert.Equal(expected.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).OrderBy(p => p), plates);
            // A query that returns rows reports None rather than an error message.
            Assert.Equal(QueryResponseMessage.None, message);
        }

        public void Dispose()
        {
            // The handler's connection to the file is closed before the folder is deleted, since
            // the delete could otherwise fail while the file is open.
            _handler.CloseDatabaseConnection(Path.Combine(_folder, "lpr.db"));
            // Cleanup errors are swallowed so they cannot fail the test.
            try { Directory.Delete(_folder, true); } catch (Exception) { }
        }
    }
}
