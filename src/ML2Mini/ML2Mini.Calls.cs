/*
 * Sets up the form's shared static state and supplies a layer of small static helpers through
 * which the form reaches Windows Forms controls, XML documents, the car-device utilities, protocol
 * and exchange objects, a license service and timers. Each helper takes its operands as object,
 * casts them to the one type it needs and forwards a single call or property access, so a wrong
 * argument type shows up as an InvalidCastException at that cast, not at compile time. The device
 * helpers form a chain: a protocol manager yields a priority sender, which yields a connection
 * control, whose exchange yields a sequence executor. Events on the control, the executor and
 * response parameters are attached and detached through matching add and remove helpers.
 */
using CarAPILib;
using ML2Mini;
using System;
using System.IO;
using System.Xml;
using System.Linq;
using System.Windows.Forms;
using CarExchangeStorageLib;    
using System.Collections.Generic;

namespace ML2Mini
{
    public partial class ML2Mini : Form
    {
        /// <summary>
        /// Runs once, before the first use of any static member, so the shared fields start as a
        /// fresh CarAPIUtilities with no connection control or sequence executor and isInitialized
        /// false.
        /// </summary>
        static ML2Mini()
        {
            isInitialized = false;
            carApi = new CarAPIUtilities.CarAPIUtilities();
            connectionControl = null;
            sequenceExecutor = null;
        }

    internal static object GetFolderPath(Environment.SpecialFolder folder)
    {
        return Environment.GetFolderPath(folder);
    }
    /// <summary>
    /// Both operands are cast to string, so a non-string argument throws, while a null operand is
    /// treated as empty by string concatenation.
    /// </summary>
    internal static object ConcatPair(object first, object second)
    {
        return (string)first + (string)second;
    }
    /// <summary>
    /// XmlDocument.Load throws if the file is missing or is not well-formed XML, and nothing here
    /// catches it.
    /// </summary>
    internal static void LoadXmlDocument(object document, object path)
    {
        ((XmlDocument)document).Load((string)path);
    }
    /// <summary>
    /// SelectSingleNode returns null when the XPath matches nothing, and passing that null to
    /// GetXmlNodeValue makes its cast succeed and the member access throw.
    /// </summary>
    internal static object SelectXmlNode(object node, object xpath)
    {
        return ((XmlNode)node).SelectSingleNode((string)xpath);
    }
    /// <summary>
    /// For an element node Value is null; the text sits in a child text or attribute node, so the
    /// XPath has to select that node.
    /// </summary>
    internal static object GetXmlNodeValue(object node)
    {
        return ((XmlNode)node).Value;
    }
    internal static void SetControlText(object control, object text)
    {
        ((Control)control).Text = (string)text;
    }
    internal static bool AlwaysTrue()
    {
        return true;
    }
    internal static bool AlwaysFalse()
    {
        return false;
    }
    internal static ComboBox.ObjectCollection GetComboItems(object comboBox)
    {
        return ((ComboBox)comboBox).Items;
    }
    internal static void ClearComboItems(object items)
    {
        ((ComboBox.ObjectCollection)items).Clear();
    }
    internal static void SetGroupItem(object item, bool value)
    {
        ((ComboBoxItem)item).GroupItem = value;
    }
    /// <summary>
    /// Returns the zero-based index at which the item was placed in the collection.
    /// </summary>
    internal static int AddComboItem(object items, object item)
    {
        return ((ComboBox.ObjectCollection)items).Add(item);
    }
    /// <summary>
    /// An index outside 0 to Count minus 1 throws ArgumentOutOfRangeException; GetComboItemCount
    /// gives the bound.
    /// </summary>
    internal static object GetComboItem(object items, int index)
    {
        return ((ComboBox.ObjectCollection)items)[index];
    }
    internal static void SetAvailable(object item, bool value)
    {
        ((ComboBoxItem)item).Available = value;
    }
    internal static int GetComboItemCount(object items)
    {
        return ((ComboBox.ObjectCollection)items).Count;
    }
    internal static object GetDeviceGuid(object device)
    {
        return ((DiscoAPILib.IDevice)device).GUID;
    }
    internal static void UninitDevice(object device)
    {
        ((DiscoAPILib.IDevice)device).Uninit();
    }
    /// <summary>
    /// Pairs with VerifyLicense and CloseLicenseService, which cast to the same service type.
    /// </summary>
    internal static bool OpenLicenseService(object service, object parameter)
    {
        return ((ServiceAPILib.CoSenselockUtilityClass)service).Open(parameter);
    }
    internal static DialogResult ShowMessage(object text)
    {
        return MessageBox.Show((string)text);
    }
    internal static bool IsPermanentlyAvailable(object item)
    {
        return ((ComboBoxItem)item).PermanentlyAvailable;
    }
    internal static bool IsGroupItem(object item)
    {
        return ((ComboBoxItem)item).GroupItem;
    }
    internal static ushort GetLicenseIndex(object item)
    {
        return ((ComboBoxItem)item).LicenseIndex;
    }
    internal static bool VerifyLicense(object service, object license)
    {
        return ((ServiceAPILib.CoSenselockUtilityClass)service).CheckLicense(license);
    }
    internal static void CloseLicenseService(object service)
    {
        ((ServiceAPILib.CoSenselockUtilityClass)service).Close();
    }
    internal static object GetSelectedComboItem(object comboBox)
    {
        return ((ComboBox)comboBox).SelectedItem;
    }
    internal static bool IsDeviceOpened(object utilities)
    {
        return ((CarAPIUtilities.CarAPIUtilities)utilities).DeviceOpened();
    }
    internal static object GetItemValue(object item)
    {
        return ((ComboBoxItem)item).Value;
    }
    /// <summary>
    /// The device type, device name and port are passed through unchanged; the return value reports
    /// whether the open succeeded.
    /// </summary>
    internal static bool OpenCarDevice(object utilities, CarAPILib.DeviceType deviceType, object deviceName, object port)
    {
        return ((CarAPIUtilities.CarAPIUtilities)utilities).OpenDevice(deviceType, (string)deviceName, (string)port);
    }
    internal static bool LoadEcuProtocol(object helper, object utilities)
    {
        return ((ECUHelper)helper).LoadProtocol((CarAPIUtilities.CarAPIUtilities)utilities);
    }
    internal static void CloseCarDevice(object utilities)
    {
        ((CarAPIUtilities.CarAPIUtilities)utilities).CloseDevice();
    }
    internal static object GetPrioritySender(object protocolManager)
    {
        return ((CarAPILib.IProtocolManager)protocolManager).PrioritySender;
    }
    internal static object GetConnectionControl(object sender)
    {
        return ((CarAPILib.IPrioritySender)sender).ConnectionControl;
    }
    internal static object GetExchange(object control)
    {
        return ((CarAPILib.IConnectionControl)control).Exchange;
    }
    internal static object GetSequenceExecutor(object exchange)
    {
        return ((CarAPILib.IExchange)exchange).SequenceExecutor;
    }
    internal static bool ConnectControl(object control)
    {
        return ((CarAPILib.IConnectionControl)control).Connect();
    }
    internal static bool DisconnectControl(object control)
    {
        return ((CarAPILib.IConnectionControl)control).Disconnect();
    }
    /// <summary>
    /// Thread.Sleep blocks the calling thread, so a call on the UI thread freezes the form for the
    /// whole interval.
    /// </summary>
    internal static void Pause(int milliseconds)
    {
        System.Threading.Thread.Sleep(milliseconds);
    }
    internal static CarAPILib.ConnectionState GetConnectionState(object control)
    {
        return ((CarAPILib.IConnectionControl)control).ConnectionState;
    }
    internal static object GetProtocol(object protocolManager)
    {
        return ((CarAPILib.IProtocolManager)protocolManager).Protocol;
    }
    internal static object GetProtocolParameters(object protocol)
    {
        return ((ECUConfiguratorLib.IProtocol)protocol).Parameters;
    }
    internal static object GetGroupsList(object parameters)
    {
        return ((ECUConfiguratorLib.IParameters)parameters).GroupsList;
    }
    internal static object GetGroupByName(object groupsList, object name)
    {
        return ((ECUConfiguratorLib.IExchangeGroupsList)groupsList).GetGroupByName((string)name);
    }
    internal static object GetUnitsList(object group)
    {
        return ((ECUConfiguratorLib.IExchangeGroup)group).UnitsList;
    }
    /// <summary>
    /// The index is unsigned; GetUnitsListCount gives the count, so a loop runs from 0 to count
    /// minus 1.
    /// </summary>
    internal static object GetUnitItem(object unitsList, uint index)
    {
        return ((ECUConfiguratorLib.IExchangeUnitsList)unitsList).get_Items(index);
    }
    internal static object GetExchangeUnit(object unit, uint index)
    {
        // Same indexing as GetUnitItem, bounded by GetUnitCount.
        return ((ECUConfiguratorLib.IExchangeUnit)unit).get_Items(index);
    }
    internal static int GetDictionaryCount(object dictionary)
    {
        return ((Dictionary<int, DeviceEntry>)dictionary).Count;
    }
    internal static void SetResponseTag(object parameter, int tag)
    {
        ((ECUConfiguratorLib.IResponseParameter)parameter).tag = tag;
    }
    internal static int GetResponseTag(object parameter)
    {
        return ((ECUConfiguratorLib.IResponseParameter)parameter).tag;
    }
    /// <summary>
    /// A handler is detached only by RemoveChangeValueHandler with a delegate equal to the one
    /// added here; otherwise it stays subscribed.
    /// </summary>
    internal static void AddChangeValueHandler(object parameter, object handler)
    {
        ((ECUConfiguratorLib._IResponseParameterEvents_Event)parameter).OnChangeValue += (ECUConfiguratorLib._IResponseParameterEvents_OnChangeValueEventHandler)handler;
    }
    internal static uint GetUnitCount(object unit)
    {
        return ((ECUConfiguratorLib.IExchangeUnit)unit).count;
    }
    internal static uint GetUnitsListCount(object unitsList)
    {
        return ((ECUConfiguratorLib.IExchangeUnitsList)unitsList).count;
    }
    internal static void RemoveChangeValueHandler(object parameter, object handler)
    {
        ((ECUConfiguratorLib._IResponseParameterEvents_Event)parameter).OnChangeValue -= (ECUConfiguratorLib._IResponseParameterEvents_OnChangeValueEventHandler)handler;
    }
    internal static void RemoveResponseListener(object parameter, object listener)
    {
        ((ECUConfiguratorLib.IResponseParameter)parameter).RemoveListener(listener);
    }
    internal static void AddResponseListener(object parameter, object listener)
    {
        ((ECUConfiguratorLib.IResponseParameter)parameter).AddListener(listener);
    }
    internal static bool IsListened(object parameter)
    {
        return ((ECUConfiguratorLib.IResponseParameter)parameter).Listened;
    }
    /// <summary>
    /// Returns -1 when the value is absent. Chained with SubstringFrom and ParseIntWithBase: for
    /// "A=1F" and "=", the index is 1, SubstringFrom at 2 gives "1F", and parsing in base 16 gives
    /// 31.
    /// </summary>
    internal static int IndexOfText(object text, object value)
    {
        return ((string)text).IndexOf((string)value);
    }
    internal static object SubstringFrom(object text, int startIndex)
    {
        // A start index greater than the string length, such as -1 + 1 never is but -1 itself is,
        // throws ArgumentOutOfRangeException.
        return ((string)text).Substring(startIndex);
    }
    /// <summary>
    /// Convert.ToInt32 accepts only bases 2, 8, 10 and 16 and throws ArgumentException for any
    /// other, and FormatException for digits invalid in that base.
    /// </summary>
    internal static int ParseIntWithBase(object text, int fromBase)
    {
        return Convert.ToInt32((string)text, fromBase);
    }
    /// <summary>
    /// Null elements of the array are treated as empty strings.
    /// </summary>
    internal static object ConcatObjectArray(object values)
    {
        return string.Concat((object[])values);
    }
    internal static object GetAbbreviation(object parameter)
    {
        return ((ECUConfiguratorLib.IResponseParameter)parameter).Abbreviation;
    }
    internal static object ConcatStringArray(object values)
    {
        return string.Concat((string[])values);
    }
    /// <summary>
    /// Queues the delegate onto the thread that owns the control and returns at once with an
    /// IAsyncResult, without waiting; the control's window handle has to exist or BeginInvoke
    /// throws.
    /// </summary>
    internal static object BeginUiInvoke(object control, object method)
    {
        return ((Control)control).BeginInvoke((Delegate)method);
    }
    internal static CarAPILib.ProtocolType GetProtocolType(object control)
    {
        return ((CarAPILib.IConnectionControl)control).ProtocolType;
    }
    /// <summary>
    /// The three add helpers for connection-state, sequence-step and sequence-complete events are
    /// undone only by the matching remove helpers with equal delegates.
    /// </summary>
    internal static void AddConnectionStateHandler(object control, object handler)
    {
        ((CarAPILib._IConnectionControlEvents_Event)control).OnChangeConnectionState += (CarAPILib._IConnectionControlEvents_OnChangeConnectionStateEventHandler)handler;
    }
    internal static void AddSequenceStepHandler(object executor, object handler)
    {
        ((CarAPILib._ISequenceExecutorEvents_Event)executor).OnSequenceStep += (CarAPILib._ISequenceExecutorEvents_OnSequenceStepEventHandler)handler;
    }
    internal static void AddSequenceCompleteHandler(object executor, object handler)
    {
        ((CarAPILib._ISequenceExecutorEvents_Event)executor).OnSequenceComplete += (CarAPILib._ISequenceExecutorEvents_OnSequenceCompleteEventHandler)handler;
    }
    internal static void RemoveConnectionStateHandler(object control, object handler)
    {
        ((CarAPILib._IConnectionControlEvents_Event)control).OnChangeConnectionState -= (CarAPILib._IConnectionControlEvents_OnChangeConnectionStateEventHandler)handler;
    }
    internal static void RemoveSequenceStepHandler(object executor, object handler)
    {
        ((CarAPILib._ISequenceExecutorEvents_Event)executor).OnSequenceStep -= (CarAPILib._ISequenceExecutorEvents_OnSequenceStepEventHandler)handler;
    }
    internal static void RemoveSequenceCompleteHandler(object executor, object handler)
    {
        ((CarAPILib._ISequenceExecutorEvents_Event)executor).OnSequenceComplete -= (CarAPILib._ISequenceExecutorEvents_OnSequenceCompleteEventHandler)handler;
    }
    internal static void SetControlEnabled(object control, bool enabled)
    {
        ((Control)control).Enabled = enabled;
    }
    internal static bool IsEmptyText(object text)
    {
        return string.IsNullOrEmpty((string)text);
    }
    /// <summary>
    /// A value outside the bar's Minimum to Maximum range throws ArgumentOutOfRangeException.
    /// </summary>
    internal static void SetProgressValue(object progressBar, int value)
    {
        ((ProgressBar)progressBar).Value = value;
    }
    internal static int GetExchangeStorageCount(object storages)
    {
        return ((List<CarExchangeStorageLib.IExchangeStorage>)storages).Count;
    }
    /// <summary>
    /// This IExchangeStorage comes from CarExchangeStorageLib, a different interface from the
    /// CarAPILib.IExchangeStorage that the Process helpers cast to.
    /// </summary>
    internal static uint GetStorageCount(object storage)
    {
        return ((CarExchangeStorageLib.IExchangeStorage)storage).count;
    }
    /// <summary>
    /// Reset stops the stopwatch and zeroes its elapsed time, so calling it before StartTimer
    /// measures from zero instead of adding to earlier time.
    /// </summary>
    internal static void ResetTimer(object stopwatch)
    {
        ((System.Diagnostics.Stopwatch)stopwatch).Reset();
    }
    internal static void StartTimer(object stopwatch)
    {
        ((System.Diagnostics.Stopwatch)stopwatch).Start();
    }
    /// <summary>
    /// A Windows Forms timer raises Tick on the UI thread only while Enabled is true.
    /// </summary>
    internal static void SetTimerEnabled(object timer, bool enabled)
    {
        ((System.Windows.Forms.Timer)timer).Enabled = enabled;
    }
    /// <summary>
    /// Bounded by GetStorageCount, from 0 to count minus 1.
    /// </summary>
    internal static object GetStorageItem(object storage, uint index)
    {
        return ((CarExchangeStorageLib.IExchangeStorage)storage).get_Items(index);
    }
    internal static CarExchangeStorageLib.Packet_PacketType GetDataType(object data)
    {
        return ((CarExchangeStorageLib.IExchangeData)data).Type;
    }
    internal static object GetExchangeData(object data)
    {
        return ((CarExchangeStorageLib.IScriptableExchangeData)data).exchangeData;
    }
    internal static object GetPowerSupplyStatus(object utilities)
    {
        return ((CarAPIUtilities.CarAPIUtilities)utilities).CheckPowerSupply();
    }
    /// <summary>
    /// The string == operator compares contents, so two distinct strings with equal text are equal
    /// and two nulls are equal.
    /// </summary>
    internal static bool AreStringsEqual(object first, object second)
    {
        return (string)first == (string)second;
    }
    /// <summary>
    /// Unlike ConcatThreeStrings, the operands are not cast, so any object is turned into text and
    /// nulls become empty.
    /// </summary>
    internal static object ConcatThree(object first, object second, object third)
    {
        return string.Concat(first, second, third);
    }
    internal static byte GetKwpEcuId(object kwp)
    {
        return ((CarAPILib.IKWP2000)kwp).ecuID;
    }
    internal static byte GetKwpTesterId(object kwp)
    {
        return ((CarAPILib.IKWP2000)kwp).TesterID;
    }
    /// <summary>
    /// The ids are bytes, matching the types GetKwpEcuId and GetKwpTesterId return, so their
    /// results pass straight in.
    /// </summary>
    internal static bool ProcessKwpSequence(object exchange, object storage, object context, bool flag, byte ecuId, byte testerId)
    {
        return ((CarAPILib.IKWP2000Exchange)exchange).ProcessSequence((CarAPILib.IExchangeStorage)storage, context, flag, ecuId, testerId);
    }
    internal static ushort GetIsoEcuId(object iso)
    {
        return ((CarAPILib.IISO15765)iso).ecuID;
    }
    internal static ushort GetIsoTesterId(object iso)
    {
        return ((CarAPILib.IISO15765)iso).TesterID;
    }
    /// <summary>
    /// The ISO-TP form takes ushort ids, matching GetIsoEcuId and GetIsoTesterId; the script form
    /// below takes no ids.
    /// </summary>
    internal static bool ProcessIsoTpSequence(object exchange, object storage, object context, bool flag, ushort ecuId, ushort testerId)
    {
        return ((CarAPILib.IISOTP)exchange).ProcessSequence((CarAPILib.IExchangeStorage)storage, context, flag, ecuId, testerId);
    }
    internal static bool ProcessScriptSequence(object exchange, object storage, object context, bool flag)
    {
        return ((CarAPILib.IScriptExchange)exchange).ProcessSequence((CarAPILib.IExchangeStorage)storage, context, flag);
    }
    internal static bool AreStringsDifferent(object first, object second)
    {
        return (string)first != (string)second;
    }
    internal static DialogResult ShowMessageWithButtons(object text, object caption, MessageBoxButtons buttons)
    {
        return MessageBox.Show((string)text, (string)caption, buttons);
    }
    /// <summary>
    /// ShowDialog blocks until the form closes and returns how it was closed.
    /// </summary>
    internal static DialogResult ShowFormDialog(object form)
    {
        return ((Form)form).ShowDialog();
    }
    internal static void StopTimer(object stopwatch)
    {
        ((System.Diagnostics.Stopwatch)stopwatch).Stop();
    }
    internal static DialogResult ShowTextMessage(object text, object caption)
    {
        return MessageBox.Show((string)text, (string)caption);
    }
    internal static object GetControlText(object control)
    {
        return ((Control)control).Text;
    }
    /// <summary>
    /// DateTime.Now gives local time, so values can jump when the clock or the time zone changes.
    /// </summary>
    internal static DateTime GetCurrentTime()
    {
        return DateTime.Now;
    }
    internal static object ConcatThreeStrings(object first, object second, object third)
    {
        return (string)first + (string)second + (string)third;
    }
    /// <summary>
    /// Sets the name the dialog opens with; after ShowFileDialog returns OK, GetFileName reads the
    /// path that was chosen.
    /// </summary>
    internal static void SetFileName(object dialog, object fileName)
    {
        ((FileDialog)dialog).FileName = (string)fileName;
    }
    internal static DialogResult ShowFileDialog(object dialog)
    {
        return ((CommonDialog)dialog).ShowDialog();
    }
    internal static object GetFileName(object dialog)
    {
        return ((FileDialog)dialog).FileName;
    }
    /// <summary>
    /// File.OpenRead returns a read-only FileStream; the caller owns it and has to dispose it to
    /// release the file.
    /// </summary>
    internal static object OpenFileStream(object path)
    {
        return File.OpenRead((string)path);
    }
}
}
