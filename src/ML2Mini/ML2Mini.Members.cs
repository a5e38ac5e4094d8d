using System;
using System.IO;
using System.Windows.Forms;
using CarAPILib;
using ECUConfiguratorLib;

namespace ML2Mini
{
    public partial class ML2Mini : Form
    {
        public partial class ComboBoxItem
        {
            private ushort licenseIndex;
            private bool available;
            private bool permanentlyAvailable;
            private ComboBoxItem parent;
            private bool groupItem;

            public string Text { get; set; }
            public object Value { get; set; }
            public string HelpPath { get; set; }

            /// <summary>The entry is usable: licensed and not a group heading.</summary>
            public bool Enabled
            {
                get { return Available && !GroupItem; }
            }
        }

        private class ActionState
        {
            public object sender;

            public void ResetSelection()
            {
                ((ComboBox)sender).SelectionLength = 0;
            }
        }

        private class ConnectionProgressNotifier
        {
            public ConnectionState connectionState;
            public double progress;
            public ML2Mini form;

            public void Notify()
            {
                form.OnConnectionStateChanged(connectionState, progress);
            }
        }

        private class ExchangeStep
        {
            public uint currentStepIndex;
            public uint sequenceSize;
            public ML2Mini form;

            public void NotifyStep()
            {
                form.UpdateProgress(currentStepIndex, sequenceSize);
            }
        }

        private class ResultNotifier
        {
            public bool succeeded;
            public ML2Mini form;

            public void NotifyResult()
            {
                form.HandleExchangeFinished(succeeded);
            }
        }

        private void ExecuteStartup()
        {
            ResourceStrings.StringTable.MakeReady();
            isInitialized = true;
        }

        // The buttons for the functions of the chosen entry, all off where it is not usable
        private void SetButtons(ECUHelper.ECUType type)
        {
            ComboBoxItem item = (ComboBoxItem)GetSelectedComboItem(ecuComboBox);
            ECUHelper helper = item != null && item.Enabled ? CreateEcuHelper(type) : null;
            SetControlEnabled(connectButton, helper != null);
            SetControlEnabled(readButton, false);
            SetControlEnabled(flashButton, false);
            if (helper == null)
            {
                return;
            }
            foreach (ECUHelper.ECUFunctions function in helper.GetECUFunctions())
            {
                SetControlEnabled(function == ECUHelper.ECUFunctions.Read ? readButton : flashButton, true);
            }
        }

        private void UpdateEcuControls()
        {
            SetButtons(ecuHelper.ecuType);
        }

        // Subscribes to the connection and the sequences and lists the ECU's data parameters
        private void InitializeEcuView()
        {
            AddConnectionStateHandler(connectionControl, new _IConnectionControlEvents_OnChangeConnectionStateEventHandler(ReportProgress));
            AddSequenceStepHandler(sequenceExecutor, new _ISequenceExecutorEvents_OnSequenceStepEventHandler(ReportStep));
            AddSequenceCompleteHandler(sequenceExecutor, new _ISequenceExecutorEvents_OnSequenceCompleteEventHandler(ReportResult));
            object group = GetGroupByName(GetGroupsList(GetProtocolParameters(GetProtocol(carApi.protocolManager))), ResourceStrings.StringTable.GetString(14344));
            if (group == null)
            {
                return;
            }
            object units = GetUnitsList(group);
            for (uint i = 0; i < GetUnitsListCount(units); i++)
            {
                object unit = GetUnitItem(units, i);
                for (uint j = 0; j < GetUnitCount(unit); j++)
                {
                    DeviceEntry entry = new DeviceEntry();
                    entry.responseParameter = (CoResponseParameter)GetExchangeUnit(unit, j);
                    SetResponseTag(entry.responseParameter, GetDictionaryCount(deviceEntries));
                    deviceEntries[GetResponseTag(entry.responseParameter)] = entry;
                    AddChangeValueHandler(entry.responseParameter, new _IResponseParameterEvents_OnChangeValueEventHandler(SetEntryValue));
                }
            }
        }

        private void ClearEcuView()
        {
            RemoveConnectionStateHandler(connectionControl, new _IConnectionControlEvents_OnChangeConnectionStateEventHandler(ReportProgress));
            RemoveSequenceStepHandler(sequenceExecutor, new _ISequenceExecutorEvents_OnSequenceStepEventHandler(ReportStep));
            RemoveSequenceCompleteHandler(sequenceExecutor, new _ISequenceExecutorEvents_OnSequenceCompleteEventHandler(ReportResult));
            foreach (DeviceEntry entry in deviceEntries.Values)
            {
                RemoveChangeValueHandler(entry.responseParameter, new _IResponseParameterEvents_OnChangeValueEventHandler(SetEntryValue));
                if (IsListened(entry.responseParameter))
                {
                    RemoveResponseListener(entry.responseParameter, ResourceStrings.StringTable.GetString(14344));
                }
            }
            deviceEntries.Clear();
            SetElementValue("");
        }

        private void StopSequences()
        {
            exchangeStorages = null;
            isBusy = false;
            StopExchangeTimers();
            SetControlText(infoLabel, "");
        }

    internal static void ApplyWindowSettings(object form)
    {
        ((Form)form).StartPosition = FormStartPosition.CenterScreen;
    }
    internal static object GetSettings()
    {
        return Properties.Settings.Default;
    }
    internal static int GetSelectedEcu(object settings)
    {
        return ((Properties.Settings)settings).LastECUType;
    }
    internal static void SetSelectedEcu(object settings, int value)
    {
        ((Properties.Settings)settings).LastECUType = value;
    }
    internal static void SaveSettings(object settings)
    {
        ((Properties.Settings)settings).Save();
    }
    internal static object GetHelpPath(object item)
    {
        return ((ComboBoxItem)item).HelpPath;
    }
    internal static bool IsBrowserAvailable(object browser)
    {
        return ((WebBrowser)browser).Visible && Type.GetType("Mono.Runtime") == null;
    }
    internal static object GetFullPath(object path)
    {
        return Path.GetFullPath((string)path);
    }
    internal static object CombinePath(object first, object second)
    {
        return Path.Combine((string)first, (string)second);
    }
    internal static object GetBaseDirectory(object domain)
    {
        return ((AppDomain)domain).BaseDirectory;
    }
    internal static object GetCurrentDomain()
    {
        return AppDomain.CurrentDomain;
    }
    }
}
