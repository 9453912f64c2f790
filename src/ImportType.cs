/*
 * Names four import kinds: coding schemes from XLS or RRF, value sets from XLS, and code mappings.
 */
using System.ServiceModel;
using System.Windows.Forms; 
using Ironring.Management.MMC;
using Common;
using CTSImportProxy;

namespace MMCBulkImport
{    
    public enum ImportType
    {
        CodingSchemeFromXLS,
        ValueSetFromXLS,
        CodingSchemeFromRRF,
        CodeMapping,
    }
}
