/*
 * Copies each outlet's closed cashier queues and pending data transfers into JSON transfer tables,
 * hands pending print logs to a saver, and restarts a Windows service within a single timeout.
 * Notifitication reads the active paper settings once per call. For every outlet it then reads the
 * scheduled print time and runs one or both branches: setting 1 syncs queues and print types 1 and
 * 2, and setting 2 syncs transfers and print types 3 and 4. All database access goes through
 * sqlserverdal, and print log flags are reset only after the saver delegate returns true.
 * RestartService stops and then starts the service, writing each step and any error to the Windows
 * event log.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Linq;
using System.ServiceProcess;

namespace IxraVik
{
    public partial class ClassJson
    {
        /// <summary>
        /// For each outlet this syncs closed cashier queues and pending transfers into the JSON
        /// transfer tables, then hands pending print logs to the saver and clears their flags once
        /// saved. Any exception goes to the caller and ends the outlet loop.
        /// </summary>
        public void Notifitication()
        {
            // The delegate receives the outlet ID and code as numbers, the numeric print type, and
            // the print log rows as column-name-to-value maps. Its bool result decides whether the
            // matching flags are cleared.
            Func<short, short, int, List<Dictionary<string, object>>, bool> transfersDataAndPrint = null;
            DataTable dtPaperSetting = null;

            // The writer gets this instance as owner and its own InsertMachineLog as log callback
            // before SaveRowsWithLog is bound to the delegate. One saver is therefore set up per
            // call and shared by all outlets.
            MachineLogWriter machineLogWriter = new MachineLogWriter();
            machineLogWriter.owner = this;
            machineLogWriter.insertLog = machineLogWriter.InsertMachineLog;
            transfersDataAndPrint = machineLogWriter.SaveRowsWithLog;

            // The table is always null at this point, so the settings query runs on every call.
            if (dtPaperSetting == null)
            {
                // Reads active paper settings joined to their unit. Only PaperSettingID values 1
                // and 2 are tested later, and each one switches on one branch per outlet.
                dtPaperSetting = sqlserverdal.GetDataTable(
                    "Select P.[PaperSettingID],P.[HeightPaperCm],P.[WidthPaperCm],U.[UnitName] From [tPaperSetting] P, [mUnit] U " +
                    "WHERE P.[IDUnit]=U.[IDUnit] AND P.[StatusActive]=@0",
                    new SqlParameter[] { new SqlParameter("0", 1) });
            }

            // With no active setting, nothing is done for any outlet.
            if (dtPaperSetting == null || dtPaperSetting.Rows.Count == 0)
                return;

            // Every row in mOutlet is processed in turn, with no filter on status.
            foreach (DataRow foSO in sqlserverdal.GetDataTable("SELECT [OutletID],[OutletCode],[OutletPrinterPath] " +
                      "FROM [mOutlet] ").Rows)
            {
                // Padding gives fixed-width text keys: OutletID 7 becomes "007" and OutletCode 5
                // becomes "05", while longer values are kept whole. These strings are the SQL
                // parameters, and Convert.ToInt16 later turns them back into numbers, e.g. "007"
                // becomes 7.
                string strOutletID = foSO["OutletID"].ToString().PadLeft(3, '0');
                string strOutletCode = foSO["OutletCode"].ToString().PadLeft(2, '0');

                // The scheduled print time bounds which queues, transfers and print logs are
                // picked up in both branches.
                DataTable dtPrint = sqlserverdal.GetDataTable("SELECT [TimePrint] FROM [Print_Scheduler] WHERE [StatusActive]='1' AND [OutletID]=@OutletID",
                    new SqlParameter[] { new SqlParameter("OutletID", strOutletID) });

                // Only the first active schedule row counts. With no schedule, the time is an
                // empty string, which is still sent as the bound to every later query. The direct
                // cast requires the column value to be a string.
                string strTimePrint = dtPrint != null && dtPrint.Rows.Count != 0 ?
                    (string)dtPrint.Rows[0]["TimePrint"] : "";

                // DataTable.Select filters the already loaded settings in memory, so this check
                // runs no query.
                if (dtPaperSetting.Select("[PaperSettingID]=1").Any())
                {
                    // Picks queues closed on the scheduled date at or before the scheduled time.
                    // Distinct collapses repeated queue and closing-time pairs.
                    string strQueryDT2 = "SELECT distinct [KodeQueue],[ClosingTime] FROM [tCashierQueueEnd] WHERE [OutletID]=@OutletID " +
                            "AND cast([ClosingDate] as date)=cast(@TimePrint as date) AND [ClosingTime]<=@TimePrint";

                    foreach (DataRow dr in sqlserverdal.GetDataTable(strQueryDT2, new SqlParameter[] {
                        new SqlParameter("@OutletID", strOutletID),
                        new SqlParameter("@TimePrint", strTimePrint),
                        new SqlParameter("@OutletCode", strOutletCode) }).Rows)
                    {
                        // Looks for an existing mobile JSON transfer for this queue; only its
                        // first row is compared below.
                        DataRowCollection dtQueue = sqlserverdal.GetDataTable(
                            "SELECT [IDTransferJSON],[ClosingTime] FROM [tTransferCashierJSONMobile] WHERE [OutletID]=@OutletID AND [KodeQueue]=@KodeQueue",
                            new SqlParameter[] {
                                new SqlParameter("@OutletID", strOutletID),
                                new SqlParameter("@KodeQueue", dr["KodeQueue"]) }).Rows;

                        // A queue with no transfer yet is added through the stored procedure with
                        // Flag 1, passing the queue's closing time.
                        if (dtQueue == null || dtQueue.Count == 0)
                        {
                            sqlserverdal.PutDataTable(@" 
                        --tambahkan transaksi cafe ke tTransferCashierJSONMobile
                       EXEC sptAddSalesTransferJSON @Flag=@Flag,@OutletID=@OutletID,@KodeQueue=@KodeQueue,@ClosingTime=@ClosingTime;
                        ", new SqlParameter[] {
                                new SqlParameter("@OutletID", strOutletID),
                                new SqlParameter("@KodeQueue", dr["KodeQueue"]),
                                new SqlParameter("@ClosingTime", dr["ClosingTime"]),
                                new SqlParameter("@Flag", 1) });
                        }
                        else if (dtQueue[0]["ClosingTime"].ToString() != dr["ClosingTime"].ToString())
                        {
                            // If the stored closing time differs from the queue's (compared as
                            // text), the queue is marked for a new JSON print by setting
                            // StatusPrintJson to 1. The update matches on KodeQueue alone, and the
                            // EXISTS check holds because the transfer ID was just read. Equal
                            // times leave both tables untouched.
                            sqlserverdal.PutDataTable(@" 
                         -- update status printjson
                        UPDATE C SET C.[StatusPrintJson]=@StatusPrintJson,C.[DateUpdate]=getdate() FROM [tCashierQueueEnd] C WHERE C.[KodeQueue]=@KodeQueue 
                        AND EXISTS (SELECT 1 FROM [tTransferCashierJSONMobile] M WHERE M.[IDTransferJSON]=@IDTransferJSON)
                        ", new SqlParameter[] {
                                new SqlParameter("@KodeQueue", dr["KodeQueue"]),
                                new SqlParameter("@StatusPrintJson", 1),
                                new SqlParameter("@IDTransferJSON", dtQueue[0]["IDTransferJSON"]) });
                        }
                    }

                    // Print types 1 and 2 belong to this paper setting. The number is checked in
                    // Log_Print, while Print_Log stores the type as a name.
                    for (int i = 1; i <= 2; i++)
                    {
                        // A print type with no active Log_Print row is skipped for this outlet.
                        DataRowCollection dtTPO = sqlserverdal.GetDataTable("SELECT [PrintType] FROM [Log_Print] WHERE [PrintType]=@PrintType " +
                            "AND [StatusActive]=@StatusActive",
                            new SqlParameter[] {
                                new SqlParameter("@PrintType", i),
                                new SqlParameter("@StatusActive", 1) }).Rows;

                        if (dtTPO != null && dtTPO.Count != 0)
                        {
                            string strPrintType = "";

                            // Maps the numeric type to the name stored in Print_Log: 1 is Label
                            // and 2 is ReceiptSales.
                            if (i == 1)
                            {
                                strPrintType = "Label";
                            }
                            else if (i == 2)
                            {
                                strPrintType = "ReceiptSales";
                            }

                            // Only logs still flagged with StatusPrint 1 are read, and this branch
                            // applies no time limit.
                            DataTable dtTrans = sqlserverdal.GetDataTable(
                                "SELECT PL.[PrintLogID],PL.[Username],PL.[PrinterName],PL.[FilePath],PL.[StatusPrint],PL.[TimePrinted] " +
                                "FROM [Print_Log] PL WHERE PL.[OutletID]=@OutletID AND PL.[PrintType]=@PrintType AND PL.[StatusPrint]=@StatusPrint",
                                new SqlParameter[] {
                                    new SqlParameter("@OutletID", strOutletID),
                                    new SqlParameter("@PrintType", strPrintType),
                                    new SqlParameter("@StatusPrint", 1) });
                            if (dtTrans != null && dtTrans.Rows.Count != 0)
                            {
                                // Each row becomes a dictionary keyed by column name, so the saver
                                // gets PrintLogID, Username, PrinterName, FilePath, StatusPrint
                                // and TimePrinted for each log.
                                List<Dictionary<string, object>> LogPrints = new List<Dictionary<string, object>>();

                                foreach (DataRow row in dtTrans.Rows)
                                {
                                    Dictionary<string, object> LogPrint = new Dictionary<string, object>();

                                    foreach (DataColumn col in dtTrans.Columns)
                                    {
                                        LogPrint.Add(col.ColumnName, row[col]);
                                    }
                                    LogPrints.Add(LogPrint);
                                }

                                // The flags below are cleared only when the saver reports the
                                // logs saved; a false result or an exception keeps them raised.
                                // The reset covers every row of this outlet and print type with a
                                // raised flag, not just the rows read above.
                                if (transfersDataAndPrint(Convert.ToInt16(strOutletID), Convert.ToInt16(strOutletCode), i, LogPrints))
                                    sqlserverdal.PutDataTable("UPDATE Print_Log SET StatusPrint=0 WHERE OutletID=@OutletID AND PrintType=@PrintType",
                                            new SqlParameter[] {
                                                new SqlParameter("@OutletID", strOutletID),
                                                new SqlParameter("@PrintType", strPrintType) });
                            }
                        }
                    }
                }

                // Runs independently of the branch above, so when settings 1 and 2 are both active
                // an outlet is handled by both, setting 1 first.
                if (dtPaperSetting.Select("[PaperSettingID]=2").Any())
                {
                    // Picks untransferred rows (IDStatus 0) created up to the scheduled time, in
                    // ID order so older transfers sync first.
                    string strQuery = "SELECT [IDTransfer],[CreatedTime] " +
                                       "FROM [tTransferData] T " +
                                       "WHERE [IDStatus]=0 AND [OutletID]=@OutletID AND " +
                                       "[DateCreated]<=@DateCreated " +
                                       "ORDER BY IDTransfer ASC,[CreatedTime] ASC";
                    foreach (DataRow row in sqlserverdal.GetDataTable(strQuery, new SqlParameter[] {
                        new SqlParameter("@OutletID", strOutletID),
                        new SqlParameter("@DateCreated", strTimePrint) }).Rows)
                    {
                        // Looks up the JSON copy of this transfer for the same outlet; only the
                        // first match is compared.
                        DataRowCollection dtGetLastTransfer = sqlserverdal.GetDataTable(
                            "SELECT [IDTransfer],[CreatedTime] FROM [tTransferCashierJSON] WHERE [OutletID]=@OutletID AND [IDTransfer]=@IDTransfer",
                            new SqlParameter[] {
                                new SqlParameter("@OutletID", strOutletID),
                                new SqlParameter("@IDTransfer", row["IDTransfer"]) }).Rows;

                        // A missing copy is created as a placeholder with empty Data and
                        // StatusActive false, carrying the source CreatedTime.
                        if (dtGetLastTransfer == null || dtGetLastTransfer.Count == 0)
                        {
                            sqlserverdal.PutDataTable("INSERT INTO [tTransferCashierJSON] ([IDTransfer],[OutletID],[CreatedTime],[Data],[StatusActive]) " +
                                "VALUES (@IDTransfer,@OutletID,@CreatedTime,@Data,@StatusActive)",
                                new SqlParameter[] {
                                    new SqlParameter("@IDTransfer", row["IDTransfer"]),
                                    new SqlParameter("@OutletID", strOutletID),
                                    new SqlParameter("@CreatedTime", row["CreatedTime"]),
                                    new SqlParameter("@Data", ""),
                                    new SqlParameter("@StatusActive", false) });
                        }
                        else if ((double)dtGetLastTransfer[0]["CreatedTime"] != (double)row["CreatedTime"])
                        {
                            // When the copy's CreatedTime differs, the source row takes the copy's
                            // time and is reactivated. IDStatus becomes 0 if the copy is newer
                            // (copy 5.0, source 3.0) and 1 otherwise (copy 2.0, source 3.0). Both
                            // values are cast to double, so the columns must hold that type. The
                            // update matches on IDTransfer alone.
                            sqlserverdal.PutDataTable(
                                "UPDATE tTransferData SET IDStatus=@IDStatus,StatusActive=@StatusActive,CreatedTime=@CreatedTime WHERE IDTransfer=@IDTransfer",
                                new SqlParameter[] {
                                    new SqlParameter("@IDTransfer", row["IDTransfer"]),
                                    new SqlParameter("@IDStatus", (double)dtGetLastTransfer[0]["CreatedTime"] > (double)row["CreatedTime"] ? "0" : "1"),
                                    new SqlParameter("@StatusActive", 1),
                                    new SqlParameter("@CreatedTime", dtGetLastTransfer[0]["CreatedTime"]) });
                        }
                    }

                    // Print types 3 and 4 follow the same steps as 1 and 2, but their logs are
                    // limited to those printed up to the scheduled time.
                    for (int i = 3; i <= 4; i++)
                    {
                        DataRowCollection dtTPO = sqlserverdal.GetDataTable("SELECT [PrintType] FROM [Log_Print] WHERE [PrintType]=@PrintType " +
                            "AND [StatusActive]=@StatusActive",
                            new SqlParameter[] {
                                new SqlParameter("@PrintType", i),
                                new SqlParameter("@StatusActive", 1) }).Rows;

                        if (dtTPO != null && dtTPO.Count != 0)
                        {
                            string strPrintType = "";

                            // Maps 3 to Sales and 4 to Closing, the names stored in Print_Log.
                            if (i == 3)
                            {
                                strPrintType = "Sales";
                            }
                            else if (i == 4)
                            {
                                strPrintType = "Closing";
                            }

                            DataTable dtTrans = sqlserverdal.GetDataTable(
                                "SELECT PL.[PrintLogID],PL.[Username],PL.[PrinterName],PL.[FilePath],PL.[StatusPrint],PL.[TimePrinted] " +
                                "FROM [Print_Log] PL WHERE PL.[OutletID]=@OutletID AND PL.[PrintType]=@PrintType AND PL.[StatusPrint]=@StatusPrint " +
                                "AND PL.[TimePrinted]<=@TimePrint",
                                new SqlParameter[] {
                                    new SqlParameter("@OutletID", strOutletID),
                                    new SqlParameter("@PrintType", strPrintType),
                                    new SqlParameter("@StatusPrint", 1),
                                    new SqlParameter("@TimePrint", strTimePrint) });
                            if (dtTrans != null && dtTrans.Rows.Count != 0)
                            {
                                List<Dictionary<string, object>> LogPrints = new List<Dictionary<string, object>>();

                                foreach (DataRow logRow in dtTrans.Rows)
                                {
                                    Dictionary<string, object> LogPrint = new Dictionary<string, object>();

                                    foreach (DataColumn col in dtTrans.Columns)
                                    {
                                        LogPrint.Add(col.ColumnName, logRow[col]);
                                    }
                                    LogPrints.Add(LogPrint);
                                }

                                // Like the read above, this reset covers only logs printed up to
                                // the scheduled time.
                                if (transfersDataAndPrint(Convert.ToInt16(strOutletID), Convert.ToInt16(strOutletCode), i, LogPrints))
                                    sqlserverdal.PutDataTable("UPDATE Print_Log SET StatusPrint=0 WHERE OutletID=@OutletID AND PrintType=@PrintType AND TimePrinted<=@TimePrint",
                                            new SqlParameter[] {
                                                new SqlParameter("@OutletID", strOutletID),
                                                new SqlParameter("@PrintType", strPrintType),
                                                new SqlParameter("@TimePrint", strTimePrint) });
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Stops and restarts the named service, with timeoutMilliseconds as the budget for both
        /// waits together. Any failure is written to the event log instead of being thrown.
        /// </summary>
        public void RestartService(string serviceName, int timeoutMilliseconds)
        {
            // Each call opens a new EventLog handle and registers the source under IxraVik Log if
            // it is missing. Creating a source normally needs administrator rights.
            Action<string, EventLogEntryType> insertLog = (string message, EventLogEntryType etype) =>
            {
                EventLog log = new EventLog();
                string event_source = "Bar-Pos Transfer Service";
                if (!EventLog.SourceExists(event_source))
                    EventLog.CreateEventSource(event_source, "IxraVik Log");
                log.Source = event_source;
                log.WriteEntry(message, etype);
            };

            ServiceController service = new ServiceController(serviceName);

            try
            {
                insertLog("Restart Service...", EventLogEntryType.Warning);
                // The tick count taken before stopping lets the start wait use only what is left
                // of the timeout.
                int millisec1 = Environment.TickCount;
                TimeSpan timeout = TimeSpan.FromMilliseconds(timeoutMilliseconds);

                // Stop throws if the service is not running or cannot be stopped, and
                // WaitForStatus throws a timeout exception if the status is not reached in time.
                // Either exception goes to the catch, so the start is skipped.
                service.Stop();
                service.WaitForStatus(ServiceControllerStatus.Stopped, timeout);
                insertLog("Stoping service...", EventLogEntryType.Warning);

                // count the rest of the timeout
                int millisec2 = Environment.TickCount;
                // Example: a 30000 ms budget with a 12000 ms stop leaves 18000 ms for the start.
                // Integer subtraction of tick counts keeps the correct difference across
                // wraparound in unchecked arithmetic.
                timeout = TimeSpan.FromMilliseconds(timeoutMilliseconds - (millisec2 - millisec1));

                service.Start();
                service.WaitForStatus(ServiceControllerStatus.Running, timeout);
                // Each log entry is written only after its wait succeeds.
                insertLog("Starting service...", EventLogEntryType.Warning);
            }
            catch (Exception ex)
            {
                // Only the message is logged, as an Error entry, and the exception does not reach
                // the caller.
                insertLog(ex.Message, EventLogEntryType.Error);
            }
            finally
            {
                // Disposing in finally releases the controller on both success and failure.
                service.Dispose();
            }
        }
    }
}
