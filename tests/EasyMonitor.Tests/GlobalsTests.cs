/*
 * Tests the static loaders in Globals without a window. Lines splits each given line on ';' into
 * one string array per line, the same shape ReadCSV returns and FillParamsTable consumes. The
 * tests cover the manufacturer check on the first line, the parsing of hex and decimal fields and
 * their defaults, replacing a manufacturer's earlier rows on reload, the trimming done by ReadCSV,
 * and FillDataSet loading a folder while collecting the errors of bad files.
 */
using System;
using System.Collections;
using System.Data;
using System.IO;
using System.Linq;
using Xunit;

namespace EasyMonitor.Tests
{
    public class GlobalsTests
    {
        /// <summary>
        /// Compared verbatim with the message FillParamsTable returns, and searched for inside
        /// FillDataSet's combined error text.
        /// </summary>
        private const string ManuError = "Zeile 1 der Datei muss den Hersteller enthalten (1-15))";

        private static ArrayList Lines(params string[] lines)
        {
            return new ArrayList(lines.Select(l => l.Split(';')).ToArray());
        }

        /// <summary>
        /// Each first line fails: two fields, no number, and 0 or 16, which lie outside 1 to 15; on
        /// failure no row at all is added.
        /// </summary>
        [Theory]
        [InlineData("1;2")]
        [InlineData("x")]
        [InlineData("0")]
        [InlineData("16")]
        public void FirstLineMustHoldManufacturer(string first)
        {
            SMIData.ParamsDataTable p = new SMIData().Params;
            Assert.Equal(ManuError, Globals.FillParamsTable(Lines(first, "10h;A;1;0;255"), p, out byte manu));
            Assert.Equal(0, p.Rows.Count);
        }

        [Fact]
        public void FillParamsTableParsesLinesAndReplacesManufacturer()
        {
            SMIData.ParamsDataTable p = new SMIData().Params;
            // Manufacturers 2 and 1 are loaded first, then 15 given in hex as "Fh", then 1 again,
            // so the last load must replace the rows of manufacturer 1 and leave those of 2 alone.
            Assert.Null(Globals.FillParamsTable(Lines("2", "1;Other;1;0;1"), p, out byte manu));
            Assert.Null(Globals.FillParamsTable(Lines("1", "1;Old;1;0;1"), p, out manu));
            Assert.Null(Globals.FillParamsTable(Lines("Fh",
                "1Fh;Laufzeit;2;0h;FFFFh;Ah;0;3",
                "20;Kurz;1;0",
                "20;Stunden;3;5;4294967295;7;1;1",
                "40h;Reset;1;0;255"), p, out manu));
            Assert.Equal(15, manu);
            Assert.Null(Globals.FillParamsTable(Lines("1", "1;New;1;0;1"), p, out manu));

            Assert.Equal(new[] { "Other", "New" }, p.Select("Manu<>15", "Manu DESC").Select(r => r["Name"]));
            DataRow[] rows = p.Select("Manu=15", "Zeile");
            // Traced for "1Fh;Laufzeit;2;0h;FFFFh;Ah;0;3": 1Fh gives 31 and Ah gives 10, the field
            // 0 gives false, and the last column holds the file line, 2.
            Assert.Equal(new object[] { (byte)15, 31u, "Laufzeit", (byte)2, 0L, 65535L, 10L, false, (byte)3, 2 }, rows[0].ItemArray);
            Assert.Equal(DataRowState.Modified, rows[0].RowState);
            // "20" without h is read as decimal 20; the line "20;Kurz;1;0" has only four fields
            // and adds no row, which is why the file lines stored are 2, 4 and 5, and the length 3
            // is stored as 4.
            Assert.Equal(new object[] { (byte)15, 20u, "Stunden", (byte)4, 5L, 4294967295L, 7L, true, (byte)1, 4 }, rows[1].ItemArray);
            Assert.Equal(DataRowState.Added, rows[1].RowState);
            // With only five fields, the missing ones default to -1, true and 3.
            Assert.Equal(new object[] { (byte)15, 64u, "Reset", (byte)1, 0L, 255L, -1L, true, (byte)3, 5 }, rows[2].ItemArray);
            Assert.Equal(3, rows.Length);
        }

        [Fact]
        public void ReadCSVDropsTrailingEmptyFieldsAndEmptyLines()
        {
            string file = Path.GetTempFileName();
            try
            {
                // Traced: "a;;b;;" keeps its inner empty field and drops the trailing two; the
                // empty line and ";;" vanish completely; "c" stays.
                File.WriteAllText(file, "a;;b;;\r\n\r\n;;\r\nc\r\n");
                Assert.Equal(new[] { new[] { "a", "", "b" }, new[] { "c" } }, Globals.ReadCSV(file).Cast<string[]>());
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void FillDataSetLoadsGoodFilesAndNamesBadOnes()
        {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                File.WriteAllText(Path.Combine(dir, "Hersteller.csv"), "1;Firma A\n0;Alle\n2;Firma B\n");
                string good = Path.Combine(dir, "Parameter1.csv");
                File.WriteAllText(good, "2\n10h;X;1;0;255\n");
                string bad = Path.Combine(dir, "ParameterX.csv");
                File.WriteAllText(bad, "x\n10h;Y;1;0;255\n");
                SMIData ds = new SMIData();

                // The good file sits at index 2, the manufacturer named inside it, not at the 1 in
                // its file name; a bad file yields no slot and only adds its path and message to
                // the returned text.
                string err = Globals.FillDataSet(dir, ds, out string[] files);

                Assert.Contains(bad, err);
                Assert.Contains(ManuError, err);
                Assert.DoesNotContain(good, err);
                Assert.Equal(new string[] { null, null, good }, files.Take(3));
                Assert.Equal(15, files.Count(f => f == null));
                Assert.Equal(new object[] { "X" }, ds.Params.Select().Select(r => r["Name"]));
                // The manufacturer 0 entry "Alle" is not loaded as a row; only 1 and 2 are.
                Assert.Equal(new object[] { "Firma A", "Firma B" }, ds.Manufacturers.Select("", "Manu").Select(r => r["Name"]));
                // After loading, the dataset reports no pending changes.
                Assert.False(ds.HasChanges());
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }
    }
}
