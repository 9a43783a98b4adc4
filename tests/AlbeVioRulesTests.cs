/*
 * Checks AlbeVio rules that need no database: rounding, packing clock times, converting between
 * lists and DataTable, looking up fields, change events and the activation answer. Each test
 * builds its own objects, so no test depends on another or on shared state.
 */
using System;
using System.Collections.Generic;
using System.Data;
using AlbeVio;
using Xunit;

namespace Tests
{
    public class AlbeVioRulesTests
    {
        /// <summary>
        /// Row type for the DataTable round trip; its two string properties are what the conversion
        /// must carry there and back.
        /// </summary>
        public class Item
        {
            public string Code { get; set; }
            public string Name { get; set; }
        }

        [Fact]
        public void RoundToNearest_BumpsAFiveByHand_LeavesOthersToMathRound_KeepsShortNumbers()
        {
            Data data = new Data(DataObjectType.doSalesInvoice);
            // The third argument compares to ten decimal places; a trailing five rounds away from
            // zero for both signs, while 2.344 drops to 2.34, and 2.3, already shorter than two
            // decimals, must come back exactly.
            Assert.Equal(2.35, data.RoundToNearest(2.345, 2), 10);
            Assert.Equal(-2.35, data.RoundToNearest(-2.345, 2), 10);
            Assert.Equal(2.34, data.RoundToNearest(2.344, 2), 10);
            Assert.Equal(2.3, data.RoundToNearest(2.3, 2));
        }

        [Fact]
        public void TimeCalc_PacksAndUnpacks_AndShortTextGivesMinusOne()
        {
            Data data = new Data(DataObjectType.doSalesInvoice);
            Assert.Equal(221060608, data.TimeCalc("13:45:30"));
            // The packed integer turns back into hours and minutes only, so the 30 seconds do not
            // appear in the text; text shorter than the full hh:mm:ss form gives -1.
            Assert.Equal("13:45", data.TimeCalc(221060608));
            Assert.Equal(-1, data.TimeCalc("13:4"));
        }

        [Fact]
        public void ToDataTable_ThenToCollection_RoundTrips_AndAnEmptyListGivesNoColumns()
        {
            List<Item> items = new List<Item> { new Item { Code = "A1", Name = "first" }, new Item { Code = "B2", Name = "second" } };
            DataTable table = items.ToDataTable();
            Assert.Equal(2, table.Rows.Count);
            List<Item> back = table.ToCollection<Item>();
            Assert.Equal(new[] { "A1", "B2" }, back.ConvertAll(i => i.Code));
            Assert.Equal("second", back[1].Name);

            // An empty list gives a table with no columns at all, and converting that table back
            // gives an empty list rather than failing.
            DataTable empty = new List<Item>().ToDataTable();
            Assert.Empty(empty.Columns);
            Assert.Empty(empty.ToCollection<Item>());
        }

        [Fact]
        public void FindField_ResolvesTableNamesInTList_FieldNamesInFList_AndMissesToNull()
        {
            Fields fields = new Fields();
            fields.Add(new Field { Name = "FICHENO", Value = "F-1" });
            // Only FICHENO was added, yet STLINE still resolves to a field of that name holding 0;
            // an unknown name gives null, so callers must check the result before using it.
            Assert.Equal("STLINE", fields.FindField("STLINE").Name);
            Assert.Equal(0, fields.FindField("STLINE").Value);
            Assert.Equal("F-1", fields.FindField("FICHENO").Value);
            Assert.Null(fields.FindField("NOSUCHFIELD"));
        }

        [Fact]
        public void OnChanged_CarriesTheAssignedValue()
        {
            Field field = new Field { Name = "AMOUNT" };
            BusinessObjectEventArgs seen = null;
            field.OnChanged += (sender, e) => seen = e;
            // Assigning Value raises OnChanged before the setter returns, so seen is filled when
            // the asserts read it.
            field.Value = 12.5;
            Assert.Equal("AMOUNT", seen.PropertyName);
            Assert.Equal(12.5, seen.objValue);
        }

        [Fact]
        public void ActivationCheck_AnswersFalseWithoutAKey()
        {
            // A freshly created application with no key answers false.
            Assert.False(new VelmevikApplication().ActivationCheck());
        }
    }
}
