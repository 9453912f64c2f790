/*
 * Exports one value set to an Excel file the user picks. It reads its list from UtilVS and keeps
 * the file, value set, running flag and finished flag in UtilExportVStoExcel. A recreated control
 * therefore restores the selection and shows an export that is still running or already done.
 * Export starts the call through CTSExportProxy. OnExportEnd saves the returned bytes on the
 * worker thread, completes the bar and clears the running flag.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using CTSImportProxy;
using MinoTia.DllConfig;

namespace MMCBulkImport
{
    public class ExportVS : UCExportToFile
    {
        public ExportVS()
        {
            Operation = "Export Value Set to Excel";
            ObjectType = "Value set";
            InitComponents();
        }

        protected override string[] items()
        {
            if (!UtilVS.areVSloaded)
                UtilVS.LoadVS();
            if (UtilVS.valueSets == null)
                return new string[0];

            // Each value set adds one string to the combo box, in list order.
            return UtilVS.valueSets.Select(vs => vs.ValueSet_id.V).ToArray();
        }

        private void InitComponents()
        {
            if (UtilExportVStoExcel.fileName != null)
                _txtFile.Text = UtilExportVStoExcel.fileName;

            if (UtilExportVStoExcel.valueSetId != null)
            {
                try
                {
                    // Throws when the saved id is no longer among the items, and the empty catch
                    // then leaves the selection empty.
                    _cbObjects.SelectedItem = _cbObjects.Items[UtilExportVStoExcel.valueSetId];
                }
                catch
                {
                }
            }

            // A finished export is shown as a full bar, since 20 equals the bar's Maximum.
            if (UtilExportVStoExcel.exported)
                _progressBar.Value = 20;

            if (UtilExportVStoExcel.executing)
            {
                _progressBar.Value = 1;
                _timer.Start();
            }
        }

        protected override void _btnSelect_Click(object sender, EventArgs e)
        {
            base._btnSelect_Click(sender, e);

            UtilExportVStoExcel.fileName = _txtFile.Text;
        }

        protected override void _cbObjects_SelectedIndexChanged(object sender, EventArgs e)
        {
            base._cbObjects_SelectedIndexChanged(sender, e);

            UtilExportVStoExcel.valueSetId = (string) _cbObjects.SelectedItem.Value;
        }

        protected override void _btnExport_Click(object sender, EventArgs e)
        {
            // Being static, the flag stops a second value-set export from any instance of this
            // control until OnExportEnd clears it.
            if (UtilExportVStoExcel.executing)
            {
                MessageBox.Show("Another operation is in progress.\nWait for it to complete.",
                                "Message", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
            else if (_cbObjects.SelectedItem == null || string.IsNullOrEmpty((string) _cbObjects.SelectedItem.Value))
            {
                MessageBox.Show("Select a Value Set first!", "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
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
                string valueSetId = (string) _cbObjects.SelectedItem.Value;

                using (DllConfig cfg = new DllConfig(UtilBI.DllPath, UtilBI.ConfigFile))
                {
                    UtilExportVStoExcel.executing = true;
                    UtilExportVStoExcel.exported = false;
                    CTSExportProxy proxy = new CTSExportProxy();

                    // The path is captured now in ExportState, so later changes to the text box do
                    // not redirect the file being written.
                    proxy.BeginExportVStoExcel(valueSetId, OnExportEnd,
                                               new ExportState(this, proxy, _txtFile.Text, valueSetId));
                }
            }
        }

        /// <summary>
        /// Called on the worker thread once the service call ends. A failure rethrown by
        /// EndExportVStoExcel, or by the file write, shows its message and leaves exported false.
        /// The proxy is closed and the running flag reset on every path out of the try. The
        /// progress update is marshalled with Invoke only when the control still has a handle.
        /// </summary>
        private void OnExportEnd(IAsyncResult result)
        {
            ExportState state = (ExportState) result.AsyncState;
            try
            {
                System.IO.File.WriteAllBytes(state.fileName, state.proxy.EndExportVStoExcel(result));
                UtilExportVStoExcel.exported = true;
                if (state.form.IsHandleCreated)
                    state.form.Invoke((Del) delegate { _progressBar.Value = 20; });
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }

            state.proxy.Close();
            _timer.Stop();
            UtilExportVStoExcel.executing = false;
        }
    }
}
