/*
 * Runs clsDataSync and the main database classes against a main database built by
 * TestEnvironment.MakeMainDB, seeding rows through Main and reading them back through MainValue.
 * Downloads are imitated by ServerTable, which writes a SQLite file in the Data folder that
 * MergeDownloadWithMDB then merges; uploads go the other way through ExportFromMDBToSQLite and
 * MarkMDBDataAsUploaded. Each test gets a fresh environment and a sync object for node 1001, and
 * checks merged or stamped rows by direct queries.
 */
using System;
using System.Data.SQLite;
using System.IO;
using BackgroundProcessor;
using Xunit;

namespace BackgroundProcessor.Tests
{
    // The main database jobs through the Jet stand-in: its checks, the Setting table, the merges of
    // downloaded tables and the exports of uploaded ones.
    public class MainDatabaseTests : IDisposable
    {
        TestEnvironment Env = new TestEnvironment();
        clsDataSync Sync = new clsDataSync();

        public MainDatabaseTests()
        {
            Env.MakeMainDB();
            // Node 1001 is the value the export test looks for in the NodeID column of the
            // uploaded files.
            Sync.DataSyncNodeID = 1001;
        }

        public void Dispose()
        {
            Env.Dispose();
        }

        void Main(string SQL)
        {
            TestEnvironment.Execute(Env.MainDBFile, SQL);
        }

        /// <summary>
        /// The result keeps the type the reader gives, so asserts compare with matching types: 2L
        /// for COUNT(*), (byte) for owner and status columns, 6.0 for quantities.
        /// </summary>
        object MainValue(string SQL)
        {
            return TestEnvironment.Scalar(Env.MainDBFile, SQL);
        }

        // a table file as the server sends it; dates are ticks in INTDATE columns
        string ServerTable(string Table, string Columns, params object[][] Rows)
        {
            // The file sits in the Data folder, and each call writes one table into its own file.
            string strFile = Env.Folder + "Data/" + Table + ".db";
            using (SQLiteConnection Con = new SQLiteConnection("Data Source=" + strFile))
            {
                Con.Open();
                new SQLiteCommand("CREATE TABLE " + Table + " (" + Columns + ")", Con).ExecuteNonQuery();
                foreach (object[] Row in Rows)
                {
                    // Builds one placeholder per value; for a 3-value row, new string[3] joins to
                    // ",,", which becomes "?,?," and then "?,?,?" once the last "?" is added.
                    SQLiteCommand Cmd = new SQLiteCommand("INSERT INTO " + Table + " VALUES (" + string.Join(",", new string[Row.Length]).Replace(",", "?,") + "?)", Con);
                    // A DateTime is stored as its Ticks, the form INTDATE columns hold; a null
                    // parameter name leaves the placeholders positional.
                    foreach (object Value in Row) Cmd.Parameters.AddWithValue(null, Value is DateTime ? ((DateTime)Value).Ticks : Value);
                    Cmd.ExecuteNonQuery();
                }
            }
            return strFile;
        }

        [Fact]
        public void JetDatabaseChecksVersionAndTables()
        {
            // LastError is checked both before and after the version is read, so a successful
            // GetDBVersion must leave it empty.
            long lngVersion = clsObjects.MainProgramDB.GetDBVersion(); Assert.Equal("", clsObjects.MainProgramDB.LastError); Assert.Equal(1L, lngVersion); Assert.Equal("", clsObjects.MainProgramDB.LastError);
            Assert.True(clsObjects.MainProgramDB.TableExists("Setting"));
            Assert.False(clsObjects.MainProgramDB.TableExists("NoSuchTable"));

            // A path with no file behind it makes Init fail and sets LastError.
            clsDBJet missing = new clsDBJet(Env.Folder + "missing.mdb");
            Assert.False(missing.Init());
            Assert.Contains("does not exists", missing.LastError);
        }

        [Fact]
        public void SettingTableKeepsPlainAndEncryptedValues()
        {
            clsTblSetting settings = new clsTblSetting(clsObjects.MainConnectionString, "SETTING-KEY");
            Assert.True(settings.SetValue("ClientUniqueID", "C-1", false));
            Assert.True(settings.SetValue("Secret", "hidden value", true));
            // The same name in lower case overwrites the first entry instead of adding one, so the
            // table still holds two rows and the value reads back as C-2.
            Assert.True(settings.SetValue("clientuniqueid", "C-2", false));

            Assert.Equal("C-2", settings.GetValueString("ClientUniqueID"));
            Assert.Equal("hidden value", settings.GetValue("Secret"));
            Assert.True(settings.IsValueEncrypted("Secret"));
            // The raw query uses 'SECRET', so names are expected to be stored in upper case, and
            // the encrypted value must differ from the plain text.
            Assert.NotEqual("hidden value", MainValue("SELECT ItemValue FROM Setting WHERE ItemName = 'SECRET'"));
            Assert.Equal(2L, MainValue("SELECT COUNT(*) FROM Setting"));
            Assert.Equal("", settings.GetValue("Missing"));

            // The connection string points into a folder that does not exist, so OpenDB must
            // return false.
            clsTblSetting unreachable = new clsTblSetting("Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + clsCommon.Quote(Env.Folder + "none/missing.mdb"), "SETTING-KEY");
            Assert.False(unreachable.OpenDB());
        }

        [Fact]
        public void MergeAddsAndUpdatesSyncAuthUseLocationAndProductClass()
        {
            Main("INSERT INTO SyncAuth (NodeID, Description) VALUES (1, 'old');" +
                 "INSERT INTO UseLocation (UseLocationID, UseLocationName, UseLocationRowOwner) VALUES ('L1', 'old', 1), ('L9', 'gone', 1);" +
                 "INSERT INTO ProductClass (ClassID, ClassName) VALUES (5, 'old')");
            DateTime dt = new DateTime(2026, 1, 2, 3, 4, 5);

            string strFile = ServerTable("SyncAuth", "NodeID INTEGER, Description TEXT, ProductID INTEGER, Street1 TEXT, Street2 TEXT, City TEXT, State TEXT, Zip TEXT, Country TEXT, Contact TEXT, Phone TEXT, Fax TEXT, Email TEXT",
                new object[] { 1, "Main shop", 1, "1 Road", "", "Town", "ST", "11111", "US", "Ann", "555", "", "a@b.c" },
                new object[] { 2, "Second shop", 1, "2 Road", "", "Town", "ST", "11111", "US", "Bob", "556", "", "b@b.c" });
            // NodeID 1 is updated from 'old' to 'Main shop' and NodeID 2 is added, giving a count
            // of 2.
            Assert.True(Sync.MergeDownloadWithMDB("SyncAuth", strFile));
            Assert.Equal("Main shop", MainValue("SELECT Description FROM SyncAuth WHERE NodeID = 1"));
            Assert.Equal(2L, MainValue("SELECT COUNT(*) FROM SyncAuth"));

            strFile = ServerTable("UseLocation", "UseLocationID TEXT, UseLocationName TEXT, DateUpdated INTDATE, UseLocationComment TEXT",
                new object[] { "L1", "Bay 1", dt, "" }, new object[] { "L2", "Bay 2", dt, "new" });
            // The table name is passed in lower case, so the merge must match it without regard to
            // case.
            Assert.True(Sync.MergeDownloadWithMDB("uselocation", strFile));
            Assert.Equal("Bay 1", MainValue("SELECT UseLocationName FROM UseLocation WHERE UseLocationID = 'L1'"));
            // The ticks written by ServerTable must come back as the same DateTime.
            Assert.Equal(dt, MainValue("SELECT DateUpdated FROM UseLocation WHERE UseLocationID = 'L2'"));
            // a location the server no longer sends is handed back to the shop
            Assert.Equal((byte)0, MainValue("SELECT UseLocationRowOwner FROM UseLocation WHERE UseLocationID = 'L9'"));

            strFile = ServerTable("ProductClass", "ClassID INTEGER, ClassName TEXT, DateUpdated INTDATE, ClassComment TEXT",
                new object[] { 5, "Paint", dt, "" }, new object[] { 6, "Body", dt, "" });
            Assert.True(Sync.MergeDownloadWithMDB("ProductClass", strFile));
            Assert.Equal("Paint", MainValue("SELECT ClassName FROM ProductClass WHERE ClassID = 5"));
            Assert.Equal(2L, MainValue("SELECT COUNT(*) FROM ProductClass"));

            // An unknown table name fails even with a readable file.
            Assert.False(Sync.MergeDownloadWithMDB("NoSuchTable", strFile));
        }

        [Fact]
        public void MergeOfVendorsAndProductsKeepsLocalValuesAndClearsDuplicateBarcodes()
        {
            // V1 and P1 hold local values the merge must keep; P8 holds barcode B-NEW, which the
            // server gives to new product P2; V9 and P9 are absent from the server files.
            Main("INSERT INTO Vendor (VendorID, VendorName, VendorComment, UploadPO, ProductLock, VendorRowOwner) VALUES ('V1', 'old', 'local note', 0, 0, 1), ('V9', 'gone', '', 1, 99, 1);" +
                 "INSERT INTO Product (ProductID, ProductName, VendorID, VendorUOM, Barcode, ReorderUnit, ListPrice, ProductRowOwner) VALUES " +
                 "('P1', 'old', 'V1', 'EA', 'B-OLD', 'BOX', 9, 1), ('P8', 'other', 'V1', 'EA', 'B-NEW', '', 1, 0), ('P9', 'gone', 'V9', 'EA', '', '', 1, 1)");
            DateTime dt = new DateTime(2026, 1, 2, 3, 4, 5);

            string strFile = ServerTable("Vendor", "VendorID TEXT, VendorName TEXT, Address1 TEXT, Address2 TEXT, City TEXT, State TEXT, Zip TEXT, Country TEXT, WorkPhone TEXT, FaxPhone TEXT, Email TEXT, Contact TEXT, " +
                "UploadPO INTEGER, UploadReceipt INTEGER, DownloadConf INTEGER, NoPOFraction INTEGER, SinglePOReceive INTEGER, ProductIDSpace INTEGER, VendorUOMLen INTEGER, ProductLock INTEGER, DateUpdated INTDATE, VendorComment TEXT",
                new object[] { "V1", "Paint Co", "", "", "", "", "", "", "", "", "", "", 1, 1, 0, 0, 0, 0, 0, 0, dt, "server note" },
                new object[] { "V2", "Body Co", "", "", "", "", "", "", "", "", "", "", 0, 0, 0, 0, 0, 0, 0, 0, dt, "server note" });
            Assert.True(Sync.MergeDownloadWithMDB("Vendor", strFile));
            Assert.Equal("Paint Co", MainValue("SELECT VendorName FROM Vendor WHERE VendorID = 'V1'"));
            // Existing V1 keeps its local comment while new V2 takes the server's; V9's owner and
            // UploadPO must both end at 0, so their sum is 0.
            Assert.Equal("local note", MainValue("SELECT VendorComment FROM Vendor WHERE VendorID = 'V1'"));
            Assert.Equal("server note", MainValue("SELECT VendorComment FROM Vendor WHERE VendorID = 'V2'"));
            Assert.Equal(0L, MainValue("SELECT VendorRowOwner + UploadPO FROM Vendor WHERE VendorID = 'V9'"));

            // V9's ProductLock is set to 99 just before the product merge, so the value that shows
            // up in P9's POStatusID can be traced to its vendor.
            Main("UPDATE Vendor SET ProductLock = 99 WHERE VendorID = 'V9'");
            strFile = ServerTable("Product", "ProductID TEXT, VendorID TEXT, VendorUOM TEXT, ProductName TEXT, POConvQty NUMERIC, Manufacturer TEXT, ProductLine TEXT, ClassID INTEGER, Category1 TEXT, Category2 TEXT, " +
                "POStatusID INTEGER, CostOwner INTEGER, ListPriceOwner INTEGER, Barcode TEXT, Barcode2 TEXT, ListPrice NUMERIC, ReorderPoint NUMERIC, Included INTEGER, Billable INTEGER, ReorderUnit TEXT, ProductComment TEXT, Cost NUMERIC",
                new object[] { "P1", "V1", "EA", "Red paint", 1, "", "", 5, "", "", 0, 0, 0, "B-SRV", "", 20.5, 3, 1, 1, "CASE", "", 7.25 },
                new object[] { "P2", "V2", "EA", "Filler", 1, "", "", 6, "", "", 0, 1, 1, "B-NEW", "", 4.5, 2, 1, 0, "EA", "", 2 });
            Assert.True(Sync.MergeDownloadWithMDB("Product", strFile));

            // an existing product keeps its barcode, reorder unit and (sync does not own it) price
            Assert.Equal("Red paint", MainValue("SELECT ProductName FROM Product WHERE ProductID = 'P1'"));
            // P1 keeps B-OLD, BOX and price 9 even though the server sends B-SRV, CASE and 20.5;
            // the server barcode lands in SuggestBarcode instead.
            Assert.Equal("B-OLD|BOX|9|B-SRV", MainValue("SELECT Barcode || '|' || ReorderUnit || '|' || ListPrice || '|' || SuggestBarcode FROM Product WHERE ProductID = 'P1'"));
            // a new product takes its barcode from the product that held it
            Assert.Equal("B-NEW|4.5", MainValue("SELECT Barcode || '|' || ListPrice FROM Product WHERE ProductID = 'P2'"));
            // P8 gives up B-NEW to P2, so its own barcode is left empty.
            Assert.Equal("", MainValue("SELECT Barcode FROM Product WHERE ProductID = 'P8'"));
            // a product the server no longer sends is released, and locked by its vendor
            Assert.Equal("0|99", MainValue("SELECT ProductRowOwner || '|' || POStatusID FROM Product WHERE ProductID = 'P9'"));
        }

        [Fact]
        public void MergeOfPOConfirmationsLowersBackordersAndClosesUnconfirmedPOs()
        {
            // H1 is open with 10 on backorder, H2 has status 2, and H3 is open with nothing on
            // backorder.
            Main("INSERT INTO POHeader (POHeaderID, POID, VendorID, Status) VALUES ('H1', 'PO1', 'V1', 1), ('H2', 'PO2', 'V1', 2), ('H3', 'PO3', 'V1', 1);" +
                 "INSERT INTO PODetail (PODetailID, POHeaderID, QtyOrdered, QtyBackOrder) VALUES ('D1', 'H1', 10, 10), ('D2', 'H2', 10, 10), ('D3', 'H3', 5, 0)");
            DateTime dt = new DateTime(2026, 1, 2, 3, 4, 5);

            string strFile = ServerTable("POConfirmDetail", "POConfirmHeaderID TEXT, POHeaderID TEXT, PODetailID TEXT, POID TEXT, LineNumber INTEGER, VendorID TEXT, VendorUOM TEXT, ProductID TEXT, " +
                "QtyOrdered NUMERIC, QtyConfirmed NUMERIC, ConfirmStatusID INTEGER, OrderComment TEXT, DateUpdated INTDATE",
                new object[] { "C1", "H1", "D1", "PO1", 1, "V1", "EA", "P1", 10, 6, 1, "", dt },
                new object[] { "C2", "H2", "D2", "PO2", 1, "V1", "EA", "P1", 10, 6, 1, "", dt });
            Assert.True(Sync.MergeDownloadWithMDB("POConfirmDetail", strFile));
            // Merging the same file twice must still leave two confirmation rows.
            Assert.True(Sync.MergeDownloadWithMDB("POConfirmDetail", strFile));
            Assert.Equal(2L, MainValue("SELECT COUNT(*) FROM POConfirmDetail"));
            // D1 confirms 6 of 10, so its backorder drops from 10 to 6.
            Assert.Equal(6.0, MainValue("SELECT QtyBackOrder FROM PODetail WHERE PODetailID = 'D1'"));
            // an abandoned PO's backorder is left alone
            Assert.Equal(10.0, MainValue("SELECT QtyBackOrder FROM PODetail WHERE PODetailID = 'D2'"));

            strFile = ServerTable("POConfirmHeader", "POConfirmHeaderID TEXT, POHeaderID TEXT, POID TEXT, VendorID TEXT, ConfirmTypeID INTEGER, ShipmentID TEXT, RushOrderID INTEGER, ShipDescription TEXT, " +
                "ShipAddress1 TEXT, ShipAddress2 TEXT, ShipCity TEXT, ShipState TEXT, ShipZip TEXT, ShipCountry TEXT, DateUpdated INTDATE, OrderComment TEXT",
                new object[] { "C1", "H1", "PO1", "V1", 1, "S1", 0, "", "", "", "", "", "", "", dt, "" },
                new object[] { "C3", "H3", "PO3", "V1", 1, "S3", 0, "", "", "", "", "", "", "", dt, "" });
            Assert.True(Sync.MergeDownloadWithMDB("POConfirmHeader", strFile));
            // H1 still has 6 on backorder, so it stays at status 1 after its header confirmation.
            Assert.Equal((byte)1, MainValue("SELECT Status FROM POHeader WHERE POHeaderID = 'H1'"));
            // nothing left on backorder: the PO is closed and the confirmation says why
            Assert.Equal((byte)2, MainValue("SELECT Status FROM POHeader WHERE POHeaderID = 'H3'"));
            Assert.StartsWith("This PO has been closed", (string)MainValue("SELECT OrderComment FROM POConfirmHeader WHERE POConfirmHeaderID = 'C3'"));
        }

        [Fact]
        public void ExportSelectsOnlyRowsForUploadAndMarkStampsOnlyThem()
        {
            // Only H1 qualifies for upload: H2's vendor V2 has upload turned off, H3 has status 2
            // and H4 already has a DateUploaded. Among the adjustments, only A1 is type 6 on an
            // uploaded detail line.
            Main("INSERT INTO Vendor (VendorID, UploadPO, UploadReceipt) VALUES ('V1', 1, 1), ('V2', 0, 0);" +
                 "INSERT INTO POHeader (POHeaderID, VendorID, Status, DateUploaded) VALUES ('H1', 'V1', 1, NULL), ('H2', 'V2', 1, NULL), ('H3', 'V1', 2, NULL), ('H4', 'V1', 1, '2026-01-01 00:00:00');" +
                 "INSERT INTO PODetail (PODetailID, POHeaderID, VendorID, QtyOrdered) VALUES ('D1', 'H1', 'V1', 2.5), ('D3', 'H3', 'V1', 1);" +
                 "INSERT INTO Adjustment (AdjustmentID, AdjType, PODetailID, VendorID) VALUES ('A1', 6, 'D1', 'V1'), ('A2', 1, 'D1', 'V1'), ('A3', 6, 'D3', 'V1')");
            // The vendor list is loaded before exporting, and every row the export keeps belongs
            // to V1, the vendor with its upload flags set.
            Assert.True(Sync.LoadVendorList());

            foreach (string strTable in new[] { "poheader", "podetail", "adjustment" })
            {
                string strFile = Env.Folder + "Data/" + strTable + ".db";
                Assert.True(Sync.ExportFromMDBToSQLite(strTable, strFile));
                // Exactly one row per table is exported, stamped with the node 1001 set in the
                // constructor.
                Assert.Equal(1L, TestEnvironment.Scalar(strFile, "SELECT COUNT(*) FROM " + strTable + " WHERE NodeID = 1001"));
                Assert.True(Sync.MarkMDBDataAsUploaded(strTable, strFile));
                // Marking the rows also removes the exported file.
                Assert.False(File.Exists(strFile));
            }

            // H4 already had a date and H1 is newly stamped, so exactly these two appear; H2 and
            // H3 stay unstamped.
            Assert.Equal("H1,H4", MainValue("SELECT group_concat(POHeaderID) FROM (SELECT POHeaderID FROM POHeader WHERE DateUploaded IS NOT NULL ORDER BY 1)"));
            Assert.Equal("D1", MainValue("SELECT group_concat(PODetailID) FROM PODetail WHERE DateUploaded IS NOT NULL"));
            Assert.Equal("A1", MainValue("SELECT group_concat(AdjustmentID) FROM Adjustment WHERE DateUploaded IS NOT NULL"));

            // Vendor is not one of the uploaded tables, so both the export and the mark return
            // false.
            Assert.False(Sync.ExportFromMDBToSQLite("Vendor", Env.Folder + "Data/vendor.db"));
            Assert.False(Sync.MarkMDBDataAsUploaded("Vendor", Env.Folder + "Data/vendor.db"));
        }
    }
}
