/*
 * Loads a tabular data source into a list of named columns, each holding one value per data row.
 * The source can be an Excel workbook read through COM, a CSV file, or an online sheet that is
 * first downloaded to a temporary CSV. load reads every row, loadColumnNames reads only the
 * header, and getSheets lists a workbook's sheet names. Every Excel path makes up to five tries at
 * opening and reading, sleeping a second after each busy error, and releases the Excel object in a
 * finally. Headers pass through validateColumnNameForLiquid, and columns are appended to the
 * shared cols list, so loading twice into one Grid adds to what is already there.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;
using System.IO;
using log4net;
using System.Runtime.Serialization;
using LumenWorks.Framework.IO.Csv;

namespace pdfMachineMerge
{
	/// <summary>
	/// Only cols carries DataMember, so changedColumnNames is left out of the serialized data
	/// contract.
	/// </summary>
	[DataContract]
	public class Grid
	{
		// list to store column data while loading it from the datasource.
		[DataMember]
		public List<Col> cols = new List<Col>();
		/// <summary>
		/// Filled as a side effect of header validation; each entry pairs a header as found in the
		/// source with the name it was changed to.
		/// </summary>
		public List<changedColumnName> changedColumnNames = new List<changedColumnName>();

		public Grid ()
		{
		}

		/// <summary>
		/// Converts a header to the name used as a Liquid variable; when the conversion changes it,
		/// the old and new names are appended to changedColumnNames, so validating the same header
		/// twice records two entries.
		/// </summary>
		public string validateColumnNameForLiquid(string name)
		{
			bool changed = false;
			string newName = GeneratedEmail.columnNameToLiquidVarName(name, out changed);
			if (changed)
			{
				changedColumnName change = new changedColumnName(name, newName);
				changedColumnNames.Add(change);
			}
			return newName;
		}

		// get sheets name from a book
		public string getSheets(string filename)
		{
			// Only the three Excel extensions reach the COM code; any other extension, CSV
			// included, returns an empty string.
			string ext = Path.GetExtension(filename).ToLower();

			switch (ext)
			{
				case ".xlsx":
				case ".xlsm":
				case ".xls":
					break;

				default:
					return "";
			}

			string sheets = "";
			Excel excel = new Excel();

			try
			{
				for (var i = 0; i < 5; i++)
				{
					try
					{
						excel.open(filename, "");
						sheets = excel.getSheetNames();
					}
					catch (COMException ex)
					{
						// These two COM codes are the ones treated as "Excel busy" and worth a
						// retry; the fifth busy is thrown, so it is not taken for a workbook without sheets.
						if ((ex.ErrorCode == -2147417846 || ex.ErrorCode == -2147417847) && i < 4)
						{
							LogManager.GetLogger("merge").Info("Error opening data source : Excel busy - trying again");
							System.Threading.Thread.Sleep(1000);
							continue;
						}
						else
						{
							throw ex;
						}
					}
					// Reached after a successful open and read, ending the retry loop; a busy
					// error on any of the first four tries skips it through continue.
					break;
				}
			}
			catch (COMException e)
			{
				// This one COM error code is passed up unchanged; every other COM error, including
				// a fifth busy, is replaced by the generic connection message and its code is
				// lost.
				if (e.ErrorCode == -2146827284)
				{
					throw e;
				}
				else
				{
					// connection to MS Office failed
					throw new Exception("Failed connection with Microsoft Office (Excel), see the log for details..");
				}
			}
			catch (System.OutOfMemoryException)
			{
				throw new Exception("Data Source is too large. Ensure your Excel has the used range set to the correct area in your data source. " +
					"You may need to reset the used cell range in MS Excel. Try deleting empty rows or columns. Try clearing the formatting from all empty cells. "+
					"Alternatively, save the data as a CSV file.");
			}
			finally
			{
				// excel is constructed before the try, so it is never null here; release runs
				// whether reading succeeded or threw.
				if (excel != null)
					excel.release();
			}

			// An empty result is logged but still returned, so callers get "" both for a workbook
			// with no sheet names and for a non-Excel file.
			if (sheets == "")
				LogManager.GetLogger("merge").Info("No sheets in Excel data source : " + filename);
			return sheets;
		}

		// load rows from excel
		public void load(string filename, string sheetname)
		{
			// if this is a google sheet, we first download it into a temporary local file
			string destFile = null;
			string encoding = "";
			// An online sheet reference has the form "sheet:" then an id then a comma; the id is
			// the text between the 6-character prefix and the first comma, so
			// "sheet:abc123,Sheet1" gives "abc123", and with no comma IndexOf returns -1 and
			// Substring throws.
			if (filename.StartsWith("sheet:"))
			{
				string sheetId = filename.Substring(6, filename.IndexOf(',')-6);
				destFile = Program.getDataDir() + "_temp_sheet.csv";
				// The helper's reply must begin with "success"; any other reply becomes the
				// exception message, and on success the download is read below as a UTF-8 CSV.
				string res = WebApp.runGoogleAPI("/get-sheet " + sheetId + " /out \"" + destFile + "\"");
				if (!res.StartsWith("success")) 
					throw new Exception(res);
				filename = destFile;
				encoding = "utf-8";
			}

			string ext = Path.GetExtension(filename).ToLower();

			switch (ext)
			{
				case ".xlsx":
				case ".xlsm":
				case ".xls":
					break;

				case ".csv":
					try
					{ 
						// maxRows 0 loads every record; the finally deletes the temporary download
						// whether parsing succeeds or throws, while a local CSV leaves destFile
						// null and is kept.
						loadCSV(filename, 0, encoding);
					}
					catch (Exception ex)
					{
						throw (ex);
					}
					finally
					{
						if (!String.IsNullOrEmpty(destFile))
							File.Delete(destFile);
					}
					return;

				default:
					// Anything other than an Excel or CSV file is rejected before Excel is
					// started.
					throw new Exception(LANG.t("errUnsupFileType") + " [" + ext + "]");
			}

			Excel excel = new Excel();

			try
			{
				for (var i = 0; i < 5; i++)
				{
					try
					{
						excel.open(filename, sheetname);
					}
					catch (COMException ex)
					{
						if (ex.ErrorCode == -2147417846 || ex.ErrorCode == -2147417847)
						{
							LogManager.GetLogger("merge").Info("Error opening data source : Excel busy - trying again");
							System.Threading.Thread.Sleep(1000);
							continue;
						}
						else
						{
							throw ex;
						}
					}
					break;
				}

				// on rare occasions excel throws an exception requiring another attempt after a short delay
				object[,] cells = null;
				for (var i = 0; i < 5; i++)
				{
					try
					{
						// Reads the sheet's whole used range in one call into a two-dimensional
						// array.
						cells = excel.readUsedCells();
					}
					catch (COMException ex)
					{
						if (ex.ErrorCode == -2147417846 || ex.ErrorCode == -2147417847)
						{
							LogManager.GetLogger("merge").Info("Error reading data source : Excel busy - trying again");
							System.Threading.Thread.Sleep(1000);
							continue;
						}
						else
						{
							throw ex;
						}
					}
					break;
				}

				// If all five read attempts hit "busy", cells is still null and the load fails
				// here.
				if (cells == null)
				{
					LogManager.GetLogger("merge").Info("Excel did not return any data when reading data source: " + filename + ". Worksheet: "+sheetname);
					throw new Exception("Error : Excel did not return any data when reading data source");
				}

				// The array is indexed [row, column], 1-based.
				int numRows = cells.GetLength(0);
				int numCols = cells.GetLength(1);

				// Collects every duplicated header name so that all of them are reported in one
				// exception after the scan, rather than stopping at the first.
				string duplicateColumns = "";
				// get the column names
				for (int j = 1; j <= numCols && j < 1000; j++)
				{
					// Row 1 holds the headers; the j < 1000 bound reads at most 999 columns, and a
					// null header cell skips its whole column, including the data below it.
					object val = cells[1, j];
					if (val != null)
					{
						// new column
						Col colItem = new Col();
						colItem.name = validateColumnNameForLiquid(val.ToString().Trim());

						// can't have duplicate names
						Col dup = this.cols.Find(delegate (Col colInList) { return string.Equals(colInList.name, colItem.name, StringComparison.OrdinalIgnoreCase); });
						// Names are compared case-insensitively after Liquid conversion, so "Name"
						// and "NAME", or two headers that convert to the same name, count as
						// duplicates, and the later one is not added.
						if (dup != null)
						{
							if (duplicateColumns.Length == 0)
								duplicateColumns = "The column headers of the data source have duplicates. They must be unique. Columns:'" + colItem.name + "'";
							else
								duplicateColumns += ", '" + colItem.name + "'";
							continue;
						}
						this.cols.Add(colItem);

						// only load the rows if the new col has no duplicates
						if (duplicateColumns.Length == 0)
						{
							// Data starts at row 2 because row 1 is the header; while no duplicate
							// has been seen, each column gets numRows - 1 values, so all columns
							// stay the same length.
							for (int i = 2; i <= numRows; i++)
							{
								val = cells[i, j];
								if (val == null)
								{
									// Empty cells become "" so that the blank-row pass below
									// treats them as blank.
									val = "";
								}
								else if (val is string)
								{
									val = ((string)val).Trim();
								}
								else if (val is DateTime)
								{
									// this is to overcome excel automatically converting number fields into dates
									// eg smart phone number fields being set as phone number format.
									val = ((DateTime)val).ToString("G");
								}
								else if (val.GetType() != typeof(int) && val.GetType() != typeof(double) && val.GetType() != typeof(float))
								{
									// Int, double and float values are kept as numbers; any other
									// type, for example a bool, is stored as its string form.
									val = val.ToString();
								}
								colItem.rows.Add(val);
							}
						}
					}
				}

				// Thrown only after the whole header scan, so the message lists every duplicate.
				if(duplicateColumns.Length > 0)
				{
					throw new Exception(duplicateColumns);
				}

				// remove blank rows
				int ncols = this.cols.Count;
				// A row counts as blank when every column holds null or "" at that index; numbers,
				// 0 included, count as data. The row count is taken from cols[0] because all
				// columns have the same length.
				if (ncols > 0)
				{
					for (int j = 0; j < this.cols[0].rows.Count; j++)
					{
						bool empty = true;
						for(int i=0; i< ncols; i++)
						{
							Object val = this.cols[i].rows[j];
							if (val != null)
							{
								if (val.GetType().Name != "String" || (string)val != "")
								{
									empty = false;
									break;
								}
							}
						}
						if (empty == true)
						{
							// delete row j from all columns
							for (int i = 0; i < ncols; i++)
							{
								this.cols[i].rows.RemoveAt(j);
							}
							// Stepping j back makes the row that has just shifted into index j get
							// checked. For example, with rows 3 and 4 both blank, removing row 3
							// moves row 4 into index 3, which is then tested again instead of
							// being skipped.
							--j;
						}
					}
				}
			}
			catch (COMException e)
			{
				// The same COM error handling as in getSheets: this one code is passed through and
				// every other COM error becomes the generic message.
				if (e.ErrorCode == -2146827284)
				{
					throw e;
				}
				else
				{
					// connection to MS Office failed
					throw new Exception("Failed connection with Microsoft Office (Excel), see the log for details..");
				}
			}
			catch(System.OutOfMemoryException)
			{
				throw new Exception("Data Source is too large. Ensure your Excel has the used range set to the correct area in your data source. " +
					"You may need to reset the used cell range in MS Excel. Try deleting empty rows or columns. Try clearing the formatting from all empty cells. " +
					"Alternatively, save the data as a CSV file.");
			}
			finally
			{
				// Running in finally frees Excel on every way out, including the duplicate-header
				// exception.
				if (excel != null)
					excel.release();
			}
		}

		// load ONLY the column names from excel (the first row)
		public void loadColumnNames(string filename, string sheetname)
		{
			// if this is a google sheet, we first download it into a temporary local file
			string destFile = null;
			string encoding = "";
			// Only row 1 of the online sheet is fetched, as UTF-8, as in load.
			if (filename.StartsWith("sheet:"))
			{
				string sheetId = filename.Substring(6, filename.IndexOf(',') - 6);
				destFile = Program.getDataDir() + "_temp_sheet.csv";
				string res = WebApp.runGoogleAPI("/get-row " + sheetId + " 1 /out \"" + destFile + "\"");
				if (!res.StartsWith("success"))
					throw new Exception(res);
				filename = destFile;
				encoding = "utf-8";
			}

			string ext = Path.GetExtension(filename).ToLower();

			switch (ext)
			{
				case ".xlsx":
				case ".xlsm":
				case ".xls":
					break;

				case ".csv":
					try
					{
						// maxRows 1 counts the header row itself, so the CSV loop stores no data
						// records and only column names are loaded.
						loadCSV(filename, 1, encoding);
					}
					catch (Exception ex)
					{
						throw (ex);
					}
					finally
					{
						if (!String.IsNullOrEmpty(destFile))
							File.Delete(destFile);
					}
					return;

				default:
					throw new Exception(LANG.t("errUnsupFileType") + " [" + ext + "]");
			}
			
			Excel excel = new Excel();

			try
			{
				for (var i = 0; i < 5; i++)
				{
					try
					{ 
						excel.open(filename, sheetname);
					}
					catch (COMException ex)
					{
						if (ex.ErrorCode == -2147417846 || ex.ErrorCode == -2147417847)
						{
							LogManager.GetLogger("merge").Info("Error opening data source : Excel busy - trying again");
							System.Threading.Thread.Sleep(1000);
							continue;
						}
						else
						{
							throw ex;
						}
					}
					break;
				}

				// on rare occasions excel throws an exception requiring another attempt after a short delay
				object[,] cells = null;
				for (var i = 0; i < 5; i++)
				{
					try
					{
						// Only the first row is requested; the data loop below adds values only
						// for rows beyond the first that the returned array holds.
						cells = excel.readRow(1);
					}
					catch (COMException ex)
					{
						if (ex.ErrorCode == -2147417846 || ex.ErrorCode == -2147417847)
						{
							LogManager.GetLogger("merge").Info("Error reading data source : Excel busy - trying again");
							System.Threading.Thread.Sleep(1000);
							continue;
						}
						else
						{
							throw ex;
						}
					}
					break;
				}

				if (cells == null)
				{
					LogManager.GetLogger("merge").Info("Excel did not return any data when reading data source: " + filename + ". Worksheet: " + sheetname);
					throw new Exception("Error : Excel did not return any data when reading data source");
				}

				int numRows = cells.GetLength(0);
				int numCols = cells.GetLength(1);

				string duplicateColumns = "";
				// get the column names
				for (int j = 1; j <= numCols && j < 1000; j++)
				{
					object val = cells[1, j];
					if (val != null)
					{
						// new column
						Col colItem = new Col();
						colItem.name = validateColumnNameForLiquid(val.ToString().Trim());

						// can't have duplicate names
						Col dup = this.cols.Find(delegate (Col colInList) { return string.Equals(colInList.name, colItem.name, StringComparison.OrdinalIgnoreCase); });
						if (dup != null)
						{
							if (duplicateColumns.Length == 0)
								duplicateColumns = "The column headers of the data source have duplicates. They must be unique. Columns:'" + colItem.name + "'";
							else
								duplicateColumns += ", '" + colItem.name + "'";
							continue;
						}
						this.cols.Add(colItem);

						// only load the rows if the new col has no duplicates
						if (duplicateColumns.Length == 0)
						{
							for (int i = 2; i <= numRows; i++)
							{
								val = cells[i, j];
								if (val == null)
								{
									val = "";
								}
								else if (val is string)
								{
									val = ((string)val).Trim();
								}
								else if (val is DateTime)
								{
									// this is to overcome excel automatically converting number fields into dates
									// eg smart phone number fields being set as phone number format.
									val = ((DateTime)val).ToString("G");
								}
								else
								{
									// Unlike load, every non-null value that is neither a string
									// nor a date is stored as its string form here, numbers
									// included.
									val = val.ToString();
								}
								colItem.rows.Add(val);
							}
						}
					}
				}

				if (duplicateColumns.Length > 0)
				{
					throw new Exception(duplicateColumns);
				}

				// remove blank rows
				int ncols = this.cols.Count;
				if (ncols > 0)
				{
					for (int j = 0; j < this.cols[0].rows.Count; j++)
					{
						bool empty = true;
						for (int i = 0; i < ncols; i++)
						{
							Object val = this.cols[i].rows[j];
							if (val != null)
							{
								if (val.GetType().Name != "String" || (string)val != "")
								{
									empty = false;
									break;
								}
							}
						}
						if (empty == true)
						{
							// delete row j from all columns
							for (int i = 0; i < ncols; i++)
							{
								this.cols[i].rows.RemoveAt(j);
							}
							--j;
						}
					}
				}
			}
			catch (COMException e)
			{
				if (e.ErrorCode == -2146827284)
				{
					throw e;
				}
				else
				{
					// connection to MS Office failed
					throw new Exception("Failed connection with Microsoft Office (Excel), see the log for details..");
				}
			}
			catch (System.OutOfMemoryException)
			{
				throw new Exception("Data Source is too large. Ensure your Excel has the used range set to the correct area in your data source. " +
					"You may need to reset the used cell range in MS Excel. Try deleting empty rows or columns. Try clearing the formatting from all empty cells. " +
					"Alternatively, save the data as a CSV file.");
			}
			finally
			{
				if (excel != null)
					excel.release();
			}
		}

		/// <summary>
		/// Accepts only digits and at most one decimal separator of the current culture, comparing
		/// just the separator's first character. With "." as separator, "3.5" and "12." pass, while
		/// "-3", "1,000" and "1e5" fail and stay strings; a lone separator is rejected.
		/// </summary>
		private bool isDouble(string s)
		{
			string decimalSeparator = System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
			int decimalCount = 0;

			if (String.IsNullOrEmpty(s))
				return false;

			if (s.Length == 1 && (s[0] == decimalSeparator[0]))
				return false;

			for (int i = 0; i < s.Length; i++)
			{
				if (s[i] == decimalSeparator[0])
					decimalCount++;
				if (decimalCount > 1)
					return false;
				if (!Char.IsDigit(s[i]) && s[i] != decimalSeparator[0])
					return false;
			}
			return true;
		}

		/// <summary>
		/// Returns true when every character is a digit; an empty string passes because no
		/// character fails the check.
		/// </summary>
		private bool isInt(string s)
		{
			for (int i = 0; i < s.Length; i++)
			{
				if (!Char.IsDigit(s[i]))
					return false;
			}
			return true;
		}

		// load up to "maxRows" from the csv (including the column header row).
		// if "maxRows" is 0, load all rows.
		private void loadCSV(string filename, int maxRows, string encoding="")
		{
			string duplicateColumns = "";
			// Code page 0 selects the system default encoding, which is replaced when a name such
			// as "utf-8" is passed.
			Encoding enc = System.Text.Encoding.GetEncoding(0);
			if (!String.IsNullOrEmpty(encoding))
				enc = System.Text.Encoding.GetEncoding(encoding);
			
			using (CsvReader csv = new CsvReader(new StreamReader(filename, enc), true))
			{
				// CsvReader raises this event for a repeated header. The name is recorded for the
				// error and then renamed to name_index, so a second "Email" at index 4 becomes
				// "Email_4"; parsing can continue, and the error is thrown after reading.
				csv.DuplicateHeaderEncountered += delegate (object s, DuplicateHeaderEventArgs e)
				{
					if (duplicateColumns.Length == 0)
						duplicateColumns = "The column headers of the data source have duplicates. They must be unique. Columns:'" + e.HeaderName + "'";
					else
						duplicateColumns += ", '" + e.HeaderName + "'";

					e.HeaderName = string.Format("{0}_{1}", e.HeaderName, e.Index);
				};

				// Malformed records throw MalformedCsvException, which is caught below so the
				// message can report where parsing failed.
				csv.DefaultParseErrorAction = ParseErrorAction.ThrowException;
				// csv file must have headers

				int fieldCount;

				try
				{
					// Reading FieldCount makes the reader parse the header row, so header errors
					// are caught here.
					fieldCount = csv.FieldCount;
				}
				catch (MalformedCsvException )
				{
					throw new Exception(LANG.t("The CSV header appears to be corrupt"));
				}
				catch (ArgumentException aex)
				{
					// An ArgumentException whose message matches the duplicate-key text is
					// reported as duplicate headers; any other ArgumentException is rethrown.
					if (aex.Message.CompareTo("An item with the same key has already been added.") == 0)
						throw new Exception(LANG.t("duplicateColHeaders"));
					throw (aex);
				}

				string[] headers = csv.GetFieldHeaders();
				
				if (headers.Length == 0)
				{
					throw new Exception(LANG.t("noColHeaders") + filename);
				}

				foreach (string name in headers)
				{
					this.cols.Add(new Col() { name = validateColumnNameForLiquid(name.Trim()) });
				}

				// fieldCount is reset to the number of entries in cols, which equals the header
				// count only when cols was empty before this call.
				fieldCount = cols.Count;

				try
				{
					// The header counts as one of maxRows, hence i < maxRows - 1, so maxRows 3
					// stores at most two records. ReadNextRecord runs before the count check, so
					// one record past the limit may be read and not stored.
					for (int i = 0; csv.ReadNextRecord() && (maxRows == 0 || i < maxRows - 1); i++)
					{
						bool anyData = false;
						for (int j = 0; j < fieldCount; j++)
						{
							string fld = csv[j].Trim();

							object val;
							// A field that passes isDouble is parsed with the current culture,
							// matching the separator isDouble checked; every other field stays a
							// trimmed string.
							if (isDouble(fld))
								val = double.Parse(fld);
							else
								val = fld;
							cols[j].rows.Add(val);

							if(fld != "")
								anyData = true;
						}

						// remove blank rows
						if (anyData == false)
						{
							// A record whose fields are all empty is taken back out of every
							// column, which keeps the columns the same length.
							for (int j = fieldCount - 1; j >= 0; j--)
							{
								cols[j].rows.RemoveAt(cols[j].rows.Count - 1);
							} 
						}
					}
				}
				catch (MalformedCsvException mcex)
				{
					int previewLength = 200;
					string rawData = mcex.RawData;
					// When the failure position is past 200 characters and inside the raw buffer,
					// the preview is up to 200 characters starting at that position; otherwise the
					// whole raw buffer is shown. Record, field and position are made 1-based for
					// the message.
					if (rawData.Length > mcex.CurrentPosition && mcex.CurrentPosition > previewLength)
					{
						rawData = rawData.Substring(mcex.CurrentPosition, Math.Min(rawData.Length-mcex.CurrentPosition, previewLength));
					}

					throw new Exception(LANG.t("csvCorrupt", mcex.CurrentRecordIndex + 1, mcex.CurrentFieldIndex + 1, mcex.CurrentPosition + 1, rawData));
				}
			}

			// Thrown only after the using block has disposed the reader, so the file is closed
			// first.
			if (duplicateColumns.Length > 0)
			{
				// throw an error now about duplicate columns
				throw new Exception(duplicateColumns);
			}
		}

		/// <summary>
		/// Builds "name:value " pairs for one row; any exception, such as a row index out of range,
		/// appends " invalid row:" and the row, then stops at that column.
		/// </summary>
		public string ToString(int row)
		{
			string s = "";
			foreach (Col col in cols)
			{
				try
				{
					s += col.name + ":" + col.rows[row] + " ";
				}
				catch (Exception)
				{
					s += " invalid row:" + row;
					break;
				}
			}
			return s;
		}

		// the column names as a list
		public List<string> makeHeaders()
		{
			List<string> destColumns = new List<string>();

			foreach (Col col in cols)
			{
				destColumns.Add(col.name);
			}

			return destColumns;
		}
	}
}
