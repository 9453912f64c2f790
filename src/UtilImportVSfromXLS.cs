/*
 * Process-wide state for importing value sets from a spreadsheet: the data set, the file path and
 * a running flag.
 */
using System.Data;
using System.Windows.Forms;
using CTSImportProxy;
using MinoTia.DllConfig;

namespace MMCBulkImport
{
    public static class UtilImportVSfromXLS
    {
        internal static DataSet ds = null;
        internal static string fileName = null;
        internal static bool executing = false;
    }
}
