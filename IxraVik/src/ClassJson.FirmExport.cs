/*
 * Copies each firm's pending rows from SQL Server through sqlserverdal to a FirmExporter, then
 * marks those rows once the exporter reports success. CommitChanges drives the flow: for every
 * firm row it builds a per-firm, per-kind table name, queries it, and turns each row into a
 * dictionary keyed by trimmed column names. One kind's records also get nested child lists read
 * through exporter.ReadRowsAsDictionaries and are saved in batches of 100. The other kind is saved
 * flat in a single call. checkVersion and deleteOperands are independent helpers that each run
 * fixed statements on the same connection.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using System.Data.SqlClient;
using System.Runtime.CompilerServices;

namespace IxraVik
{
    public partial class ClassJson
    {
        /// <summary>
        /// Returns true only when the first result row has its first and third checked columns
        /// equal to 2 and its second at least 27. For example, values 2, 30, 2 pass and 2, 26, 2
        /// fail. An empty result makes Rows[0] throw, and a column that does not hold an int makes
        /// the cast throw.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool checkVersion()
        {
            DataTable dt = (DataTable)GetDataTable(sqlserverdal, StringTable.GetString(3322));
            if ((int)dt.Rows[0][StringTable.GetString(3432)] != 2)
                return false;
            if ((int)dt.Rows[0][StringTable.GetString(3454)] < 27)
                return false;
            if ((int)dt.Rows[0][StringTable.GetString(3476)] != 2)
                return false;
            return true;
        }

        /// <summary>
        /// Runs two statements in order. Any exception is caught and dropped, so the caller sees no
        /// failure, and if the first statement throws the second is not run.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void deleteOperands()
        {
            try
            {                
                PutDataTable(sqlserverdal, StringTable.GetString(3498));
                PutDataTable(sqlserverdal, StringTable.GetString(3614));
            }
            catch (Exception ex)
            {

            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void CommitChanges()
        {
            FirmExporter exporter = new FirmExporter();
            exporter.owner = this;
            exporter.byteToBase64String = DataRowFormatter.Instance.LoadImageFromRow;
            // The exporter is given its owner and row formatter before its methods are captured,
            // so both delegates act on this configured instance.
            Func<string, List<Dictionary<string, object>>> readRows = exporter.ReadRowsAsDictionaries;
            Func<short, short, List<Dictionary<string, object>>, string, bool> saveRows = exporter.SaveRowsToDatabase;

            DataTable firms = (DataTable)GetDataTable(sqlserverdal, StringTable.GetString(3740));
            foreach (DataRow firmRow in firms.Rows)
            {
                // The codes are zero-padded, so firm 7 becomes "007" and branch 3 becomes "03".
                // Longer values are unchanged. The padded text is later turned back into a short
                // by Convert.ToInt16.
                string firmCode = firmRow[StringTable.GetString(4044)].ToString().PadLeft(3, '0');
                string branchCode = firmRow[StringTable.GetString(4060)].ToString().PadLeft(2, '0');
                // The firm id column must hold a short, or this cast throws.
                string firmName = (string)GetFirmById(exporter, (short)firmRow[StringTable.GetString(4082)]);

                // Each firm is processed for two kinds, and each kind has its own table, its own
                // sent flag and its own marking pass.
                foreach (string kind in new string[] { StringTable.GetString(4098), StringTable.GetString(4112) })
                {
                    // The firm name, padded code and kind are joined with fixed separators, so
                    // each firm and kind reads a separate table.
                    string tableName = string.Concat(new string[] { firmName, StringTable.GetString(4128), firmCode, StringTable.GetString(4148), kind });
                    string query = string.Concat(new string[] { StringTable.GetString(4154), tableName, StringTable.GetString(4186), firmCode, StringTable.GetString(4412), kind, StringTable.GetString(4448) });
                    DataTable table = (DataTable)GetDataTable(sqlserverdal, query);
                    // Because sent starts true, a table with no rows makes no save and still
                    // counts as sent; the marking loop then has nothing to mark.
                    bool sent = true;

                    if (kind == StringTable.GetString(4484))
                    {
                        List<Dictionary<string, object>> records = new List<Dictionary<string, object>>();
                        bool includeExtraDetails = true;
                        bool includeSubLines = true;
                        // Both flags are always true here, so every record gets sub-lines and
                        // extra details. Records are saved every 100 rows: 250 rows give saves of
                        // 100 and 100, then 50 after the loop.
                        short batchSize = 100;
                        short batchCount = 0;

                        foreach (DataRow dataRow in table.Rows)
                        {
                            Dictionary<string, object> record = new Dictionary<string, object>();
                            foreach (DataColumn column in dataRow.Table.Columns)
                                record.Add((string)TrimText(column.ColumnName), dataRow[column]);

                            List<Dictionary<string, object>> lines = new List<Dictionary<string, object>>();
                            // A null key value gives null from ?.ToString(), and string.Concat
                            // treats that as empty text.
                            foreach (Dictionary<string, object> line in readRows(string.Concat(new string[] { StringTable.GetString(4498), firmName, StringTable.GetString(4942), firmCode, StringTable.GetString(4962), dataRow[StringTable.GetString(5040)]?.ToString() })))
                            {
                                // Each line is copied into a new dictionary so that the sub-line
                                // list can be attached to the copy.
                                Dictionary<string, object> lineCopy = new Dictionary<string, object>();
                                foreach (KeyValuePair<string, object> pair in line)
                                    lineCopy.Add(pair.Key, pair.Value);

                                if (includeSubLines)
                                {
                                    List<Dictionary<string, object>> subLines = new List<Dictionary<string, object>>();
                                    foreach (Dictionary<string, object> subLine in readRows(string.Concat(new string[] { StringTable.GetString(5064), firmName, StringTable.GetString(5096), firmCode, StringTable.GetString(5116), line[StringTable.GetString(5248)]?.ToString() })))
                                        subLines.Add(subLine);
                                    lineCopy.Add(StringTable.GetString(5272), subLines);
                                }
                                lines.Add(lineCopy);
                            }

                            // The nested lists go under fixed keys. A column whose trimmed name
                            // matches one of these keys makes Add throw.
                            record.Add(StringTable.GetString(5294), lines);
                            record.Add(StringTable.GetString(5312), readRows(string.Concat(new string[] { StringTable.GetString(5338), firmName, StringTable.GetString(5516), firmCode, StringTable.GetString(5536), dataRow[StringTable.GetString(5622)]?.ToString() })));
                            record.Add(StringTable.GetString(5646), readRows(string.Concat(new string[] { StringTable.GetString(5666), firmName, StringTable.GetString(5820), firmCode, StringTable.GetString(5840), dataRow[StringTable.GetString(5920)]?.ToString() })));
                            record.Add(StringTable.GetString(5944), readRows(string.Concat(new string[] { StringTable.GetString(5960), firmName, StringTable.GetString(6074), firmCode, StringTable.GetString(6094), dataRow[StringTable.GetString(6170)]?.ToString() })));
                            if (includeExtraDetails)
                                record.Add(StringTable.GetString(6194), readRows(string.Concat(new string[] { StringTable.GetString(6212), firmName, StringTable.GetString(6364), firmCode, StringTable.GetString(6384), dataRow[StringTable.GetString(6462)]?.ToString() })));

                            records.Add(record);
                            batchCount++;
                            if (batchCount >= batchSize)
                            {
                                // Because the results are combined with &=, one failed batch keeps
                                // sent false even if later batches succeed. The list is cleared
                                // and reused for the next batch.
                                sent &= saveRows(Convert.ToInt16(firmCode), Convert.ToInt16(branchCode), records, kind);
                                batchCount = 0;
                                records.Clear();
                            }
                        }

                        // This sends the last partial batch, or every record when there are fewer
                        // than 100.
                        if (records.Count != 0)
                            sent &= saveRows(Convert.ToInt16(firmCode), Convert.ToInt16(branchCode), records, kind);
                        records = null;
                    }

                    if (kind == StringTable.GetString(6716))
                    {
                        List<Dictionary<string, object>> rows = new List<Dictionary<string, object>>();
                        foreach (DataRow dataRow in table.Rows)
                        {
                            Dictionary<string, object> row = new Dictionary<string, object>();
                            foreach (DataColumn column in dataRow.Table.Columns)
                                row.Add((string)TrimText(column.ColumnName), dataRow[column]);
                            rows.Add(row);
                        }

                        // All rows of this kind go in one save, and the save is skipped when the
                        // table is empty.
                        if (rows.Count != 0)
                            sent &= saveRows(Convert.ToInt16(firmCode), Convert.ToInt16(branchCode), rows, kind);
                        rows = null;
                    }

                    // Each row is marked as transferred only after all of this kind's rows have
                    // been sent. A failed save or an exception while sending leaves the whole
                    // table unmarked for the next run.
                    if (sent)
                        foreach (DataRow dataRow in table.Rows)
                        {
                            // Each row is marked with its own statement, using the padded firm
                            // code, the kind and the row's int id.
                            sqlserverdal.PutDataTable(StringTable.GetString(6732), new SqlParameter[]
                            {
                                new SqlParameter(StringTable.GetString(6986), firmCode),
                                new SqlParameter(StringTable.GetString(7002), kind),
                                new SqlParameter(StringTable.GetString(7024), (int)dataRow[StringTable.GetString(7050)])
                            });
                        }

                    table.Dispose();
                    table = null;
                }
            }
        }

    }
}
