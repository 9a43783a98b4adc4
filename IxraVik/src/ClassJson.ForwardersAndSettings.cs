/*
 * Provides two nested helpers of ClassJson: CallForwarders runs SQL through the owner's
 * sqlserverdal connection, and infoBar loads its fields from a web configuration file.
 * CallForwarders writes and stamps rows in TermViewLog, fills a DataTable from a query, composes
 * firm-specific table names from firmInfo, and checks a one-row version table. The infoBar
 * constructor reads one named connection string and a set of app settings by chaining small static
 * helpers that each wrap one configuration, string, event-log or exception call behind
 * object-typed parameters and casts. Every SQL method reads owner.sqlserverdal, so owner must be
 * set before any of them runs.
 */
using System;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.ServiceProcess;
using System.Web;
using System.Web.Configuration;
using Startup;
namespace IxraVik
{
    public partial class ClassJson
    {
        private sealed partial class CallForwarders
        {
            public System.Func<string, string, string, string> strQueryFields;

            public System.Func<string, string> longLbsTbl;

            public System.Func<object, string> myString;

            /// <summary>
            /// Supplies sqlserverdal, the connection source for every SQL method in CallForwarders;
            /// firmInfo supplies the firm values used by the two table-name builders.
            /// </summary>
            public ClassJson owner;

            public TFirmInfo firmInfo;

            public System.Func<string, System.Data.DataTable> QuerySelect;

            public System.Func<string, string, string> strQuery;

            public System.Func<string, string> shortLbsTbl;

            public System.Func<object, int> myInt;

            public System.Func<object, System.DateTime> myDate;

            public System.Func<object, double> myDouble;

            public System.Func<string, int, int, string> SQLFieldSelect;

            [MethodImpl(MethodImplOptions.NoInlining)]
            public CallForwarders()
            {
                RunStaticInit();
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal void InsertLogEntry(string machineId, string msg)
            {
                // RegTime comes from the server's getdate(), so the caller's clock plays no part;
                // machineId and msg go in as parameters rather than into the SQL text.
                SqlCommand command = new SqlCommand("Insert into TermViewLog(MachineID,MsgScr,RegTime) values(@MachineID,@MsgScr,getdate()) ", (SqlConnection)GetConnection(owner.sqlserverdal));
                try
                {
                    AddParameterWithValue(GetCommandParameters(command), "@MachineID", machineId);
                    AddParameterWithValue(GetCommandParameters(command), "@MsgScr", msg);
                    RunNonQuery(command);
                }
                finally
                {
                    if (command != null)
                    {
                        // Disposal sits in finally so the command is released even when
                        // RunNonQuery throws; that exception still reaches the caller.
                        DisposeObject(command);
                    }
                }
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal void MarkSent(int Id)
            {
                // The row is kept: ActiveTime is stamped with the server time for the row whose ID
                // matches. An ID with no row updates nothing and raises no error.
                SqlCommand command = new SqlCommand("UPDATE TermViewLog Set ActiveTime=getdate() where ID=@ID ", (SqlConnection)GetConnection(owner.sqlserverdal));
                try
                {
                    // The ID travels as an int parameter, matching the @ID placeholder in the
                    // UPDATE text.
                    AddParameterWithValue(GetCommandParameters(command), "@ID", Id);
                    RunNonQuery(command);
                }
                finally
                {
                    if (command != null)
                    {
                        DisposeObject(command);
                    }
                }
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal System.Data.DataTable QueryTable(string QueryStr)
            {
                // Callers must tell two results apart: a null return means the query failed, while
                // an empty table means it ran and matched no rows.
                DataTable table = new DataTable();
                try
                {
                    FillTable(new SqlDataAdapter(QueryStr, (SqlConnection)GetConnection(owner.sqlserverdal)), table);
                }
                catch (System.Data.SqlClient.SqlException)
                {
                    // Only SqlException is turned into null, for example a query naming a table
                    // that doesn't exist; any other exception propagates to the caller.
                    return null;
                }

                return table;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal string BuildLongTableName(string longtablename)
            {
                // Joins GetLogoDb, "_P", the firm number padded with '0' to three characters, "_",
                // the GetFirmDnmnr value padded to two, a string-table separator, and the caller's
                // suffix; firm 7 with value 1 gives "..._P007_01...".
                return (string)ConcatStrings(new string[] { (string)GetLogoDb(firmInfo), "_P", (string)PadLeftChars(GetFirmNumber(firmInfo).ToString(), 3, '0'), "_", (string)PadLeftChars(GetFirmDnmnr(firmInfo).ToString(), 2, '0'), StringTable.GetString(16812), longtablename });
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal string BuildShortTableName(string shorttablename)
            {
                // Unlike the long form, this uses "_BAR_" and the padded firm number only, with no
                // GetFirmDnmnr part.
                return (string)ConcatStrings(new string[] { (string)GetLogoDb(firmInfo), "_BAR_", (string)PadLeftChars(GetFirmNumber(firmInfo).ToString(), 3, '0'), StringTable.GetString(16838), shorttablename });
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal bool HasValidTable()
            {
                System.Data.DataTable o = (System.Data.DataTable)GetDataTable3(owner.sqlserverdal, "select * from shLims_verion");
                // A failed lookup and an empty table both count as invalid, so the row checks
                // below can assume row 0 exists.
                if (o == null)
                {
                    return false;
                }

                if (GetCount(GetRows(o)) == 0)
                {
                    return false;
                }

                bool result;
                try
                {
                    // Only the first row is read. expdate must contain the literal date text and
                    // lastcdate must be non-empty; a database null in lastcdate becomes "" through
                    // ToString, which fails this test. The date check compares text, so it depends
                    // on how the value formats under the current culture.
                    if (StringContains(GetRowValue(GetRowAt(GetRows(o), 0), "expdate").ToString(), "01.01.1900 00:00:00") && !IsNullOrEmptyString(GetRowValue(GetRowAt(GetRows(o), 0), "lastcdate").ToString()))
                    {
                        // The trimmed lastcdate is decrypted, and the check passes only if the
                        // plain text contains "INSTALLATION".
                        result = StringContains(DecryptText(TrimString(GetRowValue(GetRowAt(GetRows(o), 0), "lastcdate").ToString())), "INSTALLATION");
                    }
                    else
                    {
                        result = false;
                    }
                }
                catch
                {
                    // Any exception, such as a missing column or a decryption failure, yields
                    // false instead of escaping to the caller.
                    result = false;
                }

                return result;
            }
        }

        public partial class infoBar
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            public infoBar()
            {
                // When flag 32 is not set, the startup check runs and four fields are reset to
                // empty strings before any settings are read.
                if (!StringTable.CheckFlag(32))
                {
                    InvokeStartupCheck();
                    username = "";
                    password = "";
                    baglantiTuru = "";
                    CariHesapManuelNumara = "";
                }

                // The error field is cleared before the try block, so it stays empty unless
                // reading the settings fails.
                error = "";
                try
                {
                    Configuration config = (Configuration)OpenWebConfig(StringTable.GetString(15600));
                    ConnectionStringSettings connectionSettings = (ConnectionStringSettings)GetConnectionStringSetting(GetConnectionStringsCollection(GetConnectionStringsSection(config)), StringTable.GetString(15628));
                    // Without the named connection string, no field is read from the
                    // configuration; the only effect is an informational event-log entry.
                    if (connectionSettings != null)
                    {
                        // These reads have no guard of their own: if a key is missing,
                        // GetSettingValue gets null and throws, the outer catch takes over, and
                        // every later setting is skipped.
                        username = (string)GetSettingValue(GetKeyValueSetting(GetAppSettingsCollection(GetAppSettingsSection(config)), StringTable.GetString(15644)));
                        password = (string)GetSettingValue(GetKeyValueSetting(GetAppSettingsCollection(GetAppSettingsSection(config)), StringTable.GetString(15674)));
                        baglantiTuru = (string)GetSettingValue(GetKeyValueSetting(GetAppSettingsCollection(GetAppSettingsSection(config)), StringTable.GetString(15696)));
                        // docStatus is 1 when the raw value contains the marker text. This
                        // comparison is case-sensitive and the value is not uppercased, unlike the
                        // three flags below.
                        docStatus = ((ContainsText(GetSettingValue(GetKeyValueSetting(GetAppSettingsCollection(GetAppSettingsSection(config)), StringTable.GetString(15724))), StringTable.GetString(15750))) ? 1 : 0);
                        if (GetKeyValueSetting(GetAppSettingsCollection(GetAppSettingsSection(config)), StringTable.GetString(15764)) != null)
                        {
                            // The value is split on '|', so "a|b|c" gives three names. If the key
                            // is absent, docName keeps whatever it held before.
                            docName = (string[])SplitText(GetSettingValue(GetKeyValueSetting(GetAppSettingsCollection(GetAppSettingsSection(config)), StringTable.GetString(15822))), new char[1] { '|' });
                        }

                        // This read has its own try block, so a missing key leaves
                        // CariHesapManuelNumara unchanged and the constructor continues to the
                        // connection string.
                        try
                        {
                            CariHesapManuelNumara = (string)GetSettingValue(GetKeyValueSetting(GetAppSettingsCollection(GetAppSettingsSection(config)), StringTable.GetString(15880)));
                        }
                        catch
                        {
                        }

                        // SqlConnectionStringBuilder parses the string here; a malformed
                        // connection string throws, and the outer catch records the error.
                        sqlconstringbuilder = new System.Data.SqlClient.SqlConnectionStringBuilder((string)GetConnectionString(connectionSettings));
                        // Each of the three flags follows the same rule: an absent key gives
                        // false; otherwise the value is uppercased and the flag is true only if
                        // the result contains the marker text.
                        loginEx = ((GetKeyValueSetting(GetAppSettingsCollection(GetAppSettingsSection(config)), StringTable.GetString(15926)) == null) ? 0 : ((ContainsText(ToUpperText(GetSettingValue(GetKeyValueSetting(GetAppSettingsCollection(GetAppSettingsSection(config)), StringTable.GetString(15944)))), StringTable.GetString(15962))) ? 1 : 0)) != 0;
                        Notify = ((GetKeyValueSetting(GetAppSettingsCollection(GetAppSettingsSection(config)), StringTable.GetString(15974)) == null) ? 0 : ((ContainsText(ToUpperText(GetSettingValue(GetKeyValueSetting(GetAppSettingsCollection(GetAppSettingsSection(config)), StringTable.GetString(16004)))), StringTable.GetString(16034))) ? 1 : 0)) != 0;
                        irsaliyelereSaticiRefaransiAtama = ((GetKeyValueSetting(GetAppSettingsCollection(GetAppSettingsSection(config)), StringTable.GetString(16046)) == null) ? 0 : ((ContainsText(ToUpperText(GetSettingValue(GetKeyValueSetting(GetAppSettingsCollection(GetAppSettingsSection(config)), StringTable.GetString(16114)))), StringTable.GetString(16182))) ? 1 : 0)) != 0;
                    }
                    else
                    {
                        WriteEventLog(StringTable.GetString(16194), System.Diagnostics.EventLogEntryType.Information);
                    }
                }
                catch (System.Exception ex)
                {
                    // The message is kept in error and is also written to the event log as
                    // Information, so a failed load does not stop construction.
                    error = (string)GetExceptionMessage(ex);
                    WriteEventLog((string)ConcatText(StringTable.GetString(16364), (string)GetExceptionMessage(ex)), System.Diagnostics.EventLogEntryType.Information);
                }
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static void InvokeStartupCheck()
            {
                // Calls Startup.StartupHook.Touch, which is the only work this method does.
                Startup.StartupHook.Touch();
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static object OpenWebConfig(object o)
            {
                return System.Web.Configuration.WebConfigurationManager.OpenWebConfiguration((string)o);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static object GetConnectionStringsSection(object o)
            {
                return ((System.Configuration.Configuration)o).ConnectionStrings;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static object GetConnectionStringsCollection(object o)
            {
                return ((System.Configuration.ConnectionStringsSection)o).ConnectionStrings;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static object GetConnectionStringSetting(object o, object name)
            {
                // The collection indexer returns null for an unknown name, which is what the null
                // check in the constructor relies on.
                return ((System.Configuration.ConnectionStringSettingsCollection)o)[(string)name];
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static object GetAppSettingsSection(object o)
            {
                return ((System.Configuration.Configuration)o).AppSettings;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static object GetAppSettingsCollection(object o)
            {
                return ((System.Configuration.AppSettingsSection)o).Settings;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static object GetKeyValueSetting(object o, object key)
            {
                // Returns null for a missing key, which lets the constructor test whether a key
                // exists before reading it.
                return ((System.Configuration.KeyValueConfigurationCollection)o)[(string)key];
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static object GetSettingValue(object o)
            {
                return ((System.Configuration.KeyValueConfigurationElement)o).Value;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static bool ContainsText(object o, object value)
            {
                // string.Contains is ordinal and case-sensitive, and it throws if o is null.
                return ((string)o).Contains((string)value);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static object SplitText(object o, object separators)
            {
                return ((string)o).Split((char[])separators);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static object GetConnectionString(object o)
            {
                return ((System.Configuration.ConnectionStringSettings)o).ConnectionString;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static object ToUpperText(object o)
            {
                // ToUpper uses the current culture, so the flag tests in the constructor can
                // depend on the machine's culture settings.
                return ((string)o).ToUpper();
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static void WriteEventLog(object o, System.Diagnostics.EventLogEntryType logType)
            {
                // Hands the text and entry type to Err.WriteEventLogEntry unchanged.
                Err.WriteEventLogEntry((string)o, logType);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static object GetExceptionMessage(object o)
            {
                return ((System.Exception)o).Message;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static object ConcatText(object first, object second)
            {
                // Plain concatenation; it is used to put a prefix in front of an exception
                // message.
                return (string)first + (string)second;
            }
        }
    }
}
