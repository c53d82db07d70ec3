/*
 * Merges purchase-order confirmation rows from a local SQLite file into the main OleDb database,
 * and builds the queries that export adjustments and purchase orders back to SQLite. The two merge
 * methods each read every row of one SQLite table inside a single main-database connection. The
 * detail merge inserts missing confirmation lines and lowers PODetail backorder quantities. The
 * header merge inserts missing confirmation headers and marks a POHeader abandoned when its total
 * backorder is zero. The small helpers open their own connections. All methods report problems
 * through SyncFailed or Unhandled and return false, or 0 for the lookups, instead of throwing.
 */
using System;
using System.Data.OleDb;
using System.Windows.Forms;
using System.Data.SQLite;

namespace BackgroundProcessor
{
    public partial class clsDataSync
    {
    /// <summary>
    /// Inserts each SQLite confirmation detail that the main table lacks, matching on all three key
    /// columns, then trims the PO line's backorder when the confirmed quantity differs from the
    /// ordered one. Returns true only after every row is handled. A blank key, an unexpected
    /// affected-row count or an exception stops the loop and returns false. Statements already
    /// executed before the stop are not undone here.
    /// </summary>
    public bool MergePOConfirmDetailWithMDB(string TableName, string LocalDBFileName)
    {
        bool rtn = false;

        // The connection object is created before the try so the finally block can close it on
        // every path, including an OpenDB failure.
        SQLiteConnection SQLLocalDBConnection = new SQLiteConnection();
        // strSQL is declared outside the try so the catch can log whichever statement was built
        // last.
        string strSQL = "";

        // These three columns together identify a confirmation line. They are used to read the
        // SQLite row, to test for an existing row and to fill the insert.
        string FieldName = "POConfirmHeaderID";
        string FieldName2 = "POHeaderID";
        string FieldName3 = "PODetailID";

        int Rows = 0;

        try
        {
            string sqlError;
            // The connection is passed by ref, so OpenDB may replace it. On failure its error text
            // goes to SyncFailed and the method returns before touching the main database.
            if (!clsDBSQLite.OpenDB(LocalDBFileName, TableName, ref SQLLocalDBConnection, out sqlError))
            {
                SyncFailed("MergePOConfirmDetailWithMDB - " + TableName + " - Open SQLite DB - " + sqlError);
                return rtn;
            }

            // One main-database connection serves every lookup, insert and update in the loop
            // while the SQLite reader stays open.
            using (OleDbConnection conn = new OleDbConnection(clsObjects.MainConnectionString))
            {
                conn.Open();

                strSQL = "Select * from " + TableName;

                using (SQLiteCommand cmd = new SQLiteCommand(strSQL, SQLLocalDBConnection))
                using (SQLiteDataReader dr = cmd.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        Rows++;
                        // Progress is shown only on every 50th row (50, 100, 150…). The "#,0"
                        // format writes 1250 as "1,250".
                        if ((Rows % 50) == 0) clsDisplay.SetSyncStatus("", "", "Merge " + Rows.ToString("#,0") + " rows", "");
                        // DoEvents lets the Windows Forms message loop run between rows so the
                        // window keeps repainting during a long merge.
                        Application.DoEvents();

                        string POConfirmHeader = dr.GetString(dr.GetOrdinal(FieldName));
                        string POHeaderID = dr.GetString(dr.GetOrdinal(FieldName2));
                        string PODetailID = dr.GetString(dr.GetOrdinal(FieldName3));

                        // A blank key aborts the whole merge, not just this row, because the match
                        // and the insert below need all three values.
                        if (string.IsNullOrEmpty(POConfirmHeader))
                        {
                            SyncFailed("MergePOConfirmDetailWithMDB - " + TableName + " - " + FieldName + " is blank in SQLite");
                            return rtn;
                        }
                        if (string.IsNullOrEmpty(POHeaderID))
                        {
                            SyncFailed("MergePOConfirmDetailWithMDB - " + TableName + " - " + FieldName2 + " is blank in SQLite");
                            return rtn;
                        }
                        if (string.IsNullOrEmpty(PODetailID))
                        {
                            SyncFailed("MergePOConfirmDetailWithMDB - " + TableName + " - " + FieldName3 + " is blank in SQLite");
                            return rtn;
                        }

                        bool ConfirmationExists = false;
                        // The existence check only needs HasRows, so no row of the result is ever
                        // read.
                        clsSQLStatement cSQL = new clsSQLStatement(TableName, clsSQLStatement.eStatementType.Select, clsSQLStatement.eDBType.SQL);
                        cSQL.AddField(FieldName);
                        cSQL.AddWhere(FieldName, POConfirmHeader);
                        cSQL.AddWhere(FieldName2, POHeaderID);
                        cSQL.AddWhere(FieldName3, PODetailID);
                        strSQL = cSQL.GenerateSQL();
                        using (OleDbCommand cmd3 = new OleDbCommand(strSQL, conn))
                        using (OleDbDataReader reader3 = cmd3.ExecuteReader())
                        {
                            ConfirmationExists = reader3.HasRows;
                        }
                        // Only missing confirmations are inserted. An existing one is left as it
                        // is, but still goes on to the backorder step below.
                        if (!ConfirmationExists)
                        {
                            cSQL = new clsSQLStatement(TableName, clsSQLStatement.eStatementType.Insert, clsSQLStatement.eDBType.SQL);
                            // The SQLite values are read with typed getters: LineNumber and
                            // ConfirmStatusID as Int64, quantities as decimal, and DateUpdated as
                            // an Int64 passed through clsCommon.TicksToDate.
                            cSQL.AddField("POID", dr.GetString(dr.GetOrdinal("POID")));
                            cSQL.AddField("LineNumber", dr.GetInt64(dr.GetOrdinal("LineNumber")));
                            cSQL.AddField("VendorID", dr.GetString(dr.GetOrdinal("VendorID")));
                            cSQL.AddField("VendorUOM", dr.GetString(dr.GetOrdinal("VendorUOM")));
                            cSQL.AddField("ProductID", dr.GetString(dr.GetOrdinal("ProductID")));
                            cSQL.AddField("QtyOrdered", dr.GetDecimal(dr.GetOrdinal("QtyOrdered")));
                            cSQL.AddField("QtyConfirmed", dr.GetDecimal(dr.GetOrdinal("QtyConfirmed")));
                            cSQL.AddField("ConfirmStatusID", dr.GetInt64(dr.GetOrdinal("ConfirmStatusID")));
                            cSQL.AddField("OrderComment", dr.GetString(dr.GetOrdinal("OrderComment")));
                            cSQL.AddField("DateUpdated", clsCommon.TicksToDate(dr.GetInt64(dr.GetOrdinal("DateUpdated"))));
                            cSQL.AddField(FieldName, POConfirmHeader);
                            cSQL.AddField(FieldName2, POHeaderID);
                            cSQL.AddField(FieldName3, PODetailID);
                            strSQL = cSQL.GenerateSQL();
                            using (OleDbCommand cmd2 = new OleDbCommand(strSQL, conn))
                            {
                                int AffectedRows = cmd2.ExecuteNonQuery();
                                // An insert must add exactly one row. Any other count is reported
                                // and ends the merge.
                                if (AffectedRows != 1)
                                {
                                    SyncFailed("MergePOConfirmDetailWithMDB - " + TableName + " - ID " + POConfirmHeader + ", " + POHeaderID + ", " + PODetailID + " - " + AffectedRows.ToString() + " rows updated - expecting 1 (update from SQLite)");
                                    return rtn;
                                }
                            }
                        }

                        // This is necessary to back the order on the PO up if the confirmation quantity does not match the PO quantity

                        if (dr.GetDecimal(dr.GetOrdinal("QtyOrdered")) == dr.GetDecimal(dr.GetOrdinal("QtyConfirmed"))) continue;

                        // Only close out a PO if it has been sent

                        cSQL = new clsSQLStatement("POHeader", clsSQLStatement.eStatementType.Select, clsSQLStatement.eDBType.SQL);
                        // The header is looked up on the same connection. A missing header is only
                        // logged and the row skipped. An abandoned PO skips the backorder change.
                        cSQL.AddField("Status");
                        cSQL.AddWhere(FieldName2, POHeaderID);
                        strSQL = cSQL.GenerateSQL();
                        using (OleDbCommand cmd3 = new OleDbCommand(strSQL, conn))
                        using (OleDbDataReader reader3 = cmd3.ExecuteReader())
                        {
                            if (!reader3.HasRows)
                            {
                                LogAdd("The POHeader for confirmation is missing - unable to update backorder quantity - POHeaderID: " + POHeaderID);
                                continue;
                            }
                            // Read must run before GetByte. Status is read as a byte and compared
                            // with the POAbandoned value.
                            reader3.Read();
                            if (reader3.GetByte(reader3.GetOrdinal("Status")) == (byte)eVendorPOStatus.POAbandoned) continue;
                        }

                        // Main-database quantities are read as float, so the three skip checks and
                        // the arithmetic below use float values, unlike the decimal comparison
                        // above.
                        float QtyOrdered = 0;
                        float QtyBackOrder = 0;
                        cSQL = new clsSQLStatement("PODetail", clsSQLStatement.eStatementType.Select, clsSQLStatement.eDBType.SQL);
                        cSQL.AddField("QtyOrdered");
                        cSQL.AddField("QtyBackOrder");
                        cSQL.AddWhere(FieldName2, POHeaderID);
                        cSQL.AddWhere(FieldName3, PODetailID);
                        strSQL = cSQL.GenerateSQL();
                        using (OleDbCommand cmd3 = new OleDbCommand(strSQL, conn))
                        using (OleDbDataReader reader3 = cmd3.ExecuteReader())
                        {
                            // A missing PODetail row is logged and skipped rather than failing the
                            // sync.
                            if (!reader3.HasRows)
                            {
                                LogAdd("The PODetail for confirmation is missing - unable to update backorder quantity - POHeaderID: " + POHeaderID + ", PODetailID: " + PODetailID);
                                continue;
                            }
                            reader3.Read();
                            QtyOrdered = reader3.GetFloat(reader3.GetOrdinal("QtyOrdered"));
                            QtyBackOrder = reader3.GetFloat(reader3.GetOrdinal("QtyBackOrder"));
                        }
                        if (QtyBackOrder == 0) continue;                                                           // It has already been done
                        if (QtyOrdered == dr.GetFloat(dr.GetOrdinal("QtyConfirmed"))) continue;                    // The full quantity ordered has been confirmed
                        if (QtyBackOrder == dr.GetFloat(dr.GetOrdinal("QtyConfirmed"))) continue;                  // The backordered quantity has been confirmed

                        // Worked example: ordered 10, backorder 10, confirmed 6 gives Adjustment 4
                        // and NewBackOrder 6. With backorder 3 instead, 3 - 4 = -1, which the next
                        // line clamps to 0.
                        float Adjustment = QtyOrdered - dr.GetFloat(dr.GetOrdinal("QtyConfirmed"));               // Amount of order that will not be brought in
                        float NewBackOrder = QtyBackOrder - Adjustment;                                              // When the backorders is lower than the amount not being brought in (Adjustment)

                        // Clamping keeps QtyBackOrder from going negative when the backorder is
                        // already smaller than the quantity being dropped.
                        if (NewBackOrder < 0) NewBackOrder = 0;

                        // The update stamps DateUpdated with the local clock. It must change
                        // exactly one PODetail row, or the merge stops.
                        cSQL = new clsSQLStatement("PODetail", clsSQLStatement.eStatementType.Update, clsSQLStatement.eDBType.SQL);
                        cSQL.AddField("QtyBackOrder", NewBackOrder);
                        cSQL.AddField("DateUpdated", DateTime.Now);
                        cSQL.AddWhere(FieldName2, POHeaderID);
                        cSQL.AddWhere(FieldName3, PODetailID);
                        strSQL = cSQL.GenerateSQL();
                        using (OleDbCommand cmd2 = new OleDbCommand(strSQL, conn))
                        {
                            int AffectedRows = cmd2.ExecuteNonQuery();
                            if (AffectedRows != 1)
                            {
                                SyncFailed("MergePOConfirmDetailWithMDB - " + TableName + " - ID " + POHeaderID + ", " + PODetailID + " - " + AffectedRows.ToString() + " rows updated - expecting 1 (update from SQLite)");
                                return rtn;
                            }
                        }
                    }
                }
                conn.Close();
            }
            // rtn becomes true only here, after every SQLite row has been read without an early
            // return.
            rtn = true;
        }
        catch (Exception ex)
        {
            Unhandled(ex, "MergePOConfirmDetailWithMDB - " + strSQL);
        }
        finally
        {
            // The finally block closes the SQLite connection on every exit, including the early
            // returns inside the loop.
            clsDBSQLite.DBClose(SQLLocalDBConnection);
            SQLLocalDBConnection = null;
        }
        return rtn;
    }
    /// <summary>
    /// Inserts each SQLite confirmation header whose POConfirmHeaderID is not yet in the main
    /// table. When the PO's status is POUploaded and its lines carry no backorder, it appends a
    /// note to OrderComment and, after the insert, sets the POHeader status to POAbandoned. Returns
    /// true only when every row is handled. A blank ID, an unexpected row count or an exception
    /// returns false.
    /// </summary>
    public bool MergePOConfirmHeaderWithMDB(string TableName, string LocalDBFileName)
    {
        bool rtn = false;

        SQLiteConnection SQLLocalDBConnection = new SQLiteConnection();
        string strSQL = "";
        string FieldName = "POConfirmHeaderID";

        int Rows = 0;

        try
        {
            string sqlError;
            if (!clsDBSQLite.OpenDB(LocalDBFileName, TableName, ref SQLLocalDBConnection, out sqlError))
            {
                SyncFailed("MergePOConfirmHeaderWithMDB - " + TableName + " - Open SQLite DB - " + sqlError);
                return rtn;
            }

            using (OleDbConnection conn = new OleDbConnection(clsObjects.MainConnectionString))
            {
                conn.Open();

                strSQL = "Select * from " + TableName;

                using (SQLiteCommand cmd = new SQLiteCommand(strSQL, SQLLocalDBConnection))
                using (SQLiteDataReader dr = cmd.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        // CancelPO is reset for each row so one row's cancellation decision never
                        // carries into the next.
                        bool CancelPO = false;

                        Rows++;
                        if ((Rows % 50) == 0) clsDisplay.SetSyncStatus("", "", "Merge " + Rows.ToString("#,0") + " rows", "");
                        Application.DoEvents();

                        string POConfirmHeader = dr.GetString(dr.GetOrdinal(FieldName));
                        string POHeaderID = dr.GetString(dr.GetOrdinal("POHeaderID"));
                        // OrderComment is read up front so the cancellation note can be appended
                        // before it is added to the insert.
                        string OrderComment = dr.GetString(dr.GetOrdinal("OrderComment"));
                        // Only the confirmation ID is validated here. A blank one aborts the whole
                        // merge.
                        if (string.IsNullOrEmpty(POConfirmHeader))
                        {
                            SyncFailed("MergePOConfirmHeaderWithMDB - " + TableName + " - ID is blank in SQLite");
                            return rtn;
                        }

                        bool ConfirmationExists = false;
                        // The lookup is filtered by the confirmation ID alone, and existence is
                        // judged by HasRows.
                        clsSQLStatement cSQL = new clsSQLStatement(TableName, clsSQLStatement.eStatementType.Select, clsSQLStatement.eDBType.SQL);
                        cSQL.AddWhere(FieldName, POConfirmHeader);
                        strSQL = cSQL.GenerateSQL();
                        using (OleDbCommand cmd3 = new OleDbCommand(strSQL, conn))
                        using (OleDbDataReader reader3 = cmd3.ExecuteReader())
                        {
                            ConfirmationExists = reader3.HasRows;
                        }
                        // An existing header is skipped entirely, cancellation check included. A
                        // PO is considered for cancellation only when its confirmation header is
                        // first inserted.
                        if (ConfirmationExists) continue;
                        cSQL = new clsSQLStatement(TableName, clsSQLStatement.eStatementType.Insert, clsSQLStatement.eDBType.SQL);
                        cSQL.AddField("POHeaderID", dr.GetString(dr.GetOrdinal("POHeaderID")));
                        cSQL.AddField("POID", dr.GetString(dr.GetOrdinal("POID")));
                        cSQL.AddField("VendorID", dr.GetString(dr.GetOrdinal("VendorID")));
                        cSQL.AddField("ConfirmTypeID", dr.GetInt64(dr.GetOrdinal("ConfirmTypeID")));
                        cSQL.AddField("ShipmentID", dr.GetString(dr.GetOrdinal("ShipmentID")));
                        cSQL.AddField("RushOrderID", dr.GetInt64(dr.GetOrdinal("RushOrderID")));
                        cSQL.AddField("ShipDescription", dr.GetString(dr.GetOrdinal("ShipDescription")));
                        cSQL.AddField("ShipAddress1", dr.GetString(dr.GetOrdinal("ShipAddress1")));
                        cSQL.AddField("ShipAddress2", dr.GetString(dr.GetOrdinal("ShipAddress2")));
                        cSQL.AddField("ShipCity", dr.GetString(dr.GetOrdinal("ShipCity")));
                        cSQL.AddField("ShipState", dr.GetString(dr.GetOrdinal("ShipState")));
                        cSQL.AddField("ShipZip", dr.GetString(dr.GetOrdinal("ShipZip")));
                        cSQL.AddField("ShipCountry", dr.GetString(dr.GetOrdinal("ShipCountry")));
                        cSQL.AddField("DateUpdated", clsCommon.TicksToDate(dr.GetInt64(dr.GetOrdinal("DateUpdated"))));

                        // Cancel a PO if the vendor has not confirmed any of it

                        if (GetPOHeaderStatus(POHeaderID) == (byte)eVendorPOStatus.POUploaded)
                        {
                            // Both helpers open their own connections instead of using conn. The
                            // sum reads PODetail backorders, which MergePOConfirmDetailWithMDB
                            // lowers, so the order of the two merges changes the outcome. Example:
                            // line backorders 0 and 0 sum to 0 and the PO is cancelled. Backorders
                            // 0 and 5 sum to 5 and it stays.
                            if (GetPOTotalBackOrderQty(POHeaderID) == 0)
                            {
                                CancelPO = true;
                                // The two leading spaces separate the note from existing text.
                                // When the comment was empty, Trim removes them, leaving just the
                                // note.
                                OrderComment += "  This PO has been closed since the vendor did not confirm any items on it.";
                                OrderComment = OrderComment.Trim();
                            }
                        }

                        cSQL.AddField("OrderComment", OrderComment);
                        cSQL.AddField(FieldName, POConfirmHeader);
                        strSQL = cSQL.GenerateSQL();
                        using (OleDbCommand cmd2 = new OleDbCommand(strSQL, conn))
                        {
                            int AffectedRows = cmd2.ExecuteNonQuery();
                            if (AffectedRows != 1)
                            {
                                SyncFailed("MergePOConfirmHeaderWithMDB - " + TableName + " - ID " + POConfirmHeader + ", " + AffectedRows.ToString() + " rows updated - expecting 1 (update from SQLite)");
                                return rtn;
                            }
                        }
                        // The header is changed only after the confirmation insert succeeded.
                        // Exactly one POHeader row must be updated, with Status written as the
                        // Int64 value of POAbandoned.
                        if (CancelPO)
                        {
                            cSQL = new clsSQLStatement("POHeader", clsSQLStatement.eStatementType.Update, clsSQLStatement.eDBType.SQL);
                            cSQL.AddField("Status", (Int64)eVendorPOStatus.POAbandoned);
                            cSQL.AddField("DateUpdated", DateTime.Now);
                            cSQL.AddWhere("POHeaderID", POHeaderID);
                            strSQL = cSQL.GenerateSQL();
                            using (OleDbCommand cmd2 = new OleDbCommand(strSQL, conn))
                            {
                                int AffectedRows = cmd2.ExecuteNonQuery();
                                if (AffectedRows != 1)
                                {
                                    SyncFailed("MergePOConfirmHeaderWithMDB - " + TableName + " - ID " + POConfirmHeader + ", " + AffectedRows.ToString() + " rows updated - expecting 1 (update from SQLite)");
                                    return rtn;
                                }
                            }
                        }
                    }
                }
                conn.Close();
            }
            rtn = true;
        }
        catch (Exception ex)
        {
            Unhandled(ex, "MergePOConfirmHeaderWithMDB - " + strSQL);
        }
        finally
        {
            clsDBSQLite.DBClose(SQLLocalDBConnection);
            SQLLocalDBConnection = null;
        }
        return rtn;
    }
    /// <summary>
    /// Clears Barcode, and then Barcode2, on every other product that holds the given code, so the
    /// code remains only on ProductID. Empty arguments return true without touching the database.
    /// Zero or one changed row is accepted. More than one is reported and returns false, but the
    /// update has already run by then. For example, two other products sharing the code are both
    /// cleared and the method still returns false.
    /// </summary>
    public bool DeleteDuplicateBarcodes(string ProductID, string Barcode)
    {
        bool rtn = false;

        string strSQL = "";
        try
        {
            if (string.IsNullOrEmpty(ProductID)) return true;
            if (string.IsNullOrEmpty(Barcode)) return true;

            using (OleDbConnection conn = new OleDbConnection(clsObjects.MainConnectionString))
            {
                conn.Open();

                clsSQLStatement cSQL = new clsSQLStatement("Product", clsSQLStatement.eStatementType.Update, clsSQLStatement.eDBType.SQL);
                cSQL.AddField("Barcode", "");
                // The where clause is raw text with clsCommon.SingleQuote around each value. It
                // excludes ProductID itself, so that product keeps its own barcode.
                cSQL.WhereClause = "ProductID <> " + clsCommon.SingleQuote(ProductID) + " AND Barcode = " + clsCommon.SingleQuote(Barcode);
                strSQL = cSQL.GenerateSQL();
                using (OleDbCommand cmd = new OleDbCommand(strSQL, conn))
                {
                    int RowsUpdated = cmd.ExecuteNonQuery();
                    if (RowsUpdated > 1)
                    {
                        SyncFailed("DeleteDuplicateBarcodes - Product - ID " + ProductID + ", " + RowsUpdated.ToString() + " rows updated - expecting 1 - " + strSQL);
                        return rtn;
                    }
                }

                cSQL = new clsSQLStatement("Product", clsSQLStatement.eStatementType.Update, clsSQLStatement.eDBType.SQL);
                // The second pass compares the same Barcode value against the Barcode2 column, so
                // a copy held there on another product is cleared too.
                cSQL.AddField("Barcode2", "");
                cSQL.WhereClause = "ProductID <> " + clsCommon.SingleQuote(ProductID) + " AND Barcode2 = " + clsCommon.SingleQuote(Barcode);
                strSQL = cSQL.GenerateSQL();
                using (OleDbCommand cmd = new OleDbCommand(strSQL, conn))
                {
                    int RowsUpdated = cmd.ExecuteNonQuery();
                    if (RowsUpdated > 1)
                    {
                        SyncFailed("DeleteDuplicateBarcodes - Product - ID " + ProductID + ", " + RowsUpdated.ToString() + " rows updated - expecting 1 - " + strSQL);
                        return rtn;
                    }
                }

                conn.Close();
            }
            rtn = true;
        }
        catch (Exception ex)
        {
            Unhandled(ex, "DeleteDuplicateBarcodes - " + strSQL);
        }
        return rtn;
    }
    /// <summary>
    /// Returns the Status byte of the POHeader row, or 0 when the ID is empty, no row matches or an
    /// exception was logged through Unhandled. It uses its own connection.
    /// </summary>
    public byte GetPOHeaderStatus(string POHeaderID)
    {
        byte rtn = 0;

        string strSQL = "";
        try
        {
            if (string.IsNullOrEmpty(POHeaderID)) return rtn;

            using (OleDbConnection conn = new OleDbConnection(clsObjects.MainConnectionString))
            {
                conn.Open();

                clsSQLStatement cSQL = new clsSQLStatement("POHeader", clsSQLStatement.eStatementType.Select, clsSQLStatement.eDBType.SQL);
                cSQL.AddField("Status");
                cSQL.AddWhere("POHeaderID", POHeaderID);
                strSQL = cSQL.GenerateSQL();

                using (OleDbCommand cmd = new OleDbCommand(strSQL, conn))
                using (OleDbDataReader dr = cmd.ExecuteReader())
                {
                    // Only the first matching row is read. With no row, the default 0 is returned.
                    if (!dr.Read()) return rtn;
                    rtn = dr.GetByte(dr.GetOrdinal("Status"));
                }

                conn.Close();
            }
        }
        catch (Exception ex)
        {
            Unhandled(ex, "GetPOHeaderStatus - " + strSQL);
        }
        return rtn;
    }
    /// <summary>
    /// Returns the summed QtyBackorder of all PODetail lines of one PO, converted by
    /// clsCommon.ObjectToInt64. It returns 0 for an empty ID or after an exception is logged.
    /// </summary>
    public Int64 GetPOTotalBackOrderQty(string POHeaderID)
    {
        Int64 rtn = 0;

        string strSQL = "";
        try
        {
            if (string.IsNullOrEmpty(POHeaderID)) return rtn;

            using (OleDbConnection conn = new OleDbConnection(clsObjects.MainConnectionString))
            {
                conn.Open();

                // Square brackets quote the table and column names in the SQL text sent through
                // OleDb.
                strSQL = "SELECT Sum([QtyBackorder]) FROM [PODetail]" +
                         " WHERE [POHeaderID] = " + clsCommon.SingleQuote(POHeaderID);

                using (OleDbCommand cmd = new OleDbCommand(strSQL, conn))
                {
                    rtn = clsCommon.ObjectToInt64(cmd.ExecuteScalar());
                }

                conn.Close();
            }
        }
        catch (Exception ex)
        {
            Unhandled(ex, "GetPOTotalBackOrderQty - " + strSQL);
        }
        return rtn;
    }

    /// <summary>
    /// Chooses the export by lowercased table name, so "POHeader" and "poheader" both reach
    /// ExportPOHeaderMDBToSQLite. An unknown name is reported and returns false. The finally block
    /// resets the status display on every path.
    /// </summary>
    public bool ExportFromMDBToSQLite(string TableName, string LocalDBFileName)
    {
        bool rtn = false;
        try
        {
            LogAdd("Exporting data from table " + TableName + " to be uploaded to server");
            clsDisplay.SetSyncStatus("", "Exporting " + TableName, "-", "-");
            switch (TableName.ToLower())
            {
                case ("adjustment"):
                    rtn = ExportAdjustmentMDBToSQLite(LocalDBFileName);
                    break;
                case ("poheader"):
                    rtn = ExportPOHeaderMDBToSQLite(LocalDBFileName);
                    break;
                case ("podetail"):
                    rtn = ExportPODetailMDBToSQLite(LocalDBFileName);
                    break;
                default:
                    SyncFailed("Unknown table name passed to ExportFromMDBToSQLite");
                    break;
            }
        }
        catch (Exception ex)
        {
            Unhandled(ex, "ExportFromMDBToSQLite - " + TableName);
        }
        finally
        {
            clsDisplay.SetSyncStatus("", "-", "-", "-");
        }
        return rtn;
    }
    /// <summary>
    /// Selects AdjType 6 adjustments not yet uploaded whose PODetail line has been uploaded,
    /// limited to the vendors from GetVendorInClauseUploadReceipt. It passes that query to
    /// ExportTableMDBToSQLite. An empty vendor list returns true with nothing exported.
    /// </summary>
    public bool ExportAdjustmentMDBToSQLite(string LocalDBFileName)
    {
        bool rtn = false;
        string TableName = "Adjustment";
        // The vendor list is fetched before the try, so an exception thrown there is not caught by
        // this method's handler.
        string InClauseVendors = GetVendorInClauseUploadReceipt();
        try
        {
            if (string.IsNullOrEmpty(InClauseVendors)) return true;

            string ConditionClause = "SELECT Adjustment.* FROM Adjustment" +
                                     " INNER JOIN PODetail ON Adjustment.PODetailID = PODetail.PODetailID";
            // Requiring PODetail.DateUploaded to be set holds adjustments back until their PO line
            // has been uploaded.
            ConditionClause += " WHERE AdjType=6 AND Adjustment.DateUploaded IS NULL AND PODetail.DateUploaded IS NOT NULL";
            // The vendor list text is placed inside the parentheses as it stands, so it must
            // already be a valid comma-separated list of quoted values.
            ConditionClause += " AND Adjustment.VendorID IN (" + InClauseVendors + ")";
            rtn = ExportTableMDBToSQLite(TableName, LocalDBFileName, ConditionClause);
        }
        catch (Exception ex)
        {
            Unhandled(ex, "ExportAdjustmentMDBToSQLite - " + TableName);
        }
        finally
        {
            clsDisplay.SetSyncStatus("", "-", "-", "-");
        }
        return rtn;
    }
    /// <summary>
    /// Selects POHeader rows not yet uploaded whose Status is POUploaded, limited to the vendors
    /// from GetVendorInClauseUploadPO. An empty vendor list returns true with nothing exported.
    /// </summary>
    public bool ExportPOHeaderMDBToSQLite(string LocalDBFileName)
    {
        bool rtn = false;
        string TableName = "POHeader";
        string InClauseVendors = GetVendorInClauseUploadPO();
        try
        {
            if (string.IsNullOrEmpty(InClauseVendors)) return true;

            // The enum is cast to byte, so its numeric value, not its name, is concatenated into
            // the query.
            string ConditionClause = "SELECT * FROM POHeader WHERE DateUploaded IS NULL AND Status = " + (byte)eVendorPOStatus.POUploaded;
            ConditionClause += " AND VendorID IN (" + InClauseVendors + ")";
            rtn = ExportTableMDBToSQLite(TableName, LocalDBFileName, ConditionClause);
        }
        catch (Exception ex)
        {
            Unhandled(ex, "ExportPOHeaderMDBToSQLite - " + TableName);
        }
        finally
        {
            clsDisplay.SetSyncStatus("", "-", "-", "-");
        }
        return rtn;
    }
    /// <summary>
    /// Selects unexported PODetail lines whose header has Status POUploaded, joined through
    /// POHeaderID. The vendor filter is on PODetail.VendorID and uses the same list as the header
    /// export.
    /// </summary>
    public bool ExportPODetailMDBToSQLite(string LocalDBFileName)
    {
        bool rtn = false;
        string TableName = "PODetail";
        string InClauseVendors = GetVendorInClauseUploadPO();
        try
        {
            if (string.IsNullOrEmpty(InClauseVendors)) return true;

            string ConditionClause = "SELECT PODetail.* FROM POHeader" +
                                     " INNER JOIN PODetail ON POHeader.POHeaderID = PODetail.POHeaderID";
            // Filtering on the header status means a line is exported only while its PO is in the
            // POUploaded state, matching the header export's condition.
            ConditionClause += " WHERE PODetail.DateUploaded IS NULL AND POHeader.Status = " + (byte)eVendorPOStatus.POUploaded;
            ConditionClause += " AND PODetail.VendorID IN (" + InClauseVendors + ")";
            rtn = ExportTableMDBToSQLite(TableName, LocalDBFileName, ConditionClause);
        }
        catch (Exception ex)
        {
            Unhandled(ex, "ExportPODetailMDBToSQLite - " + TableName);
        }
        finally
        {
            clsDisplay.SetSyncStatus("", "-", "-", "-");
        }
        return rtn;
    }
}
}
