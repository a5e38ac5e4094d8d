// Stand-in for the rest of the CarAPILib COM library (the diagnostic devices, the protocol manager and the
// connection to the ECU) that Interop.CarAPILib.cs does not declare. The adapter and the ECU are devices:
// this is a plain stand-in that opens any adapter, connects and runs a sequence by stepping through it.
using System;
using System.Threading;

namespace CarAPILib
{
	public enum ConnectionState { csDisconnected, csConnecting, csDiscovering, csECUHunting, csECUUnknown, csECUUnsupported, csConnected }

	public enum ECUFinderEvent { efECUFound, efECUNotFound }

	public enum DOMNodeType { NODE_INVALID, NODE_ELEMENT, NODE_ATTRIBUTE, NODE_TEXT }

	public enum DeviceType { nCarDiagnostic, dtISO, dtSM, dtCAN, dtDiSCo2CAN, dtScanMasterCAN }

	public enum DeviceFunctionality { dfProtocolManager, dfCANCar, dfDiSCo2Security, dfConfigPower }

	public interface IXMLDOMNode { }

	public interface IXMLDOMNodeList { }

	public interface IXMLDOMCharacterData : IXMLDOMNode { }

	public interface CoDTCList { }

	public interface IPacket { }

	public interface IExchangeData { }

	public interface IExchangeStorage
	{
		uint count { get; }
		object get_Items(uint index);
	}

	public interface IDiagnosticsDevice
	{
		bool AttachDevice(DeviceType type, string connection, string parameters);
		void DetachDevice();
		bool IsDeviceFunctionalityAvailableForOpening(DeviceFunctionality functionality);
		void OpenDeviceFunctionality(DeviceFunctionality functionality);
		object CatchInternalDevicePointer(DeviceFunctionality functionality);
		void ReleaseInternalDevicePointer(DeviceFunctionality functionality, object pointer);
	}

	public interface IPowerManagment
	{
		object GetADCValue(string channel);
	}

	/// <summary>An adapter: attaches to any named connection and offers the functionalities it is made with.</summary>
	public class CoDiagnosticsDevice_SMClass : IDiagnosticsDevice, IPowerManagment
	{
		private readonly DeviceFunctionality[] functionalities;
		private bool attached;

		private const double SupplyVoltage = 12.0;

		public CoDiagnosticsDevice_SMClass() : this(DeviceFunctionality.dfProtocolManager) { }

		protected CoDiagnosticsDevice_SMClass(params DeviceFunctionality[] functionalities)
		{
			this.functionalities = functionalities;
		}

		public bool AttachDevice(DeviceType type, string connection, string parameters)
		{
			attached = !string.IsNullOrEmpty(connection);
			return attached;
		}

		public void DetachDevice() { attached = false; }

		public bool IsDeviceFunctionalityAvailableForOpening(DeviceFunctionality functionality)
		{
			return attached && Array.IndexOf(functionalities, functionality) >= 0;
		}

		public void OpenDeviceFunctionality(DeviceFunctionality functionality)
		{
			if (!IsDeviceFunctionalityAvailableForOpening(functionality)) throw new InvalidOperationException();
		}

		public object CatchInternalDevicePointer(DeviceFunctionality functionality)
		{
			return IsDeviceFunctionalityAvailableForOpening(functionality) ? this : null;
		}

		public void ReleaseInternalDevicePointer(DeviceFunctionality functionality, object pointer) { }

		public object GetADCValue(string channel)
		{
			return attached ? (object)SupplyVoltage : null;
		}
	}

	public class CoDiagnosticsDevice_COMClass : CoDiagnosticsDevice_SMClass { }

	public class CoDiagnosticsDevice_ELM327Class : CoDiagnosticsDevice_SMClass
	{
		public CoDiagnosticsDevice_ELM327Class() : base(DeviceFunctionality.dfCANCar) { }
	}

	public class CoDiagnosticsDevice_DiSco2CANClass : CoDiagnosticsDevice_SMClass
	{
		public CoDiagnosticsDevice_DiSco2CANClass() : base(DeviceFunctionality.dfDiSCo2Security, DeviceFunctionality.dfProtocolManager) { }
	}

	public class CoDiagnosticsDevice_ScanMasterCANClass : CoDiagnosticsDevice_SMClass
	{
		public CoDiagnosticsDevice_ScanMasterCANClass() : base(DeviceFunctionality.dfProtocolManager, DeviceFunctionality.dfConfigPower) { }
	}

	public interface ISecurityManager
	{
		bool AttachDiagnostics(IDiagnosticsDevice device);
		void DetachDiagnostics();
	}

	public interface IPrioritySender
	{
		IConnectionControl ConnectionControl { get; }
	}

	public interface IProtocolManager
	{
		void LoadProtocol(object protocol);
		bool AttachDiagnostics(IDiagnosticsDevice device);
		void DetachDiagnostics();
		ISecurityManager SecurityManager { get; }
		IPrioritySender PrioritySender { get; }
		object Protocol { get; }
	}

	public interface CoProtocolManager : IProtocolManager { }

	/// <summary>Holds the loaded protocol and the adapter that the connection talks through.</summary>
	public class CoProtocolManagerClass : CoProtocolManager, ISecurityManager, IPrioritySender
	{
		private readonly CoConnectionControlClass connection;

		public CoProtocolManagerClass() { connection = new CoConnectionControlClass(this); }

		public object Protocol { get; private set; }
		public IDiagnosticsDevice Device { get; private set; }
		public IDiagnosticsDevice SecurityDevice { get; private set; }
		public ISecurityManager SecurityManager { get { return this; } }
		public IPrioritySender PrioritySender { get { return this; } }
		public IConnectionControl ConnectionControl { get { return connection; } }

		public void LoadProtocol(object protocol) { Protocol = protocol; }

		public bool AttachDiagnostics(IDiagnosticsDevice device)
		{
			Device = device;
			return device != null;
		}

		public void DetachDiagnostics() { Device = null; }

		bool ISecurityManager.AttachDiagnostics(IDiagnosticsDevice device)
		{
			SecurityDevice = device;
			return device != null;
		}

		void ISecurityManager.DetachDiagnostics() { SecurityDevice = null; }
	}

	public interface IConnectionControl
	{
		bool Connect();
		bool Disconnect();
		ConnectionState ConnectionState { get; }
		ProtocolType ProtocolType { get; }
		object Exchange { get; }
	}

	public interface _IConnectionControlEvents_Event
	{
		event _IConnectionControlEvents_OnChangeConnectionStateEventHandler OnChangeConnectionState;
	}

	public interface IKWP2000
	{
		byte ecuID { get; }
		byte TesterID { get; }
	}

	public interface IISO15765
	{
		ushort ecuID { get; }
		ushort TesterID { get; }
	}

	public interface IScript { }

	public interface IExchange
	{
		object SequenceExecutor { get; }
	}

	public interface IKWP2000Exchange
	{
		bool ProcessSequence(IExchangeStorage storage, object sequenceName, bool flag, byte ecuId, byte testerId);
	}

	public interface IISOTP
	{
		bool ProcessSequence(IExchangeStorage storage, object sequenceName, bool flag, ushort ecuId, ushort testerId);
	}

	public interface IScriptExchange
	{
		bool ProcessSequence(IExchangeStorage storage, object sequenceName, bool flag);
	}

	public delegate void _ISequenceExecutorEvents_OnSequenceStepEventHandler(IExchangeStorage storage, object sequenceName, uint stepIndex, uint stepCount);

	public delegate void _ISequenceExecutorEvents_OnSequenceCompleteEventHandler(IExchangeStorage storage, object sequenceName, bool succeeded);

	public interface _ISequenceExecutorEvents_Event
	{
		event _ISequenceExecutorEvents_OnSequenceStepEventHandler OnSequenceStep;
		event _ISequenceExecutorEvents_OnSequenceCompleteEventHandler OnSequenceComplete;
	}

	public interface CoSequenceExecutor : _ISequenceExecutorEvents_Event { }

	/// <summary>The link to the ECU: connects through the states up to connected, keeps reporting the state while
	/// connected, as a live link does, and runs a sequence by stepping through the storage's items.</summary>
	public class CoConnectionControlClass : IConnectionControl, _IConnectionControlEvents_Event, IKWP2000, IISO15765, IScript,
		IExchange, IKWP2000Exchange, IISOTP, IScriptExchange, CoSequenceExecutor
	{
		// Milliseconds between two reports of the link's state; a sequence pauses a tenth of it every 8 steps
		private const int Period = 100;

		private readonly CoProtocolManagerClass manager;
		private Timer keepAlive;
		private volatile ConnectionState state;

		public CoConnectionControlClass(CoProtocolManagerClass manager) { this.manager = manager; }

		public event _IConnectionControlEvents_OnChangeConnectionStateEventHandler OnChangeConnectionState;
		public event _ISequenceExecutorEvents_OnSequenceStepEventHandler OnSequenceStep;
		public event _ISequenceExecutorEvents_OnSequenceCompleteEventHandler OnSequenceComplete;

		public ConnectionState ConnectionState { get { return state; } }
		public object Exchange { get { return this; } }
		public object SequenceExecutor { get { return this; } }

		private ECUConfiguratorLib.CoProtocolClass Protocol { get { return manager.Protocol as ECUConfiguratorLib.CoProtocolClass; } }

		public ProtocolType ProtocolType { get { return Protocol == null ? ProtocolType.Protocol_Undefined : Protocol.ProtocolType; } }
		byte IKWP2000.ecuID { get { return (byte)Protocol.EcuId; } }
		byte IKWP2000.TesterID { get { return (byte)Protocol.TesterId; } }
		ushort IISO15765.ecuID { get { return (ushort)Protocol.EcuId; } }
		ushort IISO15765.TesterID { get { return (ushort)Protocol.TesterId; } }

		public bool Connect()
		{
			if (manager.Device == null || Protocol == null || state != ConnectionState.csDisconnected) return false;
			ThreadPool.QueueUserWorkItem(delegate
			{
				Report(ConnectionState.csConnecting, 0.0);
				Report(ConnectionState.csDiscovering, 30.0);
				Report(ConnectionState.csECUHunting, 60.0);
				if (state == ConnectionState.csECUHunting) keepAlive = new Timer(delegate { KeepAlive(); }, null, 0, Period);
			});
			return true;
		}

		// The link reports its state and the ECU answers the parameters that are listened to
		private void KeepAlive()
		{
			Report(ConnectionState.csConnected, 100.0);
			foreach (ECUConfiguratorLib.CoResponseParameterClass parameter in Protocol.AllParameters)
				parameter.Answer("0x00");
		}

		public bool Disconnect()
		{
			Timer timer = keepAlive;
			keepAlive = null;
			if (timer != null) timer.Dispose();
			Report(ConnectionState.csDisconnected, 0.0);
			return true;
		}

		private void Report(ConnectionState newState, double progress)
		{
			lock (this)
			{
				if (newState != ConnectionState.csDisconnected && newState != ConnectionState.csConnecting && state == ConnectionState.csDisconnected) return;
				state = newState;
			}
			var handler = OnChangeConnectionState;
			if (handler != null) handler(newState, progress);
		}

		public bool ProcessSequence(IExchangeStorage storage, object sequenceName, bool flag, byte ecuId, byte testerId)
		{
			return Run(storage, sequenceName);
		}

		public bool ProcessSequence(IExchangeStorage storage, object sequenceName, bool flag, ushort ecuId, ushort testerId)
		{
			return Run(storage, sequenceName);
		}

		public bool ProcessSequence(IExchangeStorage storage, object sequenceName, bool flag)
		{
			return Run(storage, sequenceName);
		}

		private bool Run(IExchangeStorage storage, object sequenceName)
		{
			if (state != ConnectionState.csConnected || storage == null || storage.count == 0) return false;
			ThreadPool.QueueUserWorkItem(delegate
			{
				bool succeeded = true;
				for (uint step = 0; step < storage.count; step++)
				{
					if (state != ConnectionState.csConnected) { succeeded = false; break; }
					var stepHandler = OnSequenceStep;
					if (stepHandler != null) stepHandler(storage, sequenceName, step + 1, storage.count);
					if (step % 8 == 0) Thread.Sleep(Period / 10);
				}
				var completeHandler = OnSequenceComplete;
				if (completeHandler != null) completeHandler(storage, sequenceName, succeeded);
			});
			return true;
		}
	}
}
