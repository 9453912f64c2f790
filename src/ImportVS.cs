/*
 * Imports a value set from an Excel workbook. Selecting a file loads it at once into a DataSet
 * kept in UtilImportVSfromXLS, together with the path and a running flag, so the state survives
 * recreating the control. Import submits that DataSet as ImportType.ValueSetFromXLS through
 * CTSEditProxy, and OnImportEnd finishes the call off the UI thread.
 */
using System;
using System.Windows.Forms;
using CTSImportProxy;
using MinoTia.DllConfig;

namespace MMCBulkImport
{
    public class ImportVS : UCImportFromFile
    {
        public ImportVS()
        {
            Operation = "Import Value Set from Excel";
            InitComponents();
        }

        private void InitComponents()
        {
            if (UtilImportVSfromXLS.fileName != null)
                _txtFile.Text = UtilImportVSfromXLS.fileName;

            if (UtilImportVSfromXLS.executing)
            {
                _progressBar.Value = 1;
                _timer.Start();
            }
        }

        protected override void _btnSelect_Click(object sender, EventArgs e)
        {
            base._btnSelect_Click(sender, e);

            UtilImportVSfromXLS.fileName = _txtFile.Text;
            // The file is parsed now rather than at Import, so edits made after selection are not
            // sent. A null result, from a failed read, makes Import ask for a file.
            UtilImportVSfromXLS.ds = LoadFile();
        }

        protected override void _btnImport_Click(object sender, EventArgs e)
        {
            if (UtilImportVSfromXLS.executing)
            {
                MessageBox.Show("Another operation is in progress.\nWait for it to complete.",
                                "Message", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
            else if (UtilImportVSfromXLS.ds == null)
            {
                MessageBox.Show("Select a file to import first!", "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
            else
            {
                _progressBar.Value = 1;
                _timer.Start();

                using (DllConfig cfg = new DllConfig(UtilBI.DllPath, UtilBI.ConfigFile))
                {
                    UtilImportVSfromXLS.executing = true;
                    CTSEditProxy proxy = new CTSEditProxy();

                    // The proxy travels as the async state so that OnImportEnd can end and close
                    // the same instance.
                    proxy.BeginImport(ImportType.ValueSetFromXLS, UtilImportVSfromXLS.ds, OnImportEnd, proxy);
                }
            }
        }

        /// <summary>
        /// Called on the worker thread when the service returns. Any rethrown error is shown as a
        /// message. The proxy is closed and the running flag cleared on both paths.
        /// </summary>
        private void OnImportEnd(IAsyncResult result)
        {
            CTSEditProxy proxy = (CTSEditProxy) result.AsyncState;
            try
            {
                proxy.EndImport(result);
                // Forces the value-set list to reload on next use, so the imported set appears.
                UtilVS.areVSloaded = false;
                if (IsHandleCreated)
                    Invoke((Del) delegate { _progressBar.Value = 20; });
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }

            proxy.Close();
            _timer.Stop();
            UtilImportVSfromXLS.executing = false;
        }
    }
}
