/*
 * Caches the supported value set list from the message browser service and deletes value sets
 * through an asynchronous proxy call. DeleteVS starts the call and returns at once. OnDeleteEnd
 * runs on completion, clears markedForDeletion, then empties and reloads valueSets so the list
 * matches the service.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using CTSImportProxy;
using MinoTia.DllConfig;
using MinoTia.EVS.CTSMAPI;
using MinoTia.HL7.ITS;
using Ironring.Management.MMC;

namespace MMCBulkImport
{
    /// <summary>
    /// State for value set work, shared across the process. One delete can run at a time;
    /// deleteInProgress is the guard and is cleared in OnDeleteEnd
    /// or when the delete cannot start.
    /// </summary>
    public static class UtilVS
    {
        public const string DllName = "MMCBulkImport.dll.config";
        public static bool areVSloaded = false;
        public static bool deleteInProgress = false;
        public static List<int> markedForDeletion = null;
        public static ValueSetDescriptor[] valueSets;

        public static void InitializeMarked()
        {
            markedForDeletion = new List<int>();
        }

        /// <summary>
        /// Fetches the list inside a DllConfig scope. If the call fails, the error is shown and
        /// valueSets keeps its previous value, which is null when LoadVS is reached from
        /// OnDeleteEnd.
        /// </summary>
        public static void LoadVS()
        {
            using (DllConfig cfg = new DllConfig(UtilBI.DllPath, UtilBI.ConfigFile))
            {
                var proxy = new MessageBrowserProxy();
                try
                {
                    valueSets = proxy.getSupportedValueSets(null, null, 0, 0);
                }
                catch (Exception e)
                {
                    MessageBox.Show(e.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                }
            }
        }

        public static void DeleteVS(List<ValueSetDescriptor> vsID)
        {
            if (deleteInProgress)
            {
                MessageBox.Show("Another delete operation is in progress.\n Wait for it to finish.", "Message",
                                MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return;
            }

            DllConfig cfg = new DllConfig(UtilBI.DllPath, UtilBI.ConfigFile);
            try
            {
                CTSValueSetProxy proxy = new CTSValueSetProxy();
                try
                {
                    // The flag is set just before the begin call. If that call throws, the flag is
                    // reset and the proxy aborted, so a failed start does not block later deletes.
                    deleteInProgress = true;
                    proxy.BeginDeleteValueSet(vsID, OnDeleteEnd,
                                              new DeleteStateVS(vsID, proxy));
                }
                catch (Exception e)
                {
                    deleteInProgress = false;
                    proxy.Abort();
                    MessageBox.Show(e.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                }
            }
            finally
            {
                // The config scope ends once the begin call returns, whether or not it threw.
                if (cfg != null)
                    cfg.Dispose();
            }
        }

        /// <summary>
        /// Completion callback: an error from the end call is shown, but the flag, the marks and
        /// the proxy are cleaned up either way.
        /// </summary>
        private static void OnDeleteEnd(IAsyncResult result)
        {
            DeleteStateVS state = (DeleteStateVS) result.AsyncState;
            try
            {
                state.proxy.EndDeleteValueSet(result);
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
            deleteInProgress = false;
            markedForDeletion = null;
            // Clean up
            try
            {
                state.proxy.Close();
            }
            catch
            {
            }
            // Because the cache is cleared before LoadVS, a failed reload leaves valueSets null
            // rather than holding the list from before the delete.
            areVSloaded = false;
            valueSets = null;
            LoadVS();
        }
    }

    /// <summary>
    /// Carries the requested value sets and the proxy to OnDeleteEnd, which ends and closes the
    /// same proxy that began the call.
    /// </summary>
    public class DeleteStateVS
    {
        public List<ValueSetDescriptor> ValueSets;
        public CTSValueSetProxy proxy;

        public DeleteStateVS(List<ValueSetDescriptor> id, CTSValueSetProxy proxy)
        {
            ValueSets = id;
            this.proxy = proxy;
        }
    }
}
