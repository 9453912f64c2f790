/*
 * Fetches the server's code mappings into shared static fields. LoadCM sets areCMloaded only after
 * a successful call; on an exception it shows the message in an error box and leaves the flag
 * false, so a later call tries again.
 */
using System;
using System.Windows.Forms;
using CTSImportProxy;
using MinoTia.DllConfig;

namespace MMCBulkImport
{
    public static class UtilCM
    {
        public static CodeMapping[] codeMappings = null;
        public static bool areCMloaded = false;

        public static void LoadCM()
        {
            using (DllConfig cfg = new DllConfig(UtilBI.DllPath, UtilBI.ConfigFile))
            {
                MessageBrowserProxy proxy = new MessageBrowserProxy();
                try
                {
                    codeMappings = proxy.getSupportedCodeMappings(null, null, 0, 0);
                    areCMloaded = true;
                }
                catch (Exception e)
                {
                    MessageBox.Show(e.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                }
            }
        }
    }
}
