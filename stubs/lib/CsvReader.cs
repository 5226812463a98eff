using System;
using System.IO;
namespace LumenWorks.Framework.IO.Csv
{
    public enum ParseErrorAction { RaiseEvent, AdvanceToNextLine, ThrowException }
    public class DuplicateHeaderEventArgs : EventArgs { public string HeaderName { get; set; } public int Index { get; } }
    public class MalformedCsvException : Exception { public string RawData { get; } public int CurrentPosition { get; } public long CurrentRecordIndex { get; } public int CurrentFieldIndex { get; } }
    public class CsvReader : IDisposable
    {
        public CsvReader(TextReader r, bool hasHeaders) { }
        public event EventHandler<DuplicateHeaderEventArgs> DuplicateHeaderEncountered;
        public ParseErrorAction DefaultParseErrorAction { get; set; }
        public int FieldCount { get { return 0; } }
        public string[] GetFieldHeaders() { return null; }
        public bool ReadNextRecord() { return false; }
        public string this[int i] { get { return null; } }
        public void Dispose() { }
    }
}
