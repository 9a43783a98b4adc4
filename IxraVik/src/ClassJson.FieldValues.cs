/*
 * Looks up one display value for a record reference: the field name picks which table and column
 * to read, lref is spliced into the query condition, and for some fields ltype picks among
 * alternative tables. Each lookup builds query text with strQuery, passing the table name through
 * shortLbsTbl or longLbsTbl in every branch but one. It then runs the query with QuerySelect and
 * reads the named column of the first returned row. A reference of 0, or a field name that matches
 * no branch, yields an empty string.
 */
using System;

namespace IxraVik
{
    public partial class ClassJson
    {
        private sealed partial class CallForwarders
        {
            /// <summary>
            /// The field-name tests are separate ifs, not else-ifs, so every test runs; if more
            /// than one matched, the value from the last matching branch is the one returned.
            /// </summary>
            internal string ResolveFieldValue(string XmlFieldName, int lref, int ltype)
            {
                string fieldvalue = "";

                string tselecty = "";
                // Zero counts as no reference: no query runs, so callers get an empty string
                // instead of an error from a missing row.
                if (lref == 0)
                {
                    return fieldvalue;
                }

                if (string.Equals(XmlFieldName, StringTable.Get(17158)))
                {
                    // The condition is a string-table prefix, the decimal reference and a suffix
                    // joined together, so for lref 42 the digits 42 sit between them. Rows[0]
                    // needs at least one row; an empty result raises an exception that is not
                    // caught here and reaches the caller.
                    tselecty = this.strQuery(shortLbsTbl(StringTable.Get(17180)), StringTable.Get(17200) + lref.ToString() + StringTable.Get(17228));
                    fieldvalue = QuerySelect(tselecty).Rows[0][StringTable.Get(17234)].ToString();
                }

                if (string.Equals(XmlFieldName, StringTable.Get(17246)))
                {
                    tselecty = this.strQuery(shortLbsTbl(StringTable.Get(17272)), StringTable.Get(17288) + lref.ToString() + StringTable.Get(17316));
                    fieldvalue = QuerySelect(tselecty).Rows[0][StringTable.Get(17322)].ToString();
                }

                if (string.Equals(XmlFieldName, StringTable.Get(17334)))
                {
                    // Only ltype 5 builds the first query here; for any other type tselecty keeps
                    // whatever value it already had, and any exception from running it is
                    // swallowed below.
                    if (ltype.Equals(5))
                    {
                        tselecty = this.strQuery(shortLbsTbl(StringTable.Get(17362)), StringTable.Get(17382) + lref.ToString() + StringTable.Get(17458));
                    }

                    try
                    {
                        // Two-step lookup: a column of the first query's first row goes into the
                        // second query's condition, and the second query's first row supplies the
                        // result. A failure in either step leaves fieldvalue as it was.
                        tselecty = this.strQuery(shortLbsTbl(StringTable.Get(17464)), StringTable.Get(17482) + QuerySelect(tselecty).Rows[0][StringTable.Get(17510)].ToString() + StringTable.Get(17534));
                        fieldvalue = QuerySelect(tselecty).Rows[0][StringTable.Get(17540)].ToString();
                    }
                    catch
                    {
                    }
                }

                if (string.Equals(XmlFieldName, StringTable.Get(17552)))
                {
                    // This is the only branch that passes the table name to strQuery as is,
                    // without shortLbsTbl or longLbsTbl.
                    tselecty = this.strQuery(StringTable.Get(17582), StringTable.Get(17614) + lref.ToString() + StringTable.Get(17642));
                    try
                    {
                        fieldvalue = QuerySelect(tselecty).Rows[0][StringTable.Get(17648)].ToString();
                    }
                    catch (Exception)
                    {
                        // A failed query or missing row gives a fixed fallback from the string
                        // table instead of passing the error on.
                        fieldvalue = StringTable.Get(17660);
                    }
                }

                if (string.Equals(XmlFieldName, StringTable.Get(17666)))
                {
                    tselecty = this.strQuery(shortLbsTbl(StringTable.Get(17698)), StringTable.Get(17716) + lref.ToString() + StringTable.Get(17744));
                    fieldvalue = QuerySelect(tselecty).Rows[0][StringTable.Get(17750)].ToString();
                }

                if (string.Equals(XmlFieldName, StringTable.Get(17768)))
                {
                    // ltype 0 and 1 share one table, while 2 and 4 each use their own; any other
                    // type leaves fieldvalue unchanged, normally empty.
                    if (ltype.Equals(0) || ltype.Equals(1))
                    {
                        tselecty = this.strQuery(shortLbsTbl(StringTable.Get(17806)), StringTable.Get(17820) + lref.ToString() + StringTable.Get(17848));
                        fieldvalue = QuerySelect(tselecty).Rows[0][StringTable.Get(17854)].ToString();
                    }

                    if (ltype.Equals(2))
                    {
                        tselecty = this.strQuery(shortLbsTbl(StringTable.Get(17866)), StringTable.Get(17884) + lref.ToString() + StringTable.Get(17912));
                        fieldvalue = QuerySelect(tselecty).Rows[0][StringTable.Get(17918)].ToString();
                    }

                    if (ltype.Equals(4))
                    {
                        tselecty = this.strQuery(shortLbsTbl(StringTable.Get(17930)), StringTable.Get(17948) + lref.ToString() + StringTable.Get(17976));
                        fieldvalue = QuerySelect(tselecty).Rows[0][StringTable.Get(17982)].ToString();
                    }
                }

                // Same single-query pattern with its own table and column; an empty result again
                // raises out of Rows[0].
                if (string.Equals(XmlFieldName, StringTable.Get(17994)))
                {
                    tselecty = this.strQuery(shortLbsTbl(StringTable.Get(18020)), StringTable.Get(18036) + lref.ToString() + StringTable.Get(18064));
                    fieldvalue = QuerySelect(tselecty).Rows[0][StringTable.Get(18070)].ToString();
                }

                if (string.Equals(XmlFieldName, StringTable.Get(18082)))
                {
                    tselecty = this.strQuery(shortLbsTbl(StringTable.Get(18110)), StringTable.Get(18128) + lref.ToString() + StringTable.Get(18156));
                    fieldvalue = QuerySelect(tselecty).Rows[0][StringTable.Get(18162)].ToString();
                }

                if (string.Equals(XmlFieldName, StringTable.Get(18174)))
                {
                    tselecty = this.strQuery(shortLbsTbl(StringTable.Get(18202)), StringTable.Get(18222) + lref.ToString() + StringTable.Get(18250));
                    fieldvalue = QuerySelect(tselecty).Rows[0][StringTable.Get(18256)].ToString();
                }

                if (string.Equals(XmlFieldName, StringTable.Get(18268)))
                {
                    tselecty = this.strQuery(shortLbsTbl(StringTable.Get(18298)), StringTable.Get(18318) + lref.ToString() + StringTable.Get(18346));
                    fieldvalue = QuerySelect(tselecty).Rows[0][StringTable.Get(18352)].ToString();
                }

                if (string.Equals(XmlFieldName, StringTable.Get(18364)))
                {
                    tselecty = this.strQuery(shortLbsTbl(StringTable.Get(18386)), StringTable.Get(18406) + lref.ToString() + StringTable.Get(18434));
                    fieldvalue = QuerySelect(tselecty).Rows[0][StringTable.Get(18440)].ToString();
                }

                if (string.Equals(XmlFieldName, StringTable.Get(18452)))
                {
                    // Only types 1 and 2 are handled here, and both go through longLbsTbl instead
                    // of shortLbsTbl; other types leave fieldvalue unchanged.
                    if (ltype.Equals(2))
                    {
                        tselecty = this.strQuery(longLbsTbl(StringTable.Get(18482)), StringTable.Get(18502) + lref.ToString() + StringTable.Get(18530));
                        fieldvalue = QuerySelect(tselecty).Rows[0][StringTable.Get(18536)].ToString();
                    }

                    if (ltype.Equals(1))
                    {
                        tselecty = this.strQuery(longLbsTbl(StringTable.Get(18548)), StringTable.Get(18568) + lref.ToString() + StringTable.Get(18596));
                        fieldvalue = QuerySelect(tselecty).Rows[0][StringTable.Get(18602)].ToString();
                    }
                }

                // Last branch, so if its name matches, its value replaces anything an earlier
                // branch assigned.
                if (string.Equals(XmlFieldName, StringTable.Get(18614)))
                {
                    tselecty = this.strQuery(shortLbsTbl(StringTable.Get(18642)), StringTable.Get(18660) + lref.ToString() + StringTable.Get(18688));
                    fieldvalue = QuerySelect(tselecty).Rows[0][StringTable.Get(18694)].ToString();
                }

                // Reached only when no uncaught exception occurred; holds the last assigned value
                // or the initial empty string.
                return fieldvalue;
            }
        }
    }
}
