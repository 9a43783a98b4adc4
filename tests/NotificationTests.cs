using System.Data;
using System.Linq;
using System.Text;
using IxraVik;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests
{
    [Collection("stand-in")]
    public class NotificationTests
    {
        private readonly StandIn standIn;

        public NotificationTests(StandIn standIn)
        {
            this.standIn = standIn;
        }

        [Fact]
        public void Notifitication_QueuesTheClosedQueue_AndSendsPrintLogsToEachDevice_OnlyWithAnActivePaperSetting()
        {
            SqlServerDAL dal = SqlServerDAL.GetInstance();
            dal.Connection("sa", "stand-in", "VELMEVIK", standIn.Server);
            Assert.True(dal.Open());
            foreach (string sql in new[]
            {
                "INSERT INTO mOutlet (OutletID, OutletCode) VALUES (1, 1)",
                "INSERT INTO mUnit (IDUnit, UnitName) VALUES (1, 'cm')",
                "INSERT INTO tPaperSetting (PaperSettingID, IDUnit, StatusActive) VALUES (1, 1, 0)",
                "INSERT INTO Print_Scheduler (TimePrint, StatusActive) VALUES ('2026-12-13 23:00:00', 1)",
                "INSERT INTO tCashierQueueEnd (KodeQueue, OutletID, ClosingDate, ClosingTime) VALUES ('Q-7', 1, '2026-12-13', '2026-12-13 21:00:00')",
                "INSERT INTO Log_Print (PrintType, StatusActive) VALUES (1, 1)",
                "INSERT INTO Print_Log (OutletID, PrintType, Username, StatusPrint) VALUES (1, 'Label', 'ana', 1)",
                "INSERT INTO Print_Log (OutletID, PrintType, Username, StatusPrint) VALUES (1, 'Label', 'bora', 1)",
                "INSERT INTO GALRAVIA_DEVICESTATU (MACHINEID, FIRMNR, DONEMNR) VALUES ('DEV-A', 1, 1)",
                "INSERT INTO GALRAVIA_DEVICESTATU (MACHINEID, FIRMNR, DONEMNR) VALUES ('DEV-B', 1, 1)",
                "INSERT INTO GALRAVIA_DEVICESTATU (MACHINEID, FIRMNR, DONEMNR) VALUES ('DEV-X', 2, 1)"
            })
            {
                Assert.Equal(1, dal.PutDataTable(sql));
            }

            ClassJson service = new ClassJson();
            service.Notifitication();
            Assert.Empty(dal.GetDataTable("SELECT * FROM TABLE_STREAM_JSON").Rows);
            Assert.Empty(dal.GetDataTable("SELECT * FROM tTransferCashierJSONMobile").Rows);

            dal.PutDataTable("UPDATE tPaperSetting SET StatusActive = 1");
            service.Notifitication();
            DataRow queued = Assert.Single(dal.GetDataTable("SELECT OutletID, KodeQueue FROM tTransferCashierJSONMobile").Rows.Cast<DataRow>());
            Assert.Equal("Q-7", queued["KodeQueue"]);
            DataRow[] streams = dal.GetDataTable("SELECT * FROM TABLE_STREAM_JSON ORDER BY ID").Rows.Cast<DataRow>().ToArray();
            Assert.Equal(new[] { "DEV-A", "DEV-B" }, streams.Select(r => (string)r["ID"]));
            foreach (DataRow stream in streams)
            {
                Assert.Equal((short)1, stream["FIRMNR"]);
                Assert.Equal((short)1, stream["DONEMNR"]);
                Assert.Equal(1, stream["ISNUMBER"]);
                JArray logs = JArray.Parse(Encoding.UTF8.GetString((byte[])stream["JSONSTREAM"]));
                Assert.Equal(new[] { "ana", "bora" }, logs.Select(l => (string)l["Username"]));
            }
            Assert.Empty(dal.GetDataTable("SELECT * FROM Print_Log WHERE StatusPrint <> 0").Rows);
            dal.Dispose();
        }
    }
}
