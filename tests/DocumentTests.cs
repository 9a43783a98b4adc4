/*
 * Drives sales invoices through the AlbeVio data objects against the shared database: logging in,
 * creating an empty document, filling header fields and lines, and posting. NewDataObject gives an
 * IData whose New resets the header, whose DataFields reach values by name, and whose STLINE and
 * pos_transaction_line fields hold line collections. Post writes the header, its lines and a
 * history row together; on failure it leaves the header reference at 0 and puts the reason in
 * ErrorMessage.
 */
using System;
using System.Data;
using System.Linq;
using AlbeVio;
using Xunit;

namespace Tests
{
    [Collection("stand-in")]
    public class DocumentTests
    {
        private readonly StandIn standIn;

        public DocumentTests(StandIn standIn)
        {
            this.standIn = standIn;
        }

        /// <summary>
        /// Builds an unposted invoice with one STLINE line per amount; AppendLine adds at the end,
        /// so RecordCount - 1 addresses the line just added.
        /// </summary>
        private IData NewInvoice(string ficheNo, params double[] amounts)
        {
            IData invoice = standIn.LogIn().NewDataObject(DataObjectType.doSalesInvoice);
            invoice.New();
            invoice.DataFields.DBFieldByName("FICHENO").Value = ficheNo;
            invoice.DataFields.DBFieldByName("DATE_").Value = new DateTime(2026, 12, 13);
            IDataFields lines = invoice.DataFields.DBFieldByName("STLINE").Lines;
            foreach (double amount in amounts)
            {
                lines.AppendLine();
                lines[lines.RecordCount - 1].DBFieldByName("AMOUNT").Value = amount;
            }
            return invoice;
        }

        [Fact]
        public void LoginEx_AcceptsAKnownUser_AndRefusesAnUnknownOne()
        {
            VelmevikApplication app = standIn.LogIn();
            Assert.True(app.isConnection());
            // isLogin is static, so a failed LoginEx clears it for every user of the application;
            // the later successful call leaves it set for the tests that follow in the collection.
            Assert.False(app.LoginEx("NOBODY", "", 1, 1, 0));
            Assert.False(VelmevikApplication.isLogin);
            Assert.True(app.LoginEx("ADMIN", "", 1, 1, 0));
            Assert.True(VelmevikApplication.isLogin);
        }

        [Fact]
        public void New_GivesTheHeaderTablesColumnsAsFieldsHoldingDBNull()
        {
            IData invoice = standIn.LogIn().NewDataObject(DataObjectType.doSalesInvoice);
            invoice.New();
            invoice.DataFields.DBFieldByName("FICHENO").Value = "FIRST";
            // A second New discards the FICHENO just set; FList then holds only the three header
            // columns in that order, each DBNull, and DATE_ reports DateTime as its Type.
            invoice.New();
            Fields fields = (Fields)invoice.DataFields;
            Assert.Equal(new[] { "LOGICALREF", "FICHENO", "DATE_" }, fields.FList.Select(f => f.Name));
            Assert.All(fields.FList, f => Assert.Equal(DBNull.Value, f.Value));
            Assert.Equal(typeof(DateTime), fields.DBFieldByName("DATE_").Type);
        }

        [Fact]
        public void TransactionLines_AreNumbered_AndATypeTwoLineLinksToTheLastTypeZeroLine()
        {
            IData document = standIn.LogIn().NewDataObject(DataObjectType.doSalesInvoice);
            // No New is needed before reaching the line collection; setting logref, linetype and
            // lineno on each line fills the derived fields.
            IDataFields lines = document.DataFields.DBFieldByName("pos_transaction_line").Lines;
            lines.AppendLine();
            IFields sale = lines[0];
            sale.DBFieldByName("logref").Value = 501;
            sale.DBFieldByName("linetype").Value = 0;
            sale.DBFieldByName("lineno").Value = 1;
            lines.AppendLine();
            IFields discount = lines[1];
            discount.DBFieldByName("linetype").Value = 2;
            discount.DBFieldByName("lineno").Value = 0;

            // sequence numbers lines by position from 1; the linetype 2 line gets systemupdated 2
            // and takes rel_logref from the preceding linetype 0 line's logref, 501, while that
            // line's own rel_logref stays DBNull.
            Assert.Equal(new object[] { 1, 2 }, lines.GetFields().Select(l => l.DBFieldByName("sequence").Value));
            Assert.Equal(2, discount.DBFieldByName("systemupdated").Value);
            Assert.Equal(501, discount.DBFieldByName("rel_logref").Value);
            Assert.Equal(DBNull.Value, sale.DBFieldByName("rel_logref").Value);
        }

        [Fact]
        public void Post_StoresTheHeaderItsLinesAndTheHistoryRow()
        {
            IData invoice = NewInvoice("T-POST", 2, 3);
            invoice.Post();

            SqlServerDAL dal = VelmevikApplication.objSqlServerDAL;
            // After Post, LOGICALREF holds the new header key, each line's LOGICALREF matches its
            // stored row in insertion order, and exactly one history row with DOCIDEN 0 points at
            // the header.
            int header = invoice.DataFields.DBFieldByName("LOGICALREF").AsInteger;
            Assert.True(header > 0);
            Assert.Equal("T-POST", dal.SQLSingleReturnStr("SELECT FICHENO FROM LG_001_01_INVOICE WHERE LOGICALREF = " + header));
            IDataFields lines = invoice.DataFields.DBFieldByName("STLINE").Lines;
            DataTable stored = dal.GetDataTable("SELECT LOGICALREF, AMOUNT FROM LG_001_01_STLINE WHERE INVOICEREF = " + header + " ORDER BY LOGICALREF");
            Assert.Equal(lines.GetFields().Select(l => l.DBFieldByName("LOGICALREF").AsInteger), stored.Rows.Cast<DataRow>().Select(r => (int)r["LOGICALREF"]));
            Assert.Equal(new[] { 2.0, 3.0 }, stored.Rows.Cast<DataRow>().Select(r => (double)r["AMOUNT"]));
            Assert.Equal(1, dal.SQLSingleReturnInt("SELECT COUNT(*) FROM LV_001_LG_HISTORY WHERE DOCIDEN = 0 AND DATAREF = " + header));
        }

        [Fact]
        public void Post_ThatALineInsertRefuses_StoresNothing_AndFillsErrorMessage()
        {
            // The database refuses the insert of the second line, amount -1, so Post fails after
            // the header and the first line were written.
            IData invoice = NewInvoice("T-REFUSED", 2, -1);
            invoice.Post();

            // Nothing stays stored: no header with this FICHENO and no line with amount 2 lacking
            // its header, so the header and first line were undone with the failed line;
            // LOGICALREF reads 0 and ErrorMessage names the line table.
            Assert.Equal(0, invoice.DataFields.DBFieldByName("LOGICALREF").AsInteger);
            Assert.Contains("LG_001_01_STLINE", invoice.ErrorMessage);
            SqlServerDAL dal = VelmevikApplication.objSqlServerDAL;
            Assert.Equal(0, dal.SQLSingleReturnInt("SELECT COUNT(*) FROM LG_001_01_INVOICE WHERE FICHENO = 'T-REFUSED'"));
            Assert.Equal(0, dal.SQLSingleReturnInt("SELECT COUNT(*) FROM LG_001_01_STLINE WHERE AMOUNT = 2 AND INVOICEREF NOT IN (SELECT LOGICALREF FROM LG_001_01_INVOICE)"));
        }
    }
}
