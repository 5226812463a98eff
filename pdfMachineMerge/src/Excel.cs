using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ExcelDataReader;

namespace pdfMachineMerge
{
    /// <summary>
    /// Reads an Excel workbook (.xlsx, .xlsm, .xls) with ExcelDataReader and hands out its cells
    /// the way Grid drives Excel: 1-based [row, column] arrays of the sheet's used range, numbers
    /// as double, text as string, dates as DateTime and empty cells as null.
    /// </summary>
    public class Excel
    {
        List<string> sheetNames;
        // the rows of the opened sheet, from row 1 and column A
        List<object[]> rows;

        /// <summary>
        /// Reads the workbook's sheet names and the cells of the named sheet, or of the first
        /// sheet when sheet is empty.
        /// </summary>
        public void open(string file, string sheet)
        {
            sheetNames = new List<string>();
            rows = null;
            using (FileStream stream = File.Open(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (IExcelDataReader reader = ExcelReaderFactory.CreateReader(stream))
            {
                do
                {
                    sheetNames.Add(reader.Name);
                    if (rows == null && (String.IsNullOrEmpty(sheet) || String.Equals(reader.Name, sheet, StringComparison.OrdinalIgnoreCase)))
                    {
                        rows = new List<object[]>();
                        while (reader.Read())
                        {
                            object[] row = new object[reader.FieldCount];
                            for (int i = 0; i < row.Length; i++)
                                row[i] = reader.GetValue(i);
                            rows.Add(row);
                        }
                    }
                } while (reader.NextResult());
            }
            if (rows == null)
                throw new Exception("The worksheet '" + sheet + "' is not in the workbook " + file);
        }

        /// <summary>
        /// The workbook's sheet names, separated by commas.
        /// </summary>
        public string getSheetNames()
        {
            return String.Join(",", sheetNames);
        }

        public object[,] readUsedCells()
        {
            return readUsedRows(0, int.MaxValue);
        }

        /// <summary>
        /// Row n (1-based) of the used range.
        /// </summary>
        public object[,] readRow(int n)
        {
            return readUsedRows(n - 1, 1);
        }

        public void release()
        {
            sheetNames = null;
            rows = null;
        }

        // count rows of the used range (the rows and columns between the first and last cells
        // holding a value) from its row first (0-based), as a 1-based array; an empty sheet's
        // used range is the one empty cell A1.
        object[,] readUsedRows(int first, int count)
        {
            int top = -1, bottom = -1, left = int.MaxValue, right = -1;
            for (int r = 0; r < rows.Count; r++)
            {
                for (int c = 0; c < rows[r].Length; c++)
                {
                    if (rows[r][c] == null || rows[r][c] as string == "")
                        continue;
                    if (top < 0)
                        top = r;
                    bottom = r;
                    left = Math.Min(left, c);
                    right = Math.Max(right, c);
                }
            }
            if (top < 0)
            {
                top = bottom = left = right = 0;
            }

            int nrows = Math.Min(count, bottom - top + 1 - first);
            int ncols = right - left + 1;
            object[,] cells = (object[,])Array.CreateInstance(typeof(object), new int[] { Math.Max(nrows, 1), ncols }, new int[] { 1, 1 });
            for (int i = 0; i < nrows; i++)
            {
                object[] row = rows.ElementAtOrDefault(top + first + i);
                for (int j = 0; j < ncols && row != null; j++)
                {
                    if (left + j < row.Length)
                        cells[i + 1, j + 1] = row[left + j];
                }
            }
            return cells;
        }
    }
}
