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
        private void OnWriteClick(object sender, EventArgs e)
        {
            if (ecuHelper == null)
            {
                MessageBox.Show(ResourceStrings.StringTable.GetString(15064), ResourceStrings.StringTable.GetString(4218));
                return;
            }

            if (DialogResult.OK != openFileDialog.ShowDialog()) { return; }
            List<IExchangeStorage> list_IExchangeStorage = new List<IExchangeStorage>();
            byte[] calData = null;
            BinaryReader calDataReader;

            calDataReader = new BinaryReader(new FileStream(openFileDialog.FileName, FileMode.Open, FileAccess.Read), Encoding.UTF8);
            calData = (byte[])calDataReader.ReadBytes((int)calDataReader.BaseStream.Length);
            calDataReader.Close();
            try
            {
                if (!ecuHelper.GenerateWriteSequence(ref list_IExchangeStorage, calData, openFileDialog.FileName))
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

            currentIndex = 0;
            isBusy = false;
            exchangeStorages = list_IExchangeStorage;
        }

        private void OnReadClick(object a, EventArgs b) {
            if (ecuHelper == null)
            {
                MessageBox.Show(ResourceStrings.StringTable.GetString(15064), ResourceStrings.StringTable.GetString(4218));
                return;
            }

            saveFileDialog.FileName = ecuComboBox.Text + ResourceStrings.StringTable.GetString(15144) + DateTime.Now.ToString(ResourceStrings.StringTable.GetString(15150));

            if (DialogResult.OK != saveFileDialog.ShowDialog())
            {
                return;
            }

            List<IExchangeStorage> list_IExchangeStorage = new List<IExchangeStorage>();

            if (!ecuHelper.GenerateReadSequence(ref list_IExchangeStorage, saveFileDialog.FileName))
            {
                MessageBox.Show(ResourceStrings.StringTable.GetString(15184));
                return;
            }

            currentIndex = 0;
            isBusy = false;
            exchangeStorages = list_IExchangeStorage;
        }

        private void ExportToXml(ref List<IExchangeStorage> my_IExchangeStorage_list, string calFilename)
        {
            MSXML2.IXMLDOMDocument tmpDataXmlDocument = new MSXML2.DOMDocumentClass();

            if (false == tmpDataXmlDocument.load(ResourceStrings.StringTable.GetString(15298)))
                return;

            MSXML2.IXMLDOMNode measReqNode = (MSXML2.IXMLDOMNode)tmpDataXmlDocument.documentElement;

            foreach (IExchangeStorage item in my_IExchangeStorage_list)
            {
                CarExchangeStorageLib.IXMLDOMNode nodeData = (CarExchangeStorageLib.IXMLDOMNode)item.xmlData;

                measReqNode.appendChild((MSXML2.IXMLDOMNode)nodeData);
            }
            tmpDataXmlDocument.save(calFilename);
        }

        private void OnOptionCheckedChanged(object sender, EventArgs e)
        {
            TopMost = ((CheckBox)sender).Checked;
        }

        private void OnServiceLinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            bool relative;
            if (e.Button == MouseButtons.Right)
            {
                Service my_hidden;
                my_hidden = new Service(true, connectionControl);
                my_hidden.Show();
                return;
            }
            relative = IsDeviceOpened(carApi);
            Service s2 = new Service(relative, connectionControl);
            s2.ShowDialog();
            if (!relative)
            {
                FillEcuTypeComboBox();
                ConnectDevice();
            }
        }
        #endregion

        private void OnComboDrawItem(object a, DrawItemEventArgs b)
        {
            ComboBoxItem item;
            ComboBoxItem parent;
            Font baseFont;
            Font f;
            Brush br;
            float offset = 0;

            if (b.Index < 0)
            {
                return;
            }

            item = (ComboBoxItem)((ComboBox)a).Items[b.Index];
            baseFont = ((ComboBox)a).Font;

            if (item.Enabled)
            {
                br = Brushes.Black;
                f = new Font(baseFont, FontStyle.Regular);
            }
            else if (IsGroupItem(item))
            {
                br = Brushes.Black;
                f = new Font(baseFont, FontStyle.Bold);
            }
            else
            {
                br = Brushes.Gray;
                f = new Font(baseFont, FontStyle.Regular);
            }

            b.DrawBackground();

            parent = item.Parent;
            while (parent != null)
            {
                offset += 15.0f;
                parent = parent.Parent;
            }

            // Draw the text
            b.Graphics.DrawString(item.ToString()
                , f
                , br
                , new RectangleF(b.Bounds.X + (float)offset, b.Bounds.Y, b.Bounds.Width - offset, b.Bounds.Height));
            b.DrawFocusRectangle();
            f.Dispose();
        }

        private void OnEcuSelectionChanged(object a, EventArgs _)
        {
            ComboBoxItem item = (ComboBoxItem)((ComboBox)a).SelectedItem;

            if (item == null || !item.Enabled)
            {
                actionButton.Enabled = false;
                convertButton.Enabled = false;
                saveButton.Enabled = false;
            }
            else
            {
                actionButton.Enabled = true;
                ECUHelper helper = CreateEcuHelper((ECUHelper.ECUType)GetItemValue(item));
                if (helper != null)
                {
                    convertButton.Enabled = false;
                    saveButton.Enabled = false;

                    ECUHelper.ECUFunctions[] elem = helper.GetECUFunctions();

                    foreach (ECUHelper.ECUFunctions _event in elem)
                    {
                        switch (_event)
                        {
                            case ECUHelper.ECUFunctions.Read:
                                saveButton.Enabled = true;
                                break;
                            case ECUHelper.ECUFunctions.Write:
                                convertButton.Enabled = true;
                                break;
                        }
                    }
                }
            }

            LoadItemPage(item);
            OnItemSelected(item);
        }

        private void OnRunDeferred(object _event, System.EventArgs o1)
        {
            ActionState state = new ActionState();
            state.sender = _event;
            BeginInvoke(new Action(state.ResetSelection));
        }

        #region Event handlers
        private void HandleComboKeyPress(
            object sender
            , System.Windows.Forms.KeyPressEventArgs _
        )
        {
            char my_char;

            if (ecuComboBox.SelectedItem == null)
            {
                return;
            }

            my_char = _.KeyChar;

            if (my_char == '\r')
            {
                if (!IsDeviceOpened(carApi))
                {
                    SetButtons((ECUHelper.ECUType)GetItemValue((ComboBoxItem)ecuComboBox.SelectedItem));
                }
                actionButton.PerformClick();
                return;
            }

            if (my_char == 27)
            {
                if (IsDeviceOpened(carApi))
                {
                    Disconnect2();
                }

                actionButton.PerformClick();
            }
        }

        private void OnHelpLinkClicked(object obj, LinkLabelLinkClickedEventArgs _)
        {
            SetHelpVisible(!browser.Visible);
        }

        // Shows or hides the help page and resizes the window accordingly
        private void SetHelpVisible(bool onoff)
        {
            ComboBoxItem m_item;
            if (onoff)
            {
                browser.Visible = true;
                Size = new Size(700, 800);
                if (ecuComboBox.SelectedItem != null)
                {
                    m_item = (ComboBoxItem)ecuComboBox.SelectedItem;
                    LoadItemPage(m_item);
                }
                ExportDeviceData();
                helpLinkLabel.Text = ResourceStrings.StringTable.GetString(15318);
            }
            else
            {
                browser.Visible = false;
                Size = new Size(300, 165);
                helpLinkLabel.Text = ResourceStrings.StringTable.GetString(15356);
            }
        }
        #endregion
    }
}
