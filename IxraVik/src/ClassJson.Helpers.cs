/*
 * Small static adapters each take their arguments as object, cast them to one concrete type, and
 * make a single call: string work, DataTable and DataRow access, enumerators, JSON parsing,
 * Windows service control, file and writer I/O, and type lookup. A wrong argument type fails at
 * the cast with InvalidCastException, and a null receiver fails with NullReferenceException. The
 * nested infoBar groups login and connection settings in public fields. SaveLog appends
 * timestamped messages to a local text file. UpdateNumberFile keeps a counter in another file,
 * which FormatFirmNumber increments and pads to eight digits. Every method carries NoInlining, so
 * the JIT never inlines it into its caller.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Web;
using AlbeVio;
using System.Data.SqlClient;
using System.Data.OleDb;
using Newtonsoft.Json;
using System.ServiceProcess;

namespace IxraVik
{
    public partial class ClassJson
    {
        public partial class infoBar
        {
            /// <summary>
            /// Fields are public and have no initializers, so the strings and docName start null,
            /// the bools start false and docStatus starts at 0 until a caller assigns them.
            /// </summary>
            public string username;
            public string password;
            public string baglantiTuru;
            public string CariHesapManuelNumara ;
            public bool loginEx;
            public bool Notify;
            public bool irsaliyelereSaticiRefaransiAtama;
            public int docStatus;
            public string[] docName;    
            public string error;
            /// <summary>
            /// Its UserID, Password, InitialCatalog and DataSource are the values the GetConnection
            /// helpers below read. Those helpers require a SqlConnectionStringBuilder.
            /// </summary>
            public SqlConnectionStringBuilder sqlconstringbuilder;

        };

        /// <summary>
        /// Writes the current local time on one line and the message on the next, in the current
        /// culture's format. yazdir.txt is a relative path, so it resolves against the process's
        /// current directory. Any exception, such as the file being locked, is swallowed, so
        /// logging never throws to the caller.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        void SaveLog(string msg)
        {
            try
            {
                // Append creates the file when missing and adds each entry after the earlier ones.
                FileStream objFilestream = new FileStream("yazdir.txt", FileMode.Append, FileAccess.Write);
                StreamWriter objStreamWriter = new StreamWriter(objFilestream);
                objStreamWriter.WriteLine(DateTime.Now);
                objStreamWriter.WriteLine(msg);
                objStreamWriter.Flush();
                objStreamWriter.Close();
                objFilestream.Close();
            }
            catch { }
        }

        /// <summary>
        /// Looks up a public instance property by exact, case-sensitive name on the runtime type.
        /// Members added to an ExpandoObject are not declared properties, so they report false. A
        /// null name makes GetProperty throw.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static bool HasSetting(dynamic settings, object name)
        {
            return settings.GetType().GetProperty((string)name) != null;
        }

        /// <summary>
        /// Any readWrite other than exactly "read", including null, is a write: newnumber replaces
        /// the whole file and "" is returned. A read returns the stored number plus one, padded.
        /// For example, a file holding "41" gives "00000042". A read does not change the file, so
        /// two reads in a row return the same value until a write.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static string UpdateNumberFile(object readWrite, object newnumber)
        {
            string dene = "";
            string fileName = "tranServisSaticiRefNumara.txt";
            // StringEquals compares ordinally, so "Read" or "READ" takes the write branch.
            if (!StringEquals(readWrite, "read"))
            {
                File.WriteAllText(fileName, (string)newnumber);
                return dene;
            }
            try
            {
                string filenumber = File.ReadAllText(fileName);
                dene = FormatFirmNumber(filenumber);
            }
            catch (FileNotFoundException)
            {
                // Only a missing file starts the counter at "1", returned in the same eight-digit
                // form as the normal path; any other read or parse failure goes to the caller and
                // leaves the stored counter alone.
                File.WriteAllText(fileName, "1");
                // A later read without a write returns "00000002", because the stored 1 is
                // incremented when it is read.
                dene = FormatFirmNumber("0");
            }

            return dene;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static string FormatFirmNumber(object fisNo)
        {
            // int.Parse uses the current culture and allows surrounding whitespace, so a file
            // holding "41\r\n" still parses. "7" gives "00000008". "123456789" gives "123456790",
            // which is longer than eight digits and gets no padding. "-5" gives "000000-4". For
            // int.MaxValue, unchecked arithmetic wraps to "-2147483648" and a checked build throws
            // OverflowException. Non-numeric text throws FormatException.
            return (int.Parse((string)fisNo) + 1).ToString().PadLeft(8, '0');
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static SqlServerDAL GetDataAccess()
        {
            // The ConfigureConnection, OpenDatabase, GetDataTable and PutDataTable helpers expect
            // a SqlServerDAL like the one returned here as their first argument.
            return SqlServerDAL.GetInstance();
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object GetConnectionUserId(object o)
        {
            // These four getters accept only a SqlConnectionStringBuilder, such as
            // infoBar.sqlconstringbuilder. A key never set comes back as an empty string, not
            // null.
            return ((SqlConnectionStringBuilder)o).UserID;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object GetConnectionPassword(object o)
        {
            return ((SqlConnectionStringBuilder)o).Password;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object GetConnectionCatalog(object o)
        {
            return ((SqlConnectionStringBuilder)o).InitialCatalog;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object GetConnectionDataSource(object o)
        {
            return ((SqlConnectionStringBuilder)o).DataSource;
        }
        /// <summary>
        /// Arguments pass through in the order user name, password, database, server, the same
        /// order ConnectVelmevikApplication uses. All parameters are object, so a swapped pair
        /// still compiles.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void ConfigureConnection(object o, object userName, object password, object database, object server)
        {
            ((SqlServerDAL)o).Connection((string)userName, (string)password, (string)database, (string)server);
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static bool OpenDatabase(object o)
        {
            return ((SqlServerDAL)o).Open();
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object TrimText(object o)
        {
            // Removes leading and trailing white space only; inner spaces stay.
            return ((string)o).Trim();
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object ToUpperText(object o)
        {
            // ToUpper uses the current culture, so under a Turkish culture "i" becomes "İ", not
            // "I". That matters if the result is later compared with StringEquals.
            return ((string)o).ToUpper();
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static bool ContainsText(object o, object value)
        {
            // Contains is ordinal and case-sensitive. An empty value always matches, and a null
            // value throws.
            return ((string)o).Contains((string)value);
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void ConnectVelmevikApplication(object o, object userName, object password, object database, object server)
        {
            ((IVelmevikApplication)o).ConnectionEx((string)userName, (string)password, (string)database, (string)server);
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static int GetMajorVersion(object o)
        {
            return ((IVelmevikApplication)o).getMajorVersion;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static int GetMinorVersion(object o)
        {
            return ((IVelmevikApplication)o).getMinorVersion;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void WriteLogEntry(object o, System.Diagnostics.EventLogEntryType logType)
        {
            Err.WriteEventLogEntry((string)o, logType);
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static int GetTextLength(object o)
        {
            // Counts UTF-16 code units, so a character outside the Basic Multilingual Plane counts
            // as 2.
            return ((string)o).Length;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object GetExceptionMessage(object o)
        {
            // Only the outer exception's message is returned; InnerException text is not included.
            return ((Exception)o).Message;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object ConcatStrings(object first, object second)
        {
            // String.Concat treats a null argument as empty, so (null, "x") gives "x". ConcatThree
            // and ConcatFour behave the same way.
            return String.Concat((string)first, (string)second);
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object GetDataTable(object o, object query)
        {
            return ((SqlServerDAL)o).GetDataTable((string)query);
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object GetRows(object o)
        {
            return ((DataTable)o).Rows;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object GetRowEnumerator(object o)
        {
            // Works on any InternalDataCollectionBase, for example the DataRowCollection from
            // GetRows or the DataColumnCollection from GetColumns. The enumerator starts before
            // the first item, so MoveNext must return true before GetCurrentItem is read.
            return ((InternalDataCollectionBase)o).GetEnumerator();
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object GetCurrentItem(object o)
        {
            return ((System.Collections.IEnumerator)o).Current;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object GetRowValue(object o, object columnName)
        {
            // A column name that does not exist throws ArgumentException. A database NULL comes
            // back as DBNull.Value, not as a C# null.
            return ((DataRow)o)[(string)columnName];
        }
        /// <summary>
        /// With SqlClient, a parameter whose Value is a C# null is sent as if it were missing;
        /// DBNull.Value is what sends SQL NULL.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void SetParameterValue(object o, object value)
        {
            ((System.Data.Common.DbParameter)o).Value = value;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void WriteWarningLog(object o)
        {
            Err.WriteEventLogEntryWarning((string)o);
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static int GetCollectionCount(object o)
        {
            // Gives the number of rows or columns, depending on which collection is passed.
            return ((InternalDataCollectionBase)o).Count;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void SetFirmNumber(object o, int value)
        {
            ((TFirmInfo)o).Firmnr = value;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void SetFirmDataNumber(object o, int value)
        {
            ((TFirmInfo)o).Firmdnmnr = value;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void SetLogoDatabase(object o, object value)
        {
            ((TFirmInfo)o).logodb = (string)value;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static int GetFirmNumber(object o)
        {
            return ((TFirmInfo)o).Firmnr;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static int GetFirmDataNumber(object o)
        {
            return ((TFirmInfo)o).Firmdnmnr;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static bool LoginApplication(object o, object userName, object password, int firmNumber, int periodNumber, int reserved)
        {
            return ((IVelmevikApplication)o).LoginEx((string)userName, (string)password, firmNumber, periodNumber, reserved);
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static bool IsConnected(object o)
        {
            return ((IVelmevikApplication)o).isConnection();
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object DeserializeJson(object o)
        {
            // Without a target type, Json.NET returns a JObject for an object, a JArray for an
            // array and a JValue for a bare value. Callers therefore work with JToken members or
            // dynamic access.
            return JsonConvert.DeserializeObject((string)o);
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static bool MoveNext(object o)
        {
            // Returns false once the items are used up; GetCurrentItem must not be called after
            // that.
            return ((System.Collections.IEnumerator)o).MoveNext();
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void DisposeObject(object o)
        {
            ((IDisposable)o).Dispose();
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static Type GetTypeFromProgId(object o)
        {
            // Returns null when the ProgID is not registered instead of throwing. Passing that
            // null to CreateInstance then throws ArgumentNullException.
            return Type.GetTypeFromProgID((string)o);
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object CreateInstance(Type o)
        {
            // Needs a type with a public parameterless constructor, or a COM type from
            // GetTypeFromProgId.
            return Activator.CreateInstance(o);
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object GetDataRow(object o, int index)
        {
            // The index is zero-based; index 0 on an empty table throws IndexOutOfRangeException.
            return ((DataRowCollection)o)[index];
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static int PutDataTable(object o, object query)
        {
            return ((SqlServerDAL)o).PutDataTable((string)query);
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object ToStringValue(object o)
        {
            // Convert.ToString returns "" for null and for DBNull.Value. Numbers use the current
            // culture, so 1.5 under tr-TR becomes "1,5".
            return Convert.ToString(o);
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object PadLeftText(object o, int totalWidth, char paddingChar)
        {
            // Pads only when the text is shorter than totalWidth, and never truncates.
            return ((string)o).PadLeft(totalWidth, paddingChar);
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object GetFirmById(object o, short firmnr)
        {
            return ((FirmExporter)o).GetFirmName(firmnr);
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object ConcatStringArray(object o)
        {
            // Null elements count as empty, but a null array throws ArgumentNullException.
            return String.Concat((string[])o);
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static bool StringEquals(object o, object value)
        {
            // An ordinal, case-sensitive comparison: two nulls are equal, but null and "" are not.
            // NotEquals returns the exact negation.
            return (string)o == (string)value;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object GetRowTable(object o)
        {
            // Together with GetColumns, GetRowEnumerator, MoveNext, GetCurrentItem, GetColumnName
            // and GetRowColumnValue, this lets a caller visit every column of a row: row, then
            // table, then each DataColumn's name and the row's value for it.
            return ((DataRow)o).Table;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object GetColumns(object o)
        {
            return ((DataTable)o).Columns;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object GetColumnName(object o)
        {
            return ((DataColumn)o).ColumnName;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object GetRowColumnValue(object o, object column)
        {
            return ((DataRow)o)[(DataColumn)column];
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static short ToInt16(object o)
        {
            // A null string gives 0. Text outside -32768 to 32767, such as "40000", throws
            // OverflowException. The short result matches what GetFirmById takes.
            return Convert.ToInt16((string)o);
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void ClearRecords(object o)
        {
            ((List<Dictionary<string, object>>)o).Clear();
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static int GetRecordCount(object o)
        {
            // The cast needs exactly List<Dictionary<string, object>>; a different dictionary
            // value type throws InvalidCastException.
            return ((List<Dictionary<string, object>>)o).Count;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void DisposeComponent(object o)
        {
            ((System.ComponentModel.MarshalByValueComponent)o).Dispose();
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object SelectRows(object o, object filter)
        {
            // The filter uses DataColumn expression syntax, for example "Firmnr = 5". The result
            // is a DataRow array that is empty when nothing matches.
            return ((DataTable)o).Select((string)filter);
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object ReplaceSubstring(object o, object oldValue, object newValue)
        {
            // Replaces every ordinal match. An empty oldValue throws ArgumentException, and a null
            // newValue removes the matches. ReplaceAllOccurrences has the same body.
            return ((string)o).Replace((string)oldValue, (string)newValue);
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static bool NotEquals(object o, object value)
        {
            return (string)o != (string)value;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object ConcatThree(object first, object second, object third)
        {
            return String.Concat((string)first, (string)second, (string)third);
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object ReplaceAllOccurrences(object o, object oldValue, object newValue)
        {
            return ((string)o).Replace((string)oldValue, (string)newValue);
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object ConcatFour(object first, object second, object third, object fourth)
        {
            return String.Concat((string)first, (string)second, (string)third, (string)fourth);
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static int GetTickCount()
        {
            // Milliseconds since system start, held in an int. It turns negative after about 24.9
            // days, but the difference of two readings is still correct across one wrap under
            // unchecked subtraction.
            return Environment.TickCount;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static TimeSpan ToTimeSpan(double o)
        {
            // Converts milliseconds to a TimeSpan; for example, 30000 gives 30 seconds. A value
            // like this can serve as the WaitForServiceStatus timeout.
            return TimeSpan.FromMilliseconds(o);
        }
        /// <summary>
        /// Stop returns as soon as the request is sent, while the service may still be StopPending.
        /// A restart therefore calls WaitForServiceStatus with Stopped before StartService.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void StopService(object o)
        {
            ((ServiceController)o).Stop();
        }
        /// <summary>
        /// WaitForStatus throws System.ServiceProcess.TimeoutException when the status is not
        /// reached within timeout, so a stop-then-start sequence must expect it.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void WaitForServiceStatus(object o, ServiceControllerStatus status, TimeSpan timeout)
        {
            ((ServiceController)o).WaitForStatus(status, timeout);
        }
        /// <summary>
        /// Start also returns before the service reports Running; wait on Running if the caller
        /// needs it up.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void StartService(object o)
        {
            ((ServiceController)o).Start();
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void WriteLine(object o, object value)
        {
            ((TextWriter)o).WriteLine((string)value);
        }
        /// <summary>
        /// FlushWriter, then CloseWriter, then CloseStream is the same order SaveLog follows: the
        /// buffered text reaches the stream before it closes.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void FlushWriter(object o)
        {
            ((TextWriter)o).Flush();
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void CloseWriter(object o)
        {
            ((TextWriter)o).Close();
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void CloseStream(object o)
        {
            ((Stream)o).Close();
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object ReadAllText(object o)
        {
            // Reads the whole file, detecting the encoding from a byte order mark and otherwise
            // assuming UTF-8.
            return File.ReadAllText((string)o);
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object ToPaddedFirmNumber(object o)
        {
            // Returns the number after the given one, not just a padded copy; for example, "9"
            // gives "00000010".
            return FormatFirmNumber(o);
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void WriteAllText(object o, object contents)
        {
            // Creates the file or replaces all of its contents, writing UTF-8 without a byte order
            // mark.
            File.WriteAllText((string)o, (string)contents);
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static int ParseInt(object o)
        {
            // Same parsing rules as FormatFirmNumber, but with no increment or padding; text
            // beyond the int range throws OverflowException.
            return Int32.Parse((string)o);
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static RuntimeTypeHandle GetTypeHandle(int token)
        {
            // The type with this metadata token in this module.
            return typeof(ClassJson).Module.ResolveType(token).TypeHandle;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static Type GetTypeFromHandle(RuntimeTypeHandle o)
        {
            // Paired with GetTypeHandle, this turns a metadata token into a Type object.
            return Type.GetTypeFromHandle(o);
        }


    }



}
