using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using CTSImportProxy;
using Ironring.Management.MMC;
using MMCBulkImport;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using Xunit;

public class JobTests
{
    /// <summary>
    /// Static fields initialize in textual order, so port is known when dir is built; naming the
    /// folder after the port keeps runs on different ports apart.
    /// </summary>
    static readonly int port = FreePort();
    static readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "evs" + port)).FullName;
    /// <summary>
    /// Filled by the current Run; it is static so a fact can also read it after Run returns.
    /// </summary>
    static List<string> captions;

    /// <summary>
    /// Runs before the first test touches the class, so every fact finds the server listening and
    /// the endpoints rewritten for this port.
    /// </summary>
    static JobTests()
    {
        CtsServer.Server.Start(port);
        UtilBI.ServiceEndpointPort = port;
        UtilBI.ReplaceEndpoints();
    }

    /// <summary>
    /// Binding to port 0 lets the system choose a free port; stopping the listener releases it so a
    /// server can bind it next.
    /// </summary>
    static int FreePort()
    {
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int free = ((IPEndPoint) listener.LocalEndpoint).Port;
        listener.Stop();
        return free;
    }

    /// <summary>
    /// The timer ticks on the UI thread every 100 ms while act runs. A modal ShowDialog inside act
    /// keeps pumping messages, so the timer can answer the dialog. With until null, Run returns
    /// right after act. Otherwise it pumps events until the condition holds or 30 seconds pass, and
    /// fails the assertion on timeout.
    /// </summary>
    static List<string> Run(Action act, Func<bool> until = null, Action<Form> fill = null)
    {
        captions = new List<string>();
        HashSet<Form> answered = new HashSet<Form>();
        System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 };
        timer.Tick += delegate
        {
            // answered.Add returns false for a form already seen, so each dialog is recorded and
            // clicked only once; ToList fixes the set before the loop.
            foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f.Modal && answered.Add(f)).ToList())
            {
                captions.Add(form.Text);
                // BeginInvoke defers filling and clicking until the dialog's own message loop
                // runs. Each dialog's AcceptButton must be a Button, or the cast throws.
                form.BeginInvoke((MethodInvoker) delegate
                {
                    if (fill != null)
                        fill(form);
                    ((Button) form.AcceptButton).PerformClick();
                });
            }
        };
        timer.Start();
        act();
        // At 20 ms per round and a 30-second cap, this polls roughly 1500 times at most.
        for (Stopwatch watch = Stopwatch.StartNew(); until != null && !until() && watch.Elapsed.TotalSeconds < 30; Thread.Sleep(20))
            Application.DoEvents();
        timer.Stop();
        Assert.True(until == null || until());
        return captions;
    }

    /// <summary>
    /// Show, not Application.Run, so events for this window are pumped only by Run and DoEvents.
    /// </summary>
    static ConsoleWindow Open()
    {
        ConsoleWindow console = new ConsoleWindow(new MMCBulkImport.MMCBulkImport());
        console.Show();
        return console;
    }

    /// <summary>
    /// Matches only direct children of the root by exact text, and Single throws on none or
    /// several. Returns the first control the node put in the pane.
    /// </summary>
    static Control Select(ConsoleWindow console, string name)
    {
        console.Select((BaseNode) console.Tree.Nodes[0].Nodes.Cast<TreeNode>().Single(n => n.Text == name).Tag);
        return console.Pane.Controls[0];
    }

    /// <summary>
    /// With done, Click waits until the screen's only progress bar reaches 20, which is taken as
    /// the end of the job.
    /// </summary>
    static List<string> Click(Control screen, string button, bool done = false)
    {
        return Run(screen.Controls.OfType<Button>().Single(b => b.Text == button).PerformClick,
                   () => !done || screen.Controls.OfType<ProgressBar>().Single().Value == 20);
    }

    static string[] Shown(ConsoleWindow console)
    {
        return console.List.Items.Cast<ListViewItem>().Select(i => i.Text).ToArray();
    }

    /// <summary>
    /// Each row string is split on commas and every cell is written as text, so a cell value cannot
    /// itself contain a comma.
    /// </summary>
    static string Sheet(string name, params string[] rows)
    {
        HSSFWorkbook book = new HSSFWorkbook();
        ISheet sheet = book.CreateSheet();
        for (int r = 0; r < rows.Length; r++)
        {
            string[] cells = rows[r].Split(',');
            for (int c = 0; c < cells.Length; c++)
                (sheet.GetRow(r) ?? sheet.CreateRow(r)).CreateCell(c).SetCellValue(cells[c]);
        }
        string file = Path.Combine(dir, name);
        using (FileStream stream = File.Create(file))
            book.Write(stream);
        return file;
    }

    /// <summary>
    /// Expects the caller to have set the import and export file names. The import must raise no
    /// dialog. The list must show the distinct first-column keys of the data rows in order of first
    /// appearance; the CS rows give CS1, CS2. The export of the first key must hold the header plus
    /// that key's rows, for CS1 the header, "CS1,One,1,A" and "CS1,One,2,B". It ends on the list
    /// node so callers act on its result view.
    /// </summary>
    static ConsoleWindow ImportListAndExport(string kind, string list, string[] rows)
    {
        ConsoleWindow console = Open();
        Control screen = Select(console, "Import " + kind + " from Excel");
        Click(screen, "Browse...");
        Assert.Empty(Click(screen, "Import", true));
        Select(console, list);
        string[] items = rows.Skip(1).Select(r => r.Split(',')[0]).Distinct().ToArray();
        Assert.Equal(items, Shown(console));
        screen = Select(console, "Export " + kind + " to Excel");
        ObjectComboBox objects = screen.Controls.OfType<ObjectComboBox>().Single();
        objects.SelectedItem = objects.Items[items[0]];
        Assert.Empty(Click(screen, "Export", true));
        using (FileStream stream = File.OpenRead(screen.Controls.OfType<TextBox>().Single().Text))
        {
            ISheet sheet = new HSSFWorkbook(stream).GetSheetAt(0);
            Assert.Equal(rows.Where((r, i) => i == 0 || r.StartsWith(items[0] + ",")),
                         Enumerable.Range(0, sheet.LastRowNum + 1).Select(r => string.Join(",", sheet.GetRow(r).Cells)));
        }
        Select(console, list);
        return console;
    }

    [Fact]
    public void Console_shows_the_root_and_its_nine_children_and_deletes_the_root()
    {
        ConsoleWindow console = Open();
        TreeNode root = console.Tree.Nodes[0];
        // The label ends with a space, and the comparison is exact.
        Assert.Equal("EVS Bulk Operations (localhost:" + port + ") ", root.Text);
        Assert.Equal(new[] { "Import CS from Excel", "Export CS to Excel", "Import VS from Excel", "Export VS to Excel", "Import CM from Excel",
                             "Export CM to Excel", "Coding Schemes", "Value Sets", "Code Mappings" }, root.Nodes.Cast<TreeNode>().Select(n => n.Text));
        console.Select((BaseNode) root.Tag);
        console.Delete();
        Assert.Empty(console.Tree.Nodes);
    }

    [Fact]
    public void Connection_configuration_points_the_services_and_the_root_label_at_the_new_port()
    {
        int other = FreePort();
        System.ServiceModel.ServiceHost server = CtsServer.Server.Start(other);
        ConsoleWindow console = Open();
        BaseNode root = (BaseNode) console.Tree.Nodes[0].Tag;
        try
        {
            // The root's menu has exactly one item; fill sets the dialog's only NumericUpDown to
            // the second server's port.
            Run(() => console.Command(root, root.Menu.Single()), null, f => f.Controls.OfType<NumericUpDown>().Single().Value = other);
            Assert.Equal(new[] { "Connection Configuration" }, captions);
            Assert.Equal("EVS Bulk Operations (localhost:" + other + ") ", console.Tree.Nodes[0].Text);
            Assert.Contains("localhost:" + other + "/CTS/CTSEdit", File.ReadAllText(UtilBI.ConfigFile));
            // Calling the proxy directly under the rewritten config reaches the second, empty
            // server, so no code mappings come back.
            using (new MinoTia.DllConfig.DllConfig(UtilBI.DllPath, UtilBI.ConfigFile))
                Assert.Empty(new MessageBrowserProxy().getSupportedCodeMappings(null, null, 0, 0));
        }
        finally
        {
            // Restores the first port so later facts talk to the main server again.
            server.Close();
            UtilBI.ServiceEndpointPort = port;
            UtilBI.ReplaceEndpoints();
        }
    }

    [Fact]
    public void Coding_schemes_are_imported_listed_exported_and_deleted_but_not_while_a_delete_runs_or_the_server_is_down()
    {
        string[] rows = { "Code System Identifier,Code System Name,Code,Display Name", "CS1,One,1,A", "CS1,One,2,B", "CS2,Two,3,C" };
        UtilImportCSfromXLS.fileName = Sheet("cs.xls", rows);
        UtilExportCStoExcel.fileName = Path.Combine(dir, "cs1.xls");
        ConsoleWindow console = ImportListAndExport("CS", "Coding Schemes", rows);
        console.List.Items[0].Selected = true;
        // With a delete flagged as running, the confirmation is followed only by the wait message,
        // and nothing is sent.
        UtilCS.deleteInProgress = true;
        Assert.Equal(new[] { "Confirm delete", "Message" }, Run(console.Delete));
        UtilCS.deleteInProgress = false;
        // A freshly freed port has no server, so the delete fails. The fact waits for three
        // captions, and the list keeps both schemes.
        UtilBI.ServiceEndpointPort = FreePort();
        UtilBI.ReplaceEndpoints();
        Assert.Equal(new[] { "Confirm delete", "Error", "Error" }, Run(console.Delete, () => captions.Count == 3));
        Assert.Equal(new[] { "CS1", "CS2" }, Shown(console));
        UtilBI.ServiceEndpointPort = port;
        UtilBI.ReplaceEndpoints();
        foreach (ListViewItem item in console.List.Items)
            item.Selected = true;
        // Waits until the cached coding schemes are reloaded and empty.
        Assert.Equal(new[] { "Confirm delete" }, Run(console.Delete, () => UtilCS.codingSchemes != null && UtilCS.codingSchemes.Length == 0));
        Assert.Empty(Shown(console));
    }

    [Fact]
    public void Value_sets_are_imported_listed_exported_and_deleted()
    {
        string[] rows = { "Value Set Identifier,Value Set Name,Code System Identifier,Code", "VS1,One,CS1,1", "VS2,Two,CS1,2" };
        UtilImportVSfromXLS.fileName = Sheet("vs.xls", rows);
        UtilExportVStoExcel.fileName = Path.Combine(dir, "vs1.xls");
        ConsoleWindow console = ImportListAndExport("VS", "Value Sets", rows);
        console.List.Items[0].Selected = true;
        // Deletes VS1 and waits until the cache holds one value set.
        Run(console.Delete, () => UtilVS.valueSets != null && UtilVS.valueSets.Length == 1);
        BaseNode node = console.Selected;
        // The node's only menu item is Refresh, which rebuilds the table from the server.
        console.Command(node, node.Menu.Single());
        Assert.Equal(new[] { "VS2" }, Shown(console));
    }

    [Fact]
    public void Code_mappings_are_imported_listed_and_exported()
    {
        string[] rows = { "Map Name,Source Code System,Source Code,Target Code System,Target Code", "M1,CS1,1,CS2,3", "M2,CS2,3,CS1,1" };
        UtilImportCMfromXLS.fileName = Sheet("cm.xls", rows);
        UtilExportCMtoExcel.fileName = Path.Combine(dir, "m1.xls");
        ImportListAndExport("CM", "Code Mappings", rows);
    }

    [Fact]
    public void Export_refuses_without_a_choice_or_a_file_or_while_one_runs_and_shows_what_the_server_refuses()
    {
        // Preloads the cache with a mapping the server does not have, so the combo box offers it
        // without a server call.
        UtilCM.codeMappings = new[] { new CodeMapping { map_name = "Missing" } };
        UtilCM.areCMloaded = true;
        UtilExportCMtoExcel.fileName = UtilExportCMtoExcel.mapName = null;
        ConsoleWindow console = Open();
        // With no map chosen and no file, Export refuses with one error.
        Assert.Equal(new[] { "Error" }, Click(Select(console, "Export CM to Excel"), "Export"));
        UtilExportCMtoExcel.mapName = "Missing";
        Assert.Equal(new[] { "Error" }, Click(Select(console, "Export CM to Excel"), "Export"));
        UtilExportCMtoExcel.fileName = Path.Combine(dir, "missing.xls");
        Control screen = Select(console, "Export CM to Excel");
        // A run flagged as under way makes Export answer with a message instead of starting.
        UtilExportCMtoExcel.executing = true;
        Assert.Equal(new[] { "Message" }, Click(screen, "Export"));
        UtilExportCMtoExcel.executing = false;
        // The real run reaches the server, which has nothing by that name, so the fact expects one
        // error, no exported flag and no file.
        Run(screen.Controls.OfType<Button>().Single(b => b.Text == "Export").PerformClick, () => !UtilExportCMtoExcel.executing);
        Assert.Equal(new[] { "Error" }, captions);
        Assert.False(UtilExportCMtoExcel.exported || File.Exists(UtilExportCMtoExcel.fileName));
        // Clears the flag so later facts load code mappings from the server again.
        UtilCM.areCMloaded = false;
    }

    [Fact]
    public void Import_refuses_without_a_file_or_while_one_runs_and_reports_a_file_that_is_no_workbook()
    {
        // A text file with an .xls name: Import before Browse fails because no DataSet is loaded;
        // Browse shows the Open dialog and then an error, and ds stays null.
        UtilImportVSfromXLS.ds = null;
        File.WriteAllText(UtilImportVSfromXLS.fileName = Path.Combine(dir, "text.xls"), "no workbook");
        Control screen = Select(Open(), "Import VS from Excel");
        Assert.Equal(new[] { "Error" }, Click(screen, "Import"));
        Assert.Equal(new[] { "Open", "Error" }, Click(screen, "Browse..."));
        Assert.Null(UtilImportVSfromXLS.ds);
        UtilImportVSfromXLS.executing = true;
        Assert.Equal(new[] { "Message" }, Click(screen, "Import"));
        UtilImportVSfromXLS.executing = false;
    }
}
