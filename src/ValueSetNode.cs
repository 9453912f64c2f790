/*
 * Shows the value sets as a two-column result table and lets the user delete selected ones. Rows
 * come from the shared UtilVS cache, which is loaded on first need. The node keeps its own
 * reference to that array so that a selected row can be traced back to its descriptor. Deleting
 * collects the selected descriptors and records their item parameters in UtilVS.markedForDeletion,
 * so GetResultViewImageIndex gives those rows the next image. It then passes the batch to
 * UtilVS.DeleteVS. The Refresh menu item drops the cache so the table is rebuilt.
 */
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using MinoTia.EVS.CTSMAPI;
using MinoTia.HL7.ITS;
using Ironring.Management.MMC;
using MenuItem = Ironring.Management.MMC.MenuItem;

namespace MMCBulkImport
{
    public class ValueSetNode : ReportNode
    {
        /// <summary>
        /// The array UtilVS.valueSets held at the last SetReportTable; table row i comes from
        /// element i, and OnDelete relies on that order.
        /// </summary>
        private ValueSetDescriptor[] valueSets;

        public ValueSetNode(SnapinBase snapin)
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
            DataTable table = new DataTable("ValueSets");
            table.Columns.Add("Value Set Identifier", typeof(string));
            table.Columns.Add("Value Set Name", typeof(string));

            // Loads only while the cache flag is clear; if valueSets is still null afterwards, the
            // table is left with no rows instead of failing.
            if (!UtilVS.areVSloaded)
                UtilVS.LoadVS();
            valueSets = UtilVS.valueSets;
            if (valueSets != null)
            {
                foreach (ValueSetDescriptor vs in valueSets)
                    table.Rows.Add(vs.ValueSet_id.V, ((BIN) vs.ValueSet_name).text).AcceptChanges();
            }

            base.Table = table;
        }

        public override void OnSelectResult()
        {
            // Enabling the delete verb on each result selection is what lets the Delete key reach
            // OnDelete.
            SetVerbState(MMC_CONSOLE_VERB.MMC_VERB_DELETE,
                         MMC_BUTTON_STATE.ENABLED, true);

            Snapin.ResultViewConsole.SetStatusText("To delete multiple items selected them and press del");
            base.OnSelectResult();
        }

        public override void OnDelete()
        {
            if (MessageBox.Show("Are you sure you want to delete selected rows?", "Confirm delete", MessageBoxButtons.YesNo,
                                MessageBoxIcon.Question) == DialogResult.No)
                return;

            // Checked after the confirmation, so the user is asked first and then told to wait; in
            // that case nothing is marked or sent.
            if (UtilVS.deleteInProgress)
            {
                MessageBox.Show("Another delete operation is in progress.\n Wait for it to finish.", "Message",
                                MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return;
            }

            List<ValueSetDescriptor> vsID = new List<ValueSetDescriptor>();
            RESULTDATAITEM currentItem = GetSelectedItem();
            // nIndex -1 means no item is selected. Each pass clears the selected and focused state
            // of the item it took (remove mask 3), and the loop relies on that to move on to
            // another item and end.
            while (currentItem.nIndex != -1)
            {
                // GetTableRowID turns the item's lParam into a row index, which must still line up
                // with the order of valueSets.
                vsID.Add(valueSets[GetTableRowID(currentItem.lParam)]);

                if (UtilVS.markedForDeletion == null)
                    UtilVS.InitializeMarked();
                // The lParam is stored, not the descriptor, because GetResultViewImageIndex looks
                // rows up by lParam.
                UtilVS.markedForDeletion.Add(currentItem.lParam);

                ResultData.ModifyItemState(currentItem.nIndex, (uint) currentItem.itemID, 0, 3u);

                currentItem = GetSelectedItem();
            }

            // The whole batch goes in one call; it is empty if no item was selected.
            UtilVS.DeleteVS(vsID);

            base.OnDelete();
        }

        protected void MenuHandlerRefresh(object sender, BaseNode node)
        {
            // Clearing both the cache and its flag makes SetReportTable call LoadVS again;
            // RefreshResultView then redraws the list from the new table.
            UtilVS.valueSets = null;
            UtilVS.areVSloaded = false;
            SetReportTable();
            RefreshResultView();
        }

        protected override int GetResultViewImageIndex(RESULTDATAITEM rdi)
        {
            if (UtilVS.markedForDeletion != null && UtilVS.markedForDeletion.Contains(rdi.lParam))
                return (Cookie << 16) + 1;
            return Cookie << 16;
        }
    }
}
