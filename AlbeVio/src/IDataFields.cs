namespace AlbeVio
{
    /// <summary>
    /// The lines of one line table.
    /// </summary>
    public interface IDataFields
    {
        void AppendLine();
        IFields this[int linenr] { get; }
        int RecordCount { get; }
        IFields[] GetFields();
    }
}
