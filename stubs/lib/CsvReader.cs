// Replacement for the LumenWorks CSV reader (LumenWorks.Framework.IO.Csv), which NuGet does not
// serve for this framework: a small reader of comma separated records with a header record.
// Fields may be quoted; a quoted field may hold commas, line breaks and doubled quotes. Empty
// lines are skipped. A record that is not well formed (text after a closing quote, an unclosed
// quote, a field count other than the header's) throws MalformedCsvException.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace LumenWorks.Framework.IO.Csv
{
    /// <summary>
    /// What the reader does with a malformed record; this reader always throws.
    /// </summary>
    public enum ParseErrorAction { ThrowException }

    public class DuplicateHeaderEventArgs : EventArgs
    {
        /// <summary>
        /// The duplicate header; a handler may set another name for it.
        /// </summary>
        public string HeaderName { get; set; }
        public int Index { get; private set; }

        public DuplicateHeaderEventArgs(string headerName, int index)
        {
            HeaderName = headerName;
            Index = index;
        }
    }

    public class MalformedCsvException : Exception
    {
        /// <summary>
        /// The raw text of the record, up to the end of the line where the error is.
        /// </summary>
        public string RawData { get; private set; }
        /// <summary>
        /// The position of the error in RawData.
        /// </summary>
        public int CurrentPosition { get; private set; }
        /// <summary>
        /// The 0-based index of the data record; -1 for the header record.
        /// </summary>
        public long CurrentRecordIndex { get; private set; }
        public int CurrentFieldIndex { get; private set; }

        public MalformedCsvException(string rawData, int currentPosition, long currentRecordIndex, int currentFieldIndex)
            : base(string.Format("The CSV appears to be corrupt near record '{0}' field '{1}' at position '{2}'.", currentRecordIndex, currentFieldIndex, currentPosition))
        {
            RawData = rawData;
            CurrentPosition = currentPosition;
            CurrentRecordIndex = currentRecordIndex;
            CurrentFieldIndex = currentFieldIndex;
        }
    }

    public class CsvReader : IDisposable
    {
        TextReader reader;
        string[] headers;
        string[] record;
        long recordIndex = -1;
        StringBuilder raw = new StringBuilder();

        public event EventHandler<DuplicateHeaderEventArgs> DuplicateHeaderEncountered;
        public ParseErrorAction DefaultParseErrorAction { get; set; }

        /// <summary>
        /// Only files with a header record are read (hasHeaders true).
        /// </summary>
        public CsvReader(TextReader reader, bool hasHeaders)
        {
            if (!hasHeaders)
                throw new NotSupportedException("a CSV without a header record");
            this.reader = reader;
        }

        /// <summary>
        /// The number of headers; the first call reads the header record.
        /// </summary>
        public int FieldCount
        {
            get
            {
                readHeaders();
                return headers.Length;
            }
        }

        public string[] GetFieldHeaders()
        {
            readHeaders();
            return (string[])headers.Clone();
        }

        /// <summary>
        /// Moves to the next data record; false at the end of the file.
        /// </summary>
        public bool ReadNextRecord()
        {
            readHeaders();
            recordIndex++;
            List<string> fields = readRecord();
            if (fields == null)
            {
                record = null;
                return false;
            }
            if (fields.Count != headers.Length)
                throw malformed(Math.Min(fields.Count, headers.Length));
            record = fields.ToArray();
            return true;
        }

        public string this[int i]
        {
            get
            {
                if (record == null)
                    throw new InvalidOperationException("no current record");
                return record[i];
            }
        }

        public void Dispose()
        {
            reader.Dispose();
        }

        void readHeaders()
        {
            if (headers != null)
                return;
            List<string> fields = readRecord() ?? new List<string>();
            Dictionary<string, int> names = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            for (int i = 0; i < fields.Count; i++)
            {
                if (names.ContainsKey(fields[i]) && DuplicateHeaderEncountered != null)
                {
                    DuplicateHeaderEventArgs e = new DuplicateHeaderEventArgs(fields[i], i);
                    DuplicateHeaderEncountered(this, e);
                    fields[i] = e.HeaderName;
                }
                if (names.ContainsKey(fields[i]))
                    throw new ArgumentException("An item with the same key has already been added.");
                names.Add(fields[i], i);
            }
            headers = fields.ToArray();
        }

        // The fields of the next record, or null at the end of the file.
        List<string> readRecord()
        {
            raw.Clear();
            while (reader.Peek() == '\r' || reader.Peek() == '\n')
                reader.Read();
            if (reader.Peek() == -1)
                return null;

            List<string> fields = new List<string>();
            StringBuilder field = new StringBuilder();
            while (true)
            {
                field.Clear();
                if (reader.Peek() == '"')
                {
                    int quote = raw.Length;
                    read();
                    while (true)
                    {
                        int c = read();
                        if (c == -1)
                            throw malformed(fields.Count, quote);
                        if (c == '"')
                        {
                            if (reader.Peek() != '"')
                                break;
                            read();
                        }
                        field.Append((char)c);
                    }
                    int next = reader.Peek();
                    if (next != ',' && next != '\r' && next != '\n' && next != -1)
                        throw malformed(fields.Count);
                }
                else
                {
                    while (reader.Peek() != ',' && reader.Peek() != '\r' && reader.Peek() != '\n' && reader.Peek() != -1)
                        field.Append((char)read());
                }
                fields.Add(field.ToString());

                int end = read();
                if (end == ',')
                    continue;
                if (end == '\r' && reader.Peek() == '\n')
                    reader.Read();
                return fields;
            }
        }

        int read()
        {
            int c = reader.Read();
            if (c != -1)
                raw.Append((char)c);
            return c;
        }

        // The error for the current record at position (by default where reading stopped), with
        // the rest of its line as raw data.
        MalformedCsvException malformed(int fieldIndex, int position = -1)
        {
            if (position < 0)
                position = raw.Length;
            while (reader.Peek() != '\r' && reader.Peek() != '\n' && reader.Peek() != -1)
                read();
            return new MalformedCsvException(raw.ToString(), position, recordIndex, fieldIndex);
        }
    }
}
