/*
 * Wraps one database table chosen by a document type and hands out blank records for it. The
 * constructor maps the type to a table through the shared data access object, but only while the
 * application reports a login. If the type is not listed or there is no login, table stays null.
 * New reads that table's columns to build a fresh field set and advances a row counter, so table
 * must be loaded before New is called. Error text is held privately and exposed read-only through
 * ErrorMessage.
 */
using System;
using System.Data;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace AlbeVio
{
    [ClassInterface(ClassInterfaceType.None)]
    public partial class Data : IData
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string errorText;
        /// <summary>
        /// The initial 0 is overwritten with -1 by the constructor, so the first New brings it to 0
        /// and the second to 1.
        /// </summary>
        private int rowLine = 0;
        /// <summary>
        /// Public and assigned only in the constructor; null when no case matched or no login was
        /// reported.
        /// </summary>
        public DataTable table;
        private DataObjectType process;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private IFields fieldSet;

        /// <summary>
        /// Private path to the error text; ErrorMessage offers no setter, so nothing outside the
        /// class can write it.
        /// </summary>
        private string errorInfo
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return errorText; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { errorText = value; }
        }

        /// <summary>
        /// Read-only. Post sets it when an insert fails; it is null until then.
        /// </summary>
        public string ErrorMessage
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return errorInfo;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Data(DataObjectType DataType)
        {
            // Starts at -1 so the counter equals the zero-based index of the record begun by the
            // latest New.
            rowLine = -1;
            process = DataType;
            if (VelmevikApplication.isLogin)
            {
                // Several document types share one table; for example, both invoice types load the
                // INVOICE table.
                switch (process)
                {
                    case DataObjectType.doMaterialSlip:
                    case DataObjectType.doPurchDispatch:
                    case DataObjectType.doSalesDispatch:
                        {
                            table = VelmevikApplication.objSqlServerDAL.selectDataTable((int)enumTables.STFICHE);
                            break;
                        }

                    case DataObjectType.doChqBill:
                    case DataObjectType.doChqReceipt:
                        {
                            table = VelmevikApplication.objSqlServerDAL.selectDataTable((int)enumTables.CSROLL);
                            break;
                        }

                    case DataObjectType.doPurchInvoice:
                    case DataObjectType.doSalesInvoice:
                        {
                            table = VelmevikApplication.objSqlServerDAL.selectDataTable((int)enumTables.INVOICE);
                            break;
                        }

                    case DataObjectType.doCQPnRoll:
                        {
                            table = VelmevikApplication.objSqlServerDAL.selectDataTable((int)enumTables.CQPNROLL);
                            break;
                        }

                    case DataObjectType.doSafeDepositTrans:
                        {
                            table = VelmevikApplication.objSqlServerDAL.selectDataTable((int)enumTables.KSLINES);
                            break;
                        }

                    case DataObjectType.doARAPVoucher:
                        {
                            table = VelmevikApplication.objSqlServerDAL.selectDataTable((int)enumTables.CLFICHE);
                            break;
                        }

                    case DataObjectType.doDemand:
                        {
                            table = VelmevikApplication.objSqlServerDAL.selectDataTable((int)enumTables.DEMANDFICHE);
                            break;
                        }
                }
            }

            // Gives DataFields an empty, non-null set even when no table was loaded.
            DataFields = new Fields();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void New()
        {
            // Each call starts a fresh record, so its fields are the ones found by name.
            DataFields = new Fields();
            // Requires table to be loaded; with a null table, reading Columns throws before any
            // field is added.
            foreach (DataColumn dc in table.Columns)
            {
                var field = new Field();
                field.Name = dc.ColumnName;
                // Each field starts as DBNull and takes its column's type, so a field left unset
                // holds DBNull rather than a default of that type.
                field.Value = DBNull.Value;
                field.Type = dc.DataType;
                DataFields.Add(field);
            }

            rowLine += 1;
        }

        /// <summary>
        /// Fields of the current record; New replaces the whole set, so references taken earlier
        /// keep the old fields.
        /// </summary>
        public IFields DataFields
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return fieldSet; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { fieldSet = value; }
        }
    }
}
