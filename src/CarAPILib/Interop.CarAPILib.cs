/*
 * Declares managed views of COM types so .NET code can call a text node of an XML DOM and receive
 * events from a COM component, plus enums for the integer codes passed across that boundary. Each
 * ComImport interface is bound by its Guid. Calls on IXMLDOMText go through vtable slots in
 * declaration order, while the underscore-prefixed event interfaces are called by DispId through
 * IDispatch. Each event method has a delegate with identical parameters for attaching managed
 * handlers. Marshaling attributes decide how strings become BSTRs and objects become VARIANTs.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace CarAPILib
{
	/// <summary>
	/// Redeclares every inherited node and character-data member before its own splitText, because
	/// a ComImport interface does not take vtable slots from its base interfaces; the order here
	/// must match the native vtable, so inserting, removing or reordering members shifts every
	/// later slot and calls the wrong native method.
	/// </summary>
	[TypeLibType(4288)]
	[ComImport]
	[Guid("2933BF87-7B36-11D2-B20E-00C04F983E60")]
	public interface IXMLDOMText : IXMLDOMCharacterData
	{
		[DispId(2)]
		string nodeName { [MethodImpl(MethodImplOptions.InternalCall)][DispId(2)][return: MarshalAs(UnmanagedType.BStr)] get; }

		/// <summary>
		/// Typed as object and marshaled as a VARIANT, so the value arrives as whatever boxed type
		/// the native side puts in the variant, and an empty variant becomes null.
		/// </summary>
		[DispId(3)]
		object nodeValue { [MethodImpl(MethodImplOptions.InternalCall)][DispId(3)][return: MarshalAs(UnmanagedType.Struct)] get; [MethodImpl(MethodImplOptions.InternalCall)][DispId(3)][param: In][param: MarshalAs(UnmanagedType.Struct)] set; }

		[DispId(4)]
		[ComAliasName("CarAPILib.DOMNodeType")]
		DOMNodeType nodeType { [MethodImpl(MethodImplOptions.InternalCall)][DispId(4)][return: ComAliasName("CarAPILib.DOMNodeType")] get; }

		[DispId(6)]
		IXMLDOMNode parentNode { [MethodImpl(MethodImplOptions.InternalCall)][DispId(6)][return: MarshalAs(UnmanagedType.Interface)] get; }

		/// <summary>
		/// Exposed as a raw IntPtr rather than an interface, so no runtime callable wrapper is
		/// created and the caller must treat the value as an unmanaged pointer; attributes and
		/// ownerDocument are declared the same way.
		/// </summary>
		[DispId(7)]
		IntPtr childNodes { [MethodImpl(MethodImplOptions.InternalCall)][DispId(7)] get; }

		[DispId(8)]
		IXMLDOMNode firstChild { [MethodImpl(MethodImplOptions.InternalCall)][DispId(8)][return: MarshalAs(UnmanagedType.Interface)] get; }

		[DispId(9)]
		IXMLDOMNode lastChild { [MethodImpl(MethodImplOptions.InternalCall)][DispId(9)][return: MarshalAs(UnmanagedType.Interface)] get; }

		[DispId(10)]
		IXMLDOMNode previousSibling { [MethodImpl(MethodImplOptions.InternalCall)][DispId(10)][return: MarshalAs(UnmanagedType.Interface)] get; }

		[DispId(11)]
		IXMLDOMNode nextSibling { [MethodImpl(MethodImplOptions.InternalCall)][DispId(11)][return: MarshalAs(UnmanagedType.Interface)] get; }

		[DispId(12)]
		IntPtr attributes { [MethodImpl(MethodImplOptions.InternalCall)][DispId(12)] get; }

		/// <summary>
		/// refChild is marshaled as a VARIANT rather than as a node interface, so whatever object
		/// is passed, including null as an empty variant, is wrapped before the call.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(13)]
		[return: MarshalAs(UnmanagedType.Interface)]
		IXMLDOMNode insertBefore([In][MarshalAs(UnmanagedType.Interface)] IXMLDOMNode newChild, [MarshalAs(UnmanagedType.Struct)][In] object refChild);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(14)]
		[return: MarshalAs(UnmanagedType.Interface)]
		IXMLDOMNode replaceChild([In][MarshalAs(UnmanagedType.Interface)] IXMLDOMNode newChild, [In][MarshalAs(UnmanagedType.Interface)] IXMLDOMNode oldChild);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(15)]
		[return: MarshalAs(UnmanagedType.Interface)]
		IXMLDOMNode removeChild([In][MarshalAs(UnmanagedType.Interface)] IXMLDOMNode childNode);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(16)]
		[return: MarshalAs(UnmanagedType.Interface)]
		IXMLDOMNode appendChild([In][MarshalAs(UnmanagedType.Interface)] IXMLDOMNode newChild);

		[DispId(17)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		bool hasChildNodes();

		[DispId(18)]
		IntPtr ownerDocument { [MethodImpl(MethodImplOptions.InternalCall)][DispId(18)] get; }

		[MethodImpl(MethodImplOptions.InternalCall)]
		[return: MarshalAs(UnmanagedType.Interface)]
		[DispId(19)]
		IXMLDOMNode cloneNode([In] bool deep);

		[DispId(21)]
		string nodeTypeString { [MethodImpl(MethodImplOptions.InternalCall)][DispId(21)][return: MarshalAs(UnmanagedType.BStr)] get; }

		[DispId(24)]
		string text { [MethodImpl(MethodImplOptions.InternalCall)][DispId(24)][return: MarshalAs(UnmanagedType.BStr)] get; [MethodImpl(MethodImplOptions.InternalCall)][DispId(24)][param: In][param: MarshalAs(UnmanagedType.BStr)] set; }

		/// <summary>
		/// DispIds 22 and 23 come after 24 here; slot position follows declaration order, not
		/// DispId, so keep this sequence even though the numbers are out of order.
		/// </summary>
		[DispId(22)]
		bool specified { [MethodImpl(MethodImplOptions.InternalCall)][DispId(22)] get; }

		[DispId(23)]
		IXMLDOMNode definition { [MethodImpl(MethodImplOptions.InternalCall)][DispId(23)][return: MarshalAs(UnmanagedType.Interface)] get; }

		[DispId(25)]
		object nodeTypedValue { [MethodImpl(MethodImplOptions.InternalCall)][DispId(25)][return: MarshalAs(UnmanagedType.Struct)] get; [MethodImpl(MethodImplOptions.InternalCall)][DispId(25)][param: In][param: MarshalAs(UnmanagedType.Struct)] set; }

		/// <summary>
		/// The dataType getter and setter are separate SpecialName methods sharing DispId 26
		/// because their types differ, a VARIANT out and a BSTR in, which one C# property cannot
		/// express; callers invoke them as methods.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(26)]
		[return: MarshalAs(UnmanagedType.Struct)]
		[SpecialName]
		object get_dataType();

		[DispId(26)]
		[SpecialName]
		[MethodImpl(MethodImplOptions.InternalCall)]
		void set_dataType([MarshalAs(UnmanagedType.BStr)][In] string dataTypeName);

		[DispId(27)]
		string xml { [MethodImpl(MethodImplOptions.InternalCall)][DispId(27)][return: MarshalAs(UnmanagedType.BStr)] get; }

		[DispId(28)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		[return: MarshalAs(UnmanagedType.BStr)]
		string transformNode([In][MarshalAs(UnmanagedType.Interface)] IXMLDOMNode stylesheet);

		[DispId(29)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		[return: MarshalAs(UnmanagedType.Interface)]
		IXMLDOMNodeList selectNodes([MarshalAs(UnmanagedType.BStr)][In] string queryString);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(30)]
		[return: MarshalAs(UnmanagedType.Interface)]
		IXMLDOMNode selectSingleNode([MarshalAs(UnmanagedType.BStr)][In] string queryString);

		[DispId(31)]
		bool parsed { [MethodImpl(MethodImplOptions.InternalCall)][DispId(31)] get; }

		[DispId(32)]
		string namespaceURI { [MethodImpl(MethodImplOptions.InternalCall)][DispId(32)][return: MarshalAs(UnmanagedType.BStr)] get; }

		[DispId(33)]
		string prefix { [MethodImpl(MethodImplOptions.InternalCall)][DispId(33)][return: MarshalAs(UnmanagedType.BStr)] get; }

		[DispId(34)]
		string baseName { [MethodImpl(MethodImplOptions.InternalCall)][DispId(34)][return: MarshalAs(UnmanagedType.BStr)] get; }

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(35)]
		void transformNodeToObject([In][MarshalAs(UnmanagedType.Interface)] IXMLDOMNode stylesheet, [In][MarshalAs(UnmanagedType.Struct)] object outputObject);

		/// <summary>
		/// Character-data members follow the node members, mirroring the IXMLDOMCharacterData base,
		/// and their DispIds start at 109.
		/// </summary>
		[DispId(109)]
		string data { [MethodImpl(MethodImplOptions.InternalCall)][DispId(109)][return: MarshalAs(UnmanagedType.BStr)] get; [MethodImpl(MethodImplOptions.InternalCall)][DispId(109)][param: In][param: MarshalAs(UnmanagedType.BStr)] set; }

		[DispId(110)]
		int length { [DispId(110)][MethodImpl(MethodImplOptions.InternalCall)] get; }

		/// <summary>
		/// offset and Count are passed unchecked as 32-bit integers; no managed code validates them
		/// against length.
		/// </summary>
		[DispId(111)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		[return: MarshalAs(UnmanagedType.BStr)]
		string substringData([In] int offset, [In] int Count);

		[DispId(112)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		void appendData([MarshalAs(UnmanagedType.BStr)][In] string data);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(113)]
		void insertData([In] int offset, [MarshalAs(UnmanagedType.BStr)][In] string data);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(114)]
		void deleteData([In] int offset, [In] int Count);

		[DispId(115)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		void replaceData([In] int offset, [In] int Count, [MarshalAs(UnmanagedType.BStr)][In] string data);

		/// <summary>
		/// Returns the new node typed as IXMLDOMText, so the result can be used as a text node
		/// without a cast.
		/// </summary>
		[DispId(123)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		[return: MarshalAs(UnmanagedType.Interface)]
		IXMLDOMText splitText([In] int offset);
	}

	/// <summary>
	/// Members carry implicit values from 0 upward, and those integers are what crosses to COM, so
	/// reordering or inserting a member changes the code sent for every later one; for example
	/// KWP2000Packet_FunctionalAddressing is 3.
	/// </summary>
	public enum KWP2000Packet_PacketType
	{
		KWP2000Packet_NoAddress,
		KWP2000Packet_CARB,
		KWP2000Packet_PhisicalAddressing,
		KWP2000Packet_FunctionalAddressing
	}

	/// <summary>
	/// Implicit values 0 to 3 in declaration order; KWP2000SendingType_5baud is 2.
	/// </summary>
	public enum KWP2000SendingType
	{
		KWP2000SendingType_Normal,
		KWP2000SendingType_FastInitialization,
		KWP2000SendingType_5baud,
		KWP2000SendingType_5baudExt
	}

	/// <summary>
	/// Packet_Undefined takes 0, which is also the value of an uninitialized field of this type,
	/// and Packet_ISOTP is 5.
	/// </summary>
	public enum Packet_PacketType
	{
		Packet_Undefined,
		Packet_ScriptableUnit,
		Packet_KWP2000,
		Packet_Mikas,
		Packet_CAN,
		Packet_ISOTP
	}

	/// <summary>
	/// Ten members numbered 0 through 9, with OD10Line as 9, so adding a member anywhere but the
	/// end renumbers the rest.
	/// </summary>
	public enum PowerLine
	{
		MainPowerLine,
		ProgramEnableLine,
		Q1Line,
		LedGreenLine,
		LedRedLine,
		OD2Line,
		OD4Line,
		OD6Line,
		OD8Line,
		OD10Line
	}

	/// <summary>
	/// DisablePowerLine is 0, the default value, and IDLEPowerLine is 2.
	/// </summary>
	public enum PowerLineState
	{
		DisablePowerLine,
		EnablePowerLine,
		IDLEPowerLine
	}

	/// <summary>
	/// Protocol_Undefined is 0 and Protocol_Script is 4.
	/// </summary>
	public enum ProtocolType
	{
		Protocol_Undefined,
		Protocol_KWP2000,
		Protocol_Mikas,
		Protocol_ISO15765,
		Protocol_Script
	}

	/// <summary>
	/// SearchingState_Started is 0 and SearchingState_Completed is 1.
	/// </summary>
	public enum SearchingState
	{
		SearchingState_Started,
		SearchingState_Completed
	}

	/// <summary>
	/// Its single member is 0, so the only named value of this type is StandardSecurity.
	/// </summary>
	public enum SecurityType
	{
		StandardSecurity
	}

	/// <summary>
	/// Event interface bound as pure IDispatch: the source calls its methods by DispId through
	/// Invoke, so DispIds, not declaration order, identify them, and PreserveSig keeps each
	/// signature as declared with no HRESULT-to-exception translation.
	/// </summary>
	[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	[TypeLibType(TypeLibTypeFlags.FDispatchable)]
	[ComImport]
	[Guid("EAB2EA17-91A2-4478-8DDD-9E5B3E3D7B84")]
	public interface _ICommonEvents
	{
		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
		[DispId(1)]
		void OnInvalidate([MarshalAs(UnmanagedType.IDispatch)] object invalidator);
	}

	/// <summary>
	/// Same parameter as OnInvalidate, so a managed handler receives the IDispatch argument as a
	/// plain object; ComVisible false keeps the delegate out of COM export.
	/// </summary>
	[ComVisible(false)]
	public delegate void _ICommonEvents_OnInvalidateEventHandler([MarshalAs(UnmanagedType.IDispatch)] object invalidator);

	[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	[TypeLibType(TypeLibTypeFlags.FDispatchable)]
	[Guid("0F0497BF-81CC-4FF8-86EE-3AB7A4355C21")]
	[ComImport]
	public interface _IConnectionControlEvents
	{
		/// <summary>
		/// currentProgress is passed as a double with no range enforced in this code.
		/// </summary>
		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
		[DispId(1)]
		void OnChangeConnectionState(ConnectionState currentConnectionState, double currentProgress);

		/// <summary>
		/// presetID arrives as a VARIANT-wrapped object, so a handler must check its runtime type
		/// before using it.
		/// </summary>
		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
		[DispId(2)]
		void OnECUFinderEvent(ECUFinderEvent ECUFinderEvent, [MarshalAs(UnmanagedType.Struct)] object presetID);
	}

	[ComVisible(false)]
	public delegate void _IConnectionControlEvents_OnChangeConnectionStateEventHandler(ConnectionState currentConnectionState, double currentProgress);

	[ComVisible(false)]
	public delegate void _IConnectionControlEvents_OnECUFinderEventEventHandler(ECUFinderEvent ECUFinderEvent, [MarshalAs(UnmanagedType.Struct)] object presetID);

	/// <summary>
	/// Single event delivering the DTC list as an interface reference typed CoDTCList.
	/// </summary>
	[TypeLibType(TypeLibTypeFlags.FDispatchable)]
	[ComImport]
	[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	[Guid("5FA72CF2-4ABB-42E1-8A03-FB9DD5511720")]
	public interface _IDTCEvents
	{
		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
		[DispId(1)]
		void OnUpdateDTCCodes([MarshalAs(UnmanagedType.Interface)] CoDTCList dtcList);
	}

	[ComVisible(false)]
	public delegate void _IDTCEvents_OnUpdateDTCCodesEventHandler([MarshalAs(UnmanagedType.Interface)] CoDTCList dtcList);

	/// <summary>
	/// Four events with DispIds 1 to 4; OnChangeFinderConnectionState and OnVerifyingEvent take the
	/// same parameters as the two connection-control events, so one handler method fits both
	/// delegate pairs.
	/// </summary>
	[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	[TypeLibType(TypeLibTypeFlags.FDispatchable)]
	[ComImport]
	[Guid("86431C7E-6EF6-4233-A5E7-F449D3005EEC")]
	public interface _IECUFinderEvents
	{
		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
		[DispId(1)]
		void OnSearchingStateChange(SearchingState currentSearchingState);

		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
		[DispId(2)]
		void OnPrepareVerifying([MarshalAs(UnmanagedType.Struct)] object ecuPreparing);

		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
		[DispId(3)]
		void OnChangeFinderConnectionState(ConnectionState currentConnectionState, double currentProgress);

		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
		[DispId(4)]
		void OnVerifyingEvent(ECUFinderEvent ECUFinderEvent, [MarshalAs(UnmanagedType.Struct)] object presetID);
	}

	[ComVisible(false)]
	public delegate void _IECUFinderEvents_OnChangeFinderConnectionStateEventHandler(ConnectionState currentConnectionState, double currentProgress);

	[ComVisible(false)]
	public delegate void _IECUFinderEvents_OnPrepareVerifyingEventHandler([MarshalAs(UnmanagedType.Struct)] object ecuPreparing);

	[ComVisible(false)]
	public delegate void _IECUFinderEvents_OnSearchingStateChangeEventHandler(SearchingState currentSearchingState);

	[ComVisible(false)]
	public delegate void _IECUFinderEvents_OnVerifyingEventEventHandler(ECUFinderEvent ECUFinderEvent, [MarshalAs(UnmanagedType.Struct)] object presetID);

	/// <summary>
	/// OnRequest and OnResponse both pass IExchangeData, while OnBusyRepeatRequest passes only an
	/// IPacket request.
	/// </summary>
	[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	[Guid("0233155F-3C0D-4139-8F34-EBDA078E19F9")]
	[TypeLibType(TypeLibTypeFlags.FDispatchable)]
	[ComImport]
	public interface _IExchangeEvents
	{
		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
		[DispId(1)]
		void OnRequest([MarshalAs(UnmanagedType.Interface)] IExchangeData exchangeData);

		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
		[DispId(2)]
		void OnResponse([MarshalAs(UnmanagedType.Interface)] IExchangeData exchangeData);

		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
		[DispId(3)]
		void OnBusyRepeatRequest([MarshalAs(UnmanagedType.Interface)] IPacket request);
	}

	[ComVisible(false)]
	public delegate void _IExchangeEvents_OnBusyRepeatRequestEventHandler([MarshalAs(UnmanagedType.Interface)] IPacket request);

	[ComVisible(false)]
	public delegate void _IExchangeEvents_OnRequestEventHandler([MarshalAs(UnmanagedType.Interface)] IExchangeData exchangeData);

	[ComVisible(false)]
	public delegate void _IExchangeEvents_OnResponseEventHandler([MarshalAs(UnmanagedType.Interface)] IExchangeData exchangeData);

	/// <summary>
	/// Reports one line and its state as the integer values of the PowerLine and PowerLineState
	/// enums above.
	/// </summary>
	[Guid("2F21369B-A879-4C10-B5B8-C453398DA689")]
	[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	[TypeLibType(TypeLibTypeFlags.FDispatchable)]
	[ComImport]
	public interface _IPowerManagmentEvents
	{
		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
		[DispId(1)]
		void OnPowerLineStateChanged(PowerLine PowerLine, PowerLineState PowerLineState);
	}

	[ComVisible(false)]
	public delegate void _IPowerManagmentEvents_OnPowerLineStateChangedEventHandler(PowerLine PowerLine, PowerLineState PowerLineState);

	/// <summary>
	/// The command text arrives as a BSTR and is converted to a managed string.
	/// </summary>
	[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	[TypeLibType(TypeLibTypeFlags.FDispatchable)]
	[ComImport]
	[Guid("95B2DA03-6A50-4DF4-A1E5-7BFAC5B455C8")]
	public interface _IRCEvents
	{
		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
		[DispId(1)]
		void OnNewCommand([MarshalAs(UnmanagedType.BStr)] string command);
	}

	[ComVisible(false)]
	public delegate void _IRCEvents_OnNewCommandEventHandler([MarshalAs(UnmanagedType.BStr)] string command);
}
