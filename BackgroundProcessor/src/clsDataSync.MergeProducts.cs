/*
 * Merges product class, product and vendor rows from a local SQLite database file into the main
 * Jet database, which is opened through OLE DB with clsObjects.MainConnectionString. Each method
 * opens the named SQLite table with clsDBSQLite.OpenDB and reads every row. It checks Jet for the
 * same key, then builds one clsSQLStatement that is an Update, or is switched to an Insert when
 * the key is missing, and requires exactly one affected row. The product and vendor merges then
 * make a second pass over the Jet rows whose row-owner flag is 1. Any of those rows whose key is
 * no longer in SQLite has its ownership flags cleared instead of being deleted. Any failure is
 * reported through SyncFailed or Unhandled and makes the method return false, and the SQLite
 * connection is closed in every case by the finally block.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Data.SQLite;
using System.Windows.Forms;
using System.Text;

namespace BackgroundProcessor
{
    public partial class clsDataSync
    {
        #region Vendor

        /// <summary>
        /// Upserts every row of the SQLite table into the Jet table of the same name, keyed by the
        /// integer ClassID, and returns true only after all rows were written. Unlike the product
        /// and vendor merges there is no second pass, so classes that disappear from SQLite remain
        /// in Jet unchanged.
        /// </summary>
        public bool MergeProductClassWithMDB(string TableName, string LocalDBFileName)
        {
            // mRtn stays false until the end of the try block, so every early return and the catch
            // path report failure to the caller.
            bool mRtn = false;
            // The connection object is created before the try so that the finally block can always
            // hand it to DBClose, even when OpenDB fails.
            var mConnectionSQLite = new SQLiteConnection();
            // mSQL always holds the most recently generated statement, so the catch block can
            // include the SQL that was running when an exception was thrown.
            string mSQL = "";
            // Receives whatever OpenDB reports through its out parameter; it is only used to
            // extend the failure message.
            string mDB = "";
            string mKeyFieldID = "ClassID";
            int mRowCount = 0;

            try
            {
                // If the SQLite database cannot be opened, the failure is reported and false is
                // returned; the finally block still runs DBClose on the connection object.
                if(clsDBSQLite.OpenDB(LocalDBFileName, TableName, ref mConnectionSQLite, out mDB) == false)
                {
                    SyncFailed("MergeProductClassWithMDB - " + TableName + " - Open SQLite DB - " + mDB);
                    return mRtn;
                }

                // The using block disposes the Jet connection on every early return inside the
                // loop as well as on normal completion.
                using (OleDbConnection mConnectionJet = new OleDbConnection(clsObjects.MainConnectionString))
                {
                    mConnectionJet.Open();

                    // The same TableName is used for both the SQLite source and the Jet target, so
                    // both databases must have a table with that name and the column names used
                    // below.
                    mSQL = "Select * from " + TableName;

                    using (SQLiteCommand mCommandSQLite = new SQLiteCommand(mSQL, mConnectionSQLite))
                    {
                        using (SQLiteDataReader mDataReaderSQLite = mCommandSQLite.ExecuteReader())
                        {
                            while (mDataReaderSQLite.Read())
                            {
                                mRowCount += 1;

                                // Status text is refreshed only on every 50th row to limit UI
                                // work; for example, row 1050 shows "Merge 1,050 rows" because the
                                // "#,0" format adds group separators.
                                if (mRowCount % 50 == 0) clsDisplay.SetSyncStatus("", "", "Merge " + mRowCount.ToString("#,0") + " rows", "");
                                // Pumps the Windows message queue on every row so the UI keeps
                                // responding during a long merge on this thread.
                                Application.DoEvents();

                                // ClassID is read with GetInt32, so the SQLite column must hold an
                                // integer; a value of 0 is treated as a missing key and aborts the
                                // whole merge.
                                int mID = mDataReaderSQLite.GetInt32(mDataReaderSQLite.GetOrdinal(mKeyFieldID));

                                if (mID == 0)
                                {
                                    SyncFailed("MergeProductClassWithMDB - " + TableName + " - ID is blank in SQLite");
                                    return mRtn;
                                }

                                // Existence probe: only the key column is selected, and HasRows
                                // alone decides between Update and Insert.
                                bool mMDBRecordExists = false;

                                clsSQLStatement mSQLStatement = new clsSQLStatement(TableName, clsSQLStatement.eStatementType.Select, clsSQLStatement.eDBType.MDB);
                                mSQLStatement.AddField(mKeyFieldID);
                                mSQLStatement.AddWhere(mKeyFieldID, mID);

                                mSQL = mSQLStatement.GenerateSQL();

                                using (OleDbCommand mCommandMDB = new OleDbCommand(mSQL, mConnectionJet))
                                {
                                    using (OleDbDataReader mDataReaderMDB = mCommandMDB.ExecuteReader())
                                    {
                                        mMDBRecordExists = mDataReaderMDB.HasRows;
                                    }
                                }

                                // The statement starts as an Update with every data field; if the
                                // probe found no row, the same field list is reused by switching
                                // SQLType to Insert and adding the key as a field.
                                mSQLStatement = new clsSQLStatement(TableName, clsSQLStatement.eStatementType.Update, clsSQLStatement.eDBType.MDB);
                                mSQLStatement.AddField("ClassName", mDataReaderSQLite.GetString(mDataReaderSQLite.GetOrdinal("ClassName")));
                                // SQLite stores DateUpdated as an Int64 tick count, which
                                // clsCommon.TicksToDate turns into a date value for the Jet
                                // column, so Jet keeps the SQLite timestamp rather than the
                                // current time.
                                mSQLStatement.AddField("DateUpdated", clsCommon.TicksToDate(mDataReaderSQLite.GetInt64(mDataReaderSQLite.GetOrdinal("DateUpdated"))));
                                mSQLStatement.AddField("ClassComment", mDataReaderSQLite.GetString(mDataReaderSQLite.GetOrdinal("ClassComment")));
                                mSQLStatement.AddWhere(mKeyFieldID, mID);

                                if (mMDBRecordExists == false)
                                {
                                    mSQLStatement.SQLType = clsSQLStatement.eStatementType.Insert;

                                    mSQLStatement.AddField(mKeyFieldID, mID);
                                }

                                mSQL = mSQLStatement.GenerateSQL();

                                using (OleDbCommand mCommandMDB = new OleDbCommand(mSQL, mConnectionJet))
                                {
                                    // A count of 0 means the Update matched no row, and a count
                                    // above 1 means the key is duplicated in Jet; either case
                                    // stops the merge with false.
                                    int mRowsUpdated = mCommandMDB.ExecuteNonQuery();

                                    if (mRowsUpdated != 1)
                                    {
                                        SyncFailed("MergeProductClassWithMDB - " + TableName + " - ID " + mID + ", " + mRowsUpdated + " rows updated - expecting 1 (update from SQLite)");
                                        return mRtn;
                                    }
                                }
                            }
                        }
                    }

                    // Reached only after every SQLite row was written; the using block then
                    // disposes the connection.
                    mConnectionJet.Close();
                }

                // Success is set only here, after both readers finished without an early return.
                mRtn = true;
            }
            catch (Exception ex)
            {
                // Exceptions are passed to Unhandled together with the last generated SQL, and the
                // method falls through to return false.
                Unhandled(ex, "MergeProductClassWithMDB - " + mSQL);
            }
            finally
            {
                // Runs on success, early return and exception alike, so the SQLite file is
                // released in every case.
                clsDBSQLite.DBClose(mConnectionSQLite); mConnectionSQLite = null;
            }

            return mRtn;
        }

        /// <summary>
        /// Merges products keyed by the string ProductID in two passes. The first pass inserts or
        /// updates each SQLite product in Jet. Some fields are always overwritten; others are
        /// written only when the Jet value is blank, when the product is new or its vendor changed,
        /// or when the owner flags give the sync control. The second pass releases Jet products
        /// that are still marked as sync-owned but no longer exist in SQLite.
        /// </summary>
        public bool MergeProductWithMDB(string TableName, string LocalDBFileName)
        {
            bool mRtn = false;
            var mConnectionSQLite = new SQLiteConnection();
            clsSQLStatement mSQLStatement;
            string mSQL = "";
            string mDB = "";
            string mKeyFieldID = "ProductID";
            // Every row written by the first pass gets ProductRowOwner = 1, and the second pass
            // selects only rows with that value.
            string mKeyFieldRowOwner = "ProductRowOwner";
            int mRowCount = 0;

            try
            {
                if(clsDBSQLite.OpenDB(LocalDBFileName, TableName, ref mConnectionSQLite, out mDB) == false)
                {
                    SyncFailed("MergeProductWithMDB - " + TableName + " - Open SQLite DB - " + mDB);
                    return mRtn;
                }

                using (OleDbConnection mConnectionJet = new OleDbConnection(clsObjects.MainConnectionString))
                {
                    mConnectionJet.Open();

                    mSQL = "Select * from " + TableName;

                    using (SQLiteCommand mCommandSQLite = new SQLiteCommand(mSQL, mConnectionSQLite))
                    {
                        using (SQLiteDataReader mDataReaderSQLite = mCommandSQLite.ExecuteReader())
                        {
                            while (mDataReaderSQLite.Read())
                            {
                                mRowCount += 1;

                                if (mRowCount % 50 == 0) clsDisplay.SetSyncStatus("", "", "Merge " + mRowCount.ToString("#,0") + " rows", "");
                                Application.DoEvents();

                                // ProductID is a string key; an empty value aborts the merge
                                // instead of being skipped.
                                string mID = mDataReaderSQLite.GetString(mDataReaderSQLite.GetOrdinal(mKeyFieldID));

                                if (string.IsNullOrEmpty(mID))
                                {
                                    SyncFailed("MergeProductWithMDB - " + TableName + " - ID is blank in SQLite");
                                    return mRtn;
                                }

                                bool mMDBRecordExists = false;
                                // mMDBRecordDifferent switches on the full field copy below; it
                                // becomes true for a new record, or when the vendor or vendor unit
                                // of measure differs from Jet.
                                bool mMDBRecordDifferent = false;

                                // Look for record in Jet DB.  Need record for comparison and replace of any blank fields.  New records from BO have a lot of blank fields.

                                mSQLStatement = new clsSQLStatement(TableName, clsSQLStatement.eStatementType.Select, clsSQLStatement.eDBType.MDB);
                                mSQLStatement.AddField("Barcode");
                                mSQLStatement.AddField("Barcode2");
                                mSQLStatement.AddField("ReorderUnit");
                                mSQLStatement.AddField("ProductComment");
                                mSQLStatement.AddField("VendorID");
                                mSQLStatement.AddField("VendorUOM");
                                mSQLStatement.AddWhere(mKeyFieldID, mID);

                                // These locals stay empty when the product is not in Jet, so the
                                // blank checks further down all pass for a new record.
                                string mJetBarcode = "";
                                string mJetBarcode2 = "";
                                string mJetReorderUnit = "";
                                string mJetProductComment = "";
                                string mJetVendorID = "";
                                string mJetVendorUOM = "";

                                mSQL = mSQLStatement.GenerateSQL();

                                using (OleDbCommand mCommandMDB = new OleDbCommand(mSQL, mConnectionJet))
                                {
                                    using (OleDbDataReader mDataReaderMDB = mCommandMDB.ExecuteReader())
                                    {
                                        mMDBRecordExists = mDataReaderMDB.HasRows;
                                        // A product missing from Jet counts as different, so an
                                        // Insert always carries ReorderPoint, Included, Billable,
                                        // Cost, ListPrice and the other conditional fields.
                                        mMDBRecordDifferent = !mMDBRecordExists;

                                        if (mMDBRecordExists)
                                        {
                                            // Only the first matching row is read; each Jet value
                                            // goes through clsCommon.ObjectToString so it can be
                                            // compared with the SQLite strings below.
                                            mDataReaderMDB.Read();
                                            mJetBarcode = clsCommon.ObjectToString(mDataReaderMDB.GetValue(mDataReaderMDB.GetOrdinal("Barcode")));
                                            mJetBarcode2 = clsCommon.ObjectToString(mDataReaderMDB.GetValue(mDataReaderMDB.GetOrdinal("Barcode2")));
                                            mJetReorderUnit = clsCommon.ObjectToString(mDataReaderMDB.GetValue(mDataReaderMDB.GetOrdinal("ReorderUnit")));
                                            mJetProductComment = clsCommon.ObjectToString(mDataReaderMDB.GetValue(mDataReaderMDB.GetOrdinal("ProductComment")));
                                            mJetVendorID = clsCommon.ObjectToString(mDataReaderMDB.GetValue(mDataReaderMDB.GetOrdinal("VendorID")));
                                            mJetVendorUOM = clsCommon.ObjectToString(mDataReaderMDB.GetValue(mDataReaderMDB.GetOrdinal("VendorUOM")));
                                        }
                                    }
                                }

                                // Check if the vendor has changed for existing item.  In this case update ALL fields.

                                if (mDataReaderSQLite.GetString(mDataReaderSQLite.GetOrdinal("VendorID")) != mJetVendorID |
                                    mDataReaderSQLite.GetString(mDataReaderSQLite.GetOrdinal("VendorUOM")) != mJetVendorUOM)
                                {
                                    // For example, Jet VendorID "A" with SQLite VendorID "B" marks
                                    // the record different even though it already exists. The
                                    // non-short-circuit | evaluates both comparisons, and either
                                    // mismatch is enough.
                                    mMDBRecordDifferent = true;
                                }

                                // Fields added from here to DateUpdated are written on every
                                // merge, whether the row is new or existing.
                                mSQLStatement = new clsSQLStatement(TableName, clsSQLStatement.eStatementType.Update, clsSQLStatement.eDBType.MDB);
                                mSQLStatement.AddField("VendorID", mDataReaderSQLite.GetString(mDataReaderSQLite.GetOrdinal("VendorID")));
                                mSQLStatement.AddField("VendorUOM", mDataReaderSQLite.GetString(mDataReaderSQLite.GetOrdinal("VendorUOM")));
                                mSQLStatement.AddField("ProductName", mDataReaderSQLite.GetString(mDataReaderSQLite.GetOrdinal("ProductName")));
                                mSQLStatement.AddField("POConvQty", mDataReaderSQLite.GetDecimal(mDataReaderSQLite.GetOrdinal("POConvQty")));
                                mSQLStatement.AddField("Manufacturer", mDataReaderSQLite.GetString(mDataReaderSQLite.GetOrdinal("Manufacturer")));
                                mSQLStatement.AddField("ProductLine", mDataReaderSQLite.GetString(mDataReaderSQLite.GetOrdinal("ProductLine")));
                                mSQLStatement.AddField("ClassID", mDataReaderSQLite.GetInt64(mDataReaderSQLite.GetOrdinal("ClassID")));
                                mSQLStatement.AddField("Category1", mDataReaderSQLite.GetString(mDataReaderSQLite.GetOrdinal("Category1")));
                                mSQLStatement.AddField("Category2", mDataReaderSQLite.GetString(mDataReaderSQLite.GetOrdinal("Category2")));
                                // POStatusID, CostOwner and ListPriceOwner are read with GetByte,
                                // so the SQLite values must fit in a byte.
                                mSQLStatement.AddField("POStatusID", mDataReaderSQLite.GetByte(mDataReaderSQLite.GetOrdinal("POStatusID")));
                                mSQLStatement.AddField("CostOwner", mDataReaderSQLite.GetByte(mDataReaderSQLite.GetOrdinal("CostOwner")));
                                mSQLStatement.AddField("ListPriceOwner", mDataReaderSQLite.GetByte(mDataReaderSQLite.GetOrdinal("ListPriceOwner")));

                                // The Suggest columns always receive the latest SQLite Barcode,
                                // ListPrice and ReorderPoint. The real Barcode, ListPrice and
                                // ReorderPoint columns are overwritten only under the conditions
                                // below, so a Jet value can differ from its Suggest value.
                                mSQLStatement.AddField("SuggestBarcode", mDataReaderSQLite.GetString(mDataReaderSQLite.GetOrdinal("Barcode")));
                                mSQLStatement.AddField("SuggestListPrice", mDataReaderSQLite.GetDecimal(mDataReaderSQLite.GetOrdinal("ListPrice")));
                                mSQLStatement.AddField("SuggestReorderPoint", mDataReaderSQLite.GetDecimal(mDataReaderSQLite.GetOrdinal("ReorderPoint")));

                                // DateUpdated is the local time of this merge, unlike the class
                                // and vendor merges, which copy the SQLite timestamp.
                                mSQLStatement.AddField("DateUpdated", DateTime.Now);
                                // Marks the row as owned by the sync so the second pass reviews
                                // it.
                                mSQLStatement.AddField(mKeyFieldRowOwner, 1L);

                                if (mMDBRecordDifferent)
                                {
                                    // These three fields are written only for new products or
                                    // after a vendor or UOM change; otherwise the existing Jet
                                    // values are kept.
                                    mSQLStatement.AddField("ReorderPoint", mDataReaderSQLite.GetDecimal(mDataReaderSQLite.GetOrdinal("ReorderPoint")));
                                    mSQLStatement.AddField("Included", mDataReaderSQLite.GetInt64(mDataReaderSQLite.GetOrdinal("Included")));
                                    mSQLStatement.AddField("Billable", mDataReaderSQLite.GetInt64(mDataReaderSQLite.GetOrdinal("Billable")));
                                }

                                // Copy these if not in Jet, or entire record changes ...

                                if (string.IsNullOrEmpty(mJetReorderUnit) | mMDBRecordDifferent)
                                {
                                    // Fills a blank Jet value without replacing a local one: a Jet
                                    // ReorderUnit of "" takes the SQLite value, while a non-empty
                                    // one is kept unless the record is different.
                                    mSQLStatement.AddField("ReorderUnit", mDataReaderSQLite.GetString(mDataReaderSQLite.GetOrdinal("ReorderUnit")));
                                }

                                if (string.IsNullOrEmpty(mJetProductComment) | mMDBRecordDifferent)
                                {
                                    mSQLStatement.AddField("ProductComment", mDataReaderSQLite.GetString(mDataReaderSQLite.GetOrdinal("ProductComment")));
                                }

                                if (string.IsNullOrEmpty(mJetBarcode) | mMDBRecordDifferent)
                                {
                                    // DeleteDuplicateBarcodes runs with this product ID and the
                                    // incoming barcode before the barcode is added to the
                                    // statement; if it returns false, the merge stops before this
                                    // row's statement is executed.
                                    if (DeleteDuplicateBarcodes(mID, mDataReaderSQLite.GetString(mDataReaderSQLite.GetOrdinal("Barcode"))) == false)
                                    {
                                        SyncFailed("MergeProductWithMDB - " + TableName + " - Failed to delete any duplicate barcodes (1)");
                                        return mRtn;
                                    }

                                    mSQLStatement.AddField("Barcode", mDataReaderSQLite.GetString(mDataReaderSQLite.GetOrdinal("Barcode")));
                                }

                                if (string.IsNullOrEmpty(mJetBarcode2) | mMDBRecordDifferent)
                                {
                                    // Same rule as the first barcode, applied to Barcode2 with its
                                    // own failure message so the two cases can be told apart.
                                    if (DeleteDuplicateBarcodes(mID, mDataReaderSQLite.GetString(mDataReaderSQLite.GetOrdinal("Barcode2"))) == false)
                                    {
                                        SyncFailed("MergeProductWithMDB - " + TableName + " - Failed to delete any duplicate barcodes (2)");
                                        return mRtn;
                                    }

                                    mSQLStatement.AddField("Barcode2", mDataReaderSQLite.GetString(mDataReaderSQLite.GetOrdinal("Barcode2")));
                                }

                                // Copy these if Sync has control, or entire record changes ...

                                if (mDataReaderSQLite.GetByte(mDataReaderSQLite.GetOrdinal("CostOwner")) != 0 | mMDBRecordDifferent)
                                {
                                    // Cost is overwritten when SQLite's CostOwner is non-zero or
                                    // the record is different; with CostOwner 0 on an existing,
                                    // unchanged-vendor product, the Jet cost is kept.
                                    mSQLStatement.AddField("Cost", mDataReaderSQLite.GetDecimal(mDataReaderSQLite.GetOrdinal("Cost")));
                                }

                                if (mDataReaderSQLite.GetByte(mDataReaderSQLite.GetOrdinal("ListPriceOwner")) != 0 | mMDBRecordDifferent)
                                {
                                    // ListPrice follows the same rule, driven by ListPriceOwner
                                    // instead of CostOwner.
                                    mSQLStatement.AddField("ListPrice", mDataReaderSQLite.GetDecimal(mDataReaderSQLite.GetOrdinal("ListPrice")));
                                }

                                // The key condition is added after all fields; for an Insert the
                                // key is also added as a field just below.
                                mSQLStatement.AddWhere(mKeyFieldID, mID);

                                if (mMDBRecordExists == false)
                                {
                                    mSQLStatement.SQLType = clsSQLStatement.eStatementType.Insert;

                                    mSQLStatement.AddField(mKeyFieldID, mID);
                                }

                                mSQL = mSQLStatement.GenerateSQL();

                                using (OleDbCommand mCommandMDB = new OleDbCommand(mSQL, mConnectionJet))
                                {
                                    int mRowsUpdated = mCommandMDB.ExecuteNonQuery();

                                    // Exactly one affected row is required for both the Update and
                                    // the Insert; any other count stops the merge.
                                    if (mRowsUpdated != 1)
                                    {
                                        SyncFailed("MergeProductWithMDB - " + TableName + " - ID " + mID + ", " + mRowsUpdated + " rows updated - expecting 1 (update from SQLite)");
                                        return mRtn;
                                    }
                                }
                            }
                        }
                    }

                    // Jet Loop - Done after SQLite loop so we have a list of items in SQLite to compare against

                    mRowCount = 0;

                    // Selects every Jet product still marked ProductRowOwner = 1, which includes
                    // the rows just written by the first pass, together with its VendorID for the
                    // lock check.
                    mSQLStatement = new clsSQLStatement(TableName, clsSQLStatement.eStatementType.Select, clsSQLStatement.eDBType.MDB);
                    mSQLStatement.AddField(mKeyFieldID);
                    mSQLStatement.AddField("VendorID");

                    mSQLStatement.AddWhere(mKeyFieldRowOwner, 1L);

                    mSQL = mSQLStatement.GenerateSQL();

                    using (OleDbCommand mCommandMDB = new OleDbCommand(mSQL, mConnectionJet))
                    {
                        using (OleDbDataReader mDataReaderMDB = mCommandMDB.ExecuteReader())
                        {
                            while (mDataReaderMDB.Read())
                            {
                                mRowCount += 1;

                                if (mRowCount % 50 == 0) clsDisplay.SetSyncStatus("", "", "Review " + mRowCount.ToString("#,0") + " rows", "");
                                Application.DoEvents();

                                // ProductID is read with GetString from Jet as well, and an empty
                                // ID aborts the review pass.
                                string mID = mDataReaderMDB.GetString(mDataReaderMDB.GetOrdinal(mKeyFieldID));

                                if (string.IsNullOrEmpty(mID))
                                {
                                    SyncFailed("MergeProductWithMDB - " + TableName + " - ID is blank in Jet");
                                    return mRtn;
                                }

                                bool mRecordExists = false;

                                // Looks up the same ProductID in SQLite; only HasRows is used, so
                                // no columns are added to the statement.
                                clsSQLStatement mSQLStatementSQLite = new clsSQLStatement(TableName, clsSQLStatement.eStatementType.Select, clsSQLStatement.eDBType.SQLite);
                                mSQLStatementSQLite.AddWhere(mKeyFieldID, mID);

                                mSQL = mSQLStatementSQLite.GenerateSQL();

                                using (SQLiteCommand mCommandSQLite = new SQLiteCommand(mSQL, mConnectionSQLite))
                                {
                                    using (SQLiteDataReader mDataReaderSQLite = mCommandSQLite.ExecuteReader())
                                    {
                                        mRecordExists = mDataReaderSQLite.HasRows;
                                    }
                                }

                                // A sync-owned product that is gone from SQLite is not deleted.
                                // Its ProductRowOwner, CostOwner and ListPriceOwner are set to 0,
                                // so later second passes skip it.
                                if (mRecordExists == false)
                                {
                                    mSQLStatement = new clsSQLStatement(TableName, clsSQLStatement.eStatementType.Update, clsSQLStatement.eDBType.MDB);
                                    mSQLStatement.AddWhere(mKeyFieldID, mID);
                                    mSQLStatement.AddField("ListPriceOwner", 0L);
                                    mSQLStatement.AddField("CostOwner", 0L);
                                    mSQLStatement.AddField(mKeyFieldRowOwner, 0L);
                                    mSQLStatement.AddField("DateUpdated", DateTime.Now);

                                    // See if vendor is locked by vendor - override POStatusID

                                    string mVendorID = mDataReaderMDB.GetString(mDataReaderMDB.GetOrdinal("VendorID"));

                                    // When GetVendorProductLock returns 99 for this product's
                                    // vendor, the same value 99 is written to POStatusID; any
                                    // other result leaves POStatusID unchanged.
                                    if (GetVendorProductLock(mVendorID) == 99)
                                    {
                                        mSQLStatement.AddField("POStatusID", 99L);
                                    }

                                    mSQL = mSQLStatement.GenerateSQL();

                                    using (OleDbCommand mCommandUpdateMDB = new OleDbCommand(mSQL, mConnectionJet))
                                    {
                                        int mRowsUpdated = mCommandUpdateMDB.ExecuteNonQuery();

                                        // The released product must update exactly one row;
                                        // otherwise the merge stops with false.
                                        if (mRowsUpdated != 1)
                                        {
                                            SyncFailed("MergeProductWithMDB - " + TableName + " - ID " + mID + ", " + mRowsUpdated + " rows updated - expecting 1 (owner change)");
                                            return mRtn;
                                        }
                                    }
                                }
                            }
                        }
                    }

                    mConnectionJet.Close();
                }

                // Success is set only after both passes completed without an early return.
                mRtn = true;
            }
            catch (Exception ex)
            {
                // The logged SQL may come from either pass, because both passes reuse mSQL.
                Unhandled(ex, "MergeProductWithMDB - " + mSQL);
            }
            finally
            {
                clsDBSQLite.DBClose(mConnectionSQLite); mConnectionSQLite = null;
            }

            return mRtn;
        }

        /// <summary>
        /// Merges vendors keyed by the string VendorID in two passes, like the product merge. The
        /// first pass inserts or updates each SQLite vendor in Jet and sets VendorRowOwner = 1. The
        /// second pass finds sync-owned Jet vendors that are missing from SQLite and resets their
        /// option flags and ownership to 0.
        /// </summary>
        public bool MergeVendorWithMDB(string TableName, string LocalDBFileName)
        {
            bool mRtn = false;
            var mConnectionSQLite = new SQLiteConnection();
            clsSQLStatement mSQLStatement;
            string mSQL = "";
            string mDB = "";
            string mKeyFieldID = "VendorID";
            string mKeyFieldRowOwner = "VendorRowOwner";
            int mRowCount = 0;

            try
            {
                if(clsDBSQLite.OpenDB(LocalDBFileName, TableName, ref mConnectionSQLite, out mDB) == false)
                {
                    SyncFailed("MergeVendorWithMDB - " + TableName + " - Open SQLite DB - " + mDB);
                    return mRtn;
                }

                using (OleDbConnection mConnectionJet = new OleDbConnection(clsObjects.MainConnectionString))
                {
                    mConnectionJet.Open();

                    mSQL = "Select * from " + TableName;

                    using (SQLiteCommand mCommandSQLite = new SQLiteCommand(mSQL, mConnectionSQLite))
                    {
                        using (SQLiteDataReader mDataReaderSQLite = mCommandSQLite.ExecuteReader())
                        {
                            while (mDataReaderSQLite.Read())
                            {
                                mRowCount += 1;

                                if (mRowCount % 50 == 0) clsDisplay.SetSyncStatus("", "", "Merge " + mRowCount.ToString("#,0") + " rows", "");
                                Application.DoEvents();

                                // VendorID is a string key; an empty value aborts the merge.
                                string mID = mDataReaderSQLite.GetString(mDataReaderSQLite.GetOrdinal(mKeyFieldID));

                                if (string.IsNullOrEmpty(mID))
                                {
                                    SyncFailed("MergeVendorWithMDB - " + TableName + " - ID is blank in SQLite");
                                    return mRtn;
                                }

                                bool mRecordExists = false;

                                // No fields are added to this select, yet VendorComment is read by
                                // name from its result, so the generated query must return that
                                // column.
                                mSQLStatement = new clsSQLStatement(TableName, clsSQLStatement.eStatementType.Select, clsSQLStatement.eDBType.MDB);
                                mSQLStatement.AddWhere(mKeyFieldID, mID);

                                string mJetVendorComment = "";

                                mSQL = mSQLStatement.GenerateSQL();

                                using (OleDbCommand mCommandMDB = new OleDbCommand(mSQL, mConnectionJet))
                                {
                                    using (OleDbDataReader mDataReaderMDB = mCommandMDB.ExecuteReader())
                                    {
                                        // mRecordExists drives both the choice of Update or Insert
                                        // and the VendorComment rule below.
                                        mRecordExists = mDataReaderMDB.HasRows;

                                        if (mRecordExists)
                                        {
                                            mDataReaderMDB.Read();
                                            mJetVendorComment = clsCommon.ObjectToString(mDataReaderMDB.GetValue(mDataReaderMDB.GetOrdinal("VendorComment")));
                                        }
                                    }
                                }

                                mSQLStatement = new clsSQLStatement(TableName, clsSQLStatement.eStatementType.Update, clsSQLStatement.eDBType.MDB);
                                // Name, address and contact fields are overwritten from SQLite on
                                // every merge.
                                mSQLStatement.AddField("VendorName", mDataReaderSQLite.GetString(mDataReaderSQLite.GetOrdinal("VendorName")));
                                mSQLStatement.AddField("Address1", mDataReaderSQLite.GetString(mDataReaderSQLite.GetOrdinal("Address1")));
                                mSQLStatement.AddField("Address2", mDataReaderSQLite.GetString(mDataReaderSQLite.GetOrdinal("Address2")));
                                mSQLStatement.AddField("City", mDataReaderSQLite.GetString(mDataReaderSQLite.GetOrdinal("City")));
                                mSQLStatement.AddField("State", mDataReaderSQLite.GetString(mDataReaderSQLite.GetOrdinal("State")));
                                mSQLStatement.AddField("Zip", mDataReaderSQLite.GetString(mDataReaderSQLite.GetOrdinal("Zip")));
                                mSQLStatement.AddField("Country", mDataReaderSQLite.GetString(mDataReaderSQLite.GetOrdinal("Country")));
                                mSQLStatement.AddField("WorkPhone", mDataReaderSQLite.GetString(mDataReaderSQLite.GetOrdinal("WorkPhone")));
                                mSQLStatement.AddField("FaxPhone", mDataReaderSQLite.GetString(mDataReaderSQLite.GetOrdinal("FaxPhone")));
                                mSQLStatement.AddField("Email", mDataReaderSQLite.GetString(mDataReaderSQLite.GetOrdinal("Email")));
                                mSQLStatement.AddField("Contact", mDataReaderSQLite.GetString(mDataReaderSQLite.GetOrdinal("Contact")));

                                // Option flags are read with GetInt64 and always copied; the
                                // second pass resets these same flags, except VendorUOMLen and
                                // ProductIDSpace, to 0 when the vendor leaves SQLite.
                                mSQLStatement.AddField("UploadPO", mDataReaderSQLite.GetInt64(mDataReaderSQLite.GetOrdinal("UploadPO")));
                                mSQLStatement.AddField("UploadReceipt", mDataReaderSQLite.GetInt64(mDataReaderSQLite.GetOrdinal("UploadReceipt")));
                                mSQLStatement.AddField("DownloadConf", mDataReaderSQLite.GetInt64(mDataReaderSQLite.GetOrdinal("DownloadConf")));
                                mSQLStatement.AddField("NoPOFraction", mDataReaderSQLite.GetInt64(mDataReaderSQLite.GetOrdinal("NoPOFraction")));
                                mSQLStatement.AddField("SinglePOReceive", mDataReaderSQLite.GetInt64(mDataReaderSQLite.GetOrdinal("SinglePOReceive")));

                                mSQLStatement.AddField("ProductIDSpace", mDataReaderSQLite.GetInt64(mDataReaderSQLite.GetOrdinal("ProductIDSpace")));
                                mSQLStatement.AddField("VendorUOMLen", mDataReaderSQLite.GetInt64(mDataReaderSQLite.GetOrdinal("VendorUOMLen")));
                                mSQLStatement.AddField("ProductLock", mDataReaderSQLite.GetInt64(mDataReaderSQLite.GetOrdinal("ProductLock")));

                                // DateUpdated keeps the SQLite tick timestamp, converted by
                                // clsCommon.TicksToDate, rather than the time of the merge.
                                mSQLStatement.AddField("DateUpdated", clsCommon.TicksToDate(mDataReaderSQLite.GetInt64(mDataReaderSQLite.GetOrdinal("DateUpdated"))));
                                // Marks the vendor as sync-owned so the second pass reviews it.
                                mSQLStatement.AddField(mKeyFieldRowOwner, 1L);

                                // VendorComment is copied only for a new vendor or when the Jet
                                // comment is blank, so a comment entered in Jet survives later
                                // merges.
                                if (string.IsNullOrEmpty(mJetVendorComment) | mRecordExists == false)
                                {
                                    mSQLStatement.AddField("VendorComment", mDataReaderSQLite.GetString(mDataReaderSQLite.GetOrdinal("VendorComment")));
                                }

                                mSQLStatement.AddWhere(mKeyFieldID, mID);

                                if (mRecordExists == false)
                                {
                                    // Reuses the field list built for the Update and adds
                                    // VendorID, because an Insert needs the key as a column value.
                                    mSQLStatement.SQLType = clsSQLStatement.eStatementType.Insert;

                                    mSQLStatement.AddField(mKeyFieldID, mID);
                                }

                                mSQL = mSQLStatement.GenerateSQL();

                                using (OleDbCommand mCommandMDB = new OleDbCommand(mSQL, mConnectionJet))
                                {
                                    int mRowsUpdated = mCommandMDB.ExecuteNonQuery();

                                    // Exactly one affected row is required; otherwise the merge
                                    // stops and returns false.
                                    if (mRowsUpdated != 1)
                                    {
                                        SyncFailed("MergeVendorWithMDB - " + TableName + " - ID " + mID + ", " + mRowsUpdated + " rows updated - expecting 1 (update from SQLite)");
                                        return mRtn;
                                    }
                                }
                            }
                        }
                    }

                    // Jet Loop - Done after SQLite loop so we have a list of items in SQLite to compare against

                    mRowCount = 0;

                    // Only the key is selected, for every Jet vendor still marked VendorRowOwner =
                    // 1, including the rows written by the first pass.
                    mSQLStatement = new clsSQLStatement(TableName, clsSQLStatement.eStatementType.Select, clsSQLStatement.eDBType.MDB);
                    mSQLStatement.AddField(mKeyFieldID);

                    mSQLStatement.AddWhere(mKeyFieldRowOwner, 1L);

                    mSQL = mSQLStatement.GenerateSQL();

                    using (OleDbCommand mCommandMDB = new OleDbCommand(mSQL, mConnectionJet))
                    {
                        using (OleDbDataReader mDataReaderMDB = mCommandMDB.ExecuteReader())
                        {
                            while (mDataReaderMDB.Read())
                            {
                                mRowCount += 1;

                                if (mRowCount % 50 == 0) clsDisplay.SetSyncStatus("", "", "Review " + mRowCount.ToString("#,0") + " rows", "");
                                Application.DoEvents();

                                // An empty VendorID in Jet aborts the review pass.
                                string mID = mDataReaderMDB.GetString(mDataReaderMDB.GetOrdinal(mKeyFieldID));

                                if (string.IsNullOrEmpty(mID))
                                {
                                    SyncFailed("MergeVendorWithMDB - " + TableName + " - ID is blank in Jet");
                                    return mRtn;
                                }

                                bool mRecordExists = false;

                                // Checks whether this vendor still exists in SQLite; only HasRows
                                // matters.
                                clsSQLStatement mSQLStatementSQLite = new clsSQLStatement(TableName, clsSQLStatement.eStatementType.Select, clsSQLStatement.eDBType.SQLite);
                                mSQLStatementSQLite.AddWhere(mKeyFieldID, mID);

                                mSQL = mSQLStatementSQLite.GenerateSQL();

                                using (SQLiteCommand mCommandSQLite = new SQLiteCommand(mSQL, mConnectionSQLite))
                                {
                                    using (SQLiteDataReader mDataReaderSQLite = mCommandSQLite.ExecuteReader())
                                    {
                                        mRecordExists = mDataReaderSQLite.HasRows;
                                    }
                                }

                                if (mRecordExists == false)
                                {
                                    // A sync-owned vendor missing from SQLite keeps its row, but
                                    // its upload, download, fraction, receive and ProductLock
                                    // flags and VendorRowOwner are set to 0, and DateUpdated is
                                    // set to now.
                                    mSQLStatement = new clsSQLStatement(TableName, clsSQLStatement.eStatementType.Update, clsSQLStatement.eDBType.MDB);
                                    mSQLStatement.AddWhere(mKeyFieldID, mID);
                                    mSQLStatement.AddField("UploadPO", 0L);
                                    mSQLStatement.AddField("UploadReceipt", 0L);
                                    mSQLStatement.AddField("DownloadConf", 0L);
                                    mSQLStatement.AddField("NoPOFraction", 0L);
                                    mSQLStatement.AddField("SinglePOReceive", 0L);
                                    mSQLStatement.AddField("ProductLock", 0L);
                                    mSQLStatement.AddField(mKeyFieldRowOwner, 0L);
                                    mSQLStatement.AddField("DateUpdated", DateTime.Now);
                                    
                                    mSQL = mSQLStatement.GenerateSQL();

                                    using (OleDbCommand mCommandUpdateMDB = new OleDbCommand(mSQL, mConnectionJet))
                                    {
                                        int mRowsUpdated = mCommandUpdateMDB.ExecuteNonQuery();

                                        // Releasing the vendor must update exactly one row;
                                        // otherwise the merge stops with false.
                                        if (mRowsUpdated != 1)
                                        {
                                            SyncFailed("MergeVendorWithMDB - " + TableName + " - ID " + mID + ", " + mRowsUpdated + " rows updated - expecting 1 (owner change)");
                                            return mRtn;
                                        }
                                    }
                                }
                            }
                        }
                    }

                    mConnectionJet.Close();
                }

                // Success is set only after both passes finished.
                mRtn = true;
            }
            catch (Exception ex)
            {
                Unhandled(ex, "MergeVendorWithMDB - " + mSQL);
            }
            finally
            {
                // Closes the SQLite connection on every path, including the early returns inside
                // both passes.
                clsDBSQLite.DBClose(mConnectionSQLite); mConnectionSQLite = null;
            }

            return mRtn;
        }

        #endregion
    }
}
