// Stand-in for the CTS terminology server: serves the four services that MMCBulkImport calls under
// http://localhost:PORT/CTS/ and keeps what is imported in memory, one table per ImportType keyed on
// its first column.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Dispatcher;
using System.Threading;
using CTSImportProxy;
using MinoTia.EVS.CTSMAPI;
using MinoTia.HL7.ITS;
using MMCBulkImport;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;

namespace CtsServer
{
    [ServiceContract]
    public interface ICTS : IMessageBrowser, ICTSEdit, ICTSValueSet, ICTSExport
    {
    }

    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, IncludeExceptionDetailInFaults = true)]
    public class Server : ICTS
    {
        private readonly Dictionary<ImportType, DataTable> tables = new Dictionary<ImportType, DataTable>();

        public static ServiceHost Start(int port)
        {
            BasicHttpBinding binding = new BasicHttpBinding { MaxReceivedMessageSize = 10485760 };
            binding.ReaderQuotas.MaxArrayLength = 10485760;
            ServiceHost host = new ServiceHost(new Server());
            host.AddServiceEndpoint(typeof(ICTS), binding, "http://localhost:" + port + "/CTS/");
            host.Open();
            foreach (ChannelDispatcher dispatcher in host.ChannelDispatchers)
                dispatcher.Endpoints[0].AddressFilter = new MatchAllMessageFilter();
            return host;
        }

        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8080;
            Start(port);
            Console.WriteLine("CTS server stand-in listening on http://localhost:" + port + "/CTS/");
            Thread.Sleep(Timeout.Infinite);
        }

        private IEnumerable<DataRow> Rows(ImportType type)
        {
            return tables.ContainsKey(type) ? tables[type].Rows.Cast<DataRow>() : Enumerable.Empty<DataRow>();
        }

        private DataRow[] Firsts(ImportType type)
        {
            return Rows(type).GroupBy(r => (string) r[0]).Select(g => g.First()).ToArray();
        }

        private void Remove(ImportType type, IEnumerable<string> keys)
        {
            foreach (DataRow row in Rows(type).Where(r => keys.Contains((string) r[0])).ToList())
                row.Table.Rows.Remove(row);
        }

        public CodeSystemDescriptor[] getSupportedCodeSystems(string matchText, string matchAlgorithm, int timeout, int sizeLimit)
        {
            return Firsts(ImportType.CodingSchemeFromXLS).Select(r => new CodeSystemDescriptor
                { CodeSystem_id = new UID { V = (string) r[0] }, CodeSystem_name = new BIN { text = Convert.ToString(r[1]) } }).ToArray();
        }

        public ValueSetDescriptor[] getSupportedValueSets(string matchText, string matchAlgorithm, int timeout, int sizeLimit)
        {
            return Firsts(ImportType.ValueSetFromXLS).Select(r => new ValueSetDescriptor
                { ValueSet_id = new UID { V = (string) r[0] }, ValueSet_name = new BIN { text = Convert.ToString(r[1]) } }).ToArray();
        }

        public CodeMapping[] getSupportedCodeMappings(string matchText, string matchAlgorithm, int timeout, int sizeLimit)
        {
            return Firsts(ImportType.CodeMapping).Select(r => new CodeMapping { map_name = (string) r[0] }).ToArray();
        }

        public void DeleteCodeSystem(List<string> codeSystemIds)
        {
            Remove(ImportType.CodingSchemeFromXLS, codeSystemIds);
        }

        public void DeleteValueSet(List<ValueSetDescriptor> valueSets)
        {
            Remove(ImportType.ValueSetFromXLS, valueSets.Select(v => v.ValueSet_id.V));
        }

        public void Import(ImportType type, DataSet data)
        {
            if (type == ImportType.CodingSchemeFromRRF)
                throw new NotSupportedException("Import of " + type + " is not supported.");
            DataTable source = data.Tables[0];
            List<DataRow> rows = source.Rows.Cast<DataRow>().Where(r => Convert.ToString(r[0]) != "").ToList();
            if (!tables.ContainsKey(type))
                tables[type] = source.Clone();
            Remove(type, rows.Select(r => (string) r[0]));
            foreach (DataRow row in rows)
                tables[type].ImportRow(row);
        }

        public byte[] ExportCStoExcel(string codeSystemId)
        {
            return Export(ImportType.CodingSchemeFromXLS, codeSystemId);
        }

        public byte[] ExportVStoExcel(string valueSetId)
        {
            return Export(ImportType.ValueSetFromXLS, valueSetId);
        }

        public byte[] ExportCMtoExcel(string mapName)
        {
            return Export(ImportType.CodeMapping, mapName);
        }

        private byte[] Export(ImportType type, string key)
        {
            DataRow[] rows = Rows(type).Where(r => (string) r[0] == key).ToArray();
            if (rows.Length == 0)
                throw new ArgumentException("There is nothing named " + key + " to export.");
            HSSFWorkbook book = new HSSFWorkbook();
            ISheet sheet = book.CreateSheet();
            DataColumnCollection columns = rows[0].Table.Columns;
            for (int r = 0; r <= rows.Length; r++)
                for (int c = 0; c < columns.Count; c++)
                    (sheet.GetRow(r) ?? sheet.CreateRow(r)).CreateCell(c)
                        .SetCellValue(r == 0 ? columns[c].ColumnName : Convert.ToString(rows[r - 1][c]));
            MemoryStream stream = new MemoryStream();
            book.Write(stream);
            return stream.ToArray();
        }
    }
}
