/*
 * Imports code mappings from an Excel workbook. Choosing a file reads it at once into a DataSet,
 * which is held in UtilImportCMfromXLS together with the path and a running flag, so a recreated
 * control keeps them. Import sends that stored DataSet to the service as ImportType.CodeMapping
 * through CTSEditProxy. OnImportEnd finishes the call on the worker thread.
 */
using System;
using System.Windows.Forms;
using CTSImportProxy;
using MinoTia.DllConfig;

namespace MMCBulkImport
{
    public class ImportCM : UCImportFromFile
    {
        public ImportCM()
        {
            Operation = "Import Code Mapping from Excel";
            InitComponents();
        }

        private void InitComponents()
        {
            if (UtilImportCMfromXLS.fileName != null)
                _txtFile.Text = UtilImportCMfromXLS.fileName;

            if (UtilImportCMfromXLS.executing)
            {
                _progressBar.Value = 1;
                _timer.Start();
            }
        }

        protected override void _btnSelect_Click(object sender, EventArgs e)
        {
            base._btnSelect_Click(sender, e);

            UtilImportCMfromXLS.fileName = _txtFile.Text;
            // The workbook is parsed here, not at Import, so changes made to the file after it was
            // selected are not sent. A read failure stores null, and Import then reports that no
            // file was chosen.
            UtilImportCMfromXLS.ds = LoadFile();
        }

        protected override void _btnImport_Click(object sender, EventArgs e)
        {
            if (UtilImportCMfromXLS.executing)
            {
                MessageBox.Show("Another operation is in progress.\nWait for it to complete.",
                                "Message", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
            else if (UtilImportCMfromXLS.ds == null)
            {
                MessageBox.Show("Select a file to import first!", "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
            else
            {
                _progressBar.Value = 1;
                _timer.Start();

                using (DllConfig cfg = new DllConfig(UtilBI.DllPath, UtilBI.ConfigFile))
                {
                    UtilImportCMfromXLS.executing = true;
                    CTSEditProxy proxy = new CTSEditProxy();

                    // The proxy itself is passed as the async state, so the callback can end the
                    // call and close it.
                    proxy.BeginImport(ImportType.CodeMapping, UtilImportCMfromXLS.ds, OnImportEnd, proxy);
                }
            }
        }

        /// <summary>
        /// Runs on the worker thread. A rethrown service error shows its message and skips the
        /// progress update. The proxy is closed and the running flag cleared either way.
        /// </summary>
        private void OnImportEnd(IAsyncResult result)
        {
            CTSEditProxy proxy = (CTSEditProxy) result.AsyncState;
            try
            {
                proxy.EndImport(result);
                // Marks the cached mapping list stale, so the next listing reloads it and shows
                // the imported maps.
                UtilCM.areCMloaded = false;
                if (IsHandleCreated)
                    Invoke((Del) delegate { _progressBar.Value = 20; });
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }

            proxy.Close();
            _timer.Stop();
            UtilImportCMfromXLS.executing = false;
        }
    }
}
