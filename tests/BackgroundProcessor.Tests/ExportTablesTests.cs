/*
 * Builds the six tables in shop.mdb, runs querytables.getTables through the Export helper and
 * reads SHOP1.xmldb line by line. The test checks that the date in clsmonitor.ini picks which rows
 * are exported, that it moves to today after a full export, and that it stays as written when one
 * table fails.
 */
using System;
using System.IO;
using System.Linq;
using galsadex.localdb;
using Xunit;

namespace BackgroundProcessor.Tests
{
    // galsadex.localdb: the export of the six UP18 tables to <shop>.xmldb.
    public class ExportTablesTests : IDisposable
    {
        TestEnvironment Env = new TestEnvironment();
        static readonly string[] Tables = { "UP18POHeader", "UP18PODetail", "UP18ROHeader", "UP18RODetail", "UP18Product", "Up18Technician" };

        public void Dispose()
        {
            Env.Dispose();
        }

        string[] Export()
        {
            // The xmldb file is read only after the using block has disposed the exporter.
            using (querytables Export = new querytables { m_shopid = "SHOP1", m_exepath = Env.Folder, m_mdbname = "shop.mdb" })
            {
                Export.getTables(true);
            }
            return File.ReadAllLines(Env.Folder + "SHOP1.xmldb");
        }

        [Fact]
        public void ExportWritesEveryColumnOfRowsSinceTheLastDateAndKeepsTheDateOnlyWhenAllTablesExport()
        {
            string strSQL = "";
            foreach (string strTable in Tables)
            {
                // Each table gets two rows, 'old' on 1 January and 'new' on 1 February, so a
                // lastdate between them tells the two apart.
                strSQL += "CREATE TABLE " + strTable + " (id TEXT, dateupdated DATETIME, note TEXT);" +
                          "INSERT INTO " + strTable + " VALUES ('old', '2026-01-01 08:00:00', 'last'), ('new', '2026-02-01 08:00:00', 'col');";
            }
            TestEnvironment.Execute(Env.Folder + "shop.mdb", strSQL);

            string[] Lines = Export();
            // The first run exports both rows of all six tables: 2 × 6 = 12 row lines.
            Assert.Equal(12, Lines.Count(l => l.StartsWith("<r ")));
            // The expected date text comes from DateTime's default ToString, the form the export
            // is expected to write for a date column.
            Assert.Contains("<r fn=\"UP18POHeader\" cnt=\"1\" id=\"old\" dateupdated=\"" + new DateTime(2026, 1, 1, 8, 0, 0) + "\" note=\"last\" />", Lines);
            Assert.Equal("lastdate:" + DateTime.Today.ToString("yyyy-MM-dd"), File.ReadAllText(Env.Folder + "clsmonitor.ini").Trim());

            // With lastdate at 1 February only the 'new' row of each table remains, six in all.
            File.WriteAllText(Env.Folder + "clsmonitor.ini", "lastdate:2026-02-01\n");
            Lines = Export();
            Assert.Equal(6, Lines.Count(l => l.StartsWith("<r ") && l.Contains("id=\"new\"")));
            Assert.DoesNotContain(Lines, l => l.Contains("id=\"old\""));

            File.WriteAllText(Env.Folder + "clsmonitor.ini", "lastdate:2026-02-01\n");
            // Dropping one table makes its export write an error line, and lastdate must then keep
            // the value written before the run.
            TestEnvironment.Execute(Env.Folder + "shop.mdb", "DROP TABLE UP18RODetail");
            Lines = Export();
            Assert.Contains(Lines, l => l.StartsWith("<error dataset=\"UP18RODetail\">"));
            Assert.Equal("lastdate:2026-02-01", File.ReadAllText(Env.Folder + "clsmonitor.ini").Trim());
        }
    }
}
