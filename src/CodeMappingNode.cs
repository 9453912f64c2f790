/*
 * Shows the cached code mappings from UtilCM as a one-column MMC report. The cache is loaded on
 * first use, and the Refresh menu item clears it and rebuilds the table.
 */
using System.Data;
using CTSImportProxy;
using Ironring.Management.MMC;
using MenuItem = Ironring.Management.MMC.MenuItem;

namespace MMCBulkImport
{
    public class CodeMappingNode : ReportNode
    {
        public CodeMappingNode(SnapinBase snapin)
            : base(snapin)
        {
        }

        public override void Initialize()
        {
            base.AutoRefresh = true;
            base.Initialize();

            base.AddTopMenuItem(new MenuItem("Refresh", "", new MenuCommandHandler(MenuHandlerRefresh)));

            SetReportTable();
        }

        public void SetReportTable()
        {
            DataTable table = new DataTable("CodeMappings");
            table.Columns.Add("Map Name", typeof(string));

            // Loads only while the flag is false. If loading leaves the list null, the table is
            // still published with its header and no rows.
            if (!UtilCM.areCMloaded)
                UtilCM.LoadCM();
            if (UtilCM.codeMappings != null)
            {
                foreach (CodeMapping cm in UtilCM.codeMappings)
                    table.Rows.Add(cm.map_name).AcceptChanges();
            }

            base.Table = table;
        }

        protected void MenuHandlerRefresh(object sender, BaseNode node)
        {
            // Both values are reset so that SetReportTable reloads the list instead of reusing the
            // cache.
            UtilCM.codeMappings = null;
            UtilCM.areCMloaded = false;
            SetReportTable();
            RefreshResultView();
        }
    }
}
