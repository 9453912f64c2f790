/*
 * Wraps four WCF service contracts in client proxies. MessageBrowserProxy forwards each browse
 * call straight to the channel and blocks until the service replies. The edit, value-set and
 * export proxies instead expose Begin/End pairs. Begin runs the blocking channel call through a
 * delegate's BeginInvoke, and End recovers that delegate from the AsyncResult to finish it.
 * Callers pass their own state to Begin. They must later call the matching End on the returned
 * IAsyncResult to get the result or the rethrown exception, and only then close the proxy.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Runtime.Remoting.Messaging;
using System.ServiceModel;
using MinoTia.EVS.CTSMAPI;
using MMCBulkImport;

namespace CTSImportProxy
{
    /// <summary>
    /// ClientBase builds its channel from the configured client endpoint for IMessageBrowser, since
    /// no constructor here names one.
    /// </summary>
    public class MessageBrowserProxy : ClientBase<IMessageBrowser>, IMessageBrowser
    {
        public CodeSystemDescriptor[] getSupportedCodeSystems(string matchText, string matchAlgorithm, int timeout, int sizeLimit)
        {
            return Channel.getSupportedCodeSystems(matchText, matchAlgorithm, timeout, sizeLimit);
        }

        public ValueSetDescriptor[] getSupportedValueSets(string matchText, string matchAlgorithm, int timeout, int sizeLimit)
        {
            return Channel.getSupportedValueSets(matchText, matchAlgorithm, timeout, sizeLimit);
        }

        public CodeMapping[] getSupportedCodeMappings(string matchText, string matchAlgorithm, int timeout, int sizeLimit)
        {
            return Channel.getSupportedCodeMappings(matchText, matchAlgorithm, timeout, sizeLimit);
        }
    }

    public class CTSEditProxy : ClientBase<ICTSEdit>
    {
        public IAsyncResult BeginDeleteCodeSystem(List<string> codeSystemIds, AsyncCallback callback, object state)
        {
            // BeginInvoke runs the lambda on a thread-pool thread, so the WCF call blocks there
            // rather than on the caller. The callback fires on that worker thread once
            // DeleteCodeSystem returns or throws.
            return new Action<List<string>>(ids => Channel.DeleteCodeSystem(ids)).BeginInvoke(codeSystemIds, callback, state);
        }

        /// <summary>
        /// Casts the result back to the Action&lt;List&lt;string&gt;&gt; created in
        /// BeginDeleteCodeSystem and calls EndInvoke, which waits if the call is still running and
        /// rethrows any service exception. A result from a Begin with a different delegate type
        /// fails this cast.
        /// </summary>
        public void EndDeleteCodeSystem(IAsyncResult result)
        {
            ((Action<List<string>>) ((AsyncResult) result).AsyncDelegate).EndInvoke(result);
        }

        public IAsyncResult BeginImport(ImportType type, DataSet data, AsyncCallback callback, object state)
        {
            return new Action<ImportType, DataSet>((t, d) => Channel.Import(t, d)).BeginInvoke(type, data, callback, state);
        }

        public void EndImport(IAsyncResult result)
        {
            ((Action<ImportType, DataSet>) ((AsyncResult) result).AsyncDelegate).EndInvoke(result);
        }
    }

    public class CTSValueSetProxy : ClientBase<ICTSValueSet>
    {
        public IAsyncResult BeginDeleteValueSet(List<ValueSetDescriptor> valueSets, AsyncCallback callback, object state)
        {
            return new Action<List<ValueSetDescriptor>>(v => Channel.DeleteValueSet(v)).BeginInvoke(valueSets, callback, state);
        }

        public void EndDeleteValueSet(IAsyncResult result)
        {
            ((Action<List<ValueSetDescriptor>>) ((AsyncResult) result).AsyncDelegate).EndInvoke(result);
        }
    }

    public class CTSExportProxy : ClientBase<ICTSExport>
    {
        public IAsyncResult BeginExportCStoExcel(string codeSystemId, AsyncCallback callback, object state)
        {
            return new Func<string, byte[]>(n => Channel.ExportCStoExcel(n)).BeginInvoke(codeSystemId, callback, state);
        }

        /// <summary>
        /// The three export Begin methods all use Func&lt;string, byte[]&gt;, so this cast accepts
        /// a result from any of them. Only the caller's pairing keeps the right End with the right
        /// Begin.
        /// </summary>
        public byte[] EndExportCStoExcel(IAsyncResult result)
        {
            return ((Func<string, byte[]>) ((AsyncResult) result).AsyncDelegate).EndInvoke(result);
        }

        public IAsyncResult BeginExportVStoExcel(string valueSetId, AsyncCallback callback, object state)
        {
            return new Func<string, byte[]>(n => Channel.ExportVStoExcel(n)).BeginInvoke(valueSetId, callback, state);
        }

        public byte[] EndExportVStoExcel(IAsyncResult result)
        {
            return ((Func<string, byte[]>) ((AsyncResult) result).AsyncDelegate).EndInvoke(result);
        }

        public IAsyncResult BeginExportCMtoExcel(string mapName, AsyncCallback callback, object state)
        {
            return new Func<string, byte[]>(n => Channel.ExportCMtoExcel(n)).BeginInvoke(mapName, callback, state);
        }

        public byte[] EndExportCMtoExcel(IAsyncResult result)
        {
            return ((Func<string, byte[]>) ((AsyncResult) result).AsyncDelegate).EndInvoke(result);
        }
    }
}
