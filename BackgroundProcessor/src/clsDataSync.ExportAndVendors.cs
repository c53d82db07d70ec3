/*
 * Copies rows selected from the main OLE DB database into a temporary SQLite file for upload, then
 * later reads that file back to stamp the same rows in the OLE DB database as uploaded. It also
 * caches vendor upload flags and builds comma-separated vendor ID lists from them.
 * ExportTableMDBToSQLite builds the SQLite table from the reader's column types and inserts each
 * row with the node ID added. MarkMDBDataAsUploaded chooses the key column by table name and calls
 * MarkDataAsUploadedDateTime, which updates one OLE DB row per exported row. LoadVendorList fills
 * the private VendorList that both In-clause builders read, so it must run before them.
 */
using System.Data.SQLite;

using System;
using System.Collections.Generic;
using SharedTypes;
using System.Windows.Forms;
using System.Data.OleDb;

namespace BackgroundProcessor
{
	public partial class clsDataSync
	{
		
		public string DataSyncIP = "";
		public long DataSyncPort = 0;
		/// <summary>
		/// Written as the NodeID column of every row that ExportTableMDBToSQLite inserts.
		/// </summary>
		public long DataSyncNodeID = 0;
		public long DataSyncProductID = 0;
		public string DataSyncPassword = "";
		public bool IsFullDownloadSync = false;
		public Exception LastException = null;
		public string LastError = "";
		public bool ErrorDetected = false;
		public DateTime LastActivity = DateTime.Now;
		public string strServerBackupFolder = "";
		public long lngCurrentConnectionNumber = 0;
		private IFileSynchronizationService serviceClient = null;
		private string ClientUniqueID = "";
		private string SyncUniqueID = "";
		private string DataSyncServerEncryptKey = "YOUR_DATASYNC_ENCRYPTION_KEY";


		/// <summary>
		/// Runs SelectSQL against the OLE DB database and writes the result to table TableName in
		/// the SQLite file LocalDBFileName. The file and table are created only when the first row
		/// is read. An empty result therefore creates, deletes and commits nothing, yet still logs
		/// 0 rows and returns true.
		/// </summary>
		public bool ExportTableMDBToSQLite(string TableName, string LocalDBFileName, string SelectSQL)
		{
			bool functionReturnValue = false;
			SQLiteConnection con = new SQLiteConnection();
			SQLiteTransaction Tran = null;
			string strSQL = "";
			string strError = "";

			//Export all data in table from MDB to SQLite.
			//NOTE: For all valid DataReader column data types, see http://support.microsoft.com/kb/316934

			string strColName = "";
			string strColType = "";
			// Declared outside the try so the catch handler can report the last column being
			// processed.
			Type colType = typeof(string);
			string strNewSQL = "";
			int lngRecordCount = 0;

			try {
				//Open MDB
				using (OleDbConnection MDBCon = new OleDbConnection(clsObjects.MainConnectionString)) {
					MDBCon.Open();


					// Also acts as the first-row flag: the schema is built only while it is still
					// 0.
					lngRecordCount = 0;

					strSQL = SelectSQL;



					//Read data
					using (OleDbCommand MDBCmd = new OleDbCommand(strSQL, MDBCon)) {
						using (OleDbDataReader MDBDataReader = MDBCmd.ExecuteReader()) {

							while (MDBDataReader.Read()) {

								//On first record, create SQLite file and table
								if (lngRecordCount == 0) {
									//Create file on local DB
									if (!clsCommon.DeleteFile(LocalDBFileName)) {
										// Reached when a leftover temp file can't be removed, so
										// the export never writes into an older file.
										SyncFailed("ExportTableMDBToSQLite - Unable to delete temp SQLite file: " + LocalDBFileName);
										return functionReturnValue;
									}

									//Create DB
									if (!clsDBSQLite.OpenDB(LocalDBFileName, TableName, ref con, out strError)) {
										SyncFailed("ExportTableMDBToSQLite - " + TableName + " - Create SQLite DB - " + strError);
										return functionReturnValue;
									}
									//Create insert fields
									clsDBSQLite.DBAddInsertField(ref strNewSQL, "NodeID", "NUMERIC");
									// The schema puts a NodeID NUMERIC column ahead of the source
									// columns. String maps to TEXT; byte, 16-, 32- and 64-bit
									// integers map to NUMERIC; DateTime maps to INTDATE; float,
									// double and decimal map to REAL. Any other type, such as bool
									// or byte[], stops the export before the table is created.
									for (int intCol = 0; intCol <= MDBDataReader.FieldCount - 1; intCol++) {
										System.Windows.Forms.Application.DoEvents();

										colType = MDBDataReader.GetFieldType(intCol);
										strColName = MDBDataReader.GetName(intCol);
										strColType = MDBDataReader.GetDataTypeName(intCol);

										if (colType == typeof(string)) {
											clsDBSQLite.DBAddInsertField(ref strNewSQL, strColName, "TEXT");

										} else if (colType == typeof(Byte) || colType == typeof(Int32) || colType == typeof(Int16) || colType == typeof(int) || colType == typeof(Int64)) {
											clsDBSQLite.DBAddInsertField(ref strNewSQL, strColName, "NUMERIC");

										} else if (colType == typeof(DateTime)) {
											clsDBSQLite.DBAddInsertField(ref strNewSQL, strColName, "INTDATE");

										} else if (colType == typeof(float) || colType == typeof(double) || colType == typeof(decimal)) {
											clsDBSQLite.DBAddInsertField(ref strNewSQL, strColName, "REAL");

										} else {
											SyncFailed("Unknown column data type " + strColType + " - " + colType.Name + " - for column " + strColName + " (create table)");
											return functionReturnValue;
										}
									}

									//Create table statement
									strNewSQL = "CREATE TABLE " + TableName + " (" + strNewSQL + ")";
									// The table is created before the transaction begins. Every
									// insert that follows runs while that transaction is open, and
									// the inserts are committed together only after the reader has
									// finished.
									if (!clsDBSQLite.ExecuteNonQuery(con, strNewSQL, out strError)) {
										SyncFailed("Can't create SQL Lite table - " + strError + " - " + strNewSQL);
										return functionReturnValue;
									}

									//Start transaction
									Tran = con.BeginTransaction();
								}

								//copy data
								lngRecordCount += 1;
								// Shows progress every 50 rows; for example, at row 1250 the
								// status reads "Export 1,250 rows".
								if (lngRecordCount % 50 == 0)
									clsDisplay.SetSyncStatus("", "", "Export " + lngRecordCount.ToString("#,0") + " rows", "");
								// Lets the window process messages once per row and again once per
								// column, because the loop runs on the caller's thread.
								System.Windows.Forms.Application.DoEvents();

								// Builds one insert per source row, with NodeID first so each
								// exported row carries this sync node's ID.
								clsSQLStatement cS = new clsSQLStatement(TableName, clsSQLStatement.eStatementType.Insert, clsSQLStatement.eDBType.SQLite);
								cS.AddField("NodeID", DataSyncNodeID);
								for (int intCol = 0; intCol <= MDBDataReader.FieldCount - 1; intCol++) {
									System.Windows.Forms.Application.DoEvents();

									colType = MDBDataReader.GetFieldType(intCol);
									strColName = MDBDataReader.GetName(intCol);
									strColType = MDBDataReader.GetDataTypeName(intCol);

									// Nulls are replaced by defaults: an empty string for text, 0
									// for numbers and DateTime.MinValue for dates. A non-null date
									// is converted by clsCommon.DateToTicks to match the INTDATE
									// column.
									if (colType == typeof(string)) {
										if (MDBDataReader.IsDBNull(intCol)) {
											cS.AddField(strColName, "");
										} else {
											cS.AddField(strColName, MDBDataReader.GetString(intCol));
										}

									} else if (colType == typeof(Byte)) {
										if (MDBDataReader.IsDBNull(intCol)) {
											cS.AddField(strColName, 0L);
										} else {
											cS.AddField(strColName, MDBDataReader.GetByte(intCol));
										}

									} else if (colType == typeof(Int32)) {
										if (MDBDataReader.IsDBNull(intCol)) {
											cS.AddField(strColName, 0L);
										} else {
											cS.AddField(strColName, MDBDataReader.GetInt32(intCol));
										}

									} else if (colType == typeof(Int16)) {
										if (MDBDataReader.IsDBNull(intCol)) {
											cS.AddField(strColName, 0L);
										} else {
											cS.AddField(strColName, MDBDataReader.GetInt16(intCol));
										}

									} else if (colType == typeof(int)) {
										if (MDBDataReader.IsDBNull(intCol)) {
											cS.AddField(strColName, 0L);
										} else {
											cS.AddField(strColName, MDBDataReader.GetInt32(intCol));
										}

									} else if (colType == typeof(Int64)) {
										if (MDBDataReader.IsDBNull(intCol)) {
											cS.AddField(strColName, 0L);
										} else {
											cS.AddField(strColName, MDBDataReader.GetInt64(intCol));
										}

									} else if (colType == typeof(DateTime)) {
										if (MDBDataReader.IsDBNull(intCol)) {
											cS.AddField(strColName, DateTime.MinValue);
										} else {
											cS.AddField(strColName, clsCommon.DateToTicks(MDBDataReader.GetDateTime(intCol)));
										}

									} else if (colType == typeof(float)) {
										if (MDBDataReader.IsDBNull(intCol)) {
											cS.AddField(strColName, 0L);
										} else {
											cS.AddField(strColName, MDBDataReader.GetFloat(intCol));
										}

									} else if (colType == typeof(double)) {
										if (MDBDataReader.IsDBNull(intCol)) {
											cS.AddField(strColName, 0L);
										} else {
											cS.AddField(strColName, MDBDataReader.GetDouble(intCol));
										}

									} else if (colType == typeof(decimal)) {
										if (MDBDataReader.IsDBNull(intCol)) {
											cS.AddField(strColName, 0L);
										} else {
											cS.AddField(strColName, MDBDataReader.GetDecimal(intCol));
										}

									} else {
										SyncFailed("Unknown column data type " + strColType + " - " + colType.Name + " - for column " + strColName + " (copy data)");
										return functionReturnValue;
									}
								}

								//Insert record
								strSQL = cS.GenerateSQL();
								// Each insert must affect exactly one row. Any other count returns
								// before the commit, and the method reports false.
								using (var cmd = new SQLiteCommand(strSQL, con)) {
									int intRows = cmd.ExecuteNonQuery();
									if (intRows != 1) {
										SyncFailed("ExportTableMDBToSQLite - " + TableName + " - " + intRows + " rows updated - expecting 1 (copy data)");
										return functionReturnValue;
									}
								}
							}
						}
					}
					MDBCon.Close();
				}


				//Commit transation
				if (Tran != null)
					Tran.Commit();


				// Logged only after the commit. The count is the number of rows read; for example,
				// 1234 is logged as "Exported 1,234 rows".
				LogAdd("Exported " + lngRecordCount.ToString("#,0") + " rows from table " + TableName);
				functionReturnValue = true;


			} catch (Exception ex) {
				// Uses the variables captured outside the try, so the message names the last SQL
				// statement and the column being processed when the exception occurred.
				Unhandled(ex, "ExportTableMDBToSQLite - " + TableName + " - Last SQL: " + strSQL + " - Field: " + strColName + ", DataTypeName: " + strColType + ", Type: " + colType.Name);
			} finally {
				// Closes the SQLite connection on every path, including the early returns inside
				// the reader loop.
				clsDBSQLite.DBClose(con);
				con = null;
			}


			return functionReturnValue;
		}


		/// <summary>
		/// Matches the table name without regard to case. Only adjustment, poheader and podetail
		/// are handled, each keyed by its own ID column and stamping DateUploaded. An unknown name
		/// is reported through SyncFailed and returns false.
		/// </summary>
		public bool MarkMDBDataAsUploaded(string TableName, string LocalDBFileName)
		{
			bool functionReturnValue = false;


			//Mark data in MDB as uploaded


			try {
				LogAdd("Marking MDB data as Uploaded in table " + TableName);

				clsDisplay.SetSyncStatus("", "Updating " + TableName, "-", "-");


				//Mark exported data as uploaded
				switch (TableName.ToLower()) {
					case "adjustment":
						functionReturnValue = MarkDataAsUploadedDateTime(TableName, LocalDBFileName, "AdjustmentID", "DateUploaded");
						break;
					case "poheader":
						functionReturnValue = MarkDataAsUploadedDateTime(TableName, LocalDBFileName, "POHeaderID", "DateUploaded");
						break;
					case "podetail":
						functionReturnValue = MarkDataAsUploadedDateTime(TableName, LocalDBFileName, "PODetailID", "DateUploaded");
						break;

					default:
						SyncFailed("Unknown table name passed to MarkMDBDataAsUploaded");
						break;
				}


			} catch (Exception ex) {
				Unhandled(ex, "MarkMDBDataAsUploaded - " + TableName);
			} finally {
				// Clears the status fields on every path, whether the marking succeeded, failed or
				// threw.
				clsDisplay.SetSyncStatus("", "-", "-", "-");
			}

			//Delete temp file on success
			if (functionReturnValue) {
				// The temp file is kept whenever marking fails. Failing to delete it after a
				// success is only logged and does not change the true result.
				if (!clsCommon.DeleteFile(LocalDBFileName)) {
					LogAdd("Unable to delete temp uploaded file: " + LocalDBFileName);
				}
			}

			return functionReturnValue;
		}


		/// <summary>
		/// Reads every row of TableName from the SQLite file and, for each one, updates the OLE DB
		/// row with the same KeyField, setting UpdateField. No transaction wraps these OLE DB
		/// updates, so rows updated before a failure stay marked.
		/// </summary>
		public bool MarkDataAsUploadedDateTime(string TableName, string LocalDBFileName, string KeyField, string UpdateField)
		{
			bool functionReturnValue = false;
			SQLiteConnection con = new SQLiteConnection();
			string strSQL = "";
			string strError = "";
			int lngRecordCount = 0;
			// Captured once, so every row marked in one call receives the same timestamp.
			DateTime dDate = DateTime.Now;


			//Mark data in MDB as uploaded

			try {
				//Read imported file
				if ((!clsDBSQLite.OpenDB(LocalDBFileName, TableName, ref con, out strError))) {
					SyncFailed("MarkDataAsUploadedDateTime - " + TableName + " - Open SQLite DB - " + strError);
					return functionReturnValue;
				}

				//Open MDB
				using (OleDbConnection MDBCon = new OleDbConnection(clsObjects.MainConnectionString)) {
					MDBCon.Open();


					//Read all data from export file
					strSQL = "Select * from " + TableName;


					using (var Cmd = new SQLiteCommand(strSQL, con)) {
						using (var dr = Cmd.ExecuteReader()) {
							while (dr.Read()) {
								lngRecordCount += 1;
								if (lngRecordCount % 50 == 0)
									clsDisplay.SetSyncStatus("", "", "Mark " + lngRecordCount.ToString("#,0") + " rows", "");
								System.Windows.Forms.Application.DoEvents();

								//Update exported data in MDB

								//Get keyfield
								string KeyFieldData = dr.GetString(dr.GetOrdinal(KeyField));
								// The key is read with GetString, so the exported key column must
								// hold text. A blank key stops the marking, because it could not
								// identify a row.
								if (string.IsNullOrEmpty(KeyFieldData)) {
									SyncFailed("MarkDataAsUploadedDateTime - " + TableName + " - ID is blank in SQLite");
									return functionReturnValue;
								}

								clsSQLStatement s = new clsSQLStatement(TableName, clsSQLStatement.eStatementType.Update, clsSQLStatement.eDBType.MS);
								s.AddField(UpdateField, dDate);
								s.AddWhere(KeyField, KeyFieldData);

								strSQL = s.GenerateSQL();
								using (OleDbCommand MDBUpdateCommand = new OleDbCommand(strSQL, MDBCon)) {
									int intRows = MDBUpdateCommand.ExecuteNonQuery();
									// Exactly one row must match each key. A missing or duplicated
									// ID stops the loop at that row.
									if (intRows != 1) {
										SyncFailed("MarkDataAsUploadedDateTime - " + TableName + " - ID " + KeyFieldData + ", " + intRows + " rows updated - expecting 1 (mark uploaded from SQLite)");
										return functionReturnValue;
									}
								}
							}
						}
					}

					MDBCon.Close();
				}

				LogAdd("Marked " + lngRecordCount.ToString("#,0") + " rows as exported in table " + TableName);
				functionReturnValue = true;


			} catch (Exception ex) {
				Unhandled(ex, "MarkDataAsUploadedDateTime - " + TableName);
			} finally {
				clsDBSQLite.DBClose(con);
				con = null;
			}


			return functionReturnValue;
		}


		/// <summary>
		/// Clears VendorList before querying, so after a failure the list may be empty or partly
		/// filled and the method returns false. Vendors are read in VendorID order. UploadPO and
		/// UploadReceipt are read with GetByte, so a null or non-byte value throws and is handled
		/// by Unhandled.
		/// </summary>
		public bool LoadVendorList()
		{
			bool functionReturnValue = false;
			string strSQL = "";

			try {
				VendorList.Clear();

				using (var MDBCon = new OleDbConnection(clsObjects.MainConnectionString)) {
					MDBCon.Open();

					clsSQLStatement cS = new clsSQLStatement("Vendor", clsSQLStatement.eStatementType.Select, clsSQLStatement.eDBType.MS);
					cS.AddOrder("VendorID");
					strSQL = cS.GenerateSQL();

					using (var MDBCmd = new OleDbCommand(strSQL, MDBCon)) {
						using (var MDBReader = MDBCmd.ExecuteReader()) {
							while (MDBReader.Read()) {
								VendorInfo v = new VendorInfo();

								v.VendorID = MDBReader.GetString(MDBReader.GetOrdinal("VendorID"));
								v.UploadPO = MDBReader.GetByte(MDBReader.GetOrdinal("UploadPO"));
								v.UploadReceipt = MDBReader.GetByte(MDBReader.GetOrdinal("UploadReceipt"));
								VendorList.Add(v);
							}
						}
					}
					MDBCon.Close();
				}

				functionReturnValue = true;

			} catch (Exception ex) {
				Unhandled(ex, "GetVendorList - Last SQL: " + strSQL);
			}

			return functionReturnValue;
		}


		/// <summary>
		/// Returns the ProductLock value of the first row whose VendorID matches. It returns 0 when
		/// no vendor matches or an error occurs, so a missing vendor looks the same as a lock value
		/// of 0.
		/// </summary>
		public byte GetVendorProductLock(string VendorID)
		{
			byte functionReturnValue = 0;
			string strSQL = "";

			try {
				using (var MDBCon = new OleDbConnection(clsObjects.MainConnectionString)) {
					MDBCon.Open();

					clsSQLStatement cS = new clsSQLStatement("Vendor", clsSQLStatement.eStatementType.Select, clsSQLStatement.eDBType.MS);
					cS.AddWhere("VendorID", VendorID);

					strSQL = cS.GenerateSQL();

					using (var MDBCmd = new OleDbCommand(strSQL, MDBCon)) {
						using (var MDBReader = MDBCmd.ExecuteReader()) {
							if (MDBReader.Read()) {
								functionReturnValue = MDBReader.GetByte(MDBReader.GetOrdinal("ProductLock"));
							}
						}
					}
					MDBCon.Close();
				}
			} catch (Exception ex) {
				Unhandled(ex, "GetVendorProductLock - Last SQL: " + strSQL);
			}

			return functionReturnValue;
		}


		/// <summary>
		/// Walks the cached VendorList, not the database. Each vendor with a non-zero UploadReceipt
		/// is passed through clsCommon.SingleQuote, and the results are joined with ", ". For
		/// example, if vendors A and C are flagged, two quoted IDs are returned with ", " between
		/// them. The result is an empty string when no vendor is flagged or the list was never
		/// loaded.
		/// </summary>
		public string GetVendorInClauseUploadReceipt()
		{
			string functionReturnValue = "";

			try {
				foreach (VendorInfo v in VendorList) {
					if (v.UploadReceipt != 0) {
						if (string.IsNullOrEmpty(functionReturnValue)) {
							functionReturnValue = clsCommon.SingleQuote(v.VendorID);
						} else {
							functionReturnValue += ", " + clsCommon.SingleQuote(v.VendorID);
						}
					}
				}
			} catch (Exception ex) {
				Unhandled(ex, "GetVendorInClauseUploadReceipt");
			}

			return functionReturnValue;
		}


		/// <summary>
		/// Same as the receipt version, but selects vendors whose UploadPO is non-zero.
		/// </summary>
		public string GetVendorInClauseUploadPO()
		{
			string functionReturnValue = "";

			try {
				foreach (VendorInfo v in VendorList) {
					if (v.UploadPO != 0) {
						if (string.IsNullOrEmpty(functionReturnValue)) {
							functionReturnValue = clsCommon.SingleQuote(v.VendorID);
						} else {
							functionReturnValue += ", " + clsCommon.SingleQuote(v.VendorID);
						}
					}
				}
			} catch (Exception ex) {
				Unhandled(ex, "GetVendorInClauseUploadPO");
			}

			return functionReturnValue;
		}


		#region VendorInfo

		/// <summary>
		/// Shared cache filled only by LoadVendorList and read by both In-clause builders.
		/// </summary>
		private List<VendorInfo> VendorList = new List<VendorInfo>();

		#endregion

	}


	#region VendorInfo

	/// <summary>
	/// Holds one Vendor row as loaded by LoadVendorList; a non-zero flag puts the vendor into the
	/// matching In-clause list.
	/// </summary>
	public class VendorInfo
	{
		public string VendorID = "";
		public byte UploadPO = 0;
		public byte UploadReceipt = 0;
	}

	#endregion


}
