using System;
namespace pdfMachineMerge
{
    public class Excel
    {
        public void open(string file, string sheet) { throw new NotImplementedException(); }
        public string getSheetNames() { throw new NotImplementedException(); }
        public object[,] readUsedCells() { throw new NotImplementedException(); }
        public object[,] readRow(int n) { throw new NotImplementedException(); }
        public void release() { }
    }
}
