/*
 * Shared state for a code-system import: DataSet, file, running flag.
 */
using System.Data;

namespace MMCBulkImport
{
    public static class UtilImportCSfromXLS
    {
        internal static DataSet ds = null;
        internal static string fileName = null;
        internal static bool executing = false;
    }
}
