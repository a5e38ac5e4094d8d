/*
 * Runs a queue of stored data exchanges against the connected car control unit, one storage at a
 * time, and reports progress on this form. When the connection reports itself connected with
 * progress at 100, ProcessExchange starts the storage at currentIndex with a KWP2000, ISO 15765 or
 * script exchange. It picks the protocol from the storage's first item, or from the connection
 * when no item data is found. The shared fields exchangeStorages, currentIndex and isBusy hold the
 * queue position and block overlapping runs. HandleExchangeFinished then either advances the index
 * or ends the queue by clearing exchangeStorages and stopping the stopwatch and refresh timer.
 */
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using CarAPILib;
using CarExchangeStorageLib;
using IExchangeData = CarExchangeStorageLib.IExchangeData;
using Packet_PacketType = CarExchangeStorageLib.Packet_PacketType;

namespace ML2Mini;

public partial class ML2Mini : Form
{
	[MethodImpl(MethodImplOptions.NoInlining)]
	private void OnConnectionStateChanged(ConnectionState state, double progress)
	{
		// Each state sets its own status text; the progress bar is updated after the switch unless
		// the ECU check below returns early.
		switch (state)
		{
			case ConnectionState.csConnecting:
				SetControlText(statusLabel, ResourceStrings.StringTable.GetString(14502));
				ResetDeviceEntries();
				break;
			case ConnectionState.csConnected:
				SetControlText(statusLabel, ResourceStrings.StringTable.GetString(14528));
				SetControlText(connectButton, ResourceStrings.StringTable.GetString(14552));
				SetControlEnabled(ecuComboBox, false);
				// If the helper rejects the ECU, the connection is dropped and its message is
				// shown only when non-empty; the return skips the progress bar update.
				if (ecuHelper != null && !ecuHelper.OnECUConnected(out string message))
				{
					Disconnect();
					if (!IsEmptyText(message))
					{
						ShowMessage(message);
					}
					return;
				}
				// The exchange starts only when the reported progress is exactly 100.
				if (progress == 100.0)
				{
					ProcessExchange();
				}
				break;
			case ConnectionState.csDiscovering:
				SetControlText(statusLabel, ResourceStrings.StringTable.GetString(14574));
				break;
			case ConnectionState.csECUHunting:
				SetControlText(statusLabel, ResourceStrings.StringTable.GetString(14594));
				break;
			case ConnectionState.csECUUnknown:
				SetControlText(statusLabel, ResourceStrings.StringTable.GetString(14622));
				break;
			case ConnectionState.csECUUnsupported:
				SetControlText(statusLabel, ResourceStrings.StringTable.GetString(14646));
				break;
			case ConnectionState.csDisconnected:
				SetControlText(statusLabel, ResourceStrings.StringTable.GetString(14680));
				SetControlText(connectButton, ResourceStrings.StringTable.GetString(14702));
				SetControlEnabled(ecuComboBox, true);
				break;
		}
		SetProgressValue(progressBar, (int)progress);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private void ProcessExchange()
	{
		// Does nothing without a queue, with an empty queue, while an exchange is still running
		// (isBusy), or when the current storage holds no items.
		if (exchangeStorages == null)
		{
			return;
		}
		if (GetExchangeStorageCount(exchangeStorages) == 0)
		{
			return;
		}
		if (isBusy)
		{
			return;
		}
		if (GetStorageCount(exchangeStorages[currentIndex]) == 0u)
		{
			return;
		}
		// The stopwatch restarts only for the first storage, so its time covers the whole queue.
		if (currentIndex == 0)
		{
			ResetTimer(stopwatch);
			StartTimer(stopwatch);
		}
		SetTimerEnabled(refreshTimer, true);
		// The first item of the current storage chooses the protocol; a script packet is replaced
		// by the data it yields, and a null result falls back to the connection's protocol type.
		// An item of any other packet type leaves succeeded false.
		var data = (IExchangeData)GetStorageItem(exchangeStorages[currentIndex], 0u);
		if (GetDataType(data) == Packet_PacketType.Packet_Script)
		{
			data = (IExchangeData)GetExchangeData(data as IScriptableExchangeData);
		}
		var succeeded = false;
		if (data != null)
		{
			var dataType = GetDataType(data);
			if (dataType == Packet_PacketType.Packet_KWP2000)
			{
				succeeded = TryKwp2000Exchange();
			}
			else if (dataType == Packet_PacketType.Packet_ISOTP)
			{
				succeeded = TryIso15765Exchange();
			}
		}
		else
		{
			switch (GetProtocolType(connectionControl))
			{
				case ProtocolType.Protocol_KWP2000:
					succeeded = TryKwp2000Exchange();
					break;
				case ProtocolType.Protocol_ISO15765:
					succeeded = TryIso15765Exchange();
					break;
				case ProtocolType.Protocol_Script:
					succeeded = TryScriptExchange();
					break;
			}
		}
		if (succeeded)
		{
			// Shows the 1-based position and the total, e.g. index 1 of 3 storages shows 2 and 3;
			// isBusy then blocks new starts until HandleExchangeFinished clears it.
			SetControlText(infoLabel, ConcatThree(currentIndex + 1, ResourceStrings.StringTable.GetString(14862), GetExchangeStorageCount(exchangeStorages)));
			isBusy = true;
			return;
		}
		// A failed start shows the position, the count and, when non-empty, the power supply
		// status, then drops the whole queue.
		var powerStatus = (string)GetPowerSupplyStatus(carApi);
		var messageParts = new object[5];
		messageParts[0] = ResourceStrings.StringTable.GetString(14726);
		messageParts[1] = currentIndex + 1;
		messageParts[2] = ResourceStrings.StringTable.GetString(14784);
		messageParts[3] = GetExchangeStorageCount(exchangeStorages);
		messageParts[4] = AreStringsEqual("", powerStatus) ? "" : ConcatPair(ResourceStrings.StringTable.GetString(14796), powerStatus);
		StopExchangeTimers();
		ShowMessage(ConcatObjectArray(messageParts));
		exchangeStorages = null;
		isBusy = false;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private bool TryKwp2000Exchange()
	{
		var kwp = (IKWP2000)connectionControl;
		var exchange = (IKWP2000Exchange)GetExchange(connectionControl);
		if (ProcessKwpSequence(exchange, exchangeStorages[currentIndex], ResourceStrings.StringTable.GetString(14868), false, GetKwpEcuId(kwp), GetKwpTesterId(kwp)))
		{
			return true;
		}
		return false;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private bool TryIso15765Exchange()
	{
		var iso = (IISO15765)connectionControl;
		var exchange = (IISOTP)GetExchange(connectionControl);
		if (ProcessIsoTpSequence(exchange, exchangeStorages[currentIndex], ResourceStrings.StringTable.GetString(14868), false, GetIsoEcuId(iso), GetIsoTesterId(iso)))
		{
			return true;
		}
		return false;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private bool TryScriptExchange()
	{
		// The cast result is unused, but it throws if the connection does not implement IScript.
		_ = (IScript)connectionControl;
		var scriptExchange = (IScriptExchange)GetExchange(connectionControl);
		if (ProcessScriptSequence(scriptExchange, exchangeStorages[currentIndex], ResourceStrings.StringTable.GetString(14868), false))
		{
			return true;
		}
		return false;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private void ReportStep(CarAPILib.IExchangeStorage storage, object sequenceName, uint stepIndex, uint stepCount)
	{
		var step = new ExchangeStep
		{
			currentStepIndex = stepIndex,
			sequenceSize = stepCount,
			form = this
		};
		// Only steps of the sequence name that the Try methods pass are reported; the values
		// travel in an ExchangeStep object that BeginUiInvoke runs later.
		if (!AreStringsDifferent(ResourceStrings.StringTable.GetString(14868), (string)sequenceName))
		{
			BeginUiInvoke(this, new MethodInvoker(step.NotifyStep));
		}
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private void ReportResult(CarAPILib.IExchangeStorage storage, object sequenceName, bool succeeded)
	{
		var notifier = new ResultNotifier
		{
			succeeded = succeeded,
			form = this
		};
		// Filtered by the same sequence name as ReportStep, with the outcome carried in a
		// ResultNotifier.
		if (!AreStringsDifferent(ResourceStrings.StringTable.GetString(14868), (string)sequenceName))
		{
			BeginUiInvoke(this, new MethodInvoker(notifier.NotifyResult));
		}
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private void UpdateProgress(uint current, uint total)
	{
		// Integer percent, e.g. 3 of 8 gives 300 / 8 = 37; a total of zero throws
		// DivideByZeroException.
		var percent = (int)(current * 100u / total);
		SetProgressValue(progressBar, percent);
		SetControlText(statusLabel, ConcatObjectArray(new object[]
		{
			percent,
			ResourceStrings.StringTable.GetString(14882),
			current,
			ResourceStrings.StringTable.GetString(14862),
			total,
			ResourceStrings.StringTable.GetString(14410)
		}));
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private void HandleExchangeFinished(bool succeeded)
	{
		if (succeeded)
		{
			if (exchangeStorages == null)
			{
				isBusy = false;
				SetControlText(infoLabel, "");
				StopExchangeTimers();
				ShowMessage(ResourceStrings.StringTable.GetString(15008));
				return;
			}
			// Advances while storages remain, e.g. with 3 storages index 1 becomes 2, and at index
			// 2 the test 2 > 2 fails and the queue ends. Clearing isBusy lets ProcessExchange
			// start the next storage.
			if (GetExchangeStorageCount(exchangeStorages) - 1 > currentIndex)
			{
				currentIndex++;
				isBusy = false;
				return;
			}
			// The last storage succeeded: clear the queue and the info label, stop timing and
			// report completion.
			exchangeStorages = null;
			isBusy = false;
			SetControlText(infoLabel, "");
			StopTimer(stopwatch);
			SetTimerEnabled(refreshTimer, false);
			StopExchangeTimers();
			ShowMessage(ResourceStrings.StringTable.GetString(15008));
			return;
		}
		StopExchangeTimers();
		var powerStatus = (string)GetPowerSupplyStatus(carApi);
		var powerSuffix = AreStringsEqual("", powerStatus) ? "" : ConcatPair(ResourceStrings.StringTable.GetString(14796), powerStatus);
		// Without a queue a plain failure message is shown; otherwise a Yes/No dialog names the
		// failed position, and Yes opens a Service dialog on the same connection.
		if (exchangeStorages == null)
		{
			ShowMessage(ConcatPair(ResourceStrings.StringTable.GetString(14952), powerSuffix));
		}
		else if (ShowMessageWithButtons(ConcatObjectArray(new object[]
		{
			ResourceStrings.StringTable.GetString(14726),
			currentIndex + 1,
			ResourceStrings.StringTable.GetString(14784),
			GetExchangeStorageCount(exchangeStorages),
			powerSuffix,
			ResourceStrings.StringTable.GetString(14892)
		}), ResourceStrings.StringTable.GetString(4218), MessageBoxButtons.YesNo) == DialogResult.Yes)
		{
			var service = new Service(true, connectionControl);
			ShowFormDialog(service);
		}
		// Both failure paths drop the queue, so a later ProcessExchange returns at its first
		// check.
		exchangeStorages = null;
		isBusy = false;
		SetControlText(infoLabel, "");
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private void StopExchangeTimers()
	{
		// Called on each path that ends the queue, but not when moving on to the next storage.
		StopTimer(stopwatch);
		SetTimerEnabled(refreshTimer, false);
	}
}
