/*
 * Defines an MMC snap-in whose console tree has one root node with six form nodes, which host
 * import and export controls for coding schemes, value sets and code mappings, plus three listing
 * nodes for the same three kinds. The constructor registers icons and builds the root before
 * adding any children, because every Create method attaches its node through RootNode. The root's
 * task menu opens a connection dialog; the server and port accepted there are written back to
 * UtilBI, and the root's title is then rebuilt from them. CSDeleteEnded carries the marked list
 * back to a coding-scheme node when an asynchronous delete finishes.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.ServiceModel;
using System.Windows.Forms; 
using Ironring.Management.MMC;
using Common;
using CTSImportProxy;

namespace MMCBulkImport
{
    /// <summary>
    /// These COM identity attributes register the class; changing the GUID or ProgId changes how
    /// the snap-in is registered.
    /// </summary>
    [Guid("7572DFBD-B901-44a2-AD28-A31FD860B345")]
	[SnapinInAttribute("EVS Bulk Operations", "MinoTia", "1.0.0.0")]
    [ProgId("MMCBulkImport.MMCBulkImport")]

    public class MMCBulkImport:SnapinBase
    {
        
        /// <summary>
        /// Result-pane icon list, installed as the default for BaseNode in the constructor.
        /// </summary>
        protected Ironring.Management.MMC.ImageList m_SharedResultViewImages = null; 
        protected bool showWiz = true;
        private string ConsoleName = "EVS Bulk Operations ";
        /// <summary>
        /// Root title built from the current UtilBI endpoint: server "srv" and port "8080" give
        /// "EVS Bulk Operations (srv:8080) ", with a trailing space. It is read again after a
        /// connection change so that the title follows the new endpoint.
        /// </summary>
        private string DisplayName { 
            get {
                return ConsoleName + "(" + UtilBI.ServiceEndpointServer + ":" + UtilBI.ServiceEndpointPort + ") ";
                
            }
            
        }
       
         public MMCBulkImport()
        {
             try
             {

                 this.AddImage("MMCBulkImport.images.Closed.ico");
                 this.AddImage("MMCBulkImport.images.Open.ico");
                 this.AddImage("MMCBulkImport.images.Happy.ico");
                 this.AddImage("MMCBulkImport.images.snapin.Ico");
                 m_SharedResultViewImages = new Ironring.Management.MMC.ImageList();
                 m_SharedResultViewImages.Add("MMCBulkImport.images.ListView.ico");
                 m_SharedResultViewImages.Add("MMCBulkImport.images.ListViewDelete.ico");
                 m_SharedResultViewImages.Add("MMCBulkImport.images.snapin.Ico");
                 // Assigned before any node is constructed below.
                 BaseNode.DefaultResultPaneImages = m_SharedResultViewImages; 

                 // The root is pasteable, has select and delete handlers, and has one task menu
                 // item that opens the connection dialog.
                 BaseNode pRootNode = new BaseNode(this);
                 pRootNode.Pasteable = true;
                 pRootNode.DisplayName = DisplayName;
                 pRootNode.OnSelectScopeEvent += new NodeNotificationHandler(RootNode_OnSelect);
                 pRootNode.OnDeleteEvent += new NodeNotificationHandler(RootNode_OnDelete);
                 Ironring.Management.MMC.MenuItem pmi = new Ironring.Management.MMC.MenuItem("Connection Configuration", "Connection Configuration", new MenuCommandHandler(ConnectionConfiguration));
                 pRootNode.AddTaskMenuItem(pmi);
                 // RootNode must be assigned before the Create calls below, because each of them
                 // adds its node through RootNode.AddChild.
                 RootNode = pRootNode;

                //create new nodes
                 CreateFormImportCS();
                 CreateFormExportCS();
                 CreateFormImportVS();
                 CreateFormExportVS();
                 CreateFormImportCM();
                 CreateFormExportCM();
                 
                 CreateCSReportNode();
                 CreateVSReportNode();
                 CreateCMReportNode();

             }
             catch (Exception ex)
             {
                 // A failure during setup is shown and logged, and the snap-in keeps whatever
                 // nodes were built before the exception.
                 MessageBox.Show(ex.Message);  
                 Debug.WriteLine("Initialization exception - " + ex.ToString());
             }
        }

         /// <summary>
         /// Task-menu handler that fills a BO from the current endpoint. Only on OK does it write
         /// the server and port back to UtilBI and call ReplaceEndpoints; any other dialog result
         /// leaves the settings untouched.
         /// </summary>
         protected void ConnectionConfiguration(object sender, BaseNode arg)
         {
             BO bo = new BO(UtilBI.ServiceEndpointServer, UtilBI.ServiceEndpointPort);
             ConnectionConfigurationView ccv = new ConnectionConfigurationView(bo);
             if (ccv.ShowDialog() == DialogResult.OK)
             {
                 UtilBI.ServiceEndpointServer = bo.Server;
                 UtilBI.ServiceEndpointPort = bo.Port;
                 UtilBI.ReplaceEndpoints();
                 // When the dialog reports Restart, the application is asked to exit.
                 if (bo.Restart)
                     Application.Exit();
                 ccv.Close();
                 // Reads DisplayName again so the root's title shows the new server and port, then
                 // refreshes the console.
                 RootNode.UpdateThisNode(DisplayName, null);
                 base.Refresh();
                 RootNode.Snapin.Refresh();
              
                 
             }
         }
         /// <summary>
         /// Each Create method adds one FormNode whose ControlType names the control shown for it.
         /// Each of the three kinds gets one import node and one export node.
         /// </summary>
         protected void CreateFormImportCS()
         {
             FormNode fImportCS = new FormNode(this);
             fImportCS.DisplayName = "Import CS from Excel";
             fImportCS.ControlType = typeof(ImportCS);
             RootNode.AddChild(fImportCS);
         }
         protected void CreateFormExportCS()
         {
             FormNode fExportCS = new FormNode(this);
             fExportCS.DisplayName = "Export CS to Excel";
             fExportCS.ControlType = typeof(ExportCS);
             RootNode.AddChild(fExportCS);
         }

         protected void CreateFormImportVS()
         {
             FormNode fImportVS = new FormNode(this);
             fImportVS.DisplayName = "Import VS from Excel";
             fImportVS.ControlType = typeof(ImportVS);
             RootNode.AddChild(fImportVS);
         }
         protected void CreateFormExportVS()
         {
             FormNode fExportVS = new FormNode(this);
             fExportVS.DisplayName = "Export VS to Excel";
             fExportVS.ControlType = typeof(ExportVS);
             RootNode.AddChild(fExportVS);
         }

         protected void CreateFormImportCM()
         {
             FormNode fImportCM = new FormNode(this);
             fImportCM.DisplayName = "Import CM from Excel";
             fImportCM.ControlType = typeof(ImportCM);
             RootNode.AddChild(fImportCM);
         }
         protected void CreateFormExportCM()
         {
             FormNode fExportCM = new FormNode(this);
             fExportCM.DisplayName = "Export CM to Excel";
             fExportCM.ControlType = typeof(ExportCM);
             RootNode.AddChild(fExportCM);
         }

         /// <summary>
         /// The listing nodes use their own node types rather than FormNode and carry only a
         /// display name here.
         /// </summary>
         protected void CreateCSReportNode()
         {
             CodingSchemeNode csn = new CodingSchemeNode(this);
             csn.DisplayName = "Coding Schemes";
             RootNode.AddChild(csn);
         }
         protected void CreateVSReportNode()
         {
             ValueSetNode vsn = new ValueSetNode(this);
             vsn.DisplayName = "Value Sets";
             RootNode.AddChild(vsn);
         }
         protected void CreateCMReportNode()
         {
             CodeMappingNode cmn = new CodeMappingNode(this);
             cmn.DisplayName = "Code Mappings";
             RootNode.AddChild(cmn);
         }
      
         /// <summary>
         /// On root selection, enables the Refresh, Properties and Delete verbs in the result view;
         /// sender is cast to BaseNode.
         /// </summary>
         protected void RootNode_OnSelect(object sender, NodeEventArgs args)
         {
             BaseNode pNode = sender as BaseNode;
             IConsoleVerb pConsoleVerb;
             pNode.Snapin.ResultViewConsole.QueryConsoleVerb(out pConsoleVerb);
             pConsoleVerb.SetVerbState(MMC_CONSOLE_VERB.MMC_VERB_REFRESH, MMC_BUTTON_STATE.ENABLED, 1);
             pConsoleVerb.SetVerbState(MMC_CONSOLE_VERB.MMC_VERB_PROPERTIES, MMC_BUTTON_STATE.ENABLED, 1);
             pConsoleVerb.SetVerbState(MMC_CONSOLE_VERB.MMC_VERB_DELETE, MMC_BUTTON_STATE.ENABLED, 1);
         }
         /// <summary>
         /// Removes the node that raised the delete, passing false to Remove.
         /// </summary>
         protected void RootNode_OnDelete(object sender, NodeEventArgs e)
         {
             BaseNode pNode = sender as BaseNode;
             pNode.Remove(false);
         }

         /// <summary>
         /// Attaches the node's toolbar to the control bar on selection and detaches it on
         /// deselection; it returns at once when there is no toolbar.
         /// </summary>
         protected void RootNode_OnSetToolbar(object sender, NodeEventArgs args)
         {
             SetToolbarArgs setToolbarArgs = (SetToolbarArgs)args;
             if(setToolbarArgs.Toolbar==null)
                return;

             // same toolbar for verb states
             if(setToolbarArgs.bSelect)
                setToolbarArgs.ControlBar.Attach(MMC_CONTROL_TYPE.TOOLBAR, setToolbarArgs.Toolbar);
             else
                setToolbarArgs.ControlBar.Detach(setToolbarArgs.Toolbar);
         }

         /// <summary>
         /// Shows a message box naming the verb of the pressed toolbar button.
         /// </summary>
         protected void RootNode_OnToolbarCommand(object sender, NodeEventArgs args)
         {
            ToolbarCommandArgs toolbarCommandArgs = (ToolbarCommandArgs)args;            
            MessageBox.Show( String.Format( "Toolbar button ¹ {0} pressed!", Convert.ToString(toolbarCommandArgs.verb)), "Node_OnToolbarCommandEvent");
         }
    }

    /// <summary>
    /// Event data for the end of a coding-scheme delete: the list of ints passed in, plus a node
    /// field that the list constructor leaves null.
    /// </summary>
    public class CSDeleteEnded : EventArgs
    {
        public List<int> deleted;
        public CodingSchemeNode node;
        public CSDeleteEnded()
            : base()
        {

        }
        public CSDeleteEnded(List<int> deleted)
            : this()
        {
            // Keeps the caller's list reference, so UtilCS can set its own field to null
            // afterwards without affecting this one.
            this.deleted = deleted;
        }
    }
}
