/*
 * Edits a service server name and port through a small modal form. The form copies values out of a
 * BO when it is built. It writes them back into the same BO, along with the restart choice, only
 * when OK passes validation. Cancel leaves the BO untouched.
 */
using System;
using System.Windows.Forms;

namespace Common
{
    public class BO
    {
        public string Server;
        public int Port;
        public bool Restart;

        /// <summary>
        /// Restart stays false here and is set only by the dialog.
        /// </summary>
        public BO(string server, int port)
        {
            Server = server;
            Port = port;
        }
    }

    public class ConnectionConfigurationView : Form
    {
        private BO bo;
        private TextBox _txtServer = new TextBox { Left = 100, Top = 12, Width = 200 };
        private NumericUpDown _nudPort = new NumericUpDown { Left = 100, Top = 42, Minimum = 1, Maximum = 65535 };
        private CheckBox _chkRestart = new CheckBox { Left = 12, Top = 72, Width = 250, Text = "Restart the console" };
        private Button _btnOK = new Button { Left = 144, Top = 104, Text = "OK" };
        private Button _btnCancel = new Button { Left = 225, Top = 104, Text = "Cancel", DialogResult = DialogResult.Cancel };

        public ConnectionConfigurationView(BO bo)
        {
            this.bo = bo;
            Text = "Connection Configuration";
            ClientSize = new System.Drawing.Size(315, 140);
            AcceptButton = _btnOK;
            CancelButton = _btnCancel;
            _txtServer.Text = bo.Server;
            // bo.Port must lie within 1..65535, because NumericUpDown rejects a Value outside its
            // Minimum and Maximum.
            _nudPort.Value = bo.Port;
            _btnOK.Click += _btnOK_Click;
            Controls.AddRange(new Control[]
                {
                    new Label { Left = 12, Top = 15, Width = 85, Text = "Server" }, _txtServer,
                    new Label { Left = 12, Top = 45, Width = 85, Text = "Port" }, _nudPort, _chkRestart, _btnOK, _btnCancel
                });
        }

        /// <summary>
        /// A blank or all-space server name keeps the dialog open. On success, setting DialogResult
        /// closes a form shown with ShowDialog. The restart box starts unchecked every time,
        /// because it is never read from bo.
        /// </summary>
        private void _btnOK_Click(object sender, EventArgs e)
        {
            if (_txtServer.Text.Trim().Length == 0)
            {
                MessageBox.Show("Enter the server name.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return;
            }
            bo.Server = _txtServer.Text.Trim();
            bo.Port = (int) _nudPort.Value;
            bo.Restart = _chkRestart.Checked;
            DialogResult = DialogResult.OK;
        }
    }
}
