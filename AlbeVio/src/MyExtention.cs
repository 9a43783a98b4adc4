/*
 * Converts between lists of objects and DataTables by reflection, matching public properties to
 * columns by name.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;

namespace AlbeVio
{
    [ComVisible(false)]
    public static class MyExtention
    {
        /// <summary>
        /// Columns come from the runtime type of the first element and keep the default string
        /// DataType; an empty list yields a table with no columns or rows.
        /// </summary>
        public static DataTable ToDataTable<T>(this List<T> list)
        {

            DataTable output = new DataTable();
            if (list.Count > 0)
            {
                Type type = list.ElementAt(0).GetType();
                PropertyInfo[] properties = type.GetProperties();
                foreach (PropertyInfo prop in properties)
                {
                    output.Columns.Add(new DataColumn { ColumnName = prop.Name });
                }

                foreach (T item in list)
                {
                    DataRow row = output.NewRow();
                    foreach (DataColumn column in output.Columns)
                    {
                        row[column] = type.GetProperty(column.ColumnName).GetValue(item, null);
                    }
                    output.Rows.Add(row);
                }
            }
            return output;
        }

        public static List<T> ToCollection<T>(this DataTable dt)
        {
            List<T> lst = new List<T>();
            Type tClass = typeof(T);
            PropertyInfo[] pClass = tClass.GetProperties();
            List<DataColumn> dc = dt.Columns.Cast<DataColumn>().ToList();
            T cn;
            foreach (DataRow item in dt.Rows)
            {
                // T needs a public parameterless constructor, or Activator.CreateInstance throws.
                cn = (T)Activator.CreateInstance(tClass);
                foreach (var pc in pClass)
                {
                    // A property with no matching column, or whose value cannot be assigned, such
                    // as DBNull into an int, is skipped silently and keeps its default.
                    try
                    {
                        DataColumn d = dc.Find(c => c.ColumnName == pc.Name);
                        if (d != null)
                        {
                            pc.SetValue(cn, item[pc.Name], null);
                        }
                    }
                    catch { }
                }
                lst.Add(cn);
            }
            return lst;
        }
    }
}
