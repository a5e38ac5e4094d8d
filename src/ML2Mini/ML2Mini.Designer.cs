using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Forms;
using ECUConfiguratorLib;
using CarAPILib;
using ScriptAPILib;
using CarExchangeStorageLib;
using ServiceAPILib;
using DiscoAPILib;
using System.Security;

namespace ML2Mini
{
    public partial class ML2Mini : System.Windows.Forms.Form
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.connectButton = new System.Windows.Forms.Button();
            this.statusLabel = new System.Windows.Forms.Label();
            this.progressBar = new System.Windows.Forms.ProgressBar();
            this.flashButton = new System.Windows.Forms.Button();
            this.openFileDialog = new System.Windows.Forms.OpenFileDialog();
            this.ecuComboBox = new System.Windows.Forms.ComboBox();
            this.portInfoLabel = new System.Windows.Forms.Label();
            this.infoLabel = new System.Windows.Forms.Label();
            this.optionCheckBox = new System.Windows.Forms.CheckBox();
            this.serviceLink = new System.Windows.Forms.LinkLabel();
            this.browser = new System.Windows.Forms.WebBrowser();
            this.deviceInfoLink = new System.Windows.Forms.LinkLabel();
            this.readButton = new System.Windows.Forms.Button();
            this.saveFileDialog = new System.Windows.Forms.SaveFileDialog();
            this.elapsedLabel = new System.Windows.Forms.Label();
            this.refreshTimer = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            this.connectButton.Location = new System.Drawing.Point(12, 46);
            this.connectButton.Name = "btRead";
            this.connectButton.Size = new System.Drawing.Size(78, 23);
            this.connectButton.TabIndex = 1;
            this.connectButton.Text = "Read file";
            this.connectButton.UseVisualStyleBackColor = true;
            this.connectButton.Click += new System.EventHandler(this.OnConnectClick);
            this.statusLabel.AutoSize = true;
            this.statusLabel.Location = new System.Drawing.Point(202, 51);
            this.statusLabel.Name = "lbPercent";
            this.statusLabel.Size = new System.Drawing.Size(63, 13);
            this.statusLabel.TabIndex = 4;
            this.statusLabel.Text = "000%";
            this.progressBar.Location = new System.Drawing.Point(96, 46);
            this.progressBar.Name = "prProgress1";
            this.progressBar.Size = new System.Drawing.Size(100, 23);
            this.progressBar.TabIndex = 3;
            this.flashButton.Location = new System.Drawing.Point(148, 80);
            this.flashButton.Name = "btFlash";
            this.flashButton.Size = new System.Drawing.Size(80, 23);
            this.flashButton.TabIndex = 2;
            this.flashButton.Text = "Flash all file";
            this.flashButton.UseVisualStyleBackColor = true;
            this.flashButton.Click += new System.EventHandler(this.OnWriteClick);
            this.openFileDialog.DefaultExt = "txt";
            this.openFileDialog.FileName = "*.s19";
            this.ecuComboBox.BackColor = System.Drawing.SystemColors.Window;
            this.ecuComboBox.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
            this.ecuComboBox.ForeColor = System.Drawing.SystemColors.WindowText;
            this.ecuComboBox.FormattingEnabled = true;
            this.ecuComboBox.ItemHeight = 13;
            this.ecuComboBox.Items.AddRange(new object[] {
            "Dummy1",
            "Dummy2",
            "Dummy3",
            "Dummy4"});
            this.ecuComboBox.Location = new System.Drawing.Point(96, 12);

            this.ecuComboBox.Name = "cbbPorts";
            this.ecuComboBox.Size = new System.Drawing.Size(169, 19);
            this.ecuComboBox.TabIndex = 0;
            this.ecuComboBox.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.OnComboDrawItem);
            this.ecuComboBox.SelectedIndexChanged += new System.EventHandler(this.OnEcuSelectionChanged);
            this.ecuComboBox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.HandleComboKeyPress);
            this.ecuComboBox.DropDownClosed += new System.EventHandler(this.OnDropDownClosed);

            this.portInfoLabel.AutoSize = true;
            this.portInfoLabel.Location = new System.Drawing.Point(36, 20);
            this.portInfoLabel.Name = "lbPortInfo";
            this.portInfoLabel.Size = new System.Drawing.Size(54, 13);
            this.portInfoLabel.TabIndex = 5;
            this.portInfoLabel.Text = "Port info";
            this.infoLabel.AutoSize = true;
            this.infoLabel.Location = new System.Drawing.Point(203, 64);
            this.infoLabel.Name = "lbError";
            this.infoLabel.Size = new System.Drawing.Size(0, 13);
            this.infoLabel.TabIndex = 6;
            this.optionCheckBox.AutoSize = true;
            this.optionCheckBox.Location = new System.Drawing.Point(12, 113);
            this.optionCheckBox.Name = "checkBox1";
            this.optionCheckBox.Size = new System.Drawing.Size(89, 17);
            this.optionCheckBox.TabIndex = 7;
            this.optionCheckBox.Text = "Save Config";
            this.optionCheckBox.UseVisualStyleBackColor = true;
            this.optionCheckBox.CheckedChanged += new System.EventHandler(this.OnOptionCheckedChanged);
            this.serviceLink.AutoSize = true;
            this.serviceLink.Location = new System.Drawing.Point(166, 113);
            this.serviceLink.Name = "lnkLogs";
            this.serviceLink.Size = new System.Drawing.Size(44, 13);
            this.serviceLink.TabIndex = 8;
            this.serviceLink.TabStop = true;
            this.serviceLink.Text = "Open cfg ";
            this.serviceLink.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.OnServiceLinkClicked);
            this.browser.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.browser.Location = new System.Drawing.Point(12, 136);
            this.browser.MinimumSize = new System.Drawing.Size(20, 20);
            this.browser.Name = "webBrowser1";
            this.browser.Size = new System.Drawing.Size(689, 623);
            this.browser.TabIndex = 9;
            this.browser.WebBrowserShortcutsEnabled = false;
            this.deviceInfoLink.AutoSize = true;
            this.deviceInfoLink.Location = new System.Drawing.Point(216, 113);
            this.deviceInfoLink.Name = "linkDevice";
            this.deviceInfoLink.Size = new System.Drawing.Size(73, 13);
            this.deviceInfoLink.TabIndex = 10;
            this.deviceInfoLink.TabStop = true;
            this.deviceInfoLink.Text = "Device Info";
            this.deviceInfoLink.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.OnDeviceInfoLinkClicked);
            this.readButton.Location = new System.Drawing.Point(67, 80);
            this.readButton.Name = "btScanOnly";
            this.readButton.Size = new System.Drawing.Size(75, 23);
            this.readButton.TabIndex = 11;
            this.readButton.Text = "Scan only";
            this.readButton.UseVisualStyleBackColor = true;
            this.readButton.Click += new System.EventHandler(this.OnReadClick);
            this.saveFileDialog.DefaultExt = "txt";
            this.saveFileDialog.FileName = "ML2_D.bin";
            this.elapsedLabel.AutoSize = true;
            this.elapsedLabel.Location = new System.Drawing.Point(234, 85);
            this.elapsedLabel.Name = "lbFlashStatus";
            this.elapsedLabel.Size = new System.Drawing.Size(0, 13);
            this.elapsedLabel.TabIndex = 12;
            this.refreshTimer.Interval = 10;
            this.refreshTimer.Tick += new System.EventHandler(this.OnTimerTick);
            AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(713, 771);
            Controls.Add(this.elapsedLabel);
            Controls.Add(this.readButton);
            Controls.Add(this.deviceInfoLink);
            Controls.Add(this.browser);
            Controls.Add(this.serviceLink);
            Controls.Add(this.optionCheckBox);
            Controls.Add(this.infoLabel);
            Controls.Add(this.portInfoLabel);
            Controls.Add(this.ecuComboBox);
            Controls.Add(this.flashButton);
            Controls.Add(this.progressBar);
            Controls.Add(this.statusLabel);
            Controls.Add(this.connectButton);
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "ML2Mini";
            Text = "ML2Mini";
            ResumeLayout(false);
            PerformLayout();
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void RefreshEcuParameters()
        {
            ShowEcuParameters();
        }
    }
}
