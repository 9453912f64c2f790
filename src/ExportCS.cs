/*
 * Exports one coding scheme to an Excel file the user picks. The list of schemes comes from
 * UtilCS. The chosen file, the chosen scheme, a running flag and a finished flag live in
 * UtilExportCStoExcel, so a newly created control shows the state of an export started by an
 * earlier one. Export starts the service call through CTSExportProxy. OnExportEnd then writes the
 * returned bytes to disk on the worker thread, fills the progress bar and clears the running flag.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using CTSImportProxy;
using MinoTia.DllConfig;

namespace MMCBulkImport
{
    public class ExportCS : UCExportToFile
    {
        public ExportCS()
        {
            Operation = "Export Coding Scheme to Excel";
            ObjectType = "Code system";
            InitComponents();
        }

        protected override string[] items()
        {
            if (!UtilCS.areCSloaded)
                UtilCS.LoadCS();
            if (UtilCS.codingSchemes == null)
                return new string[0];

            // Each scheme adds one string to the combo box, in list order.
            return UtilCS.codingSchemes.Select(cs => cs.CodeSystem_id.V).ToArray();
        }

        private void InitComponents()
        {
            if (UtilExportCStoExcel.fileName != null)
                _txtFile.Text = UtilExportCStoExcel.fileName;

            if (UtilExportCStoExcel.codeSystemId != null)
            {
                try
                {
                    // The indexer throws when no item equals the saved id, for example after the
                    // scheme has dropped out of a reloaded list. The empty catch then leaves
                    // nothing selected.
                    _cbObjects.SelectedItem = _cbObjects.Items[UtilExportCStoExcel.codeSystemId];
                }
                catch
                {
                }
            }

            // 20 is the bar's Maximum, so a finished export shows a full bar.
            if (UtilExportCStoExcel.exported)
                _progressBar.Value = 20;

            if (UtilExportCStoExcel.executing)
            {
                _progressBar.Value = 1;
                _timer.Start();
            }
        }

        protected override void _btnSelect_Click(object sender, EventArgs e)
        {
            base._btnSelect_Click(sender, e);

            UtilExportCStoExcel.fileName = _txtFile.Text;
        }

        protected override void _cbObjects_SelectedIndexChanged(object sender, EventArgs e)
        {
            base._cbObjects_SelectedIndexChanged(sender, e);

            UtilExportCStoExcel.codeSystemId = (string) _cbObjects.SelectedItem.Value;
        }

        protected override void _btnExport_Click(object sender, EventArgs e)
        {
            // The flag is static, so it blocks a second scheme export even when it is started from
            // another control instance.
            if (UtilExportCStoExcel.executing)
            {
                MessageBox.Show("Another operation is in progress.\nWait for it to complete.",
                                "Message", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
            else if (_cbObjects.SelectedItem == null || string.IsNullOrEmpty((string) _cbObjects.SelectedItem.Value))
            {
                MessageBox.Show("Select a Coding Scheme first!", "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
            else if (string.IsNullOrEmpty(_txtFile.Text.Trim()))
            {
                MessageBox.Show("Select a location to save file first!", "Error", MessageBoxButtons.OK,
                                MessageBoxIcon.Hand);
            }
            else
            {
                _progressBar.Value = 1;
                _timer.Start();
                string codeSystemId = (string) _cbObjects.SelectedItem.Value;

                using (DllConfig cfg = new DllConfig(UtilBI.DllPath, UtilBI.ConfigFile))
                {
                    UtilExportCStoExcel.executing = true;
                    UtilExportCStoExcel.exported = false;
                    CTSExportProxy proxy = new CTSExportProxy();

                    // ExportState carries this control, the proxy and the path as it read at click
                    // time, so OnExportEnd writes to that path even if the box changes later.
                    proxy.BeginExportCStoExcel(codeSystemId, OnExportEnd,
                                               new ExportState(this, proxy, _txtFile.Text, codeSystemId));
                }
            }
        }

        /// <summary>
        /// Runs on the thread-pool thread that finished the call. If EndExportCStoExcel rethrows a
        /// service failure, the write and the exported flag are skipped and the message is shown
        /// instead. In both cases the proxy is closed and the running flag cleared. Invoke is
        /// guarded by IsHandleCreated because marshalling to the UI thread needs a window handle.
        /// </summary>
        private void OnExportEnd(IAsyncResult result)
        {
            ExportState state = (ExportState) result.AsyncState;
            try
            {
                System.IO.File.WriteAllBytes(state.fileName, state.proxy.EndExportCStoExcel(result));
                UtilExportCStoExcel.exported = true;
                if (state.form.IsHandleCreated)
                    state.form.Invoke((Del) delegate { _progressBar.Value = 20; });
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }

            state.proxy.Close();
            _timer.Stop();
            UtilExportCStoExcel.executing = false;
        }
    }
}
