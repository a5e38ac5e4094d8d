using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using CarAPILib;
using Xunit;
using Strings = ResourceStrings.StringTable;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ML2Mini.Tests
{
    public class ConnectionTests
    {
        // ConnectEcu's steps behind its dongle check, joined as ConnectEcu joins them
        internal static void ConnectBehindDongle(ML2Mini form, ECUHelper.ECUType type)
        {
            var combo = Ui.Get<ComboBox>(form, "ecuComboBox");
            var entry = combo.Items.Cast<ML2Mini.ComboBoxItem>().First(i => (ECUHelper.ECUType)i.Value == type);
            entry.Available = true;
            combo.SelectedItem = entry;
            var helper = (ECUHelper)Ui.Call(form, "CreateEcuHelper", type);
            Ui.Set(form, "ecuHelper", helper);
            var api = Ui.Get<CarAPIUtilities.CarAPIUtilities>(form, "carApi");
            Assert.True(ML2Mini.OpenCarDevice(api, DeviceType.nCarDiagnostic, Strings.GetString(13538), Strings.GetString(13552)));
            Assert.True(ML2Mini.LoadEcuProtocol(helper, api));
            var control = ML2Mini.GetConnectionControl(ML2Mini.GetPrioritySender(api.protocolManager));
            Ui.Set(form, "connectionControl", control);
            Ui.Set(form, "sequenceExecutor", ML2Mini.GetSequenceExecutor(ML2Mini.GetExchange(control)));
            Ui.Call(form, "InitializeEcuView");
            Ui.Call(form, "UpdateEcuControls");
            Assert.True(ML2Mini.ConnectControl(control));
            Assert.True(Ui.WaitFor(() => Ui.Get<Label>(form, "statusLabel").Text == Strings.GetString(14528)));
        }

        [Fact]
        public void ConnectsBehindTheDongleAndDisconnects()
        {
            Ui.WithForm(form =>
            {
                var combo = Ui.Get<ComboBox>(form, "ecuComboBox");
                combo.SelectedItem = combo.Items.Cast<ML2Mini.ComboBoxItem>().First(i => (ECUHelper.ECUType)i.Value == ECUHelper.ECUType.M7_9_7);
                Ui.Call(form, "OnConnectClick", form, System.EventArgs.Empty);
                Assert.Null(Ui.Get<object>(form, "connectionControl"));

                ConnectBehindDongle(form, ECUHelper.ECUType.M7_9_7);
                Assert.Equal(Strings.GetString(14552), Ui.Get<Button>(form, "connectButton").Text);
                Assert.False(combo.Enabled);
                Assert.True(Ui.Get<Button>(form, "flashButton").Enabled);
                Assert.False(Ui.Get<Button>(form, "readButton").Enabled);
                var api = Ui.Get<CarAPIUtilities.CarAPIUtilities>(form, "carApi");
                var entries = Ui.Get<System.Collections.IDictionary>(form, "deviceEntries");
                Assert.Equal(2, entries.Count);
                Assert.True(Ui.WaitFor(() => entries.Values.Cast<object>().All(entry => Ui.Get<object>(entry, "payload") != null)));

                Ui.Call(form, "OnConnectClick", form, System.EventArgs.Empty);
                Assert.True(Ui.WaitFor(() => Ui.Get<Label>(form, "statusLabel").Text == Strings.GetString(14680)));
                Assert.Equal(Strings.GetString(14702), Ui.Get<Button>(form, "connectButton").Text);
                Assert.True(combo.Enabled);
                Assert.False(api.DeviceOpened());
                Assert.Empty(entries);
                Assert.Null(Ui.Get<object>(form, "connectionControl"));
            });
            Assert.Equal(new[] { Strings.GetString(13558), Strings.GetString(13558) }, Ui.Dialogs);
        }

        [Fact]
        public void ReadsAnEcuIntoAFile()
        {
            var seen = new List<string>();
            Ui.WithForm(form =>
            {
                ConnectBehindDongle(form, ECUHelper.ECUType.EMS3132);
                var status = Ui.Get<Label>(form, "statusLabel");
                System.EventHandler record = (s, e) => seen.Add(status.Text + "|" + Ui.Get<Label>(form, "infoLabel").Text);
                status.TextChanged += record;
                Ui.Get<SaveFileDialog>(form, "saveFileDialog").InitialDirectory = Path.GetDirectoryName(HelperTests.TempFile(0));
                Ui.Call(form, "OnReadClick", form, System.EventArgs.Empty);
                Assert.True(Ui.WaitFor(() => Ui.Dialogs.Count == 4));
                status.TextChanged -= record;
                Assert.Matches(@"^\d\d:\d\d:\d\d$", Ui.Get<Label>(form, "elapsedLabel").Text);
            }, new[] { DialogResult.OK, DialogResult.OK, DialogResult.Yes, DialogResult.OK });
            Assert.Equal(Strings.GetString(19402), Ui.Dialogs[2]);
            Assert.Equal(Strings.GetString(15008), Ui.Dialogs[3]);
            Assert.Contains(seen, text => System.Text.RegularExpressions.Regex.IsMatch(text, @"^[1-9]\d?% \(\d+/\d+\)\|1/1$"));
            Assert.Contains(seen, text => System.Text.RegularExpressions.Regex.IsMatch(text, @"^100% \((\d+)/\1\)\|1/1$"));
        }

        [Fact]
        public void FlashesAFile()
        {
            string file = HelperTests.TempFile(0x100000);
            var runs = new List<string>();
            Ui.WithForm(form =>
            {
                ConnectBehindDongle(form, ECUHelper.ECUType.ME17_9_7_UAZ_M_ME_E4);
                var info = Ui.Get<Label>(form, "infoLabel");
                System.EventHandler record = (s, e) => runs.Add(info.Text);
                info.TextChanged += record;
                Ui.Get<OpenFileDialog>(form, "openFileDialog").FileName = file;
                Ui.Call(form, "OnWriteClick", form, System.EventArgs.Empty);
                Assert.True(Ui.WaitFor(() => Ui.Dialogs.Count == 3, 30000));
                info.TextChanged -= record;
            });
            Assert.Equal(Strings.GetString(15008), Ui.Dialogs[2]);
            Assert.Equal(new[] { "1/4", "2/4", "3/4", "4/4", "" }, runs);
        }

        [Fact]
        public void FlashBuildFailuresAreShownAndLogged()
        {
            string file = HelperTests.TempFile(100, 0);
            Ui.WithForm(form =>
            {
                ConnectBehindDongle(form, ECUHelper.ECUType.EMS3132);
                Ui.Get<OpenFileDialog>(form, "openFileDialog").FileName = file;
                Ui.Call(form, "OnWriteClick", form, System.EventArgs.Empty);
                Ui.Call(form, "Disconnect");
                ConnectBehindDongle(form, ECUHelper.ECUType.M7_9_7);
                Ui.Call(form, "OnWriteClick", form, System.EventArgs.Empty);
                Assert.Null(Ui.Get<object>(form, "exchangeStorages"));
            });
            Assert.Equal(new[] { Strings.GetString(19864), Strings.GetString(15184) }, Ui.Dialogs.Skip(2).Take(2));
            Assert.Contains(Strings.GetString(15232), File.ReadAllText(ServiceAPILib.CoLogHelperClass.LogFile));
            Assert.Equal(new byte[100], File.ReadAllBytes(Path.Combine(ServiceAPILib.CoLogHelperClass.Folder, Path.GetFileName(file))));
        }

        [Fact]
        public void FailedExchangeCarriesTheSupplyVoltage()
        {
            Ui.WithForm(form =>
            {
                ConnectBehindDongle(form, ECUHelper.ECUType.M7_9_7);
                Ui.Set(form, "exchangeStorages", new List<CarExchangeStorageLib.IExchangeStorage> { new CarExchangeStorageLib.CoExchangeStorageClass() });
                Ui.Call(form, "HandleExchangeFinished", false);
            }, new[] { DialogResult.OK, DialogResult.Yes, DialogResult.OK });
            Assert.Equal(Strings.GetString(14726) + "1" + Strings.GetString(14784) + "1" + Strings.GetString(14796) + "12.0 V" + Strings.GetString(14892), Ui.Dialogs[1]);
            Assert.Equal("Service", Ui.Dialogs[2]);
        }
    }
}
