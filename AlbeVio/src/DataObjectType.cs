namespace AlbeVio
{
    /// <summary>
    /// The kinds of document that NewDataObject makes.
    /// </summary>
    public enum DataObjectType
    {
        doSalesInvoice,
        doPurchInvoice,
        doMaterialSlip,
        doSalesDispatch,
        doPurchDispatch,
        doARAPVoucher,
        doSafeDepositTrans,
        doChqBill,
        doChqReceipt,
        doCQPnRoll,
        doSalesOrderSlip,
        doPurchOrderSlip,
        doDemand
    }
}
