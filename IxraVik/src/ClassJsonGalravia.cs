/*
 * Exports database rows as JSON and stores the result once per device of a firm and period.
 * ReadRowsAsDictionaries turns each row of a query into a dictionary keyed by trimmed column name,
 * with byte arrays replaced through a supplied delegate and DateTime values written as text. The
 * save methods serialize such a list to UTF-8 JSON and insert the same bytes once per row that a
 * firm and period query returns, counting any insert that yields -1 as a failure. FirmExporter and
 * MachineLogWriter both depend on an owner ClassJson whose sqlserverdal does the database work.
 * DataRowFormatter holds small helpers for text, SQL strings, images and event logging.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;

namespace IxraVik
{
    public partial class ClassJson
    {
        private sealed partial class DataRowFormatter
        {
            /// <summary>
            /// Reinterprets the bytes as UTF-16 code units by raw memory copy, two bytes per char;
            /// for example {0x41,0x00,0x42,0x00} on a little-endian machine gives "AB". The char
            /// array holds bytes.Length / 2 entries, so an even length is expected.
            /// </summary>
            internal string ConvertBytesToText(byte[] bytes)
            {
                char[] chars = new char[bytes.Length / 2];
                Buffer.BlockCopy(bytes, 0, chars, 0, bytes.Length);
                return new string(chars);
            }

            /// <summary>
            /// Joins fixed fragments with the table name and where text exactly as passed, so both
            /// must already be valid SQL text.
            /// </summary>
            internal string BuildSelectWhere(string fulltablename, string where)
            {
                return string.Concat(a.StringTable.ZZjUuhaX4(91576), fulltablename, a.StringTable.ZZjUuhaX4(91608), where);
            }

            /// <summary>
            /// Works like BuildSelectWhere, but the field list comes first, ahead of the table name
            /// and the where text.
            /// </summary>
            internal string BuildSelectFields(string fulltablename, string fields, string where)
            {
                return string.Concat(new string[] { a.StringTable.ZZjUuhaX4(91654), fields, a.StringTable.ZZjUuhaX4(91672), fulltablename, a.StringTable.ZZjUuhaX4(91688), where });
            }

            /// <summary>
            /// The unchecked cast throws when IMAGECARD is DBNull or not a byte array; otherwise
            /// the stored bytes are returned as base64 once the check below passes.
            /// </summary>
            internal string LoadImageFromRow(DataRow dr)
            {
                byte[] bytes = new byte[0];

                bytes = (Byte[])(dr["IMAGECARD"]);

                // Decoding the image only checks that the bytes form a valid image and throws
                // otherwise; the decoded image is disposed at once.
                Image.FromStream(new MemoryStream(bytes)).Dispose();

                return Convert.ToBase64String(bytes);
            }

            /// <summary>
            /// Passes the message and entry type to Err.WriteEventLogEntry unchanged.
            /// </summary>
            internal void LogEvent(string message, EventLogEntryType etype)
            {
                Err.WriteEventLogEntry(message, etype);
            }
        }

        /// <summary>
        /// The owner and byteToBase64String fields must be assigned before any method runs, since
        /// they are used without null checks.
        /// </summary>
        private sealed class FirmExporter
        {
            public ClassJson owner;
            public Func<DataRow, string> byteToBase64String;

            /// <summary>
            /// Returns an empty string when the lookup gives no table or no rows, otherwise the
            /// NAME of the first matching row.
            /// </summary>
            internal string GetFirmName(short firmnr)
            {
                DataTable dt = null;
                dt = owner.sqlserverdal.GetDataTable("SELECT * FROM GALRAVIA_T_FIRM WHERE FIRMNR = @FIRMNR",
                                           new SqlParameter("FIRMNR", firmnr));

                if (dt == null)
                    return "";

                if (dt.Rows.Count != 0)
                    return (string)dt.Rows[0]["NAME"];

                return "";
            }

            internal List<Dictionary<string, object>> ReadRowsAsDictionaries(string sqlQuery)
            {
                List<Dictionary<string, object>> loTable = new List<Dictionary<string, object>>();
                Dictionary<string, object> loRow = null;

                DataTable iResultData = owner.sqlserverdal.GetDataTable(sqlQuery);

                // Each row becomes one dictionary, so the result keeps the row order and has one
                // entry per row; an empty result gives an empty list.
                foreach (DataRow dr in iResultData.Rows)
                {
                    loRow = new Dictionary<string, object>();
                    foreach (DataColumn col in iResultData.Columns)
                    {
                        // A byte array value is replaced by what the delegate returns for the
                        // whole row, and a DateTime becomes text with milliseconds and no offset,
                        // so a time of 09:05:03.12 ends in "T09:05:03.120". Other values, DBNull
                        // included, are kept as they are. Two column names equal after trimming
                        // would make Add throw.
                        loRow.Add(col.ColumnName.Trim(), (dr[col].GetType() == typeof(byte[])) ? byteToBase64String(dr) :
                                                             (dr[col].GetType() == typeof(DateTime)) ? ((DateTime)dr[col]).ToString("yyyy-MM-ddTHH:mm:ss.fff").Replace(".007+", "+").Replace(".007Z", "Z") :
                            dr[col]);
                    }
                    loTable.Add(loRow);
                }
                return loTable;
            }

            internal bool SaveRowsToDatabase(short firmnr, short Donemnr, List<Dictionary<string, object>> irows, string tableName)
            {
                byte[] bytes = null;

                try
                {
                    // Any serialization error is swallowed and leaves bytes null, so nothing is
                    // written and the method still returns true.
                    bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(irows));

                }
                catch (Exception) { }

                bool saved = true;
                if (!(bytes == null))
                {
                    // One insert runs for each row the firm and period query returns, each
                    // carrying the same JSON bytes and the table name.
                    foreach (DataRow dr in owner.sqlserverdal.GetDataTable(a.StringTable.ZZjUuhaX4(92016),
                                                                                new SqlParameter("@FIRMNR", firmnr),
                                                                                new SqlParameter("@DOMNR", Donemnr)).Rows)
                    {
                        // A result of -1 marks that insert as failed, but the loop goes on with
                        // the remaining rows.
                        if (owner.sqlserverdal.PutDataTable(a.StringTable.ZZjUuhaX4(92298),
                        new SqlParameter(a.StringTable.ZZjUuhaX4(92584), dr[a.StringTable.ZZjUuhaX4(92604)]),
                        new SqlParameter(a.StringTable.ZZjUuhaX4(92624), bytes),
                        new SqlParameter(a.StringTable.ZZjUuhaX4(92638), false),
                        new SqlParameter(a.StringTable.ZZjUuhaX4(92654), DateTime.Now),
                        new SqlParameter(a.StringTable.ZZjUuhaX4(92668), tableName)
                        ) == -1)
                            saved = false;
                    }

                    bytes = null;
                }
                // Returns false when an insert failed, else true, whether or not anything was
                // written.
                return saved;
            }
        }

        private sealed class MachineLogWriter
        {
            public ClassJson owner;
            /// <summary>
            /// It is called with "TABLE_JSON_LOG" and the exception message when serialization
            /// fails, so it must be set before SaveRowsWithLog runs.
            /// </summary>
            public Action<string, string> insertLog;

            /// <summary>
            /// Updates rather than inserts: WHENMOD is set to the local time and ACTION to msg on
            /// rows with this MACHINEID; an unknown id changes zero rows without error.
            /// </summary>
            internal void InsertMachineLog(string machineId, string msg)
            {
                SqlCommand cmd = new SqlCommand("UPDATE GALRAVIA_DEVICESTATU SET WHENMOD = @WHENMOD, ACTION = @ACTION WHERE MACHINEID = @MACHINEID", owner.sqlserverdal.GetConnection());
                try
                {
                    cmd.Parameters.AddWithValue("@MACHINEID", machineId);

                    cmd.Parameters.AddWithValue("@WHENMOD", DateTime.Now);

                    cmd.Parameters.AddWithValue("@ACTION", msg);

                    // ExecuteNonQuery needs the connection from GetConnection to be open already,
                    // since it is not opened here.
                    cmd.ExecuteNonQuery();
                }
                finally
                {
                    if (cmd != null)
                        cmd.Dispose();
                }
            }

            /// <summary>
            /// Unlike SaveRowsToDatabase, a serialization failure is reported through insertLog
            /// instead of being dropped without a trace.
            /// </summary>
            internal bool SaveRowsWithLog(short firmnr, short Donemnr, int nr, List<Dictionary<string, object>> irows)
            {
                byte[] bytes = null;

                try
                {
                    bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(irows));
                }
                catch (Exception ex)
                {
                    insertLog("TABLE_JSON_LOG", ex.Message);
                }

                bool saved = true;
                if (!(bytes == null))
                {
                    foreach (DataRow dr in owner.sqlserverdal.GetDataTable("SELECT * FROM GALRAVIA_DEVICESTATU WHERE FIRMNR = @FIRMNR AND DONEMNR = @DONEMNR",
                                                                                    new SqlParameter("@FIRMNR", firmnr),
                                                                                    new SqlParameter("@DONEMNR", Donemnr)).Rows)
                    {
                        // Each device in GALRAVIA_DEVICESTATU for this firm and period gets its own
                        // unprocessed row keyed by its MACHINEID, tagged with nr.
                        if (owner.sqlserverdal.PutDataTable("INSERT INTO TABLE_STREAM_JSON(ID,FIRMNR,DONEMNR,ISNUMBER,JSONSTREAM,PROCESSED,DATEINSERTED) VALUES(@ID,@FIRMNR,@DONEMNR,@ISNUMBER,@JSONSTREAM,@PROCESSED,@DATEINSERTED)",
                        new SqlParameter("@ID", dr["MACHINEID"]),
                        new SqlParameter("@FIRMNR", firmnr),
                        new SqlParameter("@DONEMNR", Donemnr),
                        new SqlParameter("@ISNUMBER", nr),
                        new SqlParameter("@JSONSTREAM", bytes),
                        new SqlParameter("@PROCESSED", false),
                        new SqlParameter("@DATEINSERTED", DateTime.Now)
                        ) == -1)
                            saved = false;
                    }
                    bytes = null;
                }
                // Returns false when an insert failed; true even when serialization failed or no
                // device matched.
                return saved;
            }
        }
    }
}
