/*
 * Keeps two lists of named fields behind one lookup: fields added by callers, and one entry per
 * enumTables member with value 0. The indexer, DBFieldByName and FindField all resolve names the
 * same way, so a name equal to an enumTables member is searched only among those seeded entries.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Linq;

namespace AlbeVio
{
    [ClassInterface(ClassInterfaceType.None)]
    public class Fields: IFields
    {
        private List<IField> _FList;

        public List<IField> FList
        {
            get
            {
                return _FList;
            }

            set
            {
                _FList = value;
            }
        }

        private List<IField> _tList;

        public List<IField> TList
        {
            get
            {
                return _tList;
            }

            set
            {
                _tList = value;
            }
        }
        
        public Fields()
        {
            // Both lists exist before seeding, so Add works right after construction.
            FList = new List<IField>();
            TList = new List<IField>();
            foreach (enumTables enumTable in Enum.GetValues(typeof(enumTables)))
            {
                TList.Add(new Field()
                {
                    Name = enumTable.ToString(),
                    Value = 0,
                });
            }
        }

        public void Add(IField field)
        {
            this.FList.Add(field);
        }

        public void AddList(List<IField> fields)
        {
            this.FList.AddRange(fields);
        }

        public IField this[string FieldName]
        {
            get
            {
                return DBFieldByName(FieldName);
            }
        }

        public IField DBFieldByName(string FieldName)
        {
            return FindField(FieldName);
        }

        public IField FindField(string FieldName)
        {
            // Matching is exact and case-sensitive, and an added field named like an enum member
            // can't be reached here.
            if (Enum.GetNames(typeof(enumTables)).Any(enumVal => enumVal == FieldName))
            {
                try
                {
                    // A missing name makes FindIndex return -1, and indexing with it throws, which
                    // the catch turns into null.
                    return TList[TList.FindIndex(p => p.Name == FieldName)];
                }
                catch (Exception ex)
                {
                    return null;
                }
            }
            else
            {
                if (FList.FindIndex(p => p.Name == FieldName) != -1)
                {
                    try
                    {
                        // With duplicate names, the first field added wins.
                        return FList[FList.FindIndex(p => p.Name == FieldName)];
                    }
                    catch (Exception ex)
                    {
                        return null;
                    }
                }
                else
                {
                    return null;
                }
            }
        }
    }
}
