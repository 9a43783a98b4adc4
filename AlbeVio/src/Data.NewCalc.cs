/*
 * Recomputes per-line amounts and running totals for the document's lines, then passes the totals
 * on. It first picks the line table from the process type and zeroes a field on certain delivery
 * rows. It then walks the chosen lines and writes rounded amounts back into each one. For each
 * line, matched discount rows are applied one after another to a running amount, and each delivery
 * row's percentage then takes a share of what is left. Per-rate sums go into the VatGroup table,
 * and the rounded total is rebuilt from it after every line; all sums gather in one CalcTotals
 * object that is handed to CalculateTotals.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace AlbeVio
{
    public partial class Data : IData
    {
        #region Methods

        /// <summary>
        /// NoInlining keeps this method as its own frame in stack traces and profilers instead of
        /// being folded into its callers.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void NewCalc(int lineref, bool belgePerakende)
        {
            IEnumerable<IFields> secilenDelivery;
            IEnumerable<IFields> secilenLines;
            IEnumerable<IFields> secilendelTotLines;
            int tableIndex;
            double brutWithDiscounts;
            double roundedKdvTotal;
            double endirim;
            double satirIndirimToplam;

            // One CalcTotals instance carries every running sum for this call, and each counter
            // starts at zero so nothing carries over from an earlier call.
            CalcTotals totals = new CalcTotals();
            totals.Owner = this;
            totals.belgePerakende = belgePerakende;
            totals.lineref = lineref;
            totals.GenelIndToplam = 0;
            totals.SatirIndToplam = 0;
            totals.GrossTotal = 0;
            totals.ToplamKdv = 0;
            totals.ToplamIndirim = 0;
            totals.Toplam = 0;
            totals.Net = 0;
            totals.ToplamIndArtiToplam = 0;
            totals.TotalDiscounted = 0;
            totals.TotalForVatamnt = 0;
            totals.TotalDepozito = 0;
            totals.tmpTopla = 0;
            totals.TotalPromotions = 0;
            totals.VatGroup = null;

            brutWithDiscounts = 0;
            endirim = 0;
            // VatGroup is set to null just above and InitVatGroupColumns runs before any line is
            // read; the line loop later calls Select, NewRow and Rows.Add on it.
            totals.InitVatGroupColumns();

            // STLINE is the default table, and the two order-slip process types switch to
            // ORFLINE2; every later query uses this same tableIndex.
            tableIndex = (int)enumTables.STLINE;
            if (process == DataObjectType.doSalesOrderSlip || process == DataObjectType.doPurchOrderSlip)
            {
                tableIndex = (int)enumTables.ORFLINE2;
            }

            // Where is deferred, so secilenDelivery is re-run each time it is enumerated, both
            // here and inside the line loop, and reads field values as they are at that moment.
            secilenDelivery = DataFields.TList[tableIndex].FirstLines.Where(e =>
                FieldAccessor.GetAsInteger(FieldAccessor.GetField(e, AccessGate.Strings.lELFS242Y(30094))) == 2 &&
                FieldAccessor.GetAsInteger(FieldAccessor.GetField(e, AccessGate.Strings.lELFS242Y(30114))) == 1);

            foreach (Fields item in secilenDelivery)
            {
                // The zero is boxed as a double (0d); (double) unboxing casts throw on a boxed
                // int.
                item[AccessGate.Strings.lELFS242Y(122)].Value = 0d;
            }

            // With lineref 0 the whole document is recalculated, so ResetTotals runs first; a
            // nonzero lineref skips it.
            if (totals.lineref == 0)
            {
                totals.ResetTotals();
            }

            satirIndirimToplam = 0;

            // lineref 0 takes every line whose selector fields equal 0, 4 or 5; otherwise only
            // lines accepted by totals.IsLineReferenceMatch are processed.
            if (totals.lineref == 0)
            {
                secilenLines = DataFields.TList[tableIndex].FirstLines.Where(e =>
                    FieldAccessor.GetAsInteger(FieldAccessor.GetField(e, AccessGate.Strings.lELFS242Y(30136))) == 0 ||
                    FieldAccessor.GetAsInteger(FieldAccessor.GetField(e, AccessGate.Strings.lELFS242Y(30156))) == 4 ||
                    FieldAccessor.GetAsInteger(FieldAccessor.GetField(e, AccessGate.Strings.lELFS242Y(30176))) == 5);
            }
            else
            {
                secilenLines = DataFields.TList[tableIndex].FirstLines.Where(totals.IsLineReferenceMatch);
            }

            foreach (Fields line in secilenLines)
            {
                // The holder binds the current line, and its MatchesRecord is later the filter
                // that picks this line's discount rows.
                LineItemHolder holder = new LineItemHolder();
                holder.items = line;
                Fields fields = holder.items;

                // The base amount is found in one of two ways. If the flag is not 1, two fields
                // are multiplied, e.g. 3 × 12.50 = 37.50. If it is 1, the product is stored and
                // then divided by (100 + rate) / 100, so 118 at rate 18 gives 118 / 1.18 = 100.
                if ((int)fields[AccessGate.Strings.lELFS242Y(136)].Value != 1)
                {
                    brutWithDiscounts = (double)fields[AccessGate.Strings.lELFS242Y(152)].Value * (double)fields[AccessGate.Strings.lELFS242Y(168)].Value;
                    fields[AccessGate.Strings.lELFS242Y(182)].Value = RoundToNearest(brutWithDiscounts, 2);
                    endirim = brutWithDiscounts * ((double)fields[AccessGate.Strings.lELFS242Y(196)].Value / 100);
                    fields[AccessGate.Strings.lELFS242Y(206)].Value = (double)fields[AccessGate.Strings.lELFS242Y(228)].Value;
                    fields[AccessGate.Strings.lELFS242Y(242)].Value = (double)fields[AccessGate.Strings.lELFS242Y(260)].Value;
                    fields[AccessGate.Strings.lELFS242Y(274)].Value = RoundToNearest(endirim, 2);
                    totals.GrossTotal += (double)fields[AccessGate.Strings.lELFS242Y(292)].Value;
                }
                else
                {
                    fields[AccessGate.Strings.lELFS242Y(306)].Value = (double)fields[AccessGate.Strings.lELFS242Y(320)].Value * (double)fields[AccessGate.Strings.lELFS242Y(336)].Value;
                    brutWithDiscounts = (double)fields[AccessGate.Strings.lELFS242Y(350)].Value / ((100 + (double)fields[AccessGate.Strings.lELFS242Y(364)].Value) / 100);
                    fields[AccessGate.Strings.lELFS242Y(374)].Value = RoundToNearest(brutWithDiscounts, 2);
                    fields[AccessGate.Strings.lELFS242Y(396)].Value = (double)fields[AccessGate.Strings.lELFS242Y(414)].Value;
                    endirim = brutWithDiscounts * ((double)fields[AccessGate.Strings.lELFS242Y(436)].Value / 100);
                    fields[AccessGate.Strings.lELFS242Y(446)].Value = RoundToNearest(endirim, 2);
                    // This branch adds the computed amount rounded to 5 decimals, whereas the
                    // other branch adds a stored field.
                    totals.GrossTotal += RoundToNearest(brutWithDiscounts, 5);
                }

                // Reset for each line so the sum of that line's discount rows starts from zero.
                satirIndirimToplam = 0;

                // Only lines with selector 0 or 4 get discount rows and delivery-row shares; other
                // lines go straight on to the deposit and rate sums.
                if ((int)fields[AccessGate.Strings.lELFS242Y(464)].Value == 0 || (int)fields[AccessGate.Strings.lELFS242Y(484)].Value == 4)
                {
                    double satT = 0;
                    int sado = 0;
                    var tt = DataFields.TList[tableIndex].FirstLines.Where(holder.MatchesRecord);

                    // Discount rows cascade: each percentage applies to what is left after the
                    // rows before it. For example, 200 with 10% then 5% gives 20 (leaving 180),
                    // then 9 (leaving 171), so satirIndirimToplam ends at 29. The line's fields
                    // are rewritten on every row, so the values from the last row remain.
                    foreach (Fields discountLine in tt)
                    {
                        double satirIndirim = brutWithDiscounts * ((double)discountLine[AccessGate.Strings.lELFS242Y(504)].Value / 100);
                        discountLine[AccessGate.Strings.lELFS242Y(522)].Value = RoundToNearest(satirIndirim, 2);
                        brutWithDiscounts -= satirIndirim;
                        endirim = brutWithDiscounts * ((double)fields[AccessGate.Strings.lELFS242Y(536)].Value / 100);
                        fields[AccessGate.Strings.lELFS242Y(546)].Value = RoundToNearest(brutWithDiscounts, 2);
                        fields[AccessGate.Strings.lELFS242Y(568)].Value = (double)fields[AccessGate.Strings.lELFS242Y(586)].Value;
                        fields[AccessGate.Strings.lELFS242Y(608)].Value = RoundToNearest(endirim, 2);
                        satirIndirimToplam += satirIndirim;
                        fields[AccessGate.Strings.lELFS242Y(626)].Value = RoundToNearest(satirIndirimToplam, 2);
                        fields[AccessGate.Strings.lELFS242Y(646)].Value = (double)fields[AccessGate.Strings.lELFS242Y(666)].Value;
                        satT += (double)discountLine[AccessGate.Strings.lELFS242Y(686)].Value;
                        sado++;

                        // On the last discount row (Count() re-runs the query), a shortfall of the
                        // summed row values satT against the line's value is added to that row.
                        // Rows of 9.99 and 4.99 against 15.00 get 0.02 more; an excess is left as
                        // it is.
                        if (sado == tt.Count())
                        {
                            if (satT < (double)fields[AccessGate.Strings.lELFS242Y(700)].Value)
                            {
                                discountLine[AccessGate.Strings.lELFS242Y(720)].Value = (double)discountLine[AccessGate.Strings.lELFS242Y(734)].Value + ((double)fields[AccessGate.Strings.lELFS242Y(748)].Value - satT);
                            }
                        }

                        totals.SatirIndToplam += (double)discountLine[AccessGate.Strings.lELFS242Y(768)].Value;
                    }

                    // Each delivery row's percentage then takes a further cascading share of what
                    // remains, e.g. 171 at 2% gives 3.42 and leaves 167.58. The rounded share is
                    // added onto a delivery-row field and a line field, while GenelIndToplam adds
                    // the unrounded share.
                    foreach (Fields delivery in secilenDelivery)
                    {
                        double genelIndirim = brutWithDiscounts * ((double)delivery[AccessGate.Strings.lELFS242Y(782)].Value / 100);
                        delivery[AccessGate.Strings.lELFS242Y(800)].Value = (double)delivery[AccessGate.Strings.lELFS242Y(814)].Value + RoundToNearest(genelIndirim, 2);
                        brutWithDiscounts -= genelIndirim;
                        endirim = brutWithDiscounts * ((double)fields[AccessGate.Strings.lELFS242Y(828)].Value / 100);
                        fields[AccessGate.Strings.lELFS242Y(838)].Value = RoundToNearest(brutWithDiscounts, 2);
                        fields[AccessGate.Strings.lELFS242Y(860)].Value = (double)fields[AccessGate.Strings.lELFS242Y(878)].Value;
                        fields[AccessGate.Strings.lELFS242Y(900)].Value = RoundToNearest(endirim, 2);
                        fields[AccessGate.Strings.lELFS242Y(918)].Value = (double)fields[AccessGate.Strings.lELFS242Y(938)].Value + RoundToNearest(genelIndirim, 2);
                        fields[AccessGate.Strings.lELFS242Y(958)].Value = (double)fields[AccessGate.Strings.lELFS242Y(978)].Value;
                        totals.GenelIndToplam += genelIndirim;
                    }
                }

                // Lines whose selector equals 5 also add to TotalDepozito.
                if ((int)fields[AccessGate.Strings.lELFS242Y(998)].Value == 5)
                {
                    totals.TotalDepozito += (double)fields[AccessGate.Strings.lELFS242Y(1018)].Value;
                }

                totals.TotalForVatamnt += (double)fields[AccessGate.Strings.lELFS242Y(1036)].Value;
                var containsKey = false;
                double vatRate = (double)fields[AccessGate.Strings.lELFS242Y(1068)].Value;
                // Lines are grouped by rate. The rate is written in the invariant culture so that
                // 0.5 stays "0.5" in the filter expression under any current culture. A matching
                // row gets the line's amount added; if none matches, a new row holding rate and
                // amount is appended.
                foreach (DataRow rw in totals.VatGroup.Select(AccessGate.Strings.lELFS242Y(1054) + vatRate.ToString(System.Globalization.CultureInfo.InvariantCulture)))
                {
                    rw[AccessGate.Strings.lELFS242Y(1078)] = (double)rw[AccessGate.Strings.lELFS242Y(1100)] + (double)fields[AccessGate.Strings.lELFS242Y(1122)].Value;
                    containsKey = true;
                }

                if (!containsKey)
                {
                    var newrow = totals.VatGroup.NewRow();
                    newrow[AccessGate.Strings.lELFS242Y(1144)] = (double)fields[AccessGate.Strings.lELFS242Y(1154)].Value;
                    newrow[AccessGate.Strings.lELFS242Y(1164)] = (double)fields[AccessGate.Strings.lELFS242Y(1186)].Value;
                    totals.VatGroup.Rows.Add(newrow);
                }

                // The total is rebuilt from every group after each line as sum × rate / 100, and
                // rounded once: groups 100 at 18 and 50 at 8 give 18 + 4 = 22.
                double kdvtotal = 0;

                foreach (DataRow rw in totals.VatGroup.Rows)
                {
                    kdvtotal += (double)rw[AccessGate.Strings.lELFS242Y(1208)] * ((double)rw[AccessGate.Strings.lELFS242Y(1230)] / 100);
                }

                roundedKdvTotal = RoundToNearest(kdvtotal, 2);
                totals.ToplamKdv = roundedKdvTotal;

                // If the rounded total exceeds TotalForVatamnt, the current line's field is raised
                // by the difference, rounded to 2 decimals.
                if (roundedKdvTotal > totals.TotalForVatamnt)
                {
                    fields[AccessGate.Strings.lELFS242Y(1240)].Value = RoundToNearest((double)fields[AccessGate.Strings.lELFS242Y(1258)].Value + (roundedKdvTotal - totals.TotalForVatamnt), 2);
                }

                // For belgePerakende, tmpTopla gathers line values only while the discount-row and
                // delivery-row sums so far round to 0; once either is nonzero, later lines are not
                // added.
                if (totals.belgePerakende)
                {
                    if (RoundToNearest(totals.SatirIndToplam + totals.GenelIndToplam, 2) == 0)
                    {
                        totals.tmpTopla += (double)fields[AccessGate.Strings.lELFS242Y(1276)].Value;
                    }
                }
            }

            // Whatever lineref is, every line in the table whose selector equals 1 has its DB
            // field summed into TotalPromotions.
            secilendelTotLines = DataFields.TList[tableIndex].FirstLines.Where(e =>
                FieldAccessor.GetAsInteger(FieldAccessor.GetField(e, AccessGate.Strings.lELFS242Y(30196))) == 1);

            foreach (IFields item in secilendelTotLines)
            {
                totals.TotalPromotions += (double)item.DBFieldByName(AccessGate.Strings.lELFS242Y(1290)).Value;
            }

            // CalculateTotals runs last, once every line field and running sum above has been
            // written.
            totals.CalculateTotals();
        }

        #endregion
    }
}
