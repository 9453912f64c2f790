/*
 * Supplies the shared layout of the import pages and turns a chosen Excel workbook into a DataSet.
 * Subclasses set Operation, handle Import, and call LoadFile after a file is picked. The timer
 * animates the bar in the same 1..19 cycle as the export pages.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using NPOI.SS.UserModel;

namespace MMCBulkImport
{
    public abstract class UCImportFromFile : UserControl
    {
        private Label _lblOperation = new Label { Left = 12, Top = 12, Width = 500 };
        protected TextBox _txtFile = new TextBox { Left = 125, Top = 42, Width = 300, ReadOnly = true };
        protected Button _btnSelect = new Button { Left = 435, Top = 40, Text = "Browse..." };
        protected Button _btnImport = new Button { Left = 125, Top = 75, Text = "Import" };
        protected ProgressBar _progressBar = new ProgressBar { Left = 125, Top = 110, Width = 300, Maximum = 20 };
        protected Timer _timer = new Timer { Interval = 500 };

        public string Operation { get { return _lblOperation.Text; } set { _lblOperation.Text = value; } }

        protected UCImportFromFile()
        {
            Controls.AddRange(new Control[]
                {
                    _lblOperation, new Label { Left = 12, Top = 45, Width = 110, Text = "File" },
                    _txtFile, _btnSelect, _btnImport, _progressBar
                });
            _btnSelect.Click += _btnSelect_Click;
            _btnImport.Click += _btnImport_Click;
            _timer.Tick += delegate { _progressBar.Value = _progressBar.Value % 19 + 1; };
        }

        protected virtual void _btnSelect_Click(object sender, EventArgs e)
        {
            // Cancel keeps the previous path, so a subclass that loads after this call reads the
            // earlier file again.
            OpenFileDialog dialog = new OpenFileDialog { Filter = "Excel files (*.xls;*.xlsx)|*.xls;*.xlsx", FileName = _txtFile.Text };
            if (dialog.ShowDialog() == DialogResult.OK)
                _txtFile.Text = dialog.FileName;
        }

        protected abstract void _btnImport_Click(object sender, EventArgs e);

        /// <summary>
        /// Returns null for an empty path, and also for any read failure after showing its message.
        /// Callers therefore treat null as no usable file.
        /// </summary>
        protected DataSet LoadFile()
        {
            if (string.IsNullOrEmpty(_txtFile.Text))
                return null;
            try
            {
                DataSet ds = new DataSet();
                IWorkbook book;
                using (FileStream stream = File.OpenRead(_txtFile.Text))
                    book = WorkbookFactory.Create(stream);
                for (int s = 0; s < book.NumberOfSheets; s++)
                {
                    ISheet sheet = book.GetSheetAt(s);
                    DataTable table = ds.Tables.Add(sheet.SheetName);
                    for (int r = sheet.FirstRowNum; r <= sheet.LastRowNum; r++)
                    {
                        IRow row = sheet.GetRow(r);
                        // Rows missing from the sheet are skipped, so blank lines never add rows
                        // or become the header.
                        if (row == null)
                            continue;
                        // LastCellNum is one past the last cell, and negative for a row with no
                        // cells, hence the Max. Missing cells become empty strings. For example,
                        // cells at columns 0 and 2 give LastCellNum 3 and three strings, with the
                        // middle one empty.
                        string[] cells = Enumerable.Range(0, Math.Max(0, (int) row.LastCellNum))
                            .Select(c => Convert.ToString(row.GetCell(c))).ToArray();
                        // The first row present names the columns. A repeated name makes
                        // Columns.Add throw, and the whole load then returns null. Later rows are
                        // cut to the column count: with headers A and B, a row of x, y, z adds
                        // only x and y.
                        if (table.Columns.Count == 0)
                            foreach (string name in cells)
                                table.Columns.Add(name, typeof(string));
                        else
                            table.Rows.Add(cells.Take(table.Columns.Count).ToArray());
                    }
                }
                return ds;
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return null;
            }
        }
    }
}
