using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using CarAPILib;

namespace ML2Mini
{
    /// <summary>
    /// The service window of the "Open cfg" link: the adapter, the state of the connection to the ECU and the log.
    /// </summary>
    public class Service : Form
    {
        private TextBox logBox;

        public Service(bool deviceOpened, IConnectionControl connection)
        {
            Label stateLabel = new Label();
            Button closeButton = new Button();
            logBox = new TextBox();
            stateLabel.Dock = DockStyle.Top;
            stateLabel.Text = ResourceStrings.StringTable.GetString(13538) + " " + ResourceStrings.StringTable.GetString(13552) + ": "
                + (deviceOpened && connection != null ? connection.ConnectionState + " (" + connection.ProtocolType + ")" : ConnectionState.csDisconnected.ToString());
            logBox.Dock = DockStyle.Fill;
            logBox.Multiline = true;
            logBox.ReadOnly = true;
            logBox.ScrollBars = ScrollBars.Vertical;
            logBox.Text = File.Exists(ServiceAPILib.CoLogHelperClass.LogFile) ? File.ReadAllText(ServiceAPILib.CoLogHelperClass.LogFile) : "";
            closeButton.Dock = DockStyle.Bottom;
            closeButton.Text = "Close";
            // shown modal from "Open cfg" and modeless on its right click: Close closes it either way
            closeButton.Click += delegate { Close(); };
            Controls.Add(logBox);
            Controls.Add(stateLabel);
            Controls.Add(closeButton);
            AcceptButton = closeButton;
            CancelButton = closeButton;
            ClientSize = new Size(400, 300);
            StartPosition = FormStartPosition.CenterParent;
            Text = "Service";
        }
    }
}
