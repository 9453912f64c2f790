/*
 * Declares the WCF contracts the proxies call. The browser contract lists descriptors that match
 * text under a named algorithm, with a timeout and a size limit. An edit contract deletes code
 * systems by id and imports a DataSet of a given ImportType. A value-set contract deletes value
 * sets, and the export contract returns file contents as byte arrays.
 */
using System.Collections.Generic;
using System.Data;
using System.ServiceModel;
using MinoTia.EVS.CTSMAPI;
using MMCBulkImport;

namespace CTSImportProxy
{
    [ServiceContract]
    public interface IMessageBrowser
    {
        [OperationContract]
        CodeSystemDescriptor[] getSupportedCodeSystems(string matchText, string matchAlgorithm, int timeout, int sizeLimit);

        [OperationContract]
        ValueSetDescriptor[] getSupportedValueSets(string matchText, string matchAlgorithm, int timeout, int sizeLimit);

        [OperationContract]
        CodeMapping[] getSupportedCodeMappings(string matchText, string matchAlgorithm, int timeout, int sizeLimit);
    }

    [ServiceContract]
    public interface ICTSEdit
    {
        [OperationContract]
        void DeleteCodeSystem(List<string> codeSystemIds);

        [OperationContract]
        void Import(ImportType type, DataSet data);
    }

    [ServiceContract]
    public interface ICTSValueSet
    {
        [OperationContract]
        void DeleteValueSet(List<ValueSetDescriptor> valueSets);
    }

    [ServiceContract]
    public interface ICTSExport
    {
        [OperationContract]
        byte[] ExportCStoExcel(string codeSystemId);

        [OperationContract]
        byte[] ExportVStoExcel(string valueSetId);

        [OperationContract]
        byte[] ExportCMtoExcel(string mapName);
    }

    /// <summary>
    /// Carries only the map name, and CodeMappingNode shows one row for each instance.
    /// </summary>
    public class CodeMapping
    {
        public string map_name;
    }
}
