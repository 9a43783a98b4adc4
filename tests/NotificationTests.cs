/*
 * Runs one end-to-end check of ClassJson.Notifitication against the SQL Server started by the
 * StandIn fixture. It seeds outlets, paper settings, print schedules, closed queues, print types,
 * print logs and device rows through SqlServerDAL. It then calls Notifitication twice: first with
 * every paper setting inactive, then after activating them. Finally it reads back the queue table,
 * the per-device JSON streams and the print flags left raised.
 */
using System.Data;
using System.Linq;
using System.Text;
using IxraVik;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Joining this named collection makes xUnit pass the one shared StandIn instance to the
    /// constructor instead of starting a new server for each test class.
    /// </summary>
    [Collection("stand-in")]
    public class NotificationTests
    {
        private readonly StandIn standIn;

        public NotificationTests(StandIn standIn)
        {
            this.standIn = standIn;
        }

        [Fact]
        public void Notifitication_QueuesEachOutletsClosedQueue_AndSendsPrintLogsToEachDevice_ClearingOnlySavedFlags()
        {
            SqlServerDAL dal = SqlServerDAL.GetInstance();
            dal.Connection("sa", "stand-in", "VELMEVIK", standIn.Server);
            Assert.True(dal.Open());
            foreach (string sql in new[]
            {
                "INSERT INTO mOutlet (OutletID, OutletCode) VALUES (1, 1)",
                "INSERT INTO mOutlet (OutletID, OutletCode) VALUES (2, 2)",
                "INSERT INTO mUnit (IDUnit, UnitName) VALUES (1, 'cm')",
                "INSERT INTO tPaperSetting (PaperSettingID, IDUnit, StatusActive) VALUES (1, 1, 0)",
                "INSERT INTO tPaperSetting (PaperSettingID, IDUnit, StatusActive) VALUES (2, 1, 0)",
                "INSERT INTO Print_Scheduler (OutletID, TimePrint, StatusActive) VALUES (1, '2026-12-13 23:00:00', 1)",
                "INSERT INTO Print_Scheduler (OutletID, TimePrint, StatusActive) VALUES (2, '2026-12-13 20:00:00', 1)",
                "INSERT INTO tCashierQueueEnd (KodeQueue, OutletID, ClosingDate, ClosingTime) VALUES ('Q-7', 1, '2026-12-13', '2026-12-13 21:00:00')",
                "INSERT INTO tCashierQueueEnd (KodeQueue, OutletID, ClosingDate, ClosingTime) VALUES ('Q-8', 2, '2026-12-13', '2026-12-13 21:00:00')",
                "INSERT INTO Log_Print (PrintType, StatusActive) VALUES (1, 1)",
                "INSERT INTO Log_Print (PrintType, StatusActive) VALUES (3, 1)",
                "INSERT INTO Print_Log (OutletID, PrintType, Username, StatusPrint) VALUES (1, 'Label', 'ana', 1)",
                "INSERT INTO Print_Log (OutletID, PrintType, Username, StatusPrint) VALUES (1, 'Label', 'bora', 1)",
                "INSERT INTO Print_Log (OutletID, PrintType, Username, StatusPrint, TimePrinted) VALUES (1, 'Sales', 'cem', 1, '2026-12-13 22:00:00')",
                "INSERT INTO Print_Log (OutletID, PrintType, Username, StatusPrint, TimePrinted) VALUES (1, 'Sales', 'late', 1, '2026-12-13 23:30:00')",
                "INSERT INTO Print_Log (OutletID, PrintType, Username, StatusPrint) VALUES (2, 'Label', 'unsaved', 1)",
                "INSERT INTO GALRAVIA_DEVICESTATU (MACHINEID, FIRMNR, DONEMNR) VALUES ('DEV-A', 1, 1)",
                "INSERT INTO GALRAVIA_DEVICESTATU (MACHINEID, FIRMNR, DONEMNR) VALUES ('DEV-B', 1, 1)",
                "INSERT INTO GALRAVIA_DEVICESTATU (MACHINEID, FIRMNR, DONEMNR) VALUES ('DEV-X', 2, 1)",
                "INSERT INTO GALRAVIA_DEVICESTATU (FIRMNR, DONEMNR) VALUES (2, 2)"
            })
            {
                // PutDataTable is expected to return the affected row count, so each seed
                // statement must add exactly one row before Notifitication runs.
                Assert.Equal(1, dal.PutDataTable(sql));
            }

            ClassJson service = new ClassJson();
            service.Notifitication();
            // With both paper settings inactive, the first run must write nothing to either output
            // table.
            Assert.Empty(dal.GetDataTable("SELECT * FROM TABLE_STREAM_JSON").Rows);
            Assert.Empty(dal.GetDataTable("SELECT * FROM tTransferCashierJSONMobile").Rows);

            dal.PutDataTable("UPDATE tPaperSetting SET StatusActive = 1");
            service.Notifitication();
            // Both outlets have a scheduler row and a closed queue, yet only outlet 1's Q-7 is
            // expected to be queued.
            DataRow queued = Assert.Single(dal.GetDataTable("SELECT OutletID, KodeQueue FROM tTransferCashierJSONMobile").Rows.Cast<DataRow>());
            Assert.Equal("Q-7", queued["KodeQueue"]);
            // Ordering by ISNUMBER then ID fixes the sequence the next assertion compares; DEV-X
            // on firm 2 and the device row with no MACHINEID are expected to get no stream.
            DataRow[] streams = dal.GetDataTable("SELECT * FROM TABLE_STREAM_JSON ORDER BY ISNUMBER, ID").Rows.Cast<DataRow>().ToArray();
            Assert.Equal(new[] { "DEV-A", "DEV-B", "DEV-A", "DEV-B" }, streams.Select(r => (string)r["ID"]));
            foreach (DataRow stream in streams)
            {
                // The short casts matter because Assert.Equal compares the boxed column values,
                // and a boxed int 1 would not equal a boxed short 1.
                Assert.Equal((short)1, stream["FIRMNR"]);
                Assert.Equal((short)1, stream["DONEMNR"]);
                // JSONSTREAM holds bytes that, decoded as UTF-8, form a JSON array with one object
                // per print log.
                JArray logs = JArray.Parse(Encoding.UTF8.GetString((byte[])stream["JSONSTREAM"]));
                // Streams with ISNUMBER 1 carry outlet 1's two label logs in insertion order; the
                // other stream for each device carries only cem's sales log.
                Assert.Equal((int)stream["ISNUMBER"] == 1 ? new[] { "ana", "bora" } : new[] { "cem" }, logs.Select(l => (string)l["Username"]));
            }
            // Kept raised: a sales log printed after the schedule, and the one whose device row refused it.
            Assert.Equal(new[] { "late", "unsaved" }, dal.GetDataTable("SELECT Username FROM Print_Log WHERE StatusPrint <> 0 ORDER BY Username").Rows.Cast<DataRow>().Select(r => (string)r["Username"]));
            dal.Dispose();
        }
    }
}
