/*
 * Shows the coding schemes cached in UtilCS as a two-column result list in an MMC snap-in node,
 * and lets the user delete several at once. SetReportTable builds the table from the cache and
 * loads the cache on first use. Refresh empties the cache and rebuilds the table. OnDelete records
 * the selected rows in UtilCS.markedForDeletion, which decides each row's icon, and sends their
 * identifiers to UtilCS.DeleteCS. OnDeleteEnd later removes the rows reported as deleted.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using CTSImportProxy;
using MinoTia.DllConfig;
using MinoTia.EVS.CTSMAPI;
using MinoTia.HL7.ITS;
using Ironring.Management.MMC;
using MenuItem = Ironring.Management.MMC.MenuItem;

namespace MMCBulkImport
{
    [Guid("EA6CF81E-15B9-487d-8ED0-95CB0F5C0AD6")]
    public class CodingSchemeNode : ReportNode
    {
        #region Constructors

        public CodingSchemeNode(SnapinBase snapin)
            : base(snapin)
        {
        }

        public CodingSchemeNode(SnapinBase snapin, BaseNode node)
            : base(snapin, node)
        {
        }

        #endregion

        public override string GetResultViewType(ref int pViewOptions)
        {
            pViewOptions = 2;
            return string.Empty;
        }

        /// <summary>
        /// Reads the GuidAttribute of the runtime type. When none is found it throws
        /// SnapinException rather than returning an empty Guid.
        /// </summary>
        public override Guid Guid
        {
            get
            {
                object[] guidAttributes = GetType().GetCustomAttributes(typeof (GuidAttribute), true);
                if (guidAttributes.Length == 0)
                    throw new SnapinException("Failed to find GuidAttribute on CodingSchemeNode class");
                return new Guid(((GuidAttribute) guidAttributes[0]).Value);
            }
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
            //Create the table.
            DataTable table = new DataTable("CodingSchemes");
            table.Columns.Add("Code System Identifier", typeof(string));
            table.Columns.Add("Code System Name", typeof(string));

            // The cache is loaded only when it is not marked loaded. If codingSchemes is still
            // null, the table is set anyway, with its columns but no rows.
            if (!UtilCS.areCSloaded)
                UtilCS.LoadCS();
            if (UtilCS.codingSchemes != null)
            {
                foreach (CodeSystemDescriptor cs in UtilCS.codingSchemes)
                {
                    DataRow row = table.NewRow();
                    // These column names are also the keys OnDelete uses to read the identifier
                    // back, so renaming a column means changing both places.
                    row["Code System Identifier"] = cs.CodeSystem_id.V;
                    row["Code System Name"] = ((BIN) cs.CodeSystem_name).text;
                    table.Rows.Add(row);
                    // AcceptChanges leaves each row Unchanged rather than Added. Because of this,
                    // DataRow.Delete in OnDeleteEnd marks the row Deleted instead of removing it,
                    // and positions in Table.Rows do not shift while a batch of deletions is
                    // applied.
                    row.AcceptChanges();
                }
            }

            base.Table = table;
           
        }

        /// <summary>
        /// Maps the selected result item to its table row through the item's lParam, or returns
        /// null when nothing is selected (nIndex -1).
        /// </summary>
        private DataRow GetCurrentDataRow()
        {
            RESULTDATAITEM currentItem = GetSelectedItem();
            if (currentItem.nIndex == -1)
                return null;

            return Table.Rows[GetTableRowID(currentItem.lParam)];
        }

        public override void OnSelectResult()
        {
            // Turn on/off the button which you want; in this case delete button
            SetVerbState(MMC_CONSOLE_VERB.MMC_VERB_DELETE,
                         MMC_BUTTON_STATE.ENABLED, true);

            Snapin.ResultViewConsole.SetStatusText("To delete multiple items selected them and press del");
            base.OnSelectResult();
        }

        public override void OnDelete()
        {
            string message = "Are you sure you want to delete selected rows?";

            // Show the prompt.
            if (MessageBox.Show(message, "Confirm delete", MessageBoxButtons.YesNo,
                                MessageBoxIcon.Question) == DialogResult.No)
                return;

            // This check comes after the confirmation, and nothing is marked or sent while another
            // delete runs.
            if (UtilCS.deleteInProgress)
            {
                MessageBox.Show("Another delete operation is in progress.\n Wait for it to finish.", "Message",
                                MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return;
            }

            List<string> CodeSystemId = new List<string>();
            RESULTDATAITEM currentItem = GetSelectedItem();
            // Repeats until GetSelectedItem reports nIndex -1, handling one selected item per pass
            // and changing its state with ModifyItemState before asking again.
            while (currentItem.nIndex != -1)
            {
                int rowIndex = GetTableRowID(currentItem.lParam);
                DataRow dr = Table.Rows[rowIndex];
                CodeSystemId.Add((string) dr["Code System Identifier"]);

                if (UtilCS.markedForDeletion == null)
                    UtilCS.InitializeMarked();
                // The item's lParam is recorded, not its list index, because
                // GetResultViewImageIndex looks up lParam to pick the marked icon.
                UtilCS.markedForDeletion.Add(currentItem.lParam);
              

                ResultData.ModifyItemState(currentItem.nIndex, (uint) currentItem.itemID, 0, 3u);

                currentItem = GetSelectedItem();
            }


            UtilCS.DeleteCS(CodeSystemId, this);

            base.OnDelete();
        }

        public override int GetViewType()
        {
            return 4;
        }

        public override void OnShowHeader(IHeaderCtrl2 header)
        {
            try
            {
                // Columns are inserted in ordinal order under their captions, which default to the
                // names set in SetReportTable. Exceptions go only to debug output, so the header
                // can be left partly filled.
                if (m_table != null)
                {
                    // Add Columns
                    foreach (DataColumn col in m_table.Columns)
                    {
                        string text = col.Caption;
                        int ordinal = col.Ordinal;
                        int width = -1;

                        header.InsertColumn(ordinal, text, 0,
                                            width);
                    }
                }
            }
            catch (COMException comexception)
            {
                Debug.WriteLine(comexception.Message);
            }
            catch (Exception exception)
            {
                Debug.WriteLine(exception.Message);
            }
        }

        protected void MenuHandlerRefresh(object sender, BaseNode node)
        {
            // Clearing both the array and the loaded flag makes SetReportTable call UtilCS.LoadCS
            // again instead of reusing the cached list.
            UtilCS.codingSchemes = null;
            UtilCS.areCSloaded = false;
            SetReportTable();
            RefreshResultView();
        }

        /// <summary>
        /// Puts Cookie in the upper 16 bits and adds 1 for rows marked for deletion. For example,
        /// with Cookie 2 an ordinary row gets 131072 and a marked row gets 131073.
        /// </summary>
        protected override int GetResultViewImageIndex(RESULTDATAITEM rdi)
        {
            if (UtilCS.markedForDeletion != null)
            {
                if (UtilCS.markedForDeletion.Contains(rdi.lParam))
                    return (Cookie << 16) + 1;
                else
                    return Cookie << 16;
            }
            else
            {
                return Cookie << 16;
            }
        }

        /// <summary>
        /// For each reported row id, marks the table row Deleted and removes the matching result
        /// item.
        /// </summary>
        internal void OnDeleteEnd(object sender, CSDeleteEnded e)
        {
            foreach (int rowID in e.deleted)
            {
                int index = GetTableRowID(rowID);
                Table.Rows[index].Delete();
                DeleteItem(rowID);
            }
        }
    }
}
