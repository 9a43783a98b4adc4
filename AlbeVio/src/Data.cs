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
        private int rowLine = 0;
        public DataTable table;
        private DataObjectType process;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private IFields fieldSet;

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
                var ret = errorInfo;
                return ret;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Data(DataObjectType DataType)
        {
            // New() adds one to this, so the first New() leaves it at 0; the field's own initial
            // value is overwritten here.
            rowLine = -1;
            process = DataType;
            // Without a login, no switch case runs and table stays null, so a later New() fails on
            // table.Columns. Any kind not listed below leaves table null the same way.
            if (VelmevikApplication.isLogin)
            {
                switch (process)
                {
                    // Kinds that share a case get the same layout from selectDataTable, so their
                    // Fields carry the same column names and types.
                    case DataObjectType.doMaterialSlip:
                    case DataObjectType.doPurchDispatch:
                    case DataObjectType.doSalesDispatch:
                        {
                            table = (DataTable)VelmevikApplication.objSqlServerDAL.selectDataTable(1);
                            break;
                        }

                    case DataObjectType.doChqBill:
                    case DataObjectType.doChqReceipt:
                        {
                            table = (DataTable)VelmevikApplication.objSqlServerDAL.selectDataTable(8);
                            break;
                        }

                    case DataObjectType.doPurchInvoice:
                    case DataObjectType.doSalesInvoice:
                        {
                            table = (DataTable)VelmevikApplication.objSqlServerDAL.selectDataTable(0);
                            break;
                        }

                    case DataObjectType.doCQPnRoll:
                        {
                            table = (DataTable)VelmevikApplication.objSqlServerDAL.selectDataTable(10);
                            break;
                        }

                    case DataObjectType.doSafeDepositTrans:
                        {
                            table = (DataTable)VelmevikApplication.objSqlServerDAL.selectDataTable(7);
                            break;
                        }

                    case DataObjectType.doARAPVoucher:
                        {
                            table = (DataTable)VelmevikApplication.objSqlServerDAL.selectDataTable(5);
                            break;
                        }

                    case DataObjectType.doDemand:
                        {
                            table = (DataTable)VelmevikApplication.objSqlServerDAL.selectDataTable(16);
                            break;
                        }
                }
            }

            // DataFields starts empty and is only filled by New().
            DataFields = new Fields();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void New()
        {
            // Each call starts a fresh record, so its fields are the ones found by name.
            DataFields = new Fields();
            foreach (DataColumn dc in table.Columns)
            {
                var dataString = new Field();
                dataString.Name = dc.ColumnName;
                dataString.Value = DBNull.Value;
                dataString.Type = dc.DataType;
                DataFields.Add(dataString);
            }

            // Counts the calls to New(): -1 before any call, 0 after the first, 1 after the
            // second.
            rowLine += 1;
        }

        public IFields DataFields
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return fieldSet; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { fieldSet = value; }
        }
    }
}
