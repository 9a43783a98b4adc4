namespace AlbeVio
{
    /// <summary>
    /// One document: its header fields, their line tables, and saving them.
    /// </summary>
    public interface IData
    {
        void New();
        IFields DataFields { get; set; }
        void Post();
        string ErrorMessage { get; }
    }
}
