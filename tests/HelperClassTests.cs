/*
 * Tests map printer driver names to type codes, rewrite label settings files under a given
 * culture, and carry user data from an old settings database into a new one. Each file-based test
 * first copies a fixture or builds a database in a fresh temp directory, so runs never share
 * state. The database test runs UpdateOffsets before InsertOwn against two databases built by the
 * same helper.
 */
using System;
using System.Data.SqlServerCe;
using System.IO;
using Microsoft.Data.Sqlite;
using Xunit;

namespace WPF_smartprinter.Tests
{
    public class HelperClassTests
    {
        /// <summary>
        /// Unlisted drivers, and the 200 dpi cab variant, yield an empty string rather than a type
        /// code.
        /// </summary>
        [Theory]
        [InlineData("smartPrinter 300dpi", "smartPrinter")]
        [InlineData("TSC TTP-343", "TP343")]
        [InlineData("TSC TTP-345", "TP345")]
        [InlineData("cab A4+ (300 dpi)", "TP298")]
        [InlineData("cab A4+ (200 dpi)", "")]
        [InlineData("Generic / Text Only", "")]
        public void GetType_NamesThePrinterTypeOfEachSupportedDriver(string driver, string type)
        {
            Assert.Equal(type, HelperClass.GetType(driver));
        }

        [Fact]
        public void WriteSDS_ReadsTheLocaleAndWritesTheVerticalOffsetOnlyWhenTheFileCarriesIt()
        {
            string file = Path.Combine(Directory.CreateTempSubdirectory().FullName, "label.sds");
            File.Copy(Path.Combine("data", "settings", "TP343_TP343-200.sds"), file);

            // Under de-DE the comma is the decimal separator, so "1,5" is read as 1.5 and written
            // back with a point.
            HelperClass.WriteSDS(file, "1,5", "-2,25", "de-DE", true, "TP343");
            Assert.Equal(new[] { "[Label]", "Stock=TP343-200", "HorizontalOffset=1.5", "VerticalOffset=-2.25" }, File.ReadAllLines(file));

            // With the flag false the vertical value "3.5" is ignored and the existing
            // VerticalOffset line stays at -2.25.
            HelperClass.WriteSDS(file, "0.5", "3.5", "en-GB", false, "TP343");
            Assert.Equal(new[] { "[Label]", "Stock=TP343-200", "HorizontalOffset=0.5", "VerticalOffset=-2.25" }, File.ReadAllLines(file));
        }

        /// <summary>
        /// Creates a SQLite file from the shared schema script plus the test's extra SQL, then
        /// returns a SqlCe connection on that same path, not opened here.
        /// </summary>
        private static SqlCeConnection Database(string name, string sql)
        {
            string file = Path.Combine(Directory.CreateTempSubdirectory().FullName, name);
            using (SqliteConnection create = new SqliteConnection("Data Source=" + file))
            {
                create.Open();
                SqliteCommand cmd = create.CreateCommand();
                cmd.CommandText = File.ReadAllText(Path.Combine("data", "Settings.sql")) + sql;
                cmd.ExecuteNonQuery();
            }
            return new SqlCeConnection("Data Source=" + file + ";Persist Security Info=False;");
        }

        /// <summary>
        /// Requires exactly one result row and returns its first six columns.
        /// </summary>
        private static object[] Row(SqlCeConnection conn, string sql)
        {
            SqlCeCommand cmd = new SqlCeCommand();
            cmd.Connection = conn;
            cmd.CommandText = sql;
            SqlCeDataReader r = cmd.ExecuteReader();
            Assert.True(r.Read());
            object[] row = { r[0], r[1], r[2], r[3], r[4], r[5] };
            Assert.False(r.Read());
            r.Close();
            return row;
        }

        [Fact]
        public void NewDatabase_KeepsTheUserOffsetsOfTheSameLabelAndPrinter_AndTheOwnLabels()
        {
            // The old database holds the user's customised SP-200 row and one own label.
            SqlCeConnection connOld = Database("Settings_OLD.sdf",
                "UPDATE Settings SET Versatz_H = 1.5, Versatz_V = -0.5, Heat = 3, Favorite = 1, Stop_Position = 12.5, Cut = 1 WHERE ArtNo = 'SP-200';" +
                "INSERT INTO Own ([File], Description, Bild, Versatz_H, Versatz_V, Drucker, Heat) VALUES ('\\Own\\mine.sds', 'Mine', '', 0.7, 0.2, 'TP298', -2);");
            // The new database gets a second SP-200 row for another printer, which must stay
            // untouched.
            SqlCeConnection conn = Database("Settings.sdf",
                "INSERT INTO Settings (ArtNo, Drucker, [File]) VALUES ('SP-200', 'TP343', 'other.sds');");

            HelperClass.UpdateOffsets(conn, connOld);
            HelperClass.InsertOwn(conn, connOld);

            object[] kept = Row(conn, "SELECT Versatz_H, Versatz_V, Heat, Favorite, Stop_Position, Cut FROM Settings WHERE ArtNo = 'SP-200' AND Drucker = 'smartPrinter'");
            // Heat comes back as a long and the flags as booleans, matching the column types.
            Assert.Equal(new object[] { 1.5, -0.5, 3L, true, 12.5, true }, kept);
            // GetFavorites and ExternStart read the flags this way.
            Assert.True(Convert.ToBoolean(kept[3].ToString()));

            object[] other = Row(conn, "SELECT Versatz_H, Versatz_V, Heat, Favorite, Stop_Position, Cut FROM Settings WHERE ArtNo = 'SP-200' AND Drucker = 'TP343'");
            // Offsets are copied only where both the article number and the printer match.
            Assert.Equal(new object[] { 0.0, 0.0, 0L, false, 0.0, false }, other);

            object[] own = Row(conn, "SELECT [File], Description, Versatz_H, Versatz_V, Drucker, Heat FROM Own");
            Assert.Equal(new object[] { "\\Own\\mine.sds", "Mine", 0.7, 0.2, "TP298", -2L }, own);
        }
    }
}
