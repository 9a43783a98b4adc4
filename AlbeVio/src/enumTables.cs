namespace AlbeVio
{
    /// <summary>
    /// The tables the documents use. A member's value is its table's index in the schema
    /// DataSet, and its name is the name SqlServerDAL.LogoTable turns into the table name.
    /// </summary>
    public enum enumTables
    {
        INVOICE = 0,
        STFICHE = 1,
        STLINE = 2,
        pos_transaction = 3,
        pos_transaction_line = 4,
        CLFICHE = 5,
        CLFLINE = 6,
        KSLINES = 7,
        CSROLL = 8,
        ORFLINE2 = 9,
        CQPNROLL = 10,
        ORFICHE = 11,
        CSTRANS = 12,
        BNFICHE = 13,
        BNFLINE = 14,
        FCREQLNS = 15,
        DEMANDFICHE = 16
    }
}
