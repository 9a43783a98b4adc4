/*
 * Start pulls pending JSON documents from a SQL Server queue, passes each one to one of two
 * transfer routes, and marks each handled row as sent. It opens the database through sqlserverdal,
 * reads a list of stations, and for each station queries that station's document rows by a trimmed
 * name column. Stations with no rows are skipped. A single CallForwarders instance backs all the
 * delegates wired at the start, and its firmInfo is replaced for each station before that
 * station's documents are processed. The private static helpers bind members of the COM object by
 * name at run time through C# dynamic call sites.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Microsoft.CSharp.RuntimeBinder;

namespace IxraVik
{
    public partial class ClassJson
    {
        /// <summary>
        /// NoInlining stops the JIT from inlining Start into its callers, so Start keeps its own
        /// stack frame.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Start()
        {
            // All the delegates below are bound to this one forwarders object, so they share its
            // owner and firmInfo. firmInfo starts as null and is set anew for each station that
            // has documents.
            CallForwarders forwarders = new CallForwarders();
            forwarders.owner = this;
            forwarders.firmInfo = null;
            // These four formatter delegates come from the shared DataRowFormatter instance, not
            // from forwarders, so every station uses the same formatting behaviour.
            forwarders.myInt = DataRowFormatter.Instance.ToIntIfTruthy;
            forwarders.myDouble = DataRowFormatter.Instance.ToDoubleIfTruthy;
            forwarders.myString = DataRowFormatter.Instance.ToStringSafe;
            forwarders.myDate = DataRowFormatter.Instance.ToDateOnly;
            // This reinterprets the stored bytes as UTF-16 code units in the machine's byte order,
            // with no encoding decoder involved. For example, a 10-byte column gives 5 chars, each
            // built from one byte pair.
            Func<byte[], string> bytesToText = (byte[] bytes) =>
            {
                var chars = new char[bytes.Length / sizeof(char)];
                System.Buffer.BlockCopy(bytes, 0, chars, 0, bytes.Length);
                return new string(chars);
            };
            // The delegates from here down are taken from forwarders once, before any station is
            // read. sentControl, alreadySent and the transfer funcs are then reused unchanged for
            // every station and document.
            Action<int> sentControl = forwarders.MarkSent;
            forwarders.QuerySelect = forwarders.QueryTable;
            forwarders.longLbsTbl = forwarders.BuildLongTableName;
            forwarders.shortLbsTbl = forwarders.BuildShortTableName;
            forwarders.strQuery = DataRowFormatter.Instance.BuildSelectWhere;
            forwarders.strQueryFields = DataRowFormatter.Instance.BuildSelectFields;
            // func is evaluated once per station, and only when the connection-type text does not
            // match. It decides whether the COM route is tried at all.
            Func<bool> func = forwarders.HasValidTable;
            Func<object, bool> alreadySent = forwarders.HasResultRows;
            forwarders.SQLFieldSelect = forwarders.ResolveFieldValue;
            Func<object, int> transferDocument = forwarders.TransferDocument;
            Func<object, int> transferLogoDocument = forwarders.TransferLogoDocument;

            // If the database cannot be opened, isLogin is cleared and nothing else runs. There is
            // no retry inside Start.
            if (!OpenDatabase(sqlserverdal))
            {
                isLogin = false;
                return;
            }

            try
            {
                string stationQuery = StringTable.Get(1390);
                // The station rows are walked with an explicit enumerator so that the finally
                // block below can dispose it even if a station throws out of the loop.
                IEnumerator stations = (IEnumerator)GetRowEnumerator(GetRows(GetDataTable(sqlserverdal, stationQuery)));
                try
                {
                    while (MoveNext(stations))
                    {
                        DataRow dataRow = (DataRow)GetCurrentItem(stations);
                        DataTable dt = null;
                        // A failed document query is only logged. dt then stays null and that
                        // station moves on to the row-count check.
                        try
                        {
                            SqlParameter pcNameParameter = new SqlParameter(StringTable.Get(2152), SqlDbType.NChar);
                            // The name value is trimmed before it is bound, because an NChar
                            // parameter compares against fixed-width text.
                            SetParameterValue(pcNameParameter, TrimText((string)GetRowValue(dataRow, StringTable.Get(2176))));
                            dt = sqlserverdal.GetDataTable(StringTable.Get(1834), new SqlParameter[]
                            {
                                pcNameParameter
                            });
                        }
                        catch (Exception ex)
                        {
                            WriteWarningLog(ConcatStrings(StringTable.Get(2198), GetExceptionMessage(ex)));
                        }
                        // Only stations whose document query returned rows get a firmInfo and a
                        // login. A station with zero rows causes no connection attempt.
                        if (GetCollectionCount(GetRows(dt)) != 0)
                        {
                            forwarders.firmInfo = new TFirmInfo();
                            // The casts to short require these columns to hold 16-bit integers.
                            // Any other stored type throws InvalidCastException, which the outer
                            // catch handles and which ends the station loop.
                            SetFirmNumber(forwarders.firmInfo, (short)GetRowValue(dataRow, StringTable.Get(2266)));
                            SetFirmDataNumber(forwarders.firmInfo, (short)GetRowValue(dataRow, StringTable.Get(2282)));
                            SetLogoDatabase(forwarders.firmInfo, TrimText((string)GetRowValue(dataRow, StringTable.Get(2304))));

                            // The connection text is trimmed and upper-cased before the substring
                            // test, so differences in case or surrounding spaces still select the
                            // barCom route.
                            if (ContainsText(ToUpperText(TrimText(info.baglantiTuru)), StringTable.Get(2320)))
                            {
                                // Login happens once per station, before any of its documents are
                                // read, and uses that station's firm and data numbers. If login
                                // fails, all of that station's rows are left untouched and only a
                                // warning is written.
                                if (LoginApplication(barCom, info.username, "", GetFirmNumber(forwarders.firmInfo), GetFirmDataNumber(forwarders.firmInfo), 2144))
                                {
                                    IEnumerator documents = (IEnumerator)GetRowEnumerator(GetRows(dt));
                                    try
                                    {
                                        while (MoveNext(documents))
                                        {
                                            DataRow dr = (DataRow)GetCurrentItem(documents);
                                            try
                                            {
                                                // The connection is checked again for each document.
                                                // A dropped connection silently skips the remaining
                                                // rows instead of failing them.
                                                if (IsConnected(barCom))
                                                {
                                                    // The JSON is taken from a binary column and decoded
                                                    // through bytesToText before it is deserialized into
                                                    // a dynamic object.
                                                    dynamic json = DeserializeJson(bytesToText((byte[])GetRowValue(dr, StringTable.Get(2340))));
                                                    // When alreadySent reports the document as already
                                                    // handled, it is marked sent without sending.
                                                    // Otherwise it is marked only when the transfer
                                                    // returns a positive result, so a failed or zero
                                                    // result keeps it queued.
                                                    if (!alreadySent(json))
                                                    {
                                                        if (transferDocument(json) > 0)
                                                        {
                                                            sentControl((int)GetRowValue(dr, StringTable.Get(2354)));
                                                        }
                                                    }
                                                    else
                                                    {
                                                        sentControl((int)GetRowValue(dr, StringTable.Get(2378)));
                                                    }
                                                    // Clearing json drops the reference to the
                                                    // deserialized document before the next row is read.
                                                    json = null;
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                                WriteWarningLog(ConcatStrings(StringTable.Get(2402), GetExceptionMessage(ex)));
                                            }
                                        }
                                    }
                                    finally
                                    {
                                        IDisposable disposable = documents as IDisposable;
                                        if (disposable != null)
                                        {
                                            disposable.Dispose();
                                        }
                                    }
                                }
                                else
                                {
                                    WriteWarningLog(StringTable.Get(2436));
                                }
                            }
                            else if (func())
                            {
                                // The COM type is looked up by its ProgID for each station, and a
                                // new instance is created each time rather than reused.
                                Type comType = GetTypeFromProgId(StringTable.Get(2592));
                                // The object released for an earlier station is not used again.
                                logoObject = null;
                                try
                                {
                                    logoObject = CreateInstance(comType);
                                }
                                catch (Exception ex)
                                {
                                    WriteLogEntry(ConcatStrings(StringTable.Get(2654), GetExceptionMessage(ex)), EventLogEntryType.Warning);
                                }
                                if (logoObject != null)
                                {
                                    // InvokeLogoLogin calls the login method by name and converts
                                    // its result to bool. A result that cannot be converted
                                    // throws, and the outer catch handles it.
                                    if (InvokeLogoLogin(logoObject, StringTable.Get(2724), info.username, info.password, GetFirmNumber(forwarders.firmInfo), GetFirmDataNumber(forwarders.firmInfo)))
                                    {
                                        IEnumerator logoDocuments = (IEnumerator)GetRowEnumerator(GetRows(dt));
                                        try
                                        {
                                            while (MoveNext(logoDocuments))
                                            {
                                                DataRow dr = (DataRow)GetCurrentItem(logoDocuments);
                                                try
                                                {
                                                    dynamic ready = GetLateBoundMember(logoObject, StringTable.Get(2738));
                                                    // The readiness member is read for each document. A
                                                    // falsy value skips the row without marking it, so
                                                    // the row stays queued for a later run.
                                                    if (ready)
                                                    {
                                                        dynamic json = DeserializeJson(bytesToText((byte[])GetRowValue(dr, StringTable.Get(2760))));
                                                        if (!alreadySent(json))
                                                        {
                                                            if (transferLogoDocument(json) > 0)
                                                            {
                                                                sentControl((int)GetRowValue(dr, StringTable.Get(2774)));
                                                            }
                                                        }
                                                        else
                                                        {
                                                            sentControl((int)GetRowValue(dr, StringTable.Get(2798)));
                                                        }
                                                        json = null;
                                                    }
                                                }
                                                catch (Exception ex)
                                                {
                                                    WriteWarningLog(ConcatStrings(StringTable.Get(2822), GetExceptionMessage(ex)));
                                                }
                                            }
                                        }
                                        finally
                                        {
                                            IDisposable disposable = logoDocuments as IDisposable;
                                            if (disposable != null)
                                            {
                                                disposable.Dispose();
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // When login fails, the message is assembled from two
                                        // members read from the COM object. The static call then
                                        // passes it to a type resolved from a metadata token.
                                        dynamic message = StringTable.Get(2910) + (dynamic)GetLateBoundMember(logoObject, StringTable.Get(2962)) + StringTable.Get(2990);
                                        object logMessage = message + (dynamic)GetLateBoundMember(logoObject, StringTable.Get(2996));
                                        InvokeStaticAction(GetTypeFromHandle(GetTypeHandle(33554434)), StringTable.Get(2856), logMessage);
                                    }

                                    // Disconnecting is attempted only while the object reports
                                    // itself connected. This runs after the document loop and also
                                    // after a failed login.
                                    dynamic connected = GetLateBoundMember(logoObject, StringTable.Get(3036));
                                    if (connected)
                                    {
                                        InvokeLateBoundAction(logoObject, StringTable.Get(3058));
                                    }
                                    // The result of a member invoked on logoObject is passed to a
                                    // static method, and an action is then invoked on what that
                                    // call returns. Both steps run whether or not login succeeded.
                                    object released = InvokeStaticMember(GetTypeFromHandle(GetTypeHandle(16777302)), StringTable.Get(3082), InvokeLateBoundMember(logoObject, StringTable.Get(3114)));
                                    InvokeLateBoundAction(released, StringTable.Get(3130));
                                }
                            }
                            else
                            {
                                // This is reached when the connection text does not match and
                                // HasValidTable returns false. The station's rows stay
                                // unprocessed.
                                WriteLogEntry(StringTable.Get(3142), EventLogEntryType.Warning);
                            }
                        }
                    }
                }
                finally
                {
                    IDisposable disposable = stations as IDisposable;
                    if (disposable != null)
                    {
                        disposable.Dispose();
                    }
                }
                // isLogin becomes true only if every station was walked without an exception
                // escaping to the outer catch.
                isLogin = true;
            }
            catch (Exception ex)
            {
                WriteWarningLog(ConcatStrings(StringTable.Get(3242), GetExceptionMessage(ex)));
                // A restart is requested only when the exception message contains the given text.
                // 60000 is passed through as given, and other errors are just logged.
                if (ContainsText(GetExceptionMessage(ex), StringTable.Get(3266)))
                {
                    RestartService(StringTable.Get(3276), 60000);
                }
            }
        }

        /// <summary>
        /// Both call sites are built on each call. The invoke site binds methodName with four
        /// arguments, and the convert site then turns the returned object into bool.
        /// </summary>
        private static bool InvokeLogoLogin(object logo, string methodName, string userName, string password, int firmNumber, int dataNumber)
        {
            CallSite<Func<CallSite, object, bool>> convertSite = CallSite<Func<CallSite, object, bool>>.Create(Binder.Convert(CSharpBinderFlags.None, typeof(bool), typeof(ClassJson)));
            // The receiver is bound by its runtime type, while the four arguments use their
            // compile-time types. This makes the strings and ints bind exactly as declared.
            CallSite<Func<CallSite, object, string, string, int, int, object>> invokeSite = CallSite<Func<CallSite, object, string, string, int, int, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.None, methodName, null, typeof(ClassJson), new CSharpArgumentInfo[]
            {
                CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null),
                CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
                CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
                CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
                CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null)
            }));
            return convertSite.Target(convertSite, invokeSite.Target(invokeSite, logo, userName, password, firmNumber, dataNumber));
        }

        private static object GetLateBoundMember(object target, string memberName)
        {
            // The member is read by name on the object's runtime type. A missing member throws
            // RuntimeBinderException to the caller.
            CallSite<Func<CallSite, object, object>> site = CallSite<Func<CallSite, object, object>>.Create(Binder.GetMember(CSharpBinderFlags.None, memberName, typeof(ClassJson), new CSharpArgumentInfo[]
            {
                CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)
            }));
            return site.Target(site, target);
        }

        private static object InvokeLateBoundMember(object target, string memberName)
        {
            // This invokes a parameterless method by name and returns its result as object for
            // further late-bound use.
            CallSite<Func<CallSite, object, object>> site = CallSite<Func<CallSite, object, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.None, memberName, null, typeof(ClassJson), new CSharpArgumentInfo[]
            {
                CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)
            }));
            return site.Target(site, target);
        }

        private static void InvokeLateBoundAction(object target, string memberName)
        {
            // ResultDiscarded lets the binder accept methods that return void as well as ones
            // whose result is ignored.
            CallSite<Action<CallSite, object>> site = CallSite<Action<CallSite, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.ResultDiscarded, memberName, null, typeof(ClassJson), new CSharpArgumentInfo[]
            {
                CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)
            }));
            site.Target(site, target);
        }

        private static object InvokeStaticMember(Type type, string memberName, object argument)
        {
            // IsStaticType makes the binder look memberName up as a static method on the given
            // type, instead of on the System.Type instance itself.
            CallSite<Func<CallSite, Type, object, object>> site = CallSite<Func<CallSite, Type, object, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.None, memberName, null, typeof(ClassJson), new CSharpArgumentInfo[]
            {
                CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType | CSharpArgumentInfoFlags.IsStaticType, null),
                CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)
            }));
            return site.Target(site, type, argument);
        }

        private static void InvokeStaticAction(Type type, string memberName, object argument)
        {
            // This behaves like InvokeStaticMember, but the result is discarded, so void static
            // methods bind as well.
            CallSite<Action<CallSite, Type, object>> site = CallSite<Action<CallSite, Type, object>>.Create(Binder.InvokeMember(CSharpBinderFlags.ResultDiscarded, memberName, null, typeof(ClassJson), new CSharpArgumentInfo[]
            {
                CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType | CSharpArgumentInfoFlags.IsStaticType, null),
                CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)
            }));
            site.Target(site, type, argument);
        }
    }
}
