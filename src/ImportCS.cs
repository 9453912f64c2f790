/*
 * Imports a coding scheme from an Excel workbook. Picking a file parses it immediately into a
 * DataSet, which UtilImportCSfromXLS stores along with the path and a running flag that outlive
 * this control. Import hands that DataSet to the service as ImportType.CodingSchemeFromXLS through
 * CTSEditProxy. OnImportEnd completes the call on the worker thread.
 */
using System;
using System.Windows.Forms;
using CTSImportProxy;
using MinoTia.DllConfig;

namespace MMCBulkImport
{
    public class ImportCS : UCImportFromFile
    {
        public ImportCS()
        {
            Operation = "Import Coding Scheme from Excel";
            InitComponents();
        }

        private void InitComponents()
        {
            if (UtilImportCSfromXLS.fileName != null)
                _txtFile.Text = UtilImportCSfromXLS.fileName;

            if (UtilImportCSfromXLS.executing)
            {
                _progressBar.Value = 1;
                _timer.Start();
            }
        }

        protected override void _btnSelect_Click(object sender, EventArgs e)
        {
            base._btnSelect_Click(sender, e);

            UtilImportCSfromXLS.fileName = _txtFile.Text;
            // The DataSet is read at selection time, so later edits to the workbook are not sent.
            // A failed read stores null, which blocks Import with a "select a file" message.
            UtilImportCSfromXLS.ds = LoadFile();
        }

        protected override void _btnImport_Click(object sender, EventArgs e)
        {
            if (UtilImportCSfromXLS.executing)
            {
                MessageBox.Show("Another operation is in progress.\nWait for it to complete.",
                                "Message", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
            else if (UtilImportCSfromXLS.ds == null)
            {
                MessageBox.Show("Select a file to import first!", "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
            else
            {
                _progressBar.Value = 1;
                _timer.Start();

                using (DllConfig cfg = new DllConfig(UtilBI.DllPath, UtilBI.ConfigFile))
                {
                    UtilImportCSfromXLS.executing = true;
                    CTSEditProxy proxy = new CTSEditProxy();

                    // Passing the proxy as the async state lets OnImportEnd end the call and then
                    // close that proxy.
                    proxy.BeginImport(ImportType.CodingSchemeFromXLS, UtilImportCSfromXLS.ds, OnImportEnd, proxy);
                }
            }
        }

        /// <summary>
        /// Runs on the worker thread. A rethrown service error shows its message and skips the
        /// progress update. The proxy is closed and the running flag reset in every case.
        /// </summary>
        private void OnImportEnd(IAsyncResult result)
        {
            CTSEditProxy proxy = (CTSEditProxy) result.AsyncState;
            try
            {
                proxy.EndImport(result);
                // Clears the loaded flag so that the scheme list is fetched again, including in
                // the export page's items().
                UtilCS.areCSloaded = false;
                if (IsHandleCreated)
                    Invoke((Del) delegate { _progressBar.Value = 20; });
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }

            proxy.Close();
            _timer.Stop();
            UtilImportCSfromXLS.executing = false;
        }
    }
}
