/*
 * Adapters that take untyped object arguments, cast them to data-access, string, firm-info and
 * data-object types, and forward a single call, so callers can reach those members through plain
 * static methods. A nested filter class tests strings for a stored document-type name. A formatter
 * class converts loosely typed values into int, double, string, DateTime or bytes; its converters
 * swallow parse failures and return defaults instead. The forwarders share no state, and each
 * throws InvalidCastException if given an object of the wrong type.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Data.SqlClient;
using Utilities;
using AlbeVio;

using System.Data;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Globalization;
using System.Dynamic;
using Microsoft.CSharp.RuntimeBinder;

namespace IxraVik
{
    public partial class ClassJson
    {
        private sealed partial class CallForwarders
        {
            /// <summary>
            /// Each forwarder casts its object argument to one concrete type and makes one call,
            /// returning the result unchanged.
            /// </summary>
            internal static object GetConnection(object o)
            {
                return ((SqlServerDAL)o).GetConnection();
            }

            internal static object GetCommandParameters(object o)
            {
                return ((SqlCommand)o).Parameters;
            }

            internal static object AddParameterWithValue(object o, object name, object value)
            {
                return ((SqlParameterCollection)o).AddWithValue((string)name, value);
            }

            /// <summary>
            /// Returns the row count reported by ExecuteNonQuery, which ADO.NET gives as -1 for
            /// statements that affect no rows, such as DDL.
            /// </summary>
            internal static int RunNonQuery(object o)
            {
                return ((System.Data.Common.DbCommand)o).ExecuteNonQuery();
            }

            internal static void DisposeObject(object o)
            {
                ((IDisposable)o).Dispose();
            }

            /// <summary>
            /// Returns the number of rows the adapter added or refreshed in the given table.
            /// </summary>
            internal static int FillTable(object o, object table)
            {
                return ((System.Data.Common.DbDataAdapter)o).Fill((DataTable)table);
            }

            internal static object GetLogoDb(object o)
            {
                return ((TFirmInfo)o).logodb;
            }

            internal static int GetFirmNumber(object o)
            {
                return ((TFirmInfo)o).Firmnr;
            }

            /// <summary>
            /// Example: "42" with width 5 and '0' gives "00042"; a string already at least that
            /// wide comes back unchanged.
            /// </summary>
            internal static object PadLeftChars(object o, int totalWidth, char paddingChar)
            {
                return ((string)o).PadLeft(totalWidth, paddingChar);
            }

            internal static int GetFirmDnmnr(object o)
            {
                return ((TFirmInfo)o).Firmdnmnr;
            }

            internal static object ConcatStrings(object o)
            {
                return string.Concat((string[])o);
            }

            internal static object GetDataTable3(object o, object sql)
            {
                return ((SqlServerDAL)o).GetDataTable((string)sql);
            }

            internal static object GetRows(object o)
            {
                return ((DataTable)o).Rows;
            }

            /// <summary>
            /// Casting to the shared base class lets one method count both row and column
            /// collections.
            /// </summary>
            internal static int GetCount(object o)
            {
                return ((InternalDataCollectionBase)o).Count;
            }

            internal static object GetRowAt(object o, int index)
            {
                return ((DataRowCollection)o)[index];
            }

            internal static object GetRowValue(object o, object columnName)
            {
                // The string indexer throws ArgumentException when the row's table has no column
                // of that name.
                return ((DataRow)o)[(string)columnName];
            }

            internal static bool StringContains(object o, object value)
            {
                return ((string)o).Contains((string)value);
            }

            /// <summary>
            /// A null string passes the cast, so null and "" both give true here.
            /// </summary>
            internal static bool IsNullOrEmptyString(object o)
            {
                return string.IsNullOrEmpty((string)o);
            }

            internal static object TrimString(object o)
            {
                return ((string)o).Trim();
            }

            internal static object DecryptText(object o)
            {
                return Crypto.Decrypt((string)o);
            }

            /// <summary>
            /// Ordinal, case-sensitive comparison; a null receiver throws NullReferenceException.
            /// </summary>
            internal static bool StringEquals(object o, object value)
            {
                return ((string)o).Equals((string)value);
            }

            internal static object ConcatThree(object first, object second, object third)
            {
                return string.Concat((string)first, (string)second, (string)third);
            }

            internal static object NewDataObject(object o, DataObjectType type)
            {
                return ((IVelmevikApplication)o).NewDataObject(type);
            }

            internal static void CreateNew(object o)
            {
                ((IData)o).New();
            }

            internal static object GetDataFields(object o)
            {
                return ((IData)o).DataFields;
            }

            internal static object GetFieldByName(object o, object name)
            {
                return ((IFields)o).DBFieldByName((string)name);
            }

            internal static void SetFieldValue(object o, object value)
            {
                ((IField)o).Value = value;
            }

            internal static object GetLines(object o)
            {
                return ((IField)o).Lines;
            }

            internal static void AppendDataLine(object o)
            {
                ((IDataFields)o).AppendLine();
            }

            internal static object GetDataFieldAt(object o, int index)
            {
                return ((IDataFields)o)[index];
            }

            internal static void PostData(object o)
            {
                ((IData)o).Post();
            }

            internal static int GetFieldAsInteger(object o)
            {
                return ((IField)o).AsInteger;
            }

            internal static object GetErrorMessage(object o)
            {
                return ((IData)o).ErrorMessage;
            }

            internal static int GetStringLength(object o)
            {
                return ((string)o).Length;
            }

            /// <summary>
            /// Throws ArgumentOutOfRangeException when startIndex plus length runs past the end of
            /// the string.
            /// </summary>
            internal static object SubstringAt(object o, int startIndex, int length)
            {
                return ((string)o).Substring(startIndex, length);
            }

            internal static object GetExceptionMessage(object o)
            {
                return ((Exception)o).Message;
            }

            internal static object SplitString(object o, object separators)
            {
                // Empty entries are kept: "a,,b" split on ',' gives three parts, the middle one
                // empty.
                return ((string)o).Split((char[])separators);
            }

            internal static object ConcatTwo(object first, object second)
            {
                return string.Concat((string)first, (string)second);
            }

            internal static void WriteEventLogWarning(object o)
            {
                Err.WriteEventLogEntryWarning((string)o);
            }

            /// <summary>
            /// Forces a blocking collection of all generations.
            /// </summary>
            internal static void CollectGarbage()
            {
                GC.Collect();
            }

            /// <summary>
            /// Forwards to the outer ClassJson.UpdateNumberFile with the same two arguments.
            /// </summary>
            internal static object UpdateNumberFile(object readWrite, object newnumber)
            {
                return ClassJson.UpdateNumberFile(readWrite, newnumber);
            }
        }

        /// <summary>
        /// Holds a name for predicate use; docTypeName must be set before either test runs, because
        /// a null name makes Contains throw ArgumentNullException.
        /// </summary>
        private sealed class DocTypeFilter
        {
            public string docTypeName;

            internal bool IsDocType(string x)
            {
                // Case-sensitive substring match, so "Invoice" does not match "INVOICE-01".
                return x.Contains(docTypeName);
            }

            internal bool IsDocTypeCheck(string x)
            {
                // Applies the same substring test as IsDocType.
                return x.Contains(docTypeName);
            }
        }

        [Serializable]
        private sealed partial class DataRowFormatter
        {
            /// <summary>
            /// The instance methods below keep no state, so one shared object can serve every
            /// caller.
            /// </summary>
            public static readonly DataRowFormatter Instance = new DataRowFormatter();
            public static Func<object, int> ToInt;
            public static Func<object, double> ToDouble;
            public static Func<object, string> ToText;
            public static Func<object, DateTime> ToDate;
            public static Func<object, DateTime> ToDateValue;
            public static Func<string, byte[]> ToBytes;
            public static Func<byte[], string> BytesToString;
            public static Func<string, string, string> ConcatTwoStrings;
            public static Func<string, string, string, string> ConcatThreeStrings;
            public static Func<DataRow, string> RowToString;
            public static Action<string, EventLogEntryType> WriteEventLog;

            /// <summary>
            /// The comparison and the result are bound at run time, so the value returned depends
            /// on the runtime type of x.
            /// </summary>
            internal int ToIntIfTruthy(dynamic x)
            {
                return x != 0 ? x : 0;
            }

            internal double ToDoubleIfTruthy(dynamic x)
            {
                return x != 0 ? x : 0;
            }

            /// <summary>
            /// Any runtime binding or conversion failure is caught and yields an empty string
            /// rather than an exception.
            /// </summary>
            internal string ToStringSafe(dynamic x)
            {
                string result = string.Empty;
                try
                {
                    result = x != string.Empty ? x : string.Empty;
                }
                catch (Exception)
                {
                }
                return result;
            }

            internal DateTime ParseDateTimeSafe(dynamic x)
            {
                DateTime result = default(DateTime);
                try
                {
                    // Only the first ten characters after trimming are parsed, so any time part
                    // after them is dropped. A value shorter than ten characters makes Substring
                    // throw; the exception is caught and the result stays at DateTime.MinValue.
                    result = DateTime.ParseExact(((string)x).Trim().Substring(0, 10), a.StringTable.ZZjUuhaX4(91538), CultureInfo.InvariantCulture);
                }
                catch (Exception)
                {
                }
                // Callers can tell a failed parse only by the DateTime.MinValue result.
                return result;
            }

            internal DateTime ToDateOnly(dynamic x)
            {
                DateTime result = default(DateTime);
                try
                {
                    // The culture's date format drives the day, month and year order during
                    // parsing.
                    IFormatProvider provider = new CultureInfo(a.StringTable.ZZjUuhaX4(91562)).DateTimeFormat;
                    result = DateTime.Parse((string)x, provider);
                }
                catch (Exception)
                {
                }
                // Rebuilding from year, month and day drops the time of day; a failed parse leaves
                // the default value, so the result is 0001-01-01.
                return new DateTime(result.Year, result.Month, result.Day);
            }

            internal byte[] StringToBytes(string str)
            {
                // Two bytes per UTF-16 code unit: "AB" yields a 4-byte array.
                byte[] bytes = new byte[str.Length * 2];
                // Copies the raw char memory, so bytes come out in the machine's native order; on
                // little-endian hardware "AB" becomes 41 00 42 00.
                Buffer.BlockCopy(str.ToCharArray(), 0, bytes, 0, bytes.Length);
                return bytes;
            }
        }
    }
}
