/*
 * Describes one entry for a combo box nested in the ML2Mini form, holding display text, a value, a
 * help path, a license index, availability flags and an optional parent entry. Entries are built
 * through the constructor and displayed by their text; a small struct alongside pairs a response
 * parameter with a payload.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using ECUConfiguratorLib;
using CarExchangeStorageLib;
using CarAPILib;
using DiscoAPILib;
using ScriptAPILib;
using ServiceAPILib;

namespace ML2Mini
{
	public partial class ML2Mini : Form
	{
		public partial class ComboBoxItem
		{
			public ushort LicenseIndex
			{
				[MethodImpl(MethodImplOptions.NoInlining)]
				get
				{
					return licenseIndex;
				}
				[MethodImpl(MethodImplOptions.NoInlining)]
				set
				{
					licenseIndex = value;
				}
			}

			public bool Available
			{
				[MethodImpl(MethodImplOptions.NoInlining)]
				get
				{
					return available;
				}
				[MethodImpl(MethodImplOptions.NoInlining)]
				set
				{
					available = value;
				}
			}

			public bool PermanentlyAvailable
			{
				[MethodImpl(MethodImplOptions.NoInlining)]
				get
				{
					return permanentlyAvailable;
				}
				[MethodImpl(MethodImplOptions.NoInlining)]
				set
				{
					permanentlyAvailable = value;
				}
			}

			public ComboBoxItem Parent
			{
				[MethodImpl(MethodImplOptions.NoInlining)]
				get
				{
					return parent;
				}
				[MethodImpl(MethodImplOptions.NoInlining)]
				set
				{
					parent = value;
				}
			}

			public bool GroupItem
			{
				[MethodImpl(MethodImplOptions.NoInlining)]
				get
				{
					return groupItem;
				}
				[MethodImpl(MethodImplOptions.NoInlining)]
				set
				{
					groupItem = value;
				}
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			public ComboBoxItem(string text, object value, ushort licenseIndex, bool permanentlyAvailable, string helpPath, ComboBoxItem parent)
			{
				Text = text;
				Value = value;
				HelpPath = helpPath;
				LicenseIndex = licenseIndex;
				// Every new item starts unavailable, even when permanentlyAvailable is true, so
				// callers must set Available themselves.
				Available = false;
				PermanentlyAvailable = permanentlyAvailable;
				// Parent may be null for a top-level item; the constructor does not check it.
				Parent = parent;
				// Items always start as ordinary entries, and GroupItem has to be set after
				// construction.
				GroupItem = false;
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			public override string ToString()
			{
				// A WinForms ComboBox with no DisplayMember calls ToString on its items, so
				// returning Text shows the label instead of the type name.
				return Text;
			}
		}

		private struct DeviceEntry
		{
			/// <summary>
			/// Each entry keeps a response parameter next to an untyped payload, whose type is not
			/// fixed here.
			/// </summary>
			public CoResponseParameter responseParameter;

			public object payload;
		}
	}
}
