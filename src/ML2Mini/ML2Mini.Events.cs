/*
 * Handles the form's interface events. The write and read handlers check for a helper, ask for a
 * file, and have the helper build a list of exchange storages. On success that list replaces
 * exchangeStorages, with currentIndex reset to 0 and isBusy cleared. Selection and key handlers
 * for the ECU combo box enable the connect, flash and read buttons from the selected item and the
 * functions the helper reports. The combo items are owner-drawn and indented by their parent
 * depth, and showing or hiding the help browser also resizes the window.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using CarExchangeStorageLib;
using System.Drawing;
using System.Text;
using System.IO;

namespace ML2Mini
{
    public partial class ML2Mini : Form
    {
        #region UI events
        /// <summary>
        /// Loads the chosen file as raw bytes and asks the helper for a write sequence. The current
        /// sequence is replaced only if generation succeeds: a false result shows a message, and an
        /// exception is logged together with the file name and data.
        /// </summary>
        private void OnWriteClick(object sender, EventArgs e)
        {
            if (ecuHelper == null)
            {
                MessageBox.Show(ResourceStrings.StringTable.GetString(15064), ResourceStrings.StringTable.GetString(4218));
                return;
            }

            if (DialogResult.OK != openFileDialog.ShowDialog()) { return; }
            List<IExchangeStorage> storages = new List<IExchangeStorage>();
            byte[] calData = null;
            BinaryReader calDataReader;

            calDataReader = new BinaryReader(new FileStream(openFileDialog.FileName, FileMode.Open, FileAccess.Read), Encoding.UTF8);
            // The whole file is read at once, and its length is cast to int, so it must be smaller
            // than int.MaxValue bytes. The encoding given to the reader has no effect on
            // ReadBytes.
            calData = calDataReader.ReadBytes((int)calDataReader.BaseStream.Length);
            calDataReader.Close();
            try
            {
                if (!ecuHelper.GenerateWriteSequence(ref storages, calData, openFileDialog.FileName))
                {
                    MessageBox.Show(ResourceStrings.StringTable.GetString(15184));
                    return;
                }
            }
            catch (Exception ex)
            {
                ServiceAPILib.CoLogHelper log = new ServiceAPILib.CoLogHelperClass();
                log.AddMessage(ServiceAPILib.LogStringType.StringFatalError, ResourceStrings.StringTable.GetString(15232) + ex.Message);
                log.WriteToFile(openFileDialog.FileName, calData);
                return;
            }

            // This is reached only after successful generation. The index and busy flag are reset
            // here, just before the new list is stored, so all three describe the fresh sequence.
            currentIndex = 0;
            isBusy = false;
            exchangeStorages = storages;
        }

        private void OnReadClick(object sender, EventArgs e) {
            if (ecuHelper == null)
            {
                MessageBox.Show(ResourceStrings.StringTable.GetString(15064), ResourceStrings.StringTable.GetString(4218));
                return;
            }

            // The proposed name joins the combo box text, a resource string and the current time
            // formatted with a resource pattern.
            saveFileDialog.FileName = ecuComboBox.Text + ResourceStrings.StringTable.GetString(15144) + DateTime.Now.ToString(ResourceStrings.StringTable.GetString(15150));

            if (DialogResult.OK != saveFileDialog.ShowDialog())
            {
                return;
            }

            List<IExchangeStorage> storages = new List<IExchangeStorage>();

            // The file name is passed to the helper rather than written here. On failure, the
            // previous sequence, index and busy flag stay as they were.
            if (!ecuHelper.GenerateReadSequence(ref storages, saveFileDialog.FileName))
            {
                MessageBox.Show(ResourceStrings.StringTable.GetString(15184));
                return;
            }

            currentIndex = 0;
            isBusy = false;
            exchangeStorages = storages;
        }

        /// <summary>
        /// Builds an XML file from a template document. If the template path taken from the
        /// resource table fails to load, nothing is saved. Otherwise each storage's xmlData node is
        /// appended under the root element in list order, and the result is saved to calFilename.
        /// </summary>
        private void ExportToXml(ref List<IExchangeStorage> storages, string calFilename)
        {
            MSXML2.IXMLDOMDocument tmpDataXmlDocument = new MSXML2.DOMDocumentClass();

            if (false == tmpDataXmlDocument.load(ResourceStrings.StringTable.GetString(15298)))
                return;

            MSXML2.IXMLDOMNode measReqNode = (MSXML2.IXMLDOMNode)tmpDataXmlDocument.documentElement;

            foreach (IExchangeStorage item in storages)
            {
                // The same COM object is first seen through the storage library's node interface
                // and then cast to the MSXML interface so that appendChild accepts it.
                CarExchangeStorageLib.IXMLDOMNode nodeData = (CarExchangeStorageLib.IXMLDOMNode)item.xmlData;

                measReqNode.appendChild((MSXML2.IXMLDOMNode)nodeData);
            }
            tmpDataXmlDocument.save(calFilename);
        }

        private void OnOptionCheckedChanged(object sender, EventArgs e)
        {
            // The window stays on top for as long as the sender check box is checked.
            TopMost = ((CheckBox)sender).Checked;
        }

        private void OnServiceLinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            bool relative;
            // A right click opens a modeless Service window with the flag set to true and returns
            // at once. A left click opens it modally, with the flag set to whether the device is
            // already open.
            if (e.Button == MouseButtons.Right)
            {
                Service hiddenService;
                hiddenService = new Service(true, connectionControl);
                hiddenService.Show();
                return;
            }
            relative = IsDeviceOpened(carApi);
            Service service = new Service(relative, connectionControl);
            service.ShowDialog();
            // If the device was not open before the dialog, the ECU list is refilled and a
            // connection attempted once the dialog closes.
            if (!relative)
            {
                FillEcuTypeComboBox();
                ConnectDevice();
            }
        }
        #endregion

        private void OnComboDrawItem(object sender, DrawItemEventArgs e)
        {
            ComboBoxItem item;
            ComboBoxItem parent;
            Font baseFont;
            Font font;
            Brush brush;
            float offset = 0;

            // A negative index means there is no item to draw, so nothing is painted.
            if (e.Index < 0)
            {
                return;
            }

            item = (ComboBoxItem)((ComboBox)sender).Items[e.Index];
            baseFont = ((ComboBox)sender).Font;

            // Enabled items are drawn in black regular text, disabled group items in black bold,
            // and other disabled items in gray.
            if (item.Enabled)
            {
                brush = Brushes.Black;
                font = new Font(baseFont, FontStyle.Regular);
            }
            else if (IsGroupItem(item))
            {
                brush = Brushes.Black;
                font = new Font(baseFont, FontStyle.Bold);
            }
            else
            {
                brush = Brushes.Gray;
                font = new Font(baseFont, FontStyle.Regular);
            }

            e.DrawBackground();

            parent = item.Parent;
            // Each ancestor adds 15 pixels of indent, so an item whose parent also has a parent
            // starts 30 pixels in. The text rectangle narrows by the same amount.
            while (parent != null)
            {
                offset += 15.0f;
                parent = parent.Parent;
            }

            // Draw the text
            e.Graphics.DrawString(item.ToString()
                , font
                , brush
                , new RectangleF(e.Bounds.X + offset, e.Bounds.Y, e.Bounds.Width - offset, e.Bounds.Height));
            e.DrawFocusRectangle();
            // A new Font is created on every draw, so it is disposed here. The brushes come from
            // Brushes and are not disposed.
            font.Dispose();
        }

        private void OnEcuSelectionChanged(object sender, EventArgs e)
        {
            ComboBoxItem item = (ComboBoxItem)((ComboBox)sender).SelectedItem;

            // No selection or a disabled item turns off all three buttons.
            if (item == null || !item.Enabled)
            {
                connectButton.Enabled = false;
                flashButton.Enabled = false;
                readButton.Enabled = false;
            }
            else
            {
                connectButton.Enabled = true;
                ECUHelper helper = CreateEcuHelper((ECUHelper.ECUType)GetItemValue(item));
                if (helper != null)
                {
                    // Flash and read start out disabled and are enabled only for the Read and
                    // Write entries the helper reports. Any other function value is ignored.
                    flashButton.Enabled = false;
                    readButton.Enabled = false;

                    ECUHelper.ECUFunctions[] functions = helper.GetECUFunctions();

                    foreach (ECUHelper.ECUFunctions function in functions)
                    {
                        switch (function)
                        {
                            case ECUHelper.ECUFunctions.Read:
                                readButton.Enabled = true;
                                break;
                            case ECUHelper.ECUFunctions.Write:
                                flashButton.Enabled = true;
                                break;
                        }
                    }
                }
            }

            // The page and selection callbacks run on every change, including when the item is
            // null or disabled.
            LoadItemPage(item);
            OnItemSelected(item);
        }

        private void OnDropDownClosed(object sender, System.EventArgs e)
        {
            ActionState state = new ActionState();
            state.sender = sender;
            // BeginInvoke queues the reset on the form's message loop, so it runs after the close
            // notification has finished rather than inside it.
            BeginInvoke(new Action(state.ResetSelection));
        }

        #region Event handlers
        private void HandleComboKeyPress(
            object sender
            , System.Windows.Forms.KeyPressEventArgs e
        )
        {
            char keyChar;

            if (ecuComboBox.SelectedItem == null)
            {
                return;
            }

            keyChar = e.KeyChar;

            // Enter sets the buttons for the selected ECU type when no device is open, then
            // triggers the connect button as if it had been clicked.
            if (keyChar == '\r')
            {
                if (!IsDeviceOpened(carApi))
                {
                    SetButtons((ECUHelper.ECUType)GetItemValue((ComboBoxItem)ecuComboBox.SelectedItem));
                }
                connectButton.PerformClick();
                return;
            }

            // Character 27 is Escape. An open device is disconnected first, and the connect button
            // is then clicked as well.
            if (keyChar == 27)
            {
                if (IsDeviceOpened(carApi))
                {
                    Disconnect();
                }

                connectButton.PerformClick();
            }
        }

        private void OnDeviceInfoLinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // The link toggles help, using the browser's current visibility as the state.
            SetHelpVisible(!browser.Visible);
        }

        // Shows or hides the help page and resizes the window accordingly
        private void SetHelpVisible(bool visible)
        {
            ComboBoxItem item;
            if (visible)
            {
                browser.Visible = true;
                // The larger size makes room for the browser. The item page and ECU parameters are
                // reloaded every time help is shown.
                Size = new Size(700, 800);
                if (ecuComboBox.SelectedItem != null)
                {
                    item = (ComboBoxItem)ecuComboBox.SelectedItem;
                    LoadItemPage(item);
                }
                ShowEcuParameters();
                deviceInfoLink.Text = ResourceStrings.StringTable.GetString(15318);
            }
            else
            {
                browser.Visible = false;
                // Hiding help returns the window to its compact size and switches the link text
                // back.
                Size = new Size(300, 165);
                deviceInfoLink.Text = ResourceStrings.StringTable.GetString(15356);
            }
        }
        #endregion
    }
}
