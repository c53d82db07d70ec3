/*
 * Exports a fixed list of tables from a Jet database file into one XML-like text file named after
 * the shop id, optionally only rows changed since a date stored in an ini file. getTables opens
 * the output and error log, then calls getTable1 once per table with the same writers; getTable1
 * streams each row as one element and returns "OK" or an error message. The three public fields
 * must be set before getTables runs, because they form the connection string and every file path.
 * The ini date is rewritten only when every table exported without error.
 */
using System;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Data.OleDb;

namespace galsadex.localdb
{
    public class querytables : IDisposable
    {
        public string m_shopid = "";
        public string m_exepath = "";
        public string m_mdbname = "";

        /// <summary>
        /// When checklastdate is false, lastdate stays empty and every table is exported in full;
        /// the ini file is neither read nor written.
        /// </summary>
        public void getTables(bool checklastdate)
        {            
            string[] tables = new string[] { "UP18POHeader", "UP18PODetail", "UP18ROHeader", "UP18RODetail", "UP18Product" ,"Up18Technician"}; 
            string constr = "Provider = Microsoft.Jet.OLEDB.4.0;Data Source =" + this.m_exepath + this.m_mdbname;
                        
            string lastdate = "";
            string inifile = System.IO.Path.Combine(m_exepath, "clsmonitor.ini");
            if (checklastdate)
            {
                // The first line of the ini file is expected to look like "lastdate:" followed by
                // a yyyy-MM-dd date; a missing file, empty line or line without a colon leaves
                // lastdate empty, so the export is a full one.
                if (System.IO.File.Exists(inifile))
                {
                    using (System.IO.StreamReader sr = new System.IO.StreamReader(inifile))
                    {
                        string line = sr.ReadLine();
                        if (!string.IsNullOrEmpty(line))
                        {
                            string[] dts = line.Split(':');
                            if (dts.Length > 1)
                                lastdate = dts[1];
                        }
                    }
                }
            }

            string sStatus = "";
            int iNotOk = 0;
            // m_exepath is joined to these file names by plain concatenation, so it needs a
            // trailing separator here, unlike the ini path built with Path.Combine. Both files are
            // overwritten on each run.
            using (System.IO.StreamWriter errorlog = new System.IO.StreamWriter(this.m_exepath + "errorlog.txt"))
            {
                using (System.IO.StreamWriter sw = new System.IO.StreamWriter(this.m_exepath + this.m_shopid + ".xmldb"))
                {
                    sw.WriteLine("<data>");
                    for (int i = 0; i < tables.Count(); i++)
                    {
                        Console.WriteLine("table: " + tables[i]);
                        sStatus = getTable1(constr, tables[i], lastdate, sw, errorlog);
                        // A failed table still leaves whatever rows were written before the
                        // failure, followed by an error element naming the table.
                        if (!sStatus.Equals("OK"))
                        {
                            sw.WriteLine("<error dataset=\"" + tables[i] + "\">" + sStatus + "</error>");
                            iNotOk++;
                        }
                        else
                        {
                            Console.WriteLine("...result: " + sStatus);
                        }
                    }
                    sw.WriteLine("</data>");
                }
            }

            // The stored date advances only when all tables succeeded, so a failed run repeats the
            // same incremental window next time.
            if (iNotOk == 0)
            {
                if (checklastdate)
                {
                    using (System.IO.StreamWriter sw = new System.IO.StreamWriter(inifile))
                    {
                        sw.WriteLine(string.Format("lastdate:{0}", DateTime.Today.ToString("yyyy-MM-dd")));
                        sw.Flush();
                        sw.Close();
                    }
                }
            }

            
        }
        /// <summary>
        /// Executes select stmt and writes the data as xml to the writer
        /// </summary>
        public string getTable1(string connstr, string tablename, string lastdate, System.IO.StreamWriter sw, System.IO.StreamWriter errorlog)
        {
            // With a date, the query keeps rows whose dateupdated is on or after it; the ?
            // placeholder is positional under OleDb, so the parameter name added below does not
            // matter.
            string sqltext = "select * from " + tablename;
            if (lastdate.Length > 0)
            {
                sqltext = "select * from " + tablename + " where dateupdated>=?";
            }
            
            string status = "OK";
            string src_fldname = "";
            string src_fldvalue = "";
            string src_origval = "";
            try
            {
                using (OleDbConnection my_con = new OleDbConnection(connstr))
                {
                    my_con.Open();
                    OleDbCommand my_cmd = new OleDbCommand(sqltext, my_con);
                    if (lastdate.Length > 0)
                    {
                        DateTime dtLast;
                        // A parseable date is bound as a Date; otherwise the raw text is passed
                        // and the database decides how to compare it.
                        if (DateTime.TryParse(lastdate, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out dtLast))
                            my_cmd.Parameters.Add("@lastdate", OleDbType.Date).Value = dtLast;
                        else
                            my_cmd.Parameters.AddWithValue("@lastdate", lastdate);
                    }
                    OleDbDataReader dr = my_cmd.ExecuteReader();
                    DataTable schemaTable = dr.GetSchemaTable();
                    string[] colnames = new string[dr.FieldCount];
                    int colcnt = 0;
                    // Only the first schema column is read for each row, which in a reader schema
                    // table is the column name; names are lower-cased and used as XML attribute
                    // names in field order.
                    foreach (DataRow row in schemaTable.Rows)
                    {
                        int colcnt1 = 0;
                        foreach (DataColumn column in schemaTable.Columns)
                        {
                            if (colcnt1 == 0)
                            {
                                colnames[colcnt] = row[column].ToString().ToLower();
                            }
                            colcnt1++;
                        }
                        colcnt++;
                    }  
                              
                    // cnt starts at 1 and rises only after a row is written, so a row that fails
                    // is logged and the next row reuses its number.
                    int iRowCnt = 1;
                    while (dr.Read())
                    {
                        StringBuilder sb_row = new StringBuilder("<r fn=\"" + tablename + "\" cnt=\"" + iRowCnt + "\" ");
                        
                        try
                        {
                            
                            for (int ifld = 0; ifld < dr.FieldCount; ifld++)
                            {
                                src_fldname = colnames[ifld];
                                src_fldvalue = "";
                                if (dr.GetValue(ifld) != null)
                                {
                                    src_origval = dr.GetValue(ifld).ToString();
                                    // The ASCII round trip turns every non-ASCII character into a
                                    // question mark.
                                    src_origval = System.Text.Encoding.ASCII.GetString(System.Text.Encoding.ASCII.GetBytes(src_origval));
                                    if (src_origval != null)
                                    {
                                        src_fldvalue = src_origval;
                                        // DBNull values give an empty string, so null and empty
                                        // fields are left out of the element rather than written
                                        // as empty attributes.
                                        if (src_fldvalue.Length > 0)
                                        {
                                            // Example: a value a&b"c is written as a&amp;bc.
                                            src_fldvalue = src_origval.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("'", "''").Replace("\"", "");
                                            sb_row.Append(colnames[ifld] + "=\"" + src_fldvalue + "\" ");
                                        }
                                    }
                                }
                            }
                                                                               

                            // A finished row reads like <r fn="UP18Product" cnt="1" name="x" />.
                            sb_row.Append("/>");
                            sw.WriteLine(sb_row.ToString());
                            iRowCnt++;
                        }
                        catch (Exception ex1)
                        {
                            errorlog.WriteLine(tablename + ": row=" + iRowCnt + ": " + ex1.Message);
                            errorlog.WriteLine(ex1.Message + "; fld=" + src_fldname + "; val=" + src_fldvalue + "; origval=" + src_origval);
                        }
                    }
                }
                    
            }
            catch(Exception ex)
            {
                // The failure is written into the output as an XML comment with the last field
                // touched, and the message is returned to getTables as the status.
                sw.WriteLine("<!--<error>" + ex.Message + "; fld=" + src_fldname + "; val=" + src_fldvalue + "; origval=" + src_origval + "</error>-->");
                status = ex.Message;
            }
            return status;
        }

        private void runQuery()
        {

        }


        #region IDisposable Support
        private bool disposedValue = false; // To detect redundant calls

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }
        #endregion
    }
}
