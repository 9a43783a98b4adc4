/*
 * Exercises the two SqlServerDAL classes against a live SQL Server: the IxraVik one opened by
 * hand, and the AlbeVio one reached through the static VelmevikApplication.objSqlServerDAL after
 * logging in. The tests pin down return conventions: writes give rows affected or -1, failed reads
 * give null, GetDataTable_ gives error text, and only stored procedure calls throw. They also
 * cover transactions passed explicitly to each call, document number generation and stored
 * procedures driven by a Hashtable of parameters.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using AlbeVio;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Tests in one xUnit collection share a single StandIn fixture and do not run in parallel,
    /// which matters because they write to the same tables.
    /// </summary>
    [Collection("stand-in")]
    public class DataAccessTests
    {
        private readonly StandIn standIn;

        public DataAccessTests(StandIn standIn)
        {
            this.standIn = standIn;
        }

        /// <summary>
        /// A new DAL reports no connection until Connection stores the login details and Open
        /// succeeds; the caller owns the returned object and must Dispose it.
        /// </summary>
        private IxraVik.SqlServerDAL OpenIxraVik()
        {
            IxraVik.SqlServerDAL dal = new IxraVik.SqlServerDAL(string.Empty);
            Assert.False(dal.isConnection());
            dal.Connection("sa", "stand-in", "VELMEVIK", standIn.Server);
            Assert.True(dal.Open());
            Assert.True(dal.isConnection());
            return dal;
        }

        [Fact]
        public void IxraVikDal_WritesAndReadsRowsWithTheirColumnTypes_ThenDisposes()
        {
            IxraVik.SqlServerDAL dal = OpenIxraVik();
            Assert.Equal(1, dal.PutDataTable("CREATE TABLE TypedRow (ID int IDENTITY(1,1), SMALL smallint, NAME nvarchar(20), AMOUNT float, WHEN_ datetime, DATA varbinary(16))"));
            // 250 milliseconds is a whole number of the datetime type's 1/300-second steps, so the
            // value survives the trip exactly and Equal can compare it.
            DateTime when = new DateTime(2026, 12, 13, 9, 30, 15, 250);
            Assert.Equal(1, dal.PutDataTable("INSERT INTO TypedRow (SMALL, NAME, AMOUNT, WHEN_, DATA) VALUES (@SMALL, @NAME, @AMOUNT, @WHEN, @DATA)",
                new SqlParameter("@SMALL", (short)7), new SqlParameter("@NAME", "first"), new SqlParameter("@AMOUNT", 12.5),
                new SqlParameter("@WHEN", when), new SqlParameter("@DATA", new byte[] { 1, 2, 255 })));
            Assert.Equal(1, dal.PutDataTable("INSERT INTO TypedRow (SMALL, NAME) VALUES (8, 'second')"));

            DataRow row = dal.GetDataTable("SELECT * FROM TypedRow").Rows[0];
            // Each column comes back as its .NET counterpart: int as int, smallint as short, float
            // as double, varbinary as byte[]; the identity column starts at 1.
            Assert.Equal(1, row["ID"]);
            Assert.Equal((short)7, row["SMALL"]);
            Assert.Equal("first", row["NAME"]);
            Assert.Equal(12.5, row["AMOUNT"]);
            Assert.Equal(when, row["WHEN_"]);
            Assert.Equal(new byte[] { 1, 2, 255 }, row["DATA"]);

            DataTable byParameter = dal.GetDataTable("SELECT NAME FROM TypedRow WHERE SMALL = @SMALL", new SqlParameter("@SMALL", 8));
            Assert.Equal("second", Assert.Single(byParameter.Rows.Cast<DataRow>())["NAME"]);
            // With a ready SqlCommand the first argument is null and the result is the rows
            // affected, here both inserted rows.
            Assert.Equal(2, dal.PutDataTable(null, new SqlCommand("UPDATE TypedRow SET NAME = 'renamed'", dal.GetConnection())));

            // Dispose drops the connection, after which isConnection is false and GetConnection
            // returns null.
            dal.Dispose();
            Assert.False(dal.isConnection());
            Assert.Null(dal.GetConnection());
        }

        [Fact]
        public void IxraVikDal_AnswersBadStatementsWithItsErrorValues()
        {
            IxraVik.SqlServerDAL dal = OpenIxraVik();
            // GetDataTable_ returns error text rather than a table: empty on success, the server
            // message naming the table on failure. The same failure makes GetDataTable return null
            // and PutDataTable return -1, with or without parameters.
            Assert.Equal("", dal.GetDataTable_("SELECT 1"));
            Assert.Contains("NoSuchTable", dal.GetDataTable_("SELECT * FROM NoSuchTable"));
            Assert.Null(dal.GetDataTable("SELECT * FROM NoSuchTable"));
            Assert.Equal(-1, dal.PutDataTable("INSERT INTO NoSuchTable VALUES (1)"));
            Assert.Equal(-1, dal.PutDataTable("INSERT INTO NoSuchTable VALUES (@x)", new SqlParameter("@x", 1)));
            dal.Dispose();
        }

        [Fact]
        public void PutData_StoresARow_AndAnswersMinusOneOnABadStatement()
        {
            // putData writes through the static objSqlServerDAL, and reading back through that
            // same DAL shows the row is stored.
            VelmevikApplication app = standIn.LogIn();
            Assert.Equal(1, app.putData("INSERT INTO L_NUMBERING (NUMBER, DOCIDEN, APPMODULE, FIRMNR, LASTFICHENO) VALUES (90, 9, 9, 1, 'PUT')"));
            Assert.Equal("PUT", VelmevikApplication.objSqlServerDAL.SQLSingleReturnStr("SELECT LASTFICHENO FROM L_NUMBERING WHERE NUMBER = 90"));
            Assert.Equal(-1, app.putData("INSERT INTO NoSuchTable VALUES (1)"));
        }

        [Fact]
        public void BeginTransaction_HandsBackTheTransaction_WhoseWorkRollsBack()
        {
            standIn.LogIn();
            SqlServerDAL dal = VelmevikApplication.objSqlServerDAL;
            SqlTransaction albeVio = dal.BeginTransaction();
            // Work joins the transaction only when both the connection and the transaction are
            // passed to the call; after Rollback the row is gone.
            Assert.Equal(1, dal.PutDataTable("INSERT INTO L_NUMBERING (NUMBER, LASTFICHENO) VALUES (91, 'ROLLED')", dal.GetConnection(), albeVio));
            albeVio.Rollback();
            Assert.Equal(0, dal.SQLSingleReturnInt("SELECT COUNT(*) FROM L_NUMBERING WHERE NUMBER = 91"));

            IxraVik.SqlServerDAL ixraVik = OpenIxraVik();
            SqlTransaction transaction = ixraVik.BeginTransaction();
            Assert.Equal(1, ixraVik.PutDataTable("INSERT INTO L_NUMBERING (NUMBER, LASTFICHENO) VALUES (92, 'ROLLED')", ixraVik.GetConnection(), transaction));
            // While a local transaction is open, ADO.NET refuses a command on that connection that
            // does not carry it, so this read passes the transaction; after Rollback a plain read
            // works again and finds nothing.
            Assert.Single(ixraVik.GetDataTable("SELECT * FROM L_NUMBERING WHERE NUMBER = 92", ixraVik.GetConnection(), transaction).Rows);
            transaction.Rollback();
            Assert.Empty(ixraVik.GetDataTable("SELECT * FROM L_NUMBERING WHERE NUMBER = 92").Rows);
            ixraVik.Dispose();
        }

        [Fact]
        public void DocumentNumbers_DrawnInARow_FollowEachOther()
        {
            standIn.LogIn();
            SqlServerDAL dal = VelmevikApplication.objSqlServerDAL;
            // Numarator increments the trailing characters with carry: A0009 becomes A0010, and in
            // FA9Z the Z wraps to A, the 9 wraps to 0 and the A before them becomes B, giving
            // FB0A.
            Assert.Equal("A0010", dal.Numarator("A0009"));
            Assert.Equal("FB0A", dal.Numarator("FA9Z"));

            dal.PutDataTable("INSERT INTO L_NUMBERING (NUMBER, DOCIDEN, APPMODULE, FIRMNR, LASTFICHENO) VALUES (1, 1, 35, 1, 'SF00000041')");
            Hashtable current = dal.Get_MaxFicheNum(35, 1, 0);
            Assert.Equal(1, current["ficheno"]);
            Assert.Equal("SF00000041", current["lastficheno"]);
            // Set_MaxFicheNum stores the number it returns, so the second call goes on from 42 to
            // 43; when no numbering row matches, Get_MaxFicheNum gives null.
            Assert.Equal("SF00000042", dal.Set_MaxFicheNum(35, 1, 0, dal.GetConnection(), null));
            Assert.Equal("SF00000043", dal.Set_MaxFicheNum(35, 1, 0, dal.GetConnection(), null));
            Assert.Null(dal.Get_MaxFicheNum(35, 99, 0));
        }

        [Fact]
        public void StoredProcedures_RunWithTheirInputParameters()
        {
            standIn.LogIn();
            SqlServerDAL dal = VelmevikApplication.objSqlServerDAL;
            dal.PutDataTable("INSERT INTO L_NUMBERING (NUMBER, DOCIDEN, APPMODULE, FIRMNR, LASTFICHENO) VALUES (2, 4, 44, 1, 'IR00000007')");
            // Keys are the procedure's parameter names including the @ sign; the same procedure
            // reads with these four keys and writes LASTFICHENO for a NUMBER when given only
            // three.
            Hashtable read = new Hashtable { { "@DBNAME", "VELMEVIK" }, { "@DOCIDEN_OR_LASTFICHENO", "4" }, { "@APPMODULE_OR_NUMBER", "44" }, { "@FIRMNR", "001" } };
            DataSet result = dal.ExecuteProcedureReader("NEW_NUMBERING", read);
            Assert.Equal("IR00000007", Assert.Single(result.Tables[0].Rows.Cast<DataRow>())["LASTFICHENO"]);

            Hashtable write = new Hashtable { { "@DBNAME", "VELMEVIK" }, { "@DOCIDEN_OR_LASTFICHENO", "IR00000008" }, { "@APPMODULE_OR_NUMBER", "2" } };
            Assert.Equal(1, dal.ExecuteNonQueryProcedure("NEW_NUMBERING", write));
            Assert.Equal("IR00000008", dal.SQLSingleReturnStr("SELECT LASTFICHENO FROM L_NUMBERING WHERE NUMBER = 2"));
            // Unlike PutDataTable, a failing procedure call is not turned into -1: the
            // SqlException reaches the caller.
            Assert.Throws<SqlException>(() => dal.ExecuteNonQueryProcedure("NEW_NUMBERING", new Hashtable { { "@DBNAME", "VELMEVIK" } }));
        }
    }
}
