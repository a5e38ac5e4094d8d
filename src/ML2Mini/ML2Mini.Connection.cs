/*
 * Connects the form to a diagnostic device and an ECU behind a license check, and tears that
 * connection down again. ConnectDevice and ConnectEcu both open a DiscoAPI device only to read its
 * GUID, release it, and pass that GUID as the product code when opening the license service.
 * ConnectDevice then marks each ecuComboBox entry available or not according to that service.
 * OnConnectClick acts as a toggle: with carApi closed it connects the selected ECU type through a
 * helper from CreateEcuHelper, otherwise it calls Disconnect. The fields ecuHelper,
 * connectionControl, sequenceExecutor and deviceEntries are shared across these methods, and UI
 * updates are posted through BeginUiInvoke.
 */
using CarAPILib;
using DiscoAPILib;
using System;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace ML2Mini
{
    public partial class ML2Mini : Form
    {
        /// <summary>
        /// Refreshes which ECU entries can be chosen. Every entry is disabled first, so if the
        /// device cannot be opened or the license service fails, no entry is left available.
        /// Entries are re-enabled only after the service opens.
        /// </summary>
        private void ConnectDevice()
        {
            int index = 0;
            ComboBoxItem item = null;
            DiscoAPILib.IDevice device = null;
            string openPort = null;
            string deviceName = null;
            byte[] productCode = null;
            ServiceAPILib.CoSenselockUtilityClass licenseService = null;
            int licenseIndex = 0;
            ComboBoxItem licenseItem = null;

            for (index = 0; index < GetComboItemCount(GetComboItems(ecuComboBox)); index++)
            {
                item = (ComboBoxItem)GetComboItem(GetComboItems(ecuComboBox), index);
                SetAvailable(item, false);
            }

            device = new DiscoAPILib.CoDiscoAPIClass();
            openPort = ResourceStrings.StringTable.GetString(13538);
            deviceName = ResourceStrings.StringTable.GetString(13552);

            // The device is opened only long enough to read its GUID. A failed InitEx returns
            // without any message, unlike the license failures below.
            if (!device.InitEx(ref openPort, ref deviceName, DiscoAPILib.DeviceOpenMode.DEVICE_OPEN_MODE_EX_WITH_VIRTUAL_CHANNEL_SUPPORT,
                               DiscoAPILib.DeviceUpdateMode.DEVICE_UPDATE_MODE_NONE))
            {
                return;
            }

            // The GUID is read while the device is still open, and UninitDevice runs only after
            // that. The resulting bytes become the product code for OpenLicenseService.
            productCode = (byte[])GetDeviceGuid(device);
            UninitDevice(device);

            licenseService = new ServiceAPILib.CoSenselockUtilityClass();

            // A false return and a thrown exception are reported with different messages. In both
            // cases the method stops before any entry is re-enabled.
            try
            {
                if (!OpenLicenseService(licenseService, productCode))
                {
                    ShowMessage(ResourceStrings.StringTable.GetString(13558));
                    return;
                }
            }
            catch (Exception)
            {
                ShowMessage(ResourceStrings.StringTable.GetString(13780));
                return;
            }

            for (licenseIndex = 0; licenseIndex < GetComboItemCount(GetComboItems(ecuComboBox)); licenseIndex++)
            {
                licenseItem = (ComboBoxItem)GetComboItem(GetComboItems(ecuComboBox), licenseIndex);

                // Permanently available entries are enabled without a license query. Group items
                // keep the false set in the first loop. Every other entry is enabled only when
                // VerifyLicense accepts its license index.
                if (IsPermanentlyAvailable(licenseItem))
                {
                    SetAvailable(licenseItem, true);
                }
                else if (!IsGroupItem(licenseItem))
                {
                    SetAvailable(licenseItem, VerifyLicense(licenseService, GetLicenseIndex(licenseItem)));
                }
            }

            // This line is reached only when the service opened successfully.
            CloseLicenseService(licenseService);
        }

        /// <summary>
        /// The Connect button toggles, depending on whether carApi reports an open device.
        /// Exceptions from either branch are caught and discarded, so the only messages shown are
        /// those the called methods display.
        /// </summary>
        private void OnConnectClick(object sender, EventArgs e)
        {
            try
            {
                // The label is cleared before the checks so that an earlier timing is not left on
                // screen.
                elapsedLabel.Text = "";

                if (GetSelectedComboItem(ecuComboBox) == null)
                {
                    ShowMessage(ResourceStrings.StringTable.GetString(13978));
                    return;
                }

                if (!IsDeviceOpened(carApi))
                {
                    // The selected item's value is cast to ECUHelper.ECUType, so each combo item
                    // must carry an ECUType value.
                    ConnectEcu((ECUHelper.ECUType)GetItemValue((ComboBoxItem)GetSelectedComboItem(ecuComboBox)));
                }
                else
                {
                    Disconnect();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Returns true only when the license service opens, a helper exists for ecuType, the car
        /// device opens, the protocol loads and the connection control connects. Every failure
        /// after OpenCarDevice closes carApi before returning false. Unlike ConnectDevice, the
        /// license service here is only opened and closed, with no per-entry VerifyLicense call.
        /// </summary>
        private bool ConnectEcu(ECUHelper.ECUType ecuType)
        {
            DiscoAPILib.IDevice device = null;
            string openPort = null;
            string deviceName = null;
            byte[] productCode = null;
            ServiceAPILib.CoSenselockUtilityClass licenseService = null;
            bool result = false;

            device = new DiscoAPILib.CoDiscoAPIClass();
            openPort = ResourceStrings.StringTable.GetString(13538);
            deviceName = ResourceStrings.StringTable.GetString(13552);

            if (device.InitEx(ref openPort, ref deviceName, DiscoAPILib.DeviceOpenMode.DEVICE_OPEN_MODE_EX_WITH_VIRTUAL_CHANNEL_SUPPORT,
                              DiscoAPILib.DeviceUpdateMode.DEVICE_UPDATE_MODE_NONE))
            {
                productCode = (byte[])GetDeviceGuid(device);
                UninitDevice(device);

                licenseService = new ServiceAPILib.CoSenselockUtilityClass();

                try
                {
                    if (!OpenLicenseService(licenseService, productCode))
                    {
                        ShowMessage(ResourceStrings.StringTable.GetString(13558));
                        result = false;
                        return result;
                    }
                }
                catch (Exception)
                {
                    ShowMessage(ResourceStrings.StringTable.GetString(13780));
                    result = false;
                    return result;
                }

                CloseLicenseService(licenseService);
            }
            else
            {
                return false;
            }

            // ecuHelper is assigned before the null check, so an unsupported type leaves the field
            // null.
            ecuHelper = CreateEcuHelper(ecuType);

            if (ecuHelper == null)
            {
                ShowMessage(ResourceStrings.StringTable.GetString(14034));
                return false;
            }

            // The port and device strings are the same ones used for the DiscoAPI probe above.
            if (!OpenCarDevice(carApi, CarAPILib.DeviceType.nCarDiagnostic, ResourceStrings.StringTable.GetString(13538), ResourceStrings.StringTable.GetString(13552)))
            {
                ShowMessage(ResourceStrings.StringTable.GetString(14096));
                return false;
            }

            try
            {
                if (!LoadEcuProtocol(ecuHelper, carApi))
                {
                    ShowMessage(ResourceStrings.StringTable.GetString(14148));
                    CloseCarDevice(carApi);
                    result = false;
                    return result;
                }

                // These fields are fetched from the protocol manager after the protocol is loaded
                // into carApi. Disconnect later polls connectionControl's state.
                connectionControl = (CarAPILib.IConnectionControl)GetConnectionControl(GetPrioritySender(carApi.protocolManager));
                sequenceExecutor = (CarAPILib.CoSequenceExecutor)GetSequenceExecutor(GetExchange(connectionControl));

                // The view is built and the controls updated before ConnectControl runs. If
                // ConnectControl then returns false, the device is closed without a message and
                // the view is not cleared here.
                InitializeEcuView();

                UpdateEcuControls();

                if (!ConnectControl(connectionControl))
                {
                    CloseCarDevice(carApi);
                    result = false;
                    return result;
                }
            }
            catch (Exception)
            {
                ShowMessage(ResourceStrings.StringTable.GetString(14224));
                CloseCarDevice(carApi);
                result = false;
                return result;
            }

            return true;
        }

        /// <summary>
        /// Maps each ECU type to the helper class that drives it, with the type passed to the
        /// constructor. Several types share one class; for example, M74_5 and M86_Protect both get
        /// EcuProtocol5.EcuReadWriteProtocol. Any type not listed returns null, which ConnectEcu
        /// reports with a message.
        /// </summary>
        private ECUHelper CreateEcuHelper(ECUHelper.ECUType type)
        {
            switch (type)
            {
                case ECUHelper.ECUType.ME17_9_7_VAZ:
                case ECUHelper.ECUType.ME17_9_7_UAZ_M_E3:
                case ECUHelper.ECUType.ME17_9_7_UAZ_ME_E3:
                case ECUHelper.ECUType.ME17_9_7_UAZ_M_ME_E4:
                    return new EcuProtocol4.EcuWriteProtocol2(type);
                case ECUHelper.ECUType.M7_9_7:
                    return new EcuProtocol.EcuWriteSequencer(type);
                case ECUHelper.ECUType.EMS3132:
                    return new EcuProtocol2.ExchangeEcuHelper(type);
                case ECUHelper.ECUType.M7_9_8:
                    return new EcuWriteProtocol.EcuWriteHelper(type);
                case ECUHelper.ECUType.ME17_9_71:
                    return new EcuDataExchange.EcuDataSequencer(type);
                case ECUHelper.ECUType.M74_orCAN:
                    return new EcuProtocol3.EcuProtocolWriter(type);
                case ECUHelper.ECUType.M74_5:
                case ECUHelper.ECUType.M74_5_CAN:
                case ECUHelper.ECUType.M74_5_Repair:
                case ECUHelper.ECUType.M75:
                case ECUHelper.ECUType.M75_Repair:
                case ECUHelper.ECUType.Mikas12:
                case ECUHelper.ECUType.Mikas12_Repair:
                    return new EcuProtocol5.EcuReadWriteProtocol(type);
                case ECUHelper.ECUType.M86_NoProtect:
                    return new EcuProtocols.EcuProtocolSequencer(type);
                case ECUHelper.ECUType.M86_Protect:
                case ECUHelper.ECUType.M86_Protect_Repair:
                    return new EcuProtocol5.EcuReadWriteProtocol(type);
                case ECUHelper.ECUType.Delphi_MR140:
                case ECUHelper.ECUType.Delphi_HV240:
                case ECUHelper.ECUType.Delphi_MR140_Repair:
                case ECUHelper.ECUType.Delphi_HV240_Repair:
                    return new EcuFlash.FlashProtocolHelper(type);
                case ECUHelper.ECUType.Delphi_MT05_opdot2:
                case ECUHelper.ECUType.Delphi_MT05_opdot2_New:
                    return new EcuExchangeProtocol.ExchangeSequenceHelper(type);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Requests disconnection, then blocks the calling thread in a Pause(10) loop until
        /// connectionControl reports csDisconnected; the loop has no other exit. Cleanup follows in
        /// order: sequences stopped, view cleared, fields nulled, then carApi closed. The method
        /// returns true every time it gets past the loop.
        /// </summary>
        private bool Disconnect()
        {
            DisconnectControl(GetConnectionControl(GetPrioritySender(carApi.protocolManager)));

            while (GetConnectionState(connectionControl) != CarAPILib.ConnectionState.csDisconnected)
            {
                Pause(10);
            }

            StopSequences();
            ClearEcuView();
            connectionControl = null;
            ecuHelper = null;
            CloseCarDevice(carApi);
            return true;
        }

        private void ResetDeviceEntries()
        {
            // Keys are copied to an array first because the loop writes back into deviceEntries.
            // Each entry is read, changed and stored again, which is required when DeviceEntry is
            // a value type.
            var itemKeys = deviceEntries.Keys.ToArray();
            for (int i = 0; i < itemKeys.Length; ++i)
            {
                DeviceEntry item = deviceEntries[itemKeys[i]];
                AddResponseListener(item.responseParameter, ResourceStrings.StringTable.GetString(14344));
                item.payload = null;
                deviceEntries[itemKeys[i]] = item;
            }
            // The displayed element is emptied to match the cleared payloads.
            SetElementValue("");
        }

        /// <summary>
        /// Builds the displayed text from a starting resource string. For each entry with a
        /// payload, it appends the parameter abbreviation and the value wrapped in separator
        /// strings, then adds a closing string. Entries whose payload is null are skipped entirely.
        /// </summary>
        private void ShowEcuParameters()
        {
            string data = ResourceStrings.StringTable.GetString(14354);
            DeviceEntry item = default(DeviceEntry);
            string rawValue = null;
            DeviceEntry[] items = deviceEntries.Values.ToArray();
            for (int i = 0; i < items.Length; ++i)
            {
                item = items[i];

                if (item.payload == null)
                {
                    continue;
                }

                // The listener is removed once the parameter has a payload, so a listener added by
                // ResetDeviceEntries is dropped at its first display.
                if (IsListened(item.responseParameter))
                {
                    RemoveResponseListener(item.responseParameter, ResourceStrings.StringTable.GetString(14344));
                }

                rawValue = item.payload.ToString();

                // When the value text starts with the marker string (index 0), everything after
                // its first two characters is parsed in base 16. The parsed number is then shown
                // followed by the original text between two separators.
                if (IndexOfText(rawValue, ResourceStrings.StringTable.GetString(14394)) == 0)
                {
                    var hexValue = new object[4];
                    hexValue[0] = ParseIntWithBase(SubstringFrom(rawValue, 2), 16);
                    hexValue[1] = ResourceStrings.StringTable.GetString(14402);
                    hexValue[2] = rawValue;
                    hexValue[3] = ResourceStrings.StringTable.GetString(14410);
                    rawValue = (string)ConcatObjectArray(hexValue);
                }

                // The six parts are appended in order: the accumulated text, a separator, the
                // abbreviation, a separator, the value, and a separator.
                var parts = new string[6];
                parts[0] = data;
                parts[1] = ResourceStrings.StringTable.GetString(14416);
                parts[2] = (string)GetAbbreviation(item.responseParameter);
                parts[3] = ResourceStrings.StringTable.GetString(14436);
                parts[4] = rawValue;
                parts[5] = ResourceStrings.StringTable.GetString(14458);
                data = (string)ConcatStringArray(parts);
            }

            data = (string)ConcatPair(data, ResourceStrings.StringTable.GetString(14482));
            SetElementValue(data);
        }

        /// <summary>
        /// Stores a new payload for key and schedules RefreshEcuParameters through BeginUiInvoke.
        /// If the new value is the same object as the stored payload (== on object compares
        /// references), nothing is stored and no refresh is scheduled.
        /// </summary>
        private void SetEntryValue(int key, object value, double elapsed)
        {
            DeviceEntry item;
            MethodInvoker inv = null;

            if (deviceEntries[key].payload == value)
            {
                return;
            }

            item = deviceEntries[key];
            item.payload = value;
            deviceEntries[key] = item;

            inv = new MethodInvoker(RefreshEcuParameters);
            BeginUiInvoke(this, inv);
        }

        /// <summary>
        /// Packs the state, the progress and this form into a new notifier, so that Notify later
        /// runs through BeginUiInvoke with exactly these values. Creating a notifier per call keeps
        /// each report's values separate.
        /// </summary>
        private void ReportProgress(CarAPILib.ConnectionState connectionState, double progress)
        {
            ConnectionProgressNotifier notifier = new ConnectionProgressNotifier();
            notifier.connectionState = connectionState;
            notifier.progress = progress;
            notifier.form = this;

            BeginUiInvoke(this, new MethodInvoker(notifier.Notify));
        }
    }
}
