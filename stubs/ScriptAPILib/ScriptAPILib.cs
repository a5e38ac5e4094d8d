// Stand-in for the ScriptAPILib COM library: the check-list dialog of the script utilities and the script host.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ScriptAPILib
{
	public interface IScriptHost
	{
		object Evaluate(string expression, double value);
	}

	public interface IScriptUtilities
	{
		object ShowCheckList(string title, string caption, object columnWidths, object items, object checkedItems, bool multiSelect, string extra);
	}

	public interface CoScriptUtilities : IScriptUtilities { }

	public class CoScriptUtilitiesClass : CoScriptUtilities
	{
		/// <summary>Shows the items (name and source pairs) in a list with check boxes, the given indices ticked,
		/// and returns the names ticked when OK is pressed, joined by the separator given; an empty text when cancelled.</summary>
		public object ShowCheckList(string title, string caption, object columnWidths, object items, object checkedItems, bool multiSelect, string separator)
		{
			var widths = (uint[])columnWidths;
			var pairs = (string[])items;
			using (var form = new Form { Text = title, Size = new Size(420, 320), StartPosition = FormStartPosition.CenterScreen })
			{
				var list = new ListView { View = View.Details, CheckBoxes = true, Dock = DockStyle.Fill, FullRowSelect = true };
				var label = new Label { Text = caption, Dock = DockStyle.Top };
				var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
				var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Dock = DockStyle.Bottom };
				for (int i = 0; i < widths.Length; i++) list.Columns.Add("", (int)(widths[i] * 4));
				for (int i = 0; i + 1 < pairs.Length; i += 2) list.Items.Add(new ListViewItem(new[] { pairs[i], pairs[i + 1] }));
				foreach (uint index in (uint[])checkedItems) list.Items[(int)index].Checked = true;
				if (!multiSelect) list.ItemChecked += (s, e) => { foreach (ListViewItem other in list.Items) if (e.Item.Checked && other != e.Item) other.Checked = false; };
				form.Controls.AddRange(new Control[] { list, label, ok, cancel });
				form.AcceptButton = ok;
				form.CancelButton = cancel;
				if (form.ShowDialog() != DialogResult.OK) return "";
				var names = new System.Collections.Generic.List<string>();
				foreach (ListViewItem item in list.CheckedItems) names.Add(item.Text);
				return string.Join(separator, names.ToArray());
			}
		}
	}
}
