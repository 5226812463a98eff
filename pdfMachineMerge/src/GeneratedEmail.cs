using DotLiquid;
using log4net;
using pdfMachineMerge;
using System;
using System.Collections.Generic;

namespace pdfMachineMerge
{

    public class GeneratedEmail
    {
        public Grid grid;
        public string rowsToEmailsMethod;
        public int rowStart;
        public int rowEnd;
        public List<GeneratedDoc> docs = new List<GeneratedDoc>();
        public long mergeHistoryDocId;

        public GeneratedEmail(Grid g, string _rowsToEmailsMethod)
        {
            this.grid = g;
            this.rowsToEmailsMethod = _rowsToEmailsMethod;
            mergeHistoryDocId = 0;
        }

        /* liquid disallows anything other than letters and numbers and _ so into liquid we have to pass header names that meet this limited naming scheme */
        public static string columnNameToLiquidVarName(string columnName, out bool invalid)
        {
            invalid = false;
            string s = ""; // start with nothing, add on as we figure out the characters
            for (int i = 0; i < columnName.Length; i++)
            {
                var c = columnName[i];
                if (" \t,\r\n.".IndexOf(c) >= 0)
                {
                    if (s.Length > 0 && s[s.Length - 1] != '_') { s += "_"; } // dont keep adding them in a row
                }
                else if ("/~!@#$%^&*()+{}[]|\\:;<>?\"\'".IndexOf(c) >= 0)
                {
                    invalid = true;  // flush it out.  We dont want to send codes for characters like this to the DotLiquid stuff
                }
                else
                {
                    s += c;
                }
            }
            return s;
        }

        public DotLiquid.Hash getLiquidVars(int rowStart, int rowEnd)
        {
            Hash data = new Hash();

            // 1. first of all get a list of column names
            string[] colNames = new string[grid.cols.Count];
            for (int j = 0; j < grid.cols.Count; j++)
            {
                colNames[j] = grid.cols[j].name;
            }

            List<Dictionary<string, object>> _rows = new List<Dictionary<string, object>>();
            for (int i = rowStart; i <= rowEnd; i++)
            {
                Dictionary<string, object> _row_data = new Dictionary<string, object>();
                var dupmsg = "";
                for (int j = 0; j < grid.cols.Count; j++)
                {
                    try
                    {
                        var value = grid.cols[j].rows[i];
                        _row_data.Add(colNames[j].ToLower(), value);
                    }
                    catch (ArgumentException dup)
                    {
                        if (_row_data.ContainsKey(colNames[j].ToLower()))
                        {
                            if (dupmsg.Length == 0)
                                dupmsg = "The column headers of the data source have duplicates. They must be unique. Columns: '" + colNames[j] + "'";
                            else
                                dupmsg += ",: '" + colNames[j] + "'";
                        }
                        else
                            throw dup;
                    }
                }
                if (dupmsg.Length > 0)
                    throw new Exception(dupmsg);
                _rows.Add(_row_data);
            }
            data.Add("_rows", _rows); /* array of all the rows, WITH HEADER NAMES as key => value pairs */

            /* now the second pass, we add the single value and the ARRAY version of each column */
            for (int j = 0; j < grid.cols.Count; j++)
            {
                object dataObj = null;
                try
                {
                    dataObj = grid.cols[j].rows[rowEnd];
                }
                catch (Exception)
                {
                    continue;
                }

                // NORMAL one-at-a-time lookup:
                string headerName = colNames[j];
                if (data.ContainsKey(headerName))
                {
                    throw new Exception(LANG.t("duplicateCol", headerName));
                }
                data.Add(headerName, dataObj); // duplicates are prohibited by these lines

                // ARRAY lookup
                object[] thisColumnAsArray = new object[1 + rowEnd - rowStart];
                int idx = 0;
                for (int i = rowStart; i <= rowEnd; i++)
                {
                    dataObj = grid.cols[j].rows[i];
                    thisColumnAsArray[idx++] = dataObj;
                }
                var thisColumnArrayKey = colNames[j] + "_array";
                if (data.ContainsKey(thisColumnArrayKey))
                {
                    throw new Exception(LANG.t("columnNameClash", thisColumnArrayKey, colNames[j])); // more prohibition of dups and overriding a key, but this time add _array to the end of the ARRAY lookup key
                }
                data.Add(thisColumnArrayKey, thisColumnAsArray);
            }

            // add columns representing multiple rows - IF NECESSARY (if we have only 1 row present, we dont need to
            // do this again
            if ((rowStart != rowEnd) || (rowsToEmailsMethod == "multi_rows_generates_email"))
            {
                int rowCounter = 1;
                for (int i = rowStart; i <= rowEnd; i++)
                {
                    for (int j = 0; j < grid.cols.Count; j++)
                    {
                        var dataObj = grid.cols[j].rows[i];
                        var thisBundleName = colNames[j] + "__" + rowCounter.ToString();
                        if (data.ContainsKey(thisBundleName))
                        {
                            LogManager.GetLogger("merge").Info(STRINGS.get("Bundled column name for row " + i + ", column '" + colNames[j] + "' is '" + thisBundleName + "'.  This clashes with your data source column name '" + colNames[j] + "'.  Please rename '" + colNames[j] + "' or '" + thisBundleName + "' in your data source."));
                            throw new Exception(LANG.t("bundleColClash", i.ToString(), colNames[j], thisBundleName, colNames[j], colNames[j], thisBundleName));
                        }
                        data.Add(thisBundleName, dataObj);
                    }
                    rowCounter++;
                }
            }

            return data;
        }

        // this function IGNORES letter case, because getLiquidVars stuffed header names into liquid var names in lower case
        public object findHeaderVal(string headerName, int rowNum)
        {
            bool invalid;
            headerName = columnNameToLiquidVarName(headerName, out invalid);
            foreach (var col in grid.cols)
            {
                if (col.name.ToLower() == headerName.ToLower())
                {
                    return (col.rows[rowNum]);
                }
            }
            return null; // could not find the header name
        }

        public List<Object> makeRow()
        {
            var row = new List<Object>();

            for (int i = rowStart; i < rowEnd + 1; i++)
            {
                for (int j = 0; j < grid.cols.Count; j++)
                {
                    object value = null;
                    try
                    {
                        value = grid.cols[j].rows[i];
                    }
                    catch (Exception)
                    {
                        // ignore if data not there
                    }

                    row.Add(value);
                }
            }
            return row;
        }
    }
}
