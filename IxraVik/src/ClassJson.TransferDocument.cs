using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Runtime.CompilerServices;
using AlbeVio;
using Newtonsoft.Json.Linq;

namespace IxraVik
{
    public partial class ClassJson
    {
        private sealed partial class CallForwarders
        {
            /// <summary>
            /// Points DataRowFormatter's static delegates at the shared instance's methods.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static void RunStaticInit()
            {
                DataRowFormatter formatter = DataRowFormatter.Instance;
                DataRowFormatter.ToInt = formatter.ToIntIfTruthy;
                DataRowFormatter.ToDouble = formatter.ToDoubleIfTruthy;
                DataRowFormatter.ToText = formatter.ToStringSafe;
                DataRowFormatter.ToDate = formatter.ParseDateTimeSafe;
                DataRowFormatter.ToDateValue = formatter.ToDateOnly;
                DataRowFormatter.ToBytes = formatter.StringToBytes;
                DataRowFormatter.BytesToString = formatter.ConvertBytesToText;
                DataRowFormatter.RowToString = formatter.LoadImageFromRow;
                DataRowFormatter.WriteEventLog = formatter.LogEvent;
                DataRowFormatter.ConcatTwoStrings = string.Concat;
                DataRowFormatter.ConcatThreeStrings = string.Concat;
            }

            /// <summary>
            /// Builds the queued document through the library and saves it. The JSON uses the
            /// library's names: {"DataObjectType":"doSalesInvoice","DataFields":{column:value},
            /// "Lines":{line table:[{column:value}]}}. Returns the header's new LOGICALREF, or 0
            /// after logging ErrorMessage.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal int TransferDocument(object json)
            {
                JObject document = (JObject)json;
                object data = NewDocument(document);
                CreateNew(data);
                object fields = GetDataFields(data);
                SetJsonFields(fields, (JObject)document["DataFields"]);
                if (document["Lines"] != null)
                {
                    foreach (JProperty lineTable in ((JObject)document["Lines"]).Properties())
                    {
                        object lines = GetLines(GetFieldByName(fields, lineTable.Name));
                        int index = 0;
                        foreach (JObject line in lineTable.Value)
                        {
                            AppendDataLine(lines);
                            SetJsonFields(GetDataFieldAt(lines, index++), line);
                        }
                    }
                }

                PostData(data);
                int logicalRef = GetFieldAsInteger(GetFieldByName(fields, "LOGICALREF"));
                if (logicalRef == 0)
                {
                    WriteEventLogWarning(GetErrorMessage(data));
                }
                return logicalRef;
            }

            /// <summary>
            /// A new library document of the queued document's DataObjectType.
            /// </summary>
            private object NewDocument(JObject document)
            {
                return NewDataObject(owner.barCom, (DataObjectType)Enum.Parse(typeof(DataObjectType), (string)document["DataObjectType"]));
            }

            /// <summary>
            /// Each value is converted to its field's column type; a JSON null becomes DBNull.
            /// </summary>
            private static void SetJsonFields(object fields, JObject values)
            {
                foreach (JProperty value in values.Properties())
                {
                    IField field = (IField)GetFieldByName(fields, value.Name);
                    SetFieldValue(field, value.Value.Type == JTokenType.Null ? DBNull.Value : value.Value.ToObject(field.Type));
                }
            }

            /// <summary>
            /// True when the document's header table already holds a row with all of the queued
            /// header values, so the document was sent before.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal bool HasResultRows(object json)
            {
                JObject document = (JObject)json;
                Data data = (Data)NewDocument(document);
                AlbeVio.SqlServerDAL library = AlbeVio.SqlServerDAL.GetInstance();
                List<string> conditions = new List<string>();
                List<SqlParameter> parameters = new List<SqlParameter>();
                foreach (JProperty value in ((JObject)document["DataFields"]).Properties())
                {
                    conditions.Add("[" + value.Name + "] = @p" + parameters.Count);
                    parameters.Add(new SqlParameter("@p" + parameters.Count, ((JValue)value.Value).Value ?? DBNull.Value));
                }

                DataTable rows = owner.sqlserverdal.GetDataTable("SELECT LOGICALREF FROM " + library.GetDefinition.FirmInfo.DBNAME + ".." + library.LogoTable(data.table.TableName, false) +
                    " WHERE " + string.Join(" AND ", conditions), parameters.ToArray());
                return rows != null && rows.Rows.Count != 0;
            }

            /// <summary>
            /// Reached only past the licence check, through an ERP COM object whose API no file
            /// names: nothing is sent.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal int TransferLogoDocument(object json)
            {
                return 0;
            }
        }
    }
}
