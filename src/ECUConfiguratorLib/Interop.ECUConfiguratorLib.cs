/*
 * Exposes COM classes to .NET: each class is a ComImport shell whose Guid is the class identifier
 * used when it is created with new, and whose extern InternalCall methods have no managed body, so
 * the runtime forwards each call to the matching member of the COM object behind it. Most load
 * methods take MSXML nodes, node lists or documents, and ToXML methods hand XML back through out
 * parameters. The configurator loads from a string and hands out CoECUNode objects by name, and
 * nodes hand out CoProtocol objects the same way. A CoParametersList is passed into the load
 * methods of exchange groups, exchange units and their lists, and response parameters are added to
 * units and parameter lists alike. Strings cross as BSTRs, objects as interface pointers or
 * VARIANTs.
 */
namespace ECUConfiguratorLib {
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    /// <summary>
    ///DevicesList Class
    ///</summary>
    /// <remarks>DevicesList Class</remarks>
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("B198F2EC-0245-4E8F-8781-0E1CBDDE959B")]
    [TypeLibType(TypeLibTypeFlags.FCanCreate)]
    [ComImport()]
    public class CoDevicesListClass : IDevicesList, CoDevicesList {
        /// <summary>
        /// No managed code runs here; the call goes through the class's COM interface to the native
        /// object.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1)]
        public virtual extern void Clear();

        /// <summary>
        /// Both arguments cross as COM interface pointers, so the native side receives references
        /// to the caller's XML node and CoParameters object, not serialized copies of them.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(6)]
        public virtual extern bool load([In] [MarshalAs(UnmanagedType.Interface)] IXMLDOMNode xmlDevices, [In] [MarshalAs(UnmanagedType.Interface)] CoParameters Parameters);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(2)]
        public virtual extern bool AddItem([In] [MarshalAs(UnmanagedType.Interface)] CoDeviceUnit device);

        /// <summary>
        /// The index is unsigned, so a negative int must be cast by the caller; for example
        /// (uint)-1 arrives as 4294967295. What an out-of-range index does is left to the COM
        /// object.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(3)]
        public virtual extern bool DeleteItem([In] uint index);
    }

    /// <summary>
    ///ECUAbbreviationGroup Class
    ///</summary>
    /// <remarks>ECUAbbreviationGroup Class</remarks>
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("8B9B89CB-DC5F-4A9B-9F4E-8CA75B9E0BA9")]
    [TypeLibType(TypeLibTypeFlags.FCanCreate)]
    [ComImport()]
    public class CoECUAbbreviationGroupClass : IECUAbbreviationGroup, CoECUAbbreviationGroup {
        /// <summary>
        /// get_item and set_item share DispId 3, which makes them the getter and setter of one
        /// indexed property in the dispatch interface. The returned BSTR is converted to a managed
        /// string by the marshaler.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(3)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public virtual extern string get_item([In] uint index);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(3)]
        public virtual extern void set_item([In] uint index, [In] [MarshalAs(UnmanagedType.BStr)] string ecuAbbreviation);

        /// <summary>
        /// Like get_item, this getter shares its DispId (6) with set_subgroupNames, forming one
        /// indexed property keyed by itemIndex.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(6)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public virtual extern string get_subgroupNames([In] uint itemIndex);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(6)]
        public virtual extern void set_subgroupNames([In] uint itemIndex, [In] [MarshalAs(UnmanagedType.BStr)] string pVal);

        /// <summary>
        /// Takes the same itemIndex as get_SubgroupName, so it counts the names that method can
        /// return for that entry.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(7)]
        public virtual extern uint get_SubgroupNamesCount([In] uint itemIndex);

        /// <summary>
        /// Two indices: itemIndex selects the entry, as in get_item, and index selects one subgroup
        /// name within that entry.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(8)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public virtual extern string get_SubgroupName([In] uint itemIndex, [In] uint index);

        /// <summary>
        /// Returns a uint, where the AddItem methods of the other list classes return a bool.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(9)]
        public virtual extern uint AppendItem([In] [MarshalAs(UnmanagedType.BStr)] string name);
    }

    /// <summary>
    ///ECUConfigurator Class
    ///</summary>
    /// <remarks>ECUConfigurator Class</remarks>
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("B0D51B31-C121-4D02-83B6-4C8FF747F221")]
    [ComSourceInterfaces("ECUConfiguratorLib._IECUConfiguratorEvents\0\0")]
    [TypeLibType(TypeLibTypeFlags.FCanCreate)]
    [ComImport()]
    public class CoECUConfiguratorClass : IECUConfigurator, CoECUConfigurator, _IECUConfiguratorEvents_Event {
        /// <summary>
        /// Besides the configurator interfaces, the class implements _IECUConfiguratorEvents_Event,
        /// so event handlers subscribed on an instance are attached to the COM object's event
        /// source named in ComSourceInterfaces.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1)]
        public virtual extern void Clear();

        /// <summary>
        /// Takes the configuration as a string, unlike the child objects whose load methods take
        /// MSXML nodes or documents.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(2)]
        public virtual extern bool load([In] [MarshalAs(UnmanagedType.BStr)] string configDoc);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(11)]
        public virtual extern bool SelectNode([In] [MarshalAs(UnmanagedType.BStr)] string ecuName);

        /// <summary>
        /// Takes no arguments, unlike CoECUNodeClass.ReloadDTCList, which needs the DTC lists
        /// document passed in.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(15)]
        public virtual extern bool ReloadDTCList();

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(3)]
        public virtual extern bool save();

        /// <summary>
        /// save takes no target at all, while this overload receives one as a BSTR; a null managed
        /// string crosses as a null BSTR.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(9)]
        public virtual extern bool SaveAs([In] [MarshalAs(UnmanagedType.BStr)] string configDoc);

        /// <summary>
        /// The caller supplies no document: the COM object creates or returns one and the marshaler
        /// wraps it in a managed object assigned to xmlDocDest after the call.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(8)]
        public virtual extern bool ToXML([MarshalAs(UnmanagedType.Interface)] out IXMLDOMDocument xmlDocDest);

        /// <summary>
        /// Returns a CoECUNode interface wrapper, whose own methods then load or query that node.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(10)]
        [return: MarshalAs(UnmanagedType.Interface)]
        public virtual extern CoECUNode GetItemByName([In] [MarshalAs(UnmanagedType.BStr)] string itemName);
    }

    /// <summary>
    ///ECUNode Class
    ///</summary>
    /// <remarks>ECUNode Class</remarks>
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("A4B06968-2D48-4A67-BB50-5E650B45870B")]
    [TypeLibType(TypeLibTypeFlags.FCanCreate)]
    [ComImport()]
    public class CoECUNodeClass : IECUNode, CoECUNode {
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1)]
        public virtual extern void Clear();

        /// <summary>
        /// Takes a single XML node, whereas load takes a whole DTC lists document plus a default
        /// data folder.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(11)]
        public virtual extern bool PreLoad([In] [MarshalAs(UnmanagedType.Interface)] IXMLDOMNode xmlNode);

        /// <summary>
        /// defaultDataFolder is an object marshaled as a VARIANT, so a managed string, number or
        /// null becomes the matching VARIANT type; null becomes VT_EMPTY.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(2)]
        public virtual extern bool load([In] [MarshalAs(UnmanagedType.Interface)] IXMLDOMDocument dtcListsDoc, [In] [MarshalAs(UnmanagedType.Struct)] object defaultDataFolder);

        /// <summary>
        /// Takes the same document type as the first argument of load, so the DTC lists document
        /// used there can be passed again.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(13)]
        public virtual extern bool ReloadDTCList([In] [MarshalAs(UnmanagedType.Interface)] IXMLDOMDocument dtcListsDoc);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(7)]
        public virtual extern bool AddItem([In] [MarshalAs(UnmanagedType.Interface)] CoProtocol protocol);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(8)]
        public virtual extern bool DeleteItem([In] uint index);

        /// <summary>
        /// Unlike CoECUConfiguratorClass.ToXML, this fills a single IXMLDOMNode instead of a whole
        /// document.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(9)]
        public virtual extern bool ToXML([MarshalAs(UnmanagedType.Interface)] out IXMLDOMNode xmlNodeDest);

        /// <summary>
        /// Looks up a protocol by name and returns the same CoProtocol interface that AddItem
        /// accepts.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(10)]
        [return: MarshalAs(UnmanagedType.Interface)]
        public virtual extern CoProtocol GetProtocolByName([In] [MarshalAs(UnmanagedType.BStr)] string name);
    }

    /// <summary>
    ///Emulator Class
    ///</summary>
    /// <remarks>Emulator Class</remarks>
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("E330439A-E6C6-45E7-9A3F-D932AF8EE347")]
    [TypeLibType(TypeLibTypeFlags.FCanCreate)]
    [ComImport()]
    public class CoEmulatorClass : IEmulator, CoEmulator {
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1)]
        public virtual extern void Clear();

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(2)]
        public virtual extern bool load([In] [MarshalAs(UnmanagedType.Interface)] IXMLDOMNode xmlEmulatorNode);

        /// <summary>
        /// Returns void, while the save methods of CoECUConfiguratorClass and CoParametersListClass
        /// return a bool.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(3)]
        public virtual extern void save();
    }

    /// <summary>
    ///ExchangeGroup Class
    ///</summary>
    /// <remarks>ExchangeGroup Class</remarks>
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("6D8A8623-B137-414F-9D34-F77C1192063B")]
    [TypeLibType(TypeLibTypeFlags.FCanCreate)]
    [ComImport()]
    public partial class CoExchangeGroupClass : IExchangeGroup, CoExchangeGroup {
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1)]
        public virtual extern void Clear();

        /// <summary>
        /// The parameters list goes in as an interface pointer next to the group's XML node; the
        /// list classes and exchange units take the same pair.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(2)]
        public virtual extern bool load([In] [MarshalAs(UnmanagedType.Interface)] IXMLDOMNode xmlExchangeGroup, [In] [MarshalAs(UnmanagedType.Interface)] CoParametersList defParamsList);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(5)]
        public virtual extern bool ToXML([MarshalAs(UnmanagedType.Interface)] out IXMLDOMNode xmlNodeDest);

        /// <summary>
        /// The comparison result comes back through the out parameter rather than a return value,
        /// unlike CoExchangeUnitClass.IsEqual, which returns bool; C# allows the parameter to share
        /// the method's name.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(11)]
        public virtual extern void IsEqual([In] [MarshalAs(UnmanagedType.Interface)] CoExchangeGroup groupToCompare, out bool IsEqual);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(6)]
        public virtual extern void Run();
    }

    /// <summary>
    ///ExchangeGroupsList Class
    ///</summary>
    /// <remarks>ExchangeGroupsList Class</remarks>
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("ACE2D87F-6932-4995-8D8E-969AC14ABB8C")]
    [TypeLibType(TypeLibTypeFlags.FCanCreate)]
    [ComImport()]
    public class CoExchangeGroupsListClass : IExchangeGroupsList, CoExchangeGroupsList {
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1)]
        public virtual extern void Clear();

        /// <summary>
        /// Takes an IXMLDOMNodeList, several group nodes at once, where CoExchangeGroupClass.load
        /// takes one node.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(2)]
        public virtual extern bool load([In] [MarshalAs(UnmanagedType.Interface)] IXMLDOMNodeList xmlGroupsList, [In] [MarshalAs(UnmanagedType.Interface)] CoParametersList defParamsList);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(8)]
        public virtual extern bool AddItem([In] [MarshalAs(UnmanagedType.Interface)] CoExchangeGroup group);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(9)]
        public virtual extern bool DeleteItem([In] uint index);

        /// <summary>
        /// Removes by object reference instead of by position, so callers holding a group from
        /// GetGroupByName need no index.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(10)]
        public virtual extern bool DeleteItemSelf([In] [MarshalAs(UnmanagedType.Interface)] CoExchangeGroup group);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(3)]
        [return: MarshalAs(UnmanagedType.Interface)]
        public virtual extern CoExchangeGroup GetGroupByName([In] [MarshalAs(UnmanagedType.BStr)] string name);
    }

    /// <summary>
    ///ExchangeUnit Class
    ///</summary>
    /// <remarks>ExchangeUnit Class</remarks>
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("4143311F-5C9C-49D5-A49F-BD765592F96A")]
    [ComSourceInterfaces("ECUConfiguratorLib._IExchangeUnitEvents\0\0")]
    [TypeLibType(TypeLibTypeFlags.FCanCreate)]
    [ComImport()]
    public partial class CoExchangeUnitClass : IExchangeUnit, CoExchangeUnit, _IExchangeUnitEvents_Event {
        /// <summary>
        /// The class also implements _IExchangeUnitEvents_Event, so handlers subscribed on an
        /// instance are attached to the unit's COM event source.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1)]
        public virtual extern void Clear();

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(2)]
        public virtual extern bool load([In] [MarshalAs(UnmanagedType.Interface)] IXMLDOMNode xmlParams, [In] [MarshalAs(UnmanagedType.Interface)] CoParametersList defParamsList);

        /// <summary>
        /// Accepts the same CoResponseParameter type that CoParametersListClass.AddItem accepts.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(3)]
        public virtual extern bool AddItem([In] [MarshalAs(UnmanagedType.Interface)] CoResponseParameter parameter);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(4)]
        public virtual extern bool DeleteItem([In] uint index);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(14)]
        public virtual extern bool DeleteItemSelf([In] [MarshalAs(UnmanagedType.Interface)] CoResponseParameter parameter);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(5)]
        public virtual extern bool ToXML([MarshalAs(UnmanagedType.Interface)] out IXMLDOMNode xmlNodeDest);

        /// <summary>
        /// Returns the comparison directly, unlike the out-parameter form in CoExchangeGroupClass.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(15)]
        public virtual extern bool IsEqual([In] [MarshalAs(UnmanagedType.Interface)] CoExchangeUnit unitToCompare);
    }

    /// <summary>
    ///ExchangeUnitsList Class
    ///</summary>
    /// <remarks>ExchangeUnitsList Class</remarks>
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("33E5E9F1-E623-48BA-8E7F-DA2DC8F6FADC")]
    [TypeLibType(TypeLibTypeFlags.FCanCreate)]
    [ComImport()]
    public partial class CoExchangeUnitsListClass : IExchangeUnitsList, CoExchangeUnitsList {
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1)]
        public virtual extern void Clear();

        /// <summary>
        /// Loads from a node list with the parameters list alongside, mirroring
        /// CoExchangeGroupsListClass.load.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(2)]
        public virtual extern bool load([In] [MarshalAs(UnmanagedType.Interface)] IXMLDOMNodeList xmlUnitsList, [In] [MarshalAs(UnmanagedType.Interface)] CoParametersList defParamsList);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(7)]
        public virtual extern bool AddItem([In] [MarshalAs(UnmanagedType.Interface)] CoExchangeUnit Unit);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(8)]
        public virtual extern bool DeleteItem([In] uint index);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(9)]
        public virtual extern bool DeleteItemSelf([In] [MarshalAs(UnmanagedType.Interface)] CoExchangeUnit Unit);

        /// <summary>
        /// Returns the CoExchangeUnit interface that AddItem and DeleteItemSelf on this list
        /// accept.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(11)]
        [return: MarshalAs(UnmanagedType.Interface)]
        public virtual extern CoExchangeUnit GetUnitByName([In] [MarshalAs(UnmanagedType.BStr)] string name);
    }

    /// <summary>
    ///Packer Class
    ///</summary>
    /// <remarks>Packer Class</remarks>
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("94334BFB-4D9B-4576-85F9-A289AE33EB81")]
    [ComSourceInterfaces("ECUConfiguratorLib._IPackerEvents\0\0")]
    [TypeLibType(TypeLibTypeFlags.FCanCreate)]
    [ComImport()]
    public class CoPackerClass : IPacker, CoPacker, _IPackerEvents_Event {
        /// <summary>
        /// The result is a VARIANT converted to whatever managed type matches its VARIANT type, so
        /// callers must check the runtime type before casting.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1)]
        [return: MarshalAs(UnmanagedType.Struct)]
        public virtual extern object Pack([In] [MarshalAs(UnmanagedType.BStr)] string path);

        /// <summary>
        /// data is marshaled as a VARIANT, like the value Pack returns, and path crosses as a BSTR.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(2)]
        public virtual extern void Unpack([In] [MarshalAs(UnmanagedType.Struct)] object data, [In] [MarshalAs(UnmanagedType.BStr)] string path);
    }

    /// <summary>
    ///Parameters Class
    ///</summary>
    /// <remarks>Parameters Class</remarks>
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("5DE17B63-FD94-4915-B3C0-F82595664107")]
    [TypeLibType(TypeLibTypeFlags.FCanCreate)]
    [ComImport()]
    public partial class CoParametersClass : IParameters, CoParameters {
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1)]
        public virtual extern void Clear();

        /// <summary>
        /// defaultFile crosses as a BSTR next to the XML node; a null managed string becomes a null
        /// BSTR.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(2)]
        public virtual extern bool load([In] [MarshalAs(UnmanagedType.Interface)] IXMLDOMNode xmlParamsList, [In] [MarshalAs(UnmanagedType.BStr)] string defaultFile);
    }

    /// <summary>
    ///ParametersList Class
    ///</summary>
    /// <remarks>ParametersList Class</remarks>
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("78464916-8FF4-41CC-B37C-0251BAF20FAC")]
    [ComSourceInterfaces("ECUConfiguratorLib._IParametersListEvents\0\0")]
    [TypeLibType(TypeLibTypeFlags.FCanCreate)]
    [ComImport()]
    public class CoParametersListClass : IParametersList, CoParametersList, _IParametersListEvents_Event {
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1)]
        public virtual extern void Clear();

        /// <summary>
        /// The outcome returns through the ref bool instead of a return value. C# requires the
        /// variable to be assigned before the call, and whatever the COM object writes replaces
        /// that value.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(2)]
        public virtual extern void load([In] [MarshalAs(UnmanagedType.BStr)] string @file, ref bool funcResult);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(12)]
        public virtual extern bool save();

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(13)]
        public virtual extern bool SaveAs([In] [MarshalAs(UnmanagedType.BStr)] string @file);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(14)]
        public virtual extern bool AddItem([In] [MarshalAs(UnmanagedType.Interface)] CoResponseParameter parameter);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(3)]
        public virtual extern bool DeleteItem([In] uint index);

        /// <summary>
        /// Removes by object reference; DeleteItem removes by unsigned index.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(8)]
        public virtual extern bool DeleteItemSelf([In] [MarshalAs(UnmanagedType.Interface)] CoResponseParameter parameter);

        /// <summary>
        /// Looks up by name and returns the same CoResponseParameter interface that AddItem
        /// accepts.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(15)]
        [return: MarshalAs(UnmanagedType.Interface)]
        public virtual extern CoResponseParameter ItemByName([In] [MarshalAs(UnmanagedType.BStr)] string name);

        /// <summary>
        /// Asks by name and answers with a bool, without handing back a parameter object as
        /// ItemByName does.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(11)]
        public virtual extern bool IsParameterPresented([In] [MarshalAs(UnmanagedType.BStr)] string parameterName);

        /// <summary>
        /// The argument crosses as a bare IUnknown pointer, so the compiler accepts any object
        /// here; StopListening takes the same kind of argument.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(9)]
        public virtual extern void ListenTo([In] [MarshalAs(UnmanagedType.IUnknown)] object pIExchangeUnit);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(10)]
        public virtual extern void StopListening([In] [MarshalAs(UnmanagedType.IUnknown)] object pIExchangeUnit);
    }
}
