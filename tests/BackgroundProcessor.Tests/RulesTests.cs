/*
 * Checks the two building blocks the sync code relies on. clsSQLStatement turns a table, fields,
 * conditions and an order into statement text, and how it writes literals depends on the database
 * kind. clsStringCode packs named fields into one message string and, when given a key, encrypts
 * it so that only the same key reads it back. Each test builds values, renders them and compares
 * the result with exact expected text.
 */
using System;
using BackgroundProcessor;
using Xunit;

namespace BackgroundProcessor.Tests
{
    // The statement text and message encoding that every sync job rests on.
    public class RulesTests
    {
        [Fact]
        public void SQLStatementWritesValuesForEachStatementAndDatabaseKind()
        {
            DateTime dt = new DateTime(2026, 3, 4, 5, 6, 7);

            clsSQLStatement s = new clsSQLStatement("Vendor", clsSQLStatement.eStatementType.SELECT, clsSQLStatement.eDBType.MS);
            s.AddField("VendorID");
            s.AddField("VendorName");
            s.AddWhere("VendorID", "O'Neil");
            s.AddWhere("UploadPO", 1L);
            s.AddOrder("VendorName");
            // The apostrophe in the string value is doubled, the long is written bare, and the two
            // conditions are joined with AND in the order they were added.
            Assert.Equal("SELECT VendorID, VendorName FROM Vendor WHERE VendorID = 'O''Neil' AND UploadPO = 1 ORDER BY VendorName", s.GenerateSQL());

            // an update switched to an insert keeps its fields and gains the key
            s = new clsSQLStatement("POHeader", clsSQLStatement.eStatementType.Update, clsSQLStatement.eDBType.JET);
            s.AddField("DateUploaded", dt);
            s.AddField("Qty", 1.5);
            s.AddField("Cost", 2.25m);
            s.AddWhere("POHeaderID", "P1");
            // For the JET kind a date is written between hash signs, and the double and decimal
            // come out as 1.5 and 2.25.
            Assert.Equal("UPDATE POHeader SET DateUploaded = #2026-03-04 05:06:07#, Qty = 1.5, Cost = 2.25 WHERE POHeaderID = 'P1'", s.GenerateSQL());
            // Changing SQLType after fields were added keeps them, so the insert lists the SET
            // fields first and the key added next comes last.
            s.SQLType = clsSQLStatement.eStatementType.Insert;
            s.AddField("POHeaderID", "P1");
            Assert.Equal("INSERT INTO POHeader (DateUploaded, Qty, Cost, POHeaderID) VALUES (#2026-03-04 05:06:07#, 1.5, 2.25, 'P1')", s.GenerateSQL());

            s = new clsSQLStatement("PODetail", clsSQLStatement.eStatementType.Update, clsSQLStatement.eDBType.SQL);
            s.AddField("DateUpdated", dt);
            // Assigning WhereClause directly replaces any built conditions, and its text is
            // written after WHERE as given.
            s.WhereClause = "ProductID <> 'A'";
            // For the SQL kind a date is written as a quoted string instead.
            Assert.Equal("UPDATE PODetail SET DateUpdated = '2026-03-04 05:06:07' WHERE ProductID <> 'A'", s.GenerateSQL());

            // with no database kind given the statement is SQLite, and dates are ticks
            s = new clsSQLStatement("zMeta", clsSQLStatement.eStatementType.Insert);
            s.AddField("ItemValue", dt);
            Assert.Equal("INSERT INTO zMeta (ItemValue) VALUES (" + dt.Ticks + ")", s.GenerateSQL());

            s = new clsSQLStatement("zMeta", clsSQLStatement.eStatementType.Delete);
            s.AddWhere("ItemName", "LastDownload");
            Assert.Equal("DELETE FROM zMeta WHERE ItemName = 'LastDownload'", s.GenerateSQL());

            s = new clsSQLStatement("zMeta", clsSQLStatement.eStatementType.Create);
            // The column type is upper-cased, so "text" becomes TEXT.
            s.AddColumn("TableName", "text");
            s.AddColumn("Encrypted", "NUMERIC");
            Assert.Equal("CREATE TABLE zMeta (TableName TEXT, Encrypted NUMERIC)", s.GenerateSQL());

            // SQLServer and SQL are the same enum value, as are JET and MDB, so either name
            // selects the same formatting.
            Assert.Equal(clsSQLStatement.eDBType.SQLServer, clsSQLStatement.eDBType.SQL);
            Assert.Equal(clsSQLStatement.eDBType.JET, clsSQLStatement.eDBType.MDB);
        }

        [Fact]
        public void StringCodeWithKeyIsReadByTheOtherSideOnlyWithTheSameKey()
        {
            clsStringCode request = new clsStringCode("", "KEY-1");
            request.AddField("Command", "GETNEXTACTION");
            request.AddField("Msg", "a=b@@c\r\nnext");
            request.AddField("NodeID", 1001L);
            string strSent = request.Encode();
            // With a key the encoded text is encrypted, so the command name does not show in it.
            Assert.DoesNotContain("GETNEXTACTION", strSent);

            clsStringCode received = new clsStringCode(strSent, "KEY-1");
            // Field names are matched without regard to case.
            Assert.Equal("GETNEXTACTION", received.GetString("command"));
            // Values holding an equals sign, a doubled at-sign and a line break come back
            // unchanged.
            Assert.Equal("a=b@@c\r\nnext", received.GetString("Msg"));
            Assert.Equal(1001L, received.GetInt64("NodeID"));

            // Decoding with a different key yields a code with no fields rather than an exception.
            Assert.True(new clsStringCode(strSent, "OTHER-KEY").IsEmpty());
            Assert.Equal("", new BlowfishSimple("KEY-1").Decrypt(""));

            // a value may end in an at-sign without eating the next field's delimiter
            clsStringCode action = new clsStringCode();
            action.AddField("Msg", "mail to shop@");
            action.AddField("Status", true);
            Assert.Equal("mail to shop@", action.GetString("Msg"));
            Assert.True(action.GetBoolean("Status"));
        }
    }
}
