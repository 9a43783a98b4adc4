using System.Collections.Generic;

namespace AlbeVio
{
    public delegate void BusinessObjectEventHandler(object sender, BusinessObjectEventArgs eventArgs);

    /// <summary>
    /// One field of a record, or, for a line table, the holder of its lines.
    /// </summary>
    public interface IField
    {
        string Name { get; set; }
        object Value { get; set; }
        System.Type Type { get; set; }
        int AsInteger { get; }
        IDataFields Lines { get; }
        IEnumerable<IFields> FirstLines { get; }
        event BusinessObjectEventHandler OnChanged;
    }
}
