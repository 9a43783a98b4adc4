using System.Collections.Generic;

namespace AlbeVio
{
    /// <summary>
    /// The fields of one record; TList holds one field per line table.
    /// </summary>
    public interface IFields
    {
        void Add(IField field);
        IField DBFieldByName(string FieldName);
        List<IField> TList { get; set; }
    }
}
