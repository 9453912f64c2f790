/*
 * Holds process-wide coding-scheme state and the asynchronous delete that changes it. LoadCS fills
 * the static cache from the browser service. DeleteCS starts a service delete, and OnDeleteEnd
 * completes it in the callback by notifying the node, clearing the marked list and cache, and
 * reloading. The deleteInProgress flag allows one delete at a time, and DeleteState carries the
 * ids, proxy and node from the start of the call to the callback.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.ServiceModel;
using CTSImportProxy;
using Common;
using MinoTia.EVS.CTSMAPI;

namespace MMCBulkImport
{
    public static class UtilCS
    {
        /// <summary>
        /// Cache of code systems: null until a successful LoadCS, and set to null again after each
        /// delete before the reload; areCSloaded records whether a load has succeeded.
        /// </summary>
        public static CodeSystemDescriptor[] codingSchemes = null;
        public static bool areCSloaded = false;
        public static bool deleteInProgress = false;
        /// <summary>
        /// Null until InitializeMarked runs and reset to null after every completed delete, so
        /// callers must initialise it before marking.
        /// </summary>
        public static List<int> markedForDeletion = null;

        public static void InitializeMarked()
        {
            markedForDeletion = new List<int>();
        }


        public static void LoadCS()
        {
            // Service calls are made inside a DllConfig scope built from UtilBI's DLL path and
            // config file.
            using (MinoTia.DllConfig.DllConfig config = new MinoTia.DllConfig.DllConfig(UtilBI.DllPath, UtilBI.ConfigFile))
            {
                CTSImportProxy.MessageBrowserProxy browser = new CTSImportProxy.MessageBrowserProxy();
                try
                {
                    // Null filters and zero counts are passed. On failure the error is shown, and
                    // the previous cache and flag stay as they were.
                    UtilCS.codingSchemes = browser.getSupportedCodeSystems(null, null, 0, 0);
                    UtilCS.areCSloaded = true;
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        public static void DeleteCS(List<string> csId, CodingSchemeNode node)
        {
            // Rejects a second delete while one is pending. The flag is set just before the Begin
            // call and cleared only in OnDeleteEnd or when starting the delete throws.
            if (deleteInProgress == true)
            {
                MessageBox.Show("Another delete operation is in progress.\n Wait for it to finish.", "Message", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            using (MinoTia.DllConfig.DllConfig config = new MinoTia.DllConfig.DllConfig(UtilBI.DllPath, UtilBI.ConfigFile))
            {
                CTSImportProxy.CTSEditProxy proxy = new CTSImportProxy.CTSEditProxy();
                try
                {
                    deleteInProgress = true;
                    proxy.BeginDeleteCodeSystem(csId, new AsyncCallback(OnDeleteEnd), new DeleteState(csId, proxy, node));
                }
                catch (Exception ex)
                {
                    // Starting threw, so the flag is cleared here and the proxy aborted before the
                    // error is shown.
                    deleteInProgress = false;
                    proxy.Abort();
                    MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }
        private static void OnDeleteEnd(IAsyncResult result)
        {
            DeleteState state = (DeleteState)result.AsyncState;
            try
            {
                state.proxy.EndDeleteCodeSystem(result);
                // The node receives the marked list before the field is set to null below.
                state.node.OnDeleteEnd(state, new CSDeleteEnded(markedForDeletion));
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            // Errors on closing are ignored, and the state reset below runs whether the delete
            // succeeded or failed.
            try
            {
                state.proxy.Close();
            }
            catch
            {
            }

            // Clears the pending state and the cache, then reloads so the cached list reflects the
            // server after the delete.
            markedForDeletion = null;
            deleteInProgress = false;
            areCSloaded = false;
            codingSchemes = null;
            LoadCS();
        }
    }

    public class DeleteState
    {
        public List<string> CodeSystemId;
        public CTSEditProxy proxy;
        public CodingSchemeNode node;

        public DeleteState(List<string> id, CTSEditProxy proxy, CodingSchemeNode node)
        {
            this.CodeSystemId = id;
            this.proxy = proxy;
            this.node = node;
        }
    }
}
