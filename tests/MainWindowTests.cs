using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;
using Strings = ResourceStrings.StringTable;

namespace ML2Mini.Tests
{
    public class MainWindowTests
    {
        private static ML2Mini.ComboBoxItem Entry(ML2Mini form, ECUHelper.ECUType type)
        {
            return Ui.Get<ComboBox>(form, "ecuComboBox").Items.Cast<ML2Mini.ComboBoxItem>().First(i => (ECUHelper.ECUType)i.Value == type);
        }

        [Fact]
        public void WindowOpensWithDefaultTitleListAndRefusedDongle()
        {
            Ui.WithForm(form =>
            {
                Assert.Equal(Strings.GetString(11142), form.Text);
                var items = Ui.Get<ComboBox>(form, "ecuComboBox").Items.Cast<ML2Mini.ComboBoxItem>().ToList();
                Assert.Equal(31, items.Count);
                Assert.Equal(6, items.Count(i => i.GroupItem));
                Assert.All(items, i => Assert.False(i.Enabled));
            });
            Assert.Equal(new[] { Strings.GetString(13558) }, Ui.Dialogs);
        }

        [Fact]
        public void TitleComesFromTheVersionFile()
        {
            string file = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + Strings.GetString(11220);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, "<ML2Mini version=\"3.40.3\"/>");
            try
            {
                Ui.WithForm(form => Assert.Equal(Strings.GetString(11284) + "3.40.3", form.Text));
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void ChosenEntryIsSavedAndSelectedAtTheNextStart()
        {
            Ui.WithForm(form =>
            {
                Ui.Get<ComboBox>(form, "ecuComboBox").SelectedItem = Entry(form, ECUHelper.ECUType.Mikas12);
                Assert.False(Ui.Get<Button>(form, "connectButton").Enabled);
                Assert.False(Ui.Get<Button>(form, "readButton").Enabled);
            });
            Properties.Settings.Default.Reload();
            Assert.Equal((int)ECUHelper.ECUType.Mikas12, Properties.Settings.Default.LastECUType);
            Ui.WithForm(form => Assert.Same(Entry(form, ECUHelper.ECUType.Mikas12), Ui.Get<ComboBox>(form, "ecuComboBox").SelectedItem));
            Func<ML2Mini, ML2Mini.ComboBoxItem> newBoot = form => Ui.Get<ComboBox>(form, "ecuComboBox").Items.Cast<ML2Mini.ComboBoxItem>().Single(i => i.Text == Strings.GetString(13410));
            Ui.WithForm(form => Ui.Get<ComboBox>(form, "ecuComboBox").SelectedItem = newBoot(form));
            Ui.WithForm(form => Assert.Same(newBoot(form), Ui.Get<ComboBox>(form, "ecuComboBox").SelectedItem));
        }

        [Fact]
        public void EntriesAreDrawnIndentedGreyedUnlessUsable()
        {
            Ui.WithForm(form =>
            {
                var combo = Ui.Get<ComboBox>(form, "ecuComboBox");
                Entry(form, ECUHelper.ECUType.M86_Protect).Available = true;
                Func<ECUHelper.ECUType, System.Drawing.Bitmap> draw = type =>
                {
                    var bitmap = new System.Drawing.Bitmap(200, 16);
                    using (var graphics = System.Drawing.Graphics.FromImage(bitmap))
                        Ui.Call(form, "OnComboDrawItem", combo, new DrawItemEventArgs(graphics, combo.Font, new System.Drawing.Rectangle(0, 0, 200, 16), combo.Items.IndexOf(Entry(form, type)), DrawItemState.None));
                    return bitmap;
                };
                Func<System.Drawing.Bitmap, int, int, System.Collections.Generic.List<System.Drawing.Color>> ink = (bitmap, from, to) =>
                    Enumerable.Range(from, to - from).SelectMany(x => Enumerable.Range(0, 16).Select(y => bitmap.GetPixel(x, y))).Where(c => c.R < 200).ToList();
                var usable = draw(ECUHelper.ECUType.M86_Protect);
                Assert.Empty(ink(usable, 0, 15));
                Assert.Contains(ink(usable, 15, 200), c => c.R == 0 && c.G == 0 && c.B == 0);
                var greyed = draw(ECUHelper.ECUType.M86_NoProtect);
                Assert.NotEmpty(ink(greyed, 15, 200));
                Assert.DoesNotContain(ink(greyed, 15, 200), c => c.R < 100);
                Assert.Contains(ink(draw(ECUHelper.ECUType.GROUP_M86), 0, 15), c => c.R == 0);
            });
        }

        [Theory]
        [InlineData(ECUHelper.ECUType.EMS3132, true, true)]
        [InlineData(ECUHelper.ECUType.M7_9_7, false, true)]
        public void ButtonsFollowTheFunctionsOfAUsableEntry(ECUHelper.ECUType type, bool read, bool write)
        {
            Ui.WithForm(form =>
            {
                Entry(form, type).Available = true;
                Ui.Get<ComboBox>(form, "ecuComboBox").SelectedIndex = 0;
                Ui.Get<ComboBox>(form, "ecuComboBox").SelectedItem = Entry(form, type);
                Assert.True(Ui.Get<Button>(form, "connectButton").Enabled);
                Assert.Equal(read, Ui.Get<Button>(form, "readButton").Enabled);
                Assert.Equal(write, Ui.Get<Button>(form, "flashButton").Enabled);
            });
        }

        [Fact]
        public void EnterSetsTheButtonsAndTriesToConnectBehindTheDongle()
        {
            Ui.WithForm(form =>
            {
                Ui.Get<ComboBox>(form, "ecuComboBox").SelectedItem = Entry(form, ECUHelper.ECUType.EMS3132);
                Ui.Call(form, "HandleComboKeyPress", form, new KeyPressEventArgs('\r'));
                Assert.False(Ui.Get<Button>(form, "readButton").Enabled);
                Entry(form, ECUHelper.ECUType.EMS3132).Available = true;
                Ui.Call(form, "HandleComboKeyPress", form, new KeyPressEventArgs('\r'));
                Assert.True(Ui.Get<Button>(form, "readButton").Enabled);
                Ui.Call(form, "HandleComboKeyPress", form, new KeyPressEventArgs((char)27));
                Assert.Null(Ui.Get<object>(form, "connectionControl"));
            });
            Assert.Equal(Enumerable.Repeat(Strings.GetString(13558), 3), Ui.Dialogs);
        }

        [Fact]
        public void OpenCfgShowsTheServiceWindowThenChecksAgain()
        {
            Ui.WithForm(form =>
            {
                Ui.Call(form, "OnServiceLinkClicked", form, new LinkLabelLinkClickedEventArgs(null, MouseButtons.Left));
                Assert.Equal(31, Ui.Get<ComboBox>(form, "ecuComboBox").Items.Count);
                Ui.Call(form, "OnServiceLinkClicked", form, new LinkLabelLinkClickedEventArgs(null, MouseButtons.Right));
                var service = Application.OpenForms.OfType<Service>().Single(f => !f.Modal);
                ((Button)service.AcceptButton).PerformClick();
                Assert.True(service.IsDisposed);
            });
            Assert.Equal(new[] { Strings.GetString(13558), "Service", Strings.GetString(13558) }, Ui.Dialogs);
        }

        [Fact]
        public void DeviceInfoTogglesTheHelpPaneAndSaveConfigKeepsOnTop()
        {
            Ui.WithForm(form =>
            {
                var link = Ui.Get<LinkLabel>(form, "deviceInfoLink");
                Ui.Call(form, "OnDeviceInfoLinkClicked", link, null);
                Assert.Equal(new System.Drawing.Size(700, 800), form.Size);
                Assert.Equal(Strings.GetString(15318), link.Text);
                Ui.Call(form, "OnDeviceInfoLinkClicked", link, null);
                Assert.Equal(new System.Drawing.Size(300, 165), form.Size);
                Assert.Equal(Strings.GetString(15356), link.Text);

                Ui.Get<CheckBox>(form, "optionCheckBox").Checked = true;
                Assert.True(form.TopMost);
            });
        }
    }
}
