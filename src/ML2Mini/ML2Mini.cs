/*
 * Builds the main window of an ECU tool and prepares it in a fixed order at construction. The
 * constructor runs a startup step, creates the helpers, lays out the controls, then sets the title
 * from an XML file in the user's ApplicationData folder. If that file cannot be read, it falls
 * back to a default title. It then fills the ECU combo box, connects the device, hides help and
 * restores the earlier selection. FillEcuTypeComboBox rebuilds the combo list as group header
 * items, each followed by child items that hold a reference to their header, plus some ungrouped
 * items.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Forms;
using System.Xml;

using CarAPILib;
using CarExchangeStorageLib;
using ServiceAPILib;

using System.Runtime.CompilerServices;

namespace ML2Mini
{
	public partial class ML2Mini : Form
	{
		/// <summary>
		/// Static, so one value is shared by every instance of this form.
		/// </summary>
		private static bool isInitialized;
		private string titleText;
		private CoLogHelper logHelper;
		private Stopwatch stopwatch;
		private ECUHelper ecuHelper;
		/// <summary>
		/// Static like connectionControl and sequenceExecutor, so all form instances share the same
		/// objects.
		/// </summary>
		private static CarAPIUtilities.CarAPIUtilities carApi;
		private static IConnectionControl connectionControl;
		private static CoSequenceExecutor sequenceExecutor;
		/// <summary>
		/// Created empty in the constructor, before ConnectDevice runs.
		/// </summary>
		private Dictionary<int, DeviceEntry> deviceEntries;
		private List<CarExchangeStorageLib.IExchangeStorage> exchangeStorages;
		private int currentIndex;
		private bool isBusy;
		private IContainer components;
		private Button connectButton;
		private Label statusLabel;
		private ProgressBar progressBar;
		private Button flashButton;
		private OpenFileDialog openFileDialog;
		private ComboBox ecuComboBox;
		private Label portInfoLabel;
		private Label infoLabel;
		private CheckBox optionCheckBox;
		private LinkLabel serviceLink;
		private WebBrowser browser;
		private LinkLabel deviceInfoLink;
		private Button readButton;
		private SaveFileDialog saveFileDialog;
		private Label elapsedLabel;
		private Timer refreshTimer;

		[MethodImpl(MethodImplOptions.NoInlining)]
		public ML2Mini()
		{
			XmlDocument xmlDocument;
			string path;
			// Runs first, while titleText, logHelper, stopwatch and deviceEntries are still unset,
			// since no field has an initializer.
			this.ExecuteStartup();
			// Default title, kept if the XML lookup below fails; the catch block sets the same
			// string again.
			this.titleText = ResourceStrings.StringTable.GetString(11142);
			this.logHelper = new CoLogHelperClass();
			this.stopwatch = new Stopwatch();
			this.deviceEntries = new Dictionary<int, DeviceEntry>();
			ApplyWindowSettings(this);
			// Creates the controls that the later calls use, such as ecuComboBox in
			// FillEcuTypeComboBox, so it must come before them.
			this.InitializeComponent();
			// The settings path is the ApplicationData folder joined with a fixed fragment from
			// the string table.
			path = (string)ConcatPair(GetFolderPath(Environment.SpecialFolder.ApplicationData), ResourceStrings.StringTable.GetString(11220));
			xmlDocument = new XmlDocument();
			// Any exception inside the block falls to the catch, which restores the default title.
			// That covers a missing file, malformed XML, or a failure reading the selected node.
			try
			{
				LoadXmlDocument(xmlDocument, path);
				// The title is a fixed prefix plus the value of one node selected from the loaded
				// document, replacing the default only if every step succeeds.
				this.titleText = (string)ConcatPair(ResourceStrings.StringTable.GetString(11284), GetXmlNodeValue(SelectXmlNode(xmlDocument, ResourceStrings.StringTable.GetString(11322))));
			}
			catch (Exception)
			{
				this.titleText = ResourceStrings.StringTable.GetString(11142);
			}
			// Applies whichever title survived the try/catch to the window caption.
			SetControlText(this, this.titleText);
			// The list is filled before ConnectDevice and RestoreSelectedItem, so a saved
			// selection can be matched against existing items.
			this.FillEcuTypeComboBox();
			this.ConnectDevice();
			this.SetHelpVisible(false);
			this.RestoreSelectedItem();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void FillEcuTypeComboBox()
		{
			ComboBoxItem group;
			// Clears the items first, so calling this again rebuilds the list instead of appending
			// duplicates.
			ClearComboItems(GetComboItems(this.ecuComboBox));
			group = null;

			// Each group header gets 65535, false and a null parent, then is flagged by
			// SetGroupItem before being added. This way it appears in the list ahead of its
			// children.
			group = new ComboBoxItem(ResourceStrings.StringTable.GetString(11440), ECUHelper.ECUType.GROUP_M_opE_17_9_7_op1, 65535, false, ResourceStrings.StringTable.GetString(11470), null);
			SetGroupItem(group, true);
			AddComboItem(GetComboItems(this.ecuComboBox), group);
			// Children pass the current header as their last argument, which ties them to it. List
			// order is insertion order: header 11440 first, then the ME17_9_7 and ME17_9_71
			// children under it.
			AddComboItem(GetComboItems(this.ecuComboBox), new ComboBoxItem(ResourceStrings.StringTable.GetString(11518), ECUHelper.ECUType.ME17_9_7_VAZ, 0, false, ResourceStrings.StringTable.GetString(11546), group));
			AddComboItem(GetComboItems(this.ecuComboBox), new ComboBoxItem(ResourceStrings.StringTable.GetString(11628), ECUHelper.ECUType.ME17_9_7_UAZ_M_E3, 0, false, ResourceStrings.StringTable.GetString(11546), group));
			AddComboItem(GetComboItems(this.ecuComboBox), new ComboBoxItem(ResourceStrings.StringTable.GetString(11660), ECUHelper.ECUType.ME17_9_7_UAZ_ME_E3, 0, false, ResourceStrings.StringTable.GetString(11546), group));
			AddComboItem(GetComboItems(this.ecuComboBox), new ComboBoxItem(ResourceStrings.StringTable.GetString(11694), ECUHelper.ECUType.ME17_9_7_UAZ_M_ME_E4, 0, false, ResourceStrings.StringTable.GetString(11546), group));
			// Within this group the numeric argument differs: the four items above pass 0 and this
			// one passes 4.
			AddComboItem(GetComboItems(this.ecuComboBox), new ComboBoxItem(ResourceStrings.StringTable.GetString(11732), ECUHelper.ECUType.ME17_9_71, 4, false, ResourceStrings.StringTable.GetString(11754), group));
			// This item and the next two pass a null parent, so they are not tied to the header
			// above even though they follow its children.
			AddComboItem(GetComboItems(this.ecuComboBox), new ComboBoxItem(ResourceStrings.StringTable.GetString(11812), ECUHelper.ECUType.M7_9_7, 1, false, ResourceStrings.StringTable.GetString(11830), null));
			AddComboItem(GetComboItems(this.ecuComboBox), new ComboBoxItem(ResourceStrings.StringTable.GetString(11910), ECUHelper.ECUType.EMS3132, 2, false, ResourceStrings.StringTable.GetString(11928), null));
			AddComboItem(GetComboItems(this.ecuComboBox), new ComboBoxItem(ResourceStrings.StringTable.GetString(11988), ECUHelper.ECUType.M7_9_8, 3, false, ResourceStrings.StringTable.GetString(12010), null));

			// Reusing the group variable does not affect the previous header, which is already in
			// the list. Only the items created after this line refer to the new header.
			group = new ComboBoxItem(ResourceStrings.StringTable.GetString(12070), ECUHelper.ECUType.GROUP_M74_op5_opCAN, 65535, false, ResourceStrings.StringTable.GetString(11470), null);
			SetGroupItem(group, true);
			AddComboItem(GetComboItems(this.ecuComboBox), group);
			// All four children of this group pass 5.
			AddComboItem(GetComboItems(this.ecuComboBox), new ComboBoxItem(ResourceStrings.StringTable.GetString(12114), ECUHelper.ECUType.M74_orCAN, 5, false, ResourceStrings.StringTable.GetString(12134), group));
			AddComboItem(GetComboItems(this.ecuComboBox), new ComboBoxItem(ResourceStrings.StringTable.GetString(12190), ECUHelper.ECUType.M74_5, 5, false, ResourceStrings.StringTable.GetString(12204), group));
			AddComboItem(GetComboItems(this.ecuComboBox), new ComboBoxItem(ResourceStrings.StringTable.GetString(12268), ECUHelper.ECUType.M74_5_CAN, 5, false, ResourceStrings.StringTable.GetString(12204), group));
			AddComboItem(GetComboItems(this.ecuComboBox), new ComboBoxItem(ResourceStrings.StringTable.GetString(12290), ECUHelper.ECUType.M74_5_Repair, 5, false, ResourceStrings.StringTable.GetString(12338), group));

			group = new ComboBoxItem(ResourceStrings.StringTable.GetString(10450), ECUHelper.ECUType.GROUP_M75, 65535, false, ResourceStrings.StringTable.GetString(11470), null);
			SetGroupItem(group, true);
			AddComboItem(GetComboItems(this.ecuComboBox), group);
			// The header and this first child use the same string-table entry, so both show the
			// same text. The Mikas12 group at 12568 does the same.
			AddComboItem(GetComboItems(this.ecuComboBox), new ComboBoxItem(ResourceStrings.StringTable.GetString(10450), ECUHelper.ECUType.M75, 6, false, ResourceStrings.StringTable.GetString(12416), group));
			AddComboItem(GetComboItems(this.ecuComboBox), new ComboBoxItem(ResourceStrings.StringTable.GetString(12466), ECUHelper.ECUType.M75_Repair, 6, false, ResourceStrings.StringTable.GetString(12510), group));

			group = new ComboBoxItem(ResourceStrings.StringTable.GetString(12568), ECUHelper.ECUType.GROUP_Mikas12, 65535, false, ResourceStrings.StringTable.GetString(11470), null);
			SetGroupItem(group, true);
			AddComboItem(GetComboItems(this.ecuComboBox), group);
			AddComboItem(GetComboItems(this.ecuComboBox), new ComboBoxItem(ResourceStrings.StringTable.GetString(12568), ECUHelper.ECUType.Mikas12, 6, false, ResourceStrings.StringTable.GetString(12588), group));
			AddComboItem(GetComboItems(this.ecuComboBox), new ComboBoxItem(ResourceStrings.StringTable.GetString(12640), ECUHelper.ECUType.Mikas12_Repair, 6, false, ResourceStrings.StringTable.GetString(12694), group));

			group = new ComboBoxItem(ResourceStrings.StringTable.GetString(10478), ECUHelper.ECUType.GROUP_M86, 65535, false, ResourceStrings.StringTable.GetString(11470), null);
			SetGroupItem(group, true);
			AddComboItem(GetComboItems(this.ecuComboBox), group);
			// All three M86 children pass 6, the same value as the M75 and Mikas12 children.
			AddComboItem(GetComboItems(this.ecuComboBox), new ComboBoxItem(ResourceStrings.StringTable.GetString(12760), ECUHelper.ECUType.M86_NoProtect, 6, false, ResourceStrings.StringTable.GetString(12792), group));
			AddComboItem(GetComboItems(this.ecuComboBox), new ComboBoxItem(ResourceStrings.StringTable.GetString(12836), ECUHelper.ECUType.M86_Protect, 6, false, ResourceStrings.StringTable.GetString(12792), group));
			AddComboItem(GetComboItems(this.ecuComboBox), new ComboBoxItem(ResourceStrings.StringTable.GetString(12868), ECUHelper.ECUType.M86_Protect_Repair, 6, false, ResourceStrings.StringTable.GetString(12912), group));

			group = new ComboBoxItem(ResourceStrings.StringTable.GetString(12970), ECUHelper.ECUType.GROUP_Delphi, 65535, false, ResourceStrings.StringTable.GetString(11470), null);
			SetGroupItem(group, true);
			AddComboItem(GetComboItems(this.ecuComboBox), group);
			// The first four Delphi children pass 7 and the last two pass 8, though all share this
			// one header.
			AddComboItem(GetComboItems(this.ecuComboBox), new ComboBoxItem(ResourceStrings.StringTable.GetString(12986), ECUHelper.ECUType.Delphi_MR140, 7, false, ResourceStrings.StringTable.GetString(13000), group));
			AddComboItem(GetComboItems(this.ecuComboBox), new ComboBoxItem(ResourceStrings.StringTable.GetString(13048), ECUHelper.ECUType.Delphi_HV240, 7, false, ResourceStrings.StringTable.GetString(13062), group));
			AddComboItem(GetComboItems(this.ecuComboBox), new ComboBoxItem(ResourceStrings.StringTable.GetString(13110), ECUHelper.ECUType.Delphi_MR140_Repair, 7, false, ResourceStrings.StringTable.GetString(13158), group));
			AddComboItem(GetComboItems(this.ecuComboBox), new ComboBoxItem(ResourceStrings.StringTable.GetString(13220), ECUHelper.ECUType.Delphi_HV240_Repair, 7, false, ResourceStrings.StringTable.GetString(13268), group));
			AddComboItem(GetComboItems(this.ecuComboBox), new ComboBoxItem(ResourceStrings.StringTable.GetString(13330), ECUHelper.ECUType.Delphi_MT05_opdot2, 8, false, ResourceStrings.StringTable.GetString(13350), group));
			// This is the last item added; any reordering above changes the list order directly,
			// since nothing sorts it.
			AddComboItem(GetComboItems(this.ecuComboBox), new ComboBoxItem(ResourceStrings.StringTable.GetString(13410), ECUHelper.ECUType.Delphi_MT05_opdot2_New, 8, false, ResourceStrings.StringTable.GetString(13464), group));
		}
	}
}
