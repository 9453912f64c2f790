/*
 * Shared static state for the three Excel exports: the target file, the key of the chosen item,
 * whether a run is under way (so a second one can be refused), and whether the export finished.
 */
namespace MMCBulkImport
{
    public static class UtilExportCStoExcel
    {
        internal static string fileName = null;
        internal static string codeSystemId = null;
        internal static bool executing = false;
        internal static bool exported = false;
    }

    public static class UtilExportVStoExcel
    {
        internal static string fileName = null;
        internal static string valueSetId = null;
        internal static bool executing = false;
        internal static bool exported = false;
    }

    public static class UtilExportCMtoExcel
    {
        internal static string fileName = null;
        internal static string mapName = null;
        internal static bool executing = false;
        internal static bool exported = false;
    }
}
