/*
 * A panel that exports one code mapping, chosen by map name, to an Excel file through an
 * asynchronous CTSExportProxy call. The chosen file and map and the executing and exported flags
 * live in static UtilExportCMtoExcel fields. InitComponents restores them, so a newly built panel
 * shows a running or finished export. _btnExport_Click checks the input and starts the call.
 * OnExportEnd writes the returned bytes and updates the controls through Invoke, and
 * ReleaseResources closes the proxy and clears executing.
 */
using System;
using System.Windows.Forms;
using CTSImportProxy;
using MinoTia.DllConfig;

namespace MMCBulkImport
{
    public class ExportCM : UCExportToFile
    {
        public ExportCM()
        {
            Operation = "Export Code Mapping to Excel";
            ObjectType = "Map name";
            InitComponents();
        }

        /// <summary>
        /// Loads the shared code mapping cache on first use and returns its map names in order, or
        /// an empty array when codeMappings is still null.
        /// </summary>
        protected override string[] items()
        {
            if (!UtilCM.areCMloaded)
                UtilCM.LoadCM();
            if (UtilCM.codeMappings == null)
                return new string[0];

            string[] item = new string[UtilCM.codeMappings.Length];
            for (int i = 0; i < UtilCM.codeMappings.Length; i++)
            {
                item[i] = UtilCM.codeMappings[i].map_name;
            }

            return item;
        }

        private void InitComponents()
        {
            if (UtilExportCMtoExcel.fileName != null)
                _txtFile.Text = UtilExportCMtoExcel.fileName;

            if (UtilExportCMtoExcel.mapName != null)
            {
                try
                {
                    // Looks up the item by the saved map name; if that throws, the exception is
                    // swallowed and nothing is selected.
                    _cbObjects.SelectedItem = _cbObjects.Items[UtilExportCMtoExcel.mapName];
                }
                catch
                {
                }
            }

            // 20 is the value OnExportEnd sets on success and 1 is the starting value, so a
            // reopened panel matches the export's state.
            if (UtilExportCMtoExcel.exported)
            {
                _progressBar.Value = 20;
            }

            if (UtilExportCMtoExcel.executing)
            {
                _progressBar.Value = 1;
                _timer.Start();
            }
        }

        protected override void _btnSelect_Click(object sender, EventArgs e)
        {
            base._btnSelect_Click(sender, e);

            UtilExportCMtoExcel.fileName = _txtFile.Text;
        }

        protected override void _cbObjects_SelectedIndexChanged(object sender, EventArgs e)
        {
            base._cbObjects_SelectedIndexChanged(sender, e);

            UtilExportCMtoExcel.mapName = (string) _cbObjects.SelectedItem.Value;
        }

        protected override void _btnExport_Click(object sender, EventArgs e)
        {
            // Checks run in this order: a running export, then a selected map, then a non-blank
            // file path. The call starts only when all three pass.
            if (UtilExportCMtoExcel.executing)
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
                string mapName = (string) _cbObjects.SelectedItem.Value;

                using (DllConfig cfg = new DllConfig(UtilBI.DllPath, UtilBI.ConfigFile))
                {
                    // executing is set before the begin call, so a second click meets the guard
                    // above until ReleaseResources clears it.
                    UtilExportCMtoExcel.executing = true;
                    UtilExportCMtoExcel.exported = false;
                    CTSExportProxy proxy = new CTSExportProxy();

                    proxy.BeginExportCMtoExcel(mapName, OnExportEnd,
                                               new ExportState(this, proxy, _txtFile.Text, mapName));
                }
            }
        }

        /// <summary>
        /// Runs as the export's completion callback. If the end call or the file write fails, the
        /// error is shown and resources are released without touching the controls.
        /// </summary>
        private void OnExportEnd(IAsyncResult result)
        {
            ExportState state = (ExportState) result.AsyncState;
            byte[] buff;
            try
            {
                buff = state.proxy.EndExportCMtoExcel(result);
                System.IO.File.WriteAllBytes(state.fileName, buff);
                UtilExportCMtoExcel.exported = true;
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                ReleaseResources(state);
                return;
            }

            Del changeBar = delegate
                                {
                                    _progressBar.Value = 20;
                                    _timer.Stop();
                                    _txtFile.Text = state.fileName;
                                };
            try
            {
                // The control updates run on the form's thread through Invoke. An
                // InvalidOperationException is ignored, so cleanup below still runs.
                state.form.Invoke(changeBar);
            }
            catch (InvalidOperationException)
            {
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                ReleaseResources(state);
                return;
            }

            ReleaseResources(state);
        }

        /// <summary>
        /// Errors from closing the proxy are ignored, so the timer still stops and executing is
        /// cleared, which allows a later export.
        /// </summary>
        private void ReleaseResources(ExportState state)
        {
            // Clean up
            try
            {
                state.proxy.Close();
            }
            catch
            {
            }

            _timer.Stop();
            UtilExportCMtoExcel.executing = false;
        }
    }
}
