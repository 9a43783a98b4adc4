/*
 * Builds an in-memory list of rows, each a Fields collection whose columns come from one table of
 * the data schema, chosen by name in the constructor. AppendLine adds a row with every value set
 * to DBNull and its sequence numbered from one. For the pos_transaction and pos_transaction_line
 * tables it also hooks the linetype and lineno fields to OnLineFieldChanged. That handler
 * remembers the logref of a linetype 0 line and writes it into rel_logref when linetype 2 with
 * lineno 0 arrives. The handler always works on the newest row, DS[ItemIndex], not on the row
 * whose field raised the event.
 */
using System;
using System.Data;
using System.Linq;
using System.Runtime.InteropServices;
namespace AlbeVio
{
    [ClassInterface(ClassInterfaceType.None)]
    public class DataFields : IDataFields
    {
        int LastLogref;
        int lineType;
        int lineNo;
        private string[] LineTableName;
        int ItemIndex;
        public Fields[] DS;
        DataTable table;

        public IFields[] GetFields()
        {
            return DS;
        }
        public DataFields(string LineName)
        {
            enumTables Linetypes;
            // Enum.Parse throws if LineName is not an enumTables member name, and the member's
            // numeric value indexes the schema's Tables, so enum order must match table order.
            Linetypes = (enumTables)Enum.Parse(typeof(enumTables), LineName);
            table = VelmevikApplication.objSqlServerDAL.GetDataShema().Tables[(int)Linetypes];
            LastLogref = 0;
            // -1 means "not yet seen" for both lineType and lineNo, so OnLineFieldChanged waits
            // until both have been reported.
            lineType = -1;
            LineTableName = new string[]{"pos_transaction","pos_transaction_line"};
            ItemIndex = -1;
            lineNo = -1;
            DS = new Fields[0];
          }
        /// <summary>
        /// lineType and lineNo are shared across all rows and cleared once both are known, so each
        /// pair is judged once.
        /// </summary>
        void OnLineFieldChanged(object sender, BusinessObjectEventArgs eventArgs)
            
        {
            if (eventArgs.PropertyName.Equals("linetype"))
                lineType = (int)eventArgs.objValue;

            if (eventArgs.PropertyName.Equals("lineno"))
                lineNo = (int)eventArgs.objValue;

            if ((lineType != -1) && (lineNo != -1))
            {
                // Example: linetype 2 then lineno 0 copies the stored LastLogref into the newest
                // row's rel_logref.
                if ((lineType == 2) && (lineNo == 0))
                    DS[ItemIndex].DBFieldByName("rel_logref").Value = LastLogref;

                lineType = -1;
                lineNo = -1;
            }

            // This runs after the reset above, so it only fires while a linetype 0 waits for its
            // lineno.
            if (lineType == 0)
                LastLogref = DS[ItemIndex].DBFieldByName("logref").AsInteger;
        }

        public IFields this[int linenr]
        {
            get
            {
                return DS[linenr];
            }
        }

        public int RecordCount
        {
            get
            {
                return DS.Length; 
            }
        }
        public void AppendLine()
        {
            // ItemIndex starts at -1, so the first call fills DS[0] and gives it sequence 1.
            ItemIndex++;
            Array.Resize<Fields>(ref DS, DS.Length + 1);
            DS[ItemIndex] = new Fields();

            foreach (DataColumn dc in table.Columns)
            {
                DS[ItemIndex].Add(new Field() { Name = dc.ColumnName, Value = DBNull.Value, Type = dc.DataType });
                if (dc.ColumnName == "sequence")
                    DS[ItemIndex].DBFieldByName(dc.ColumnName).Value = ItemIndex + 1;

                // Rows of other tables get only the sequence number; the hooks and numbering below
                // apply to the two line tables.
                if (!LineTableName.Contains(table.TableName))
                    continue;

                if (dc.ColumnName == "linetype" || dc.ColumnName == "lineno")
                    DS[ItemIndex].FList[DS[ItemIndex].FList.FindIndex(p => p.Name == dc.ColumnName)].OnChanged += OnLineFieldChanged;

                if (dc.ColumnName == "systemupdated")
                    DS[ItemIndex].DBFieldByName(dc.ColumnName).Value = ItemIndex + 1;

                if (dc.ColumnName == "sequence")
                    DS[ItemIndex].DBFieldByName("sequence").Value = ItemIndex + 1;
            }
        }
    }
}
