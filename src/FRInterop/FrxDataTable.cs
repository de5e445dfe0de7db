namespace FRInterop {
    using System;
    using System.Data;
    using System.Runtime.InteropServices;
    using FastReport;

    /// <summary>
    /// Presents one ADO.NET DataTable to the report as a user dataset named after the table, whose
    /// records the report reads row by row through the dataset's events.
    /// </summary>
    public class FrxDataTable : IDisposable {
        private DataTable _table;
        private TfrxUserDataSetClass _frxTable;
        /// <summary>
        /// The row the report is on. It equals the row count at the end of the data.
        /// </summary>
        private int _position;

        public FrxDataTable(DataTable table) {
            _table = table;
            _frxTable = new TfrxUserDataSetClass();
            _frxTable.Name = table.TableName;

            string[] fields = new string[table.Columns.Count];
            for (int i = 0; i < fields.Length; i++)
                fields[i] = table.Columns[i].ColumnName;
            _frxTable.Fields = string.Join("\r\n", fields);

            _frxTable.OnFirst += OnFirst;
            _frxTable.OnNext += OnNext;
            _frxTable.OnPrior += OnPrior;
            _frxTable.OnCheckEOF += OnCheckEOF;
            _frxTable.OnGetValue += OnGetValue;
        }

        public string TableName {
            get { return _table.TableName; }
        }

        public TfrxUserDataSetClass FrxTable {
            get { return _frxTable; }
        }

        /// <summary>
        /// Selects the dataset in the report (true) or removes it (false).
        /// </summary>
        public void AssignToReport(bool isAssign, TfrxReportClass report) {
            report.SelectDataset(isAssign, _frxTable);
        }

        private void OnFirst() {
            _position = 0;
        }

        private void OnNext() {
            _position++;
        }

        private void OnPrior() {
            _position--;
        }

        private void OnCheckEOF(out bool eof) {
            eof = _position >= _table.Rows.Count;
        }

        private void OnGetValue(object fieldName, out object value) {
            value = _table.Rows[_position][(string)fieldName];
        }

        public void Dispose() {
            _frxTable.OnFirst -= OnFirst;
            _frxTable.OnNext -= OnNext;
            _frxTable.OnPrior -= OnPrior;
            _frxTable.OnCheckEOF -= OnCheckEOF;
            _frxTable.OnGetValue -= OnGetValue;
            Marshal.ReleaseComObject(_frxTable);
            _frxTable = null;
        }
    }
}
