using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace ML2Mini.Tests
{
    public class MainWindowTests
    {
        [Fact]
        public void WindowOpensWithDefaultTitleListAndRefusedDongle()
        {
            Ui.Run(() =>
            {
                using (var form = new ML2Mini())
                {
                    Assert.Equal(ResourceStrings.StringTable.GetString(11142), form.Text);
                    var combo = Ui.Get<ComboBox>(form, "ecuComboBox");
                    var items = combo.Items.Cast<ML2Mini.ComboBoxItem>().ToList();
                    Assert.Equal(31, items.Count);
                    Assert.Equal(6, items.Count(i => i.GroupItem));
                    Assert.All(items, i => Assert.False(i.Enabled));
                }
            });
            Assert.Equal(new[] { ResourceStrings.StringTable.GetString(13558) }, Ui.Dialogs);
        }
    }
}
