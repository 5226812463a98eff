/*
 * Data shapes for grid columns: Col stores one column's name and its cells in row order, and
 * GeneratedEmail reads them by row number; changedColumnName pairs a column's old and new header.
 */
using DotLiquid;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Collections.Generic;
using TelvotroLiquidFilters;
using pdfMachineMerge;
using System.Runtime.Serialization;
using LumenWorks.Framework.IO.Csv;
using System.Data.SQLite;

namespace pdfMachineMerge
{
    [DataContract()]
    public class Col
    {
        [DataMember()]
        public string name;
        /// <summary>
        /// A cell is looked up as rows[rowIndex], so every column is expected to hold a value at
        /// each row index.
        /// </summary>
        [DataMember()]
        public List<object> rows = new List<object>();
        public Col()
        {

        }
    }



    // used in set_merge_field_row_1_header
    [DataContract()]
    public class changedColumnName
    {
        [DataMember()]
        public string oldName;
        [DataMember()]
        public string NewName;
        /// <summary>
        /// The first argument is the old name and the second the new name.
        /// </summary>
        public changedColumnName(string o, string n)
        {
            oldName = o;
            NewName = n;
        }
    }

}
