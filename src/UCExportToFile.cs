/*
 * Supplies the shared layout and behaviour of the export pages. There is an object combo box
 * filled from items(), a read-only file box set through a save dialog, an Export button, and a
 * progress bar that a timer animates while an export runs. Subclasses supply items(), the export
 * action and any selection handling. ObjectComboBox wraps each value in an Item so a selection can
 * be found by value, and ExportState carries what an export callback needs.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using CTSImportProxy;

namespace MMCBulkImport
{
    /// <summary>
    /// Gives anonymous methods a concrete delegate type, which Control.Invoke requires.
    /// </summary>
    public delegate void Del();

    public abstract class UCExportToFile : UserControl
    {
        private Label _lblOperation = new Label { Left = 12, Top = 12, Width = 500 };
        private Label _lblObjectType = new Label { Left = 12, Top = 45, Width = 110 };
        protected ObjectComboBox _cbObjects = new ObjectComboBox { Left = 125, Top = 42, Width = 300, DropDownStyle = ComboBoxStyle.DropDownList };
        protected TextBox _txtFile = new TextBox { Left = 125, Top = 72, Width = 300, ReadOnly = true };
        protected Button _btnSelect = new Button { Left = 435, Top = 70, Text = "Browse..." };
        protected Button _btnExport = new Button { Left = 125, Top = 105, Text = "Export" };
        protected ProgressBar _progressBar = new ProgressBar { Left = 125, Top = 140, Width = 300, Maximum = 20 };
        protected Timer _timer = new Timer { Interval = 500 };

        public string Operation { get { return _lblOperation.Text; } set { _lblOperation.Text = value; } }

        public string ObjectType { get { return _lblObjectType.Text; } set { _lblObjectType.Text = value; } }

        /// <summary>
        /// items() is called here, before the subclass constructor body runs, so an override can
        /// rely only on static state.
        /// </summary>
        protected UCExportToFile()
        {
            foreach (string item in items())
                _cbObjects.Items.Add(item);
            Controls.AddRange(new Control[]
                {
                    _lblOperation, _lblObjectType, _cbObjects, new Label { Left = 12, Top = 75, Width = 110, Text = "File" },
                    _txtFile, _btnSelect, _btnExport, _progressBar
                });
            _cbObjects.SelectedIndexChanged += _cbObjects_SelectedIndexChanged;
            _btnSelect.Click += _btnSelect_Click;
            _btnExport.Click += _btnExport_Click;
            // Steps the bar every 500 ms through the cycle 1..19. For example, 5 becomes 6 and 19
            // becomes 19 % 19 + 1 = 1. A full bar of 20 would restart at 2, so 20 holds only while
            // the timer is stopped.
            _timer.Tick += delegate { _progressBar.Value = _progressBar.Value % 19 + 1; };
        }

        protected abstract string[] items();

        protected virtual void _btnSelect_Click(object sender, EventArgs e)
        {
            // Starts from the current path, and Cancel leaves _txtFile unchanged.
            SaveFileDialog dialog = new SaveFileDialog { Filter = "Excel files (*.xls)|*.xls", FileName = _txtFile.Text };
            if (dialog.ShowDialog() == DialogResult.OK)
                _txtFile.Text = dialog.FileName;
        }

        protected abstract void _btnExport_Click(object sender, EventArgs e);

        protected virtual void _cbObjects_SelectedIndexChanged(object sender, EventArgs e)
        {
        }
    }

    public class ObjectComboBox : ComboBox
    {
        /// <summary>
        /// Each access wraps the live base collection, so Add and the lookups act on the real
        /// items.
        /// </summary>
        public new ItemCollection Items { get { return new ItemCollection(base.Items); } }

        /// <summary>
        /// The cast assumes every entry was added through ItemCollection.Add and is therefore an
        /// Item.
        /// </summary>
        public new Item SelectedItem { get { return (Item) base.SelectedItem; } set { base.SelectedItem = value; } }

        public class Item
        {
            public object Value;

            public override string ToString()
            {
                return Convert.ToString(Value);
            }
        }

        public class ItemCollection
        {
            private ObjectCollection items;

            public ItemCollection(ObjectCollection items)
            {
                this.items = items;
            }

            /// <summary>
            /// First throws InvalidOperationException when no Item's Value equals the given string.
            /// The value is compared with Equals, so a string matches only an equal string.
            /// </summary>
            public Item this[string value] { get { return items.Cast<Item>().First(i => Equals(i.Value, value)); } }

            public void Add(object value)
            {
                items.Add(new Item { Value = value });
            }
        }
    }

    /// <summary>
    /// Passed as the AsyncState of an export call, so the callback can reach the control, end and
    /// close the proxy, and find the target path.
    /// </summary>
    public class ExportState
    {
        public Control form;
        public CTSExportProxy proxy;
        public string fileName;
        public string name;

        public ExportState(Control form, CTSExportProxy proxy, string fileName, string name)
        {
            this.form = form;
            this.proxy = proxy;
            this.fileName = fileName;
            this.name = name;
        }
    }
}
