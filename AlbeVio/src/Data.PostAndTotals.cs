/*
 * Posts a header record and its lines through the shared SqlServerDAL inside one SQL transaction.
 * Each line is linked to the header by the reference the header insert returns, and a history row
 * is written before commit. The nested helpers serve total calculation: CalcTotals accumulates
 * sums and writes six rounded totals into the owner's header fields, and it and LineItemHolder
 * pair lines by comparing integer reference fields whose names come from AccessGate.Strings.
 */
namespace AlbeVio
{
	using System.EnterpriseServices;
	using System;
	using System.Data;
	using System.Data.SqlClient;
	using System.Runtime.CompilerServices;
	
	public partial class Data : IData
    {
        /// <summary>
        /// Saves the header and the lines of every line table in one transaction, then writes the
        /// history row. When an insert fails, nothing is kept, LOGICALREF stays unset and
        /// ErrorMessage tells why.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Post()
        {
            SqlServerDAL dal = VelmevikApplication.objSqlServerDAL;
            SqlConnection connection = dal.GetConnection();
            // Every Recording call and the history insert share this transaction, so the whole
            // post commits or rolls back together.
            SqlTransaction transaction = connection.BeginTransaction();
            string errMsg;
            // The code treats a return of -1 as a failed insert, with errMsg holding the reason.
            int headerRef = dal.Recording(((Fields)DataFields).FList, dal.LogoTable(table.TableName, false), connection, transaction, out errMsg);
            foreach (IField lineTable in DataFields.TList)
            {
                foreach (Fields line in lineTable.FirstLines)
                {
                    // After a failure the remaining lines are skipped, so errMsg still holds the
                    // failing call's message at rollback.
                    if (headerRef == -1)
                        break;
                    // For a header table named T the link field is TREF; a line without it is
                    // inserted unlinked.
                    IField headerLink = line.DBFieldByName(table.TableName + "REF");
                    if (headerLink != null)
                        headerLink.Value = headerRef;
                    int lineRef = dal.Recording(line.FList, dal.LogoTable(lineTable.Name, false), connection, transaction, out errMsg);
                    if (lineRef == -1)
                        headerRef = -1;
                    else
                        line.DBFieldByName("LOGICALREF").Value = lineRef;
                }
            }

            if (headerRef == -1)
            {
                transaction.Rollback();
                errorInfo = errMsg;
                return;
            }

            // Enum.Parse throws if the table name is not an enumTables member, and that happens
            // before Commit.
            dal.HistoryIns(dal.GetDefinition.UserName, (int)Enum.Parse(typeof(enumTables), table.TableName), headerRef, dal.GetDefinition.UserId, connection, transaction);
            transaction.Commit();
            DataFields.DBFieldByName("LOGICALREF").Value = headerRef;
        }

        /// <summary>
        /// NewCalc's running totals. Field and column names come only through AccessGate.Strings.
        /// </summary>
        private sealed class CalcTotals
        {
            public Data Owner;
            public bool belgePerakende;
            public int lineref;
            public double GenelIndToplam, SatirIndToplam, GrossTotal, ToplamKdv, ToplamIndirim, Toplam, Net,
                ToplamIndArtiToplam, TotalDiscounted, TotalForVatamnt, TotalDepozito, tmpTopla, TotalPromotions;
            /// <summary>
            /// Has two double columns created by InitVatGroupColumns, which must run before rows
            /// are added.
            /// </summary>
            public DataTable VatGroup;

            internal void InitVatGroupColumns()
            {
                VatGroup = new DataTable();
                VatGroup.Columns.Add(AccessGate.Strings.lELFS242Y(1144), typeof(double));
                VatGroup.Columns.Add(AccessGate.Strings.lELFS242Y(1164), typeof(double));
            }

            internal void ResetTotals()
            {
                // Clears only the accumulators; VatGroup, lineref and Owner keep their values.
                GenelIndToplam = SatirIndToplam = GrossTotal = ToplamKdv = ToplamIndirim = Toplam = Net = 0;
                ToplamIndArtiToplam = TotalDiscounted = TotalForVatamnt = TotalDepozito = tmpTopla = TotalPromotions = 0;
            }

            internal bool IsLineReferenceMatch(IFields line)
            {
                // AsInteger reads DBNull as 0, so a lineref of 0 also matches a line whose field
                // is empty.
                return FieldAccessor.GetAsInteger(FieldAccessor.GetField(line, AccessGate.Strings.lELFS242Y(30216))) == lineref;
            }

            internal void CalculateTotals()
            {
                // Example: GrossTotal 100, line discount 10, general discount 5, VAT 17 and
                // promotions 2 give ToplamIndirim 15, TotalDiscounted 85, Toplam 102,
                // ToplamIndArtiToplam 117 and Net 100.
                ToplamIndirim = SatirIndToplam + GenelIndToplam;
                TotalDiscounted = GrossTotal - ToplamIndirim;
                Toplam = TotalDiscounted + ToplamKdv;
                ToplamIndArtiToplam = Toplam + ToplamIndirim;
                Net = Toplam - TotalPromotions;
                IFields header = Owner.DataFields;
                // Each value is rounded to two places by Owner.RoundToNearest; TotalDepozito is
                // written but takes no part in Net.
                FieldAccessor.GetField(header, AccessGate.Strings.lELFS242Y(1310)).Value = Owner.RoundToNearest(GrossTotal, 2);
                FieldAccessor.GetField(header, AccessGate.Strings.lELFS242Y(1330)).Value = Owner.RoundToNearest(ToplamIndirim, 2);
                FieldAccessor.GetField(header, AccessGate.Strings.lELFS242Y(1350)).Value = Owner.RoundToNearest(ToplamKdv, 2);
                FieldAccessor.GetField(header, AccessGate.Strings.lELFS242Y(1370)).Value = Owner.RoundToNearest(TotalPromotions, 2);
                FieldAccessor.GetField(header, AccessGate.Strings.lELFS242Y(1390)).Value = Owner.RoundToNearest(TotalDepozito, 2);
                FieldAccessor.GetField(header, AccessGate.Strings.lELFS242Y(1410)).Value = Owner.RoundToNearest(Net, 2);
            }
        }

        /// <summary>
        /// Holds the line whose discount lines NewCalc is walking.
        /// </summary>
        private sealed class LineItemHolder
        {
            public Fields items;

            internal bool MatchesRecord(IFields line)
            {
                // The line's field named by entry 30236 must equal the held line's field named by
                // entry 30216; two empty fields both read as 0 and match.
                return FieldAccessor.GetAsInteger(FieldAccessor.GetField(line, AccessGate.Strings.lELFS242Y(30236))) ==
                    FieldAccessor.GetAsInteger(FieldAccessor.GetField(items, AccessGate.Strings.lELFS242Y(30216)));
            }
        }

        private static class FieldAccessor
        {
            internal static IField GetField(IFields fields, string name)
            {
                return fields.DBFieldByName(name);
            }

            internal static int GetAsInteger(IField field)
            {
                return field.AsInteger;
            }
        }
	}
}
