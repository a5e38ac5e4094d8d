// Stand-in for the ECUConfiguratorLib COM library beyond Interop.ECUConfiguratorLib.cs: the protocol of an ECU family read
// from its XML definition (kind, addresses, parameter groups, script functions) and the interfaces that the
// Co*Class classes of Interop.ECUConfiguratorLib.cs implement (those classes are never created at run time).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Xml;

namespace ECUConfiguratorLib
{
	public interface IXMLDOMNode { }
	public interface IXMLDOMNodeList { }
	public interface IXMLDOMDocument { }
	public interface CoDeviceUnit { }
	public interface IDevicesList { }
	public interface CoDevicesList : IDevicesList { }
	public interface IECUAbbreviationGroup { }
	public interface CoECUAbbreviationGroup : IECUAbbreviationGroup { }
	public interface IECUConfigurator { }
	public interface CoECUConfigurator : IECUConfigurator { }
	public interface _IECUConfiguratorEvents_Event { }
	public interface IECUNode { }
	public interface CoECUNode : IECUNode { }
	public interface IEmulator { }
	public interface CoEmulator : IEmulator { }
	public interface IPacker { }
	public interface CoPacker : IPacker { }
	public interface _IPackerEvents_Event { }
	public interface IParametersList { }
	public interface CoParametersList : IParametersList { }
	public interface _IParametersListEvents_Event { }
	public interface _IExchangeUnitEvents_Event { }

	public interface IParameters { CoExchangeGroupsList GroupsList { get; } }
	public interface CoParameters : IParameters { }
	public interface IExchangeGroupsList { CoExchangeGroup GetGroupByName(string name); }
	public interface CoExchangeGroupsList : IExchangeGroupsList { }
	public interface IExchangeGroup { CoExchangeUnitsList UnitsList { get; } }
	public interface CoExchangeGroup : IExchangeGroup { }
	public interface IExchangeUnitsList { uint count { get; } object get_Items(uint index); }
	public interface CoExchangeUnitsList : IExchangeUnitsList { }
	public interface IExchangeUnit { uint count { get; } object get_Items(uint index); }
	public interface CoExchangeUnit : IExchangeUnit { }

	public partial class CoParametersClass { public virtual extern CoExchangeGroupsList GroupsList { [MethodImpl(MethodImplOptions.InternalCall)] get; } }
	public partial class CoExchangeGroupClass { public virtual extern CoExchangeUnitsList UnitsList { [MethodImpl(MethodImplOptions.InternalCall)] get; } }
	public partial class CoExchangeUnitsListClass
	{
		public virtual extern uint count { [MethodImpl(MethodImplOptions.InternalCall)] get; }
		[MethodImpl(MethodImplOptions.InternalCall)] public virtual extern object get_Items(uint index);
	}
	public partial class CoExchangeUnitClass
	{
		public virtual extern uint count { [MethodImpl(MethodImplOptions.InternalCall)] get; }
		[MethodImpl(MethodImplOptions.InternalCall)] public virtual extern object get_Items(uint index);
	}

	public delegate void _IResponseParameterEvents_OnChangeValueEventHandler(int tag, object value, double timeStamp);

	public interface _IResponseParameterEvents_Event
	{
		event _IResponseParameterEvents_OnChangeValueEventHandler OnChangeValue;
	}

	public interface IResponseParameter
	{
		int tag { get; set; }
		string Abbreviation { get; }
		bool Listened { get; }
		void AddListener(object listener);
		void RemoveListener(object listener);
	}

	public interface CoResponseParameter : IResponseParameter, _IResponseParameterEvents_Event { }

	/// <summary>A value that the ECU answers; listeners ask for it to be read.</summary>
	public class CoResponseParameterClass : CoResponseParameter
	{
		private readonly List<object> listeners = new List<object>();

		public CoResponseParameterClass(XmlElement element)
		{
			Abbreviation = element.GetAttribute("name");
		}

		public event _IResponseParameterEvents_OnChangeValueEventHandler OnChangeValue;
		public int tag { get; set; }
		public string Abbreviation { get; private set; }
		public bool Listened { get { return listeners.Count > 0; } }
		public void AddListener(object listener) { listeners.Add(listener); }
		public void RemoveListener(object listener) { listeners.Remove(listener); }

		/// <summary>Called when the ECU has answered the parameter.</summary>
		public void Answer(object value)
		{
			var handler = OnChangeValue;
			if (Listened && handler != null) handler(tag, value, Environment.TickCount);
		}
	}

	/// <summary>An element of the protocol's parameters: the groups list, a group, its units list or a unit.</summary>
	public class ProtocolNode : CoParameters, CoExchangeGroupsList, CoExchangeGroup, CoExchangeUnitsList, CoExchangeUnit
	{
		private readonly List<object> items = new List<object>();
		private readonly string name;

		public ProtocolNode(XmlElement element, List<CoResponseParameterClass> parameters)
		{
			name = element.GetAttribute("name");
			foreach (XmlNode child in element.ChildNodes)
			{
				var childElement = child as XmlElement;
				if (childElement == null) continue;
				if (childElement.Name != "parameter") { items.Add(new ProtocolNode(childElement, parameters)); continue; }
				var parameter = new CoResponseParameterClass(childElement);
				parameters.Add(parameter);
				items.Add(parameter);
			}
		}

		public CoExchangeGroupsList GroupsList { get { return this; } }
		public CoExchangeUnitsList UnitsList { get { return this; } }
		public uint count { get { return (uint)items.Count; } }
		public object get_Items(uint index) { return items[(int)index]; }

		public CoExchangeGroup GetGroupByName(string groupName)
		{
			foreach (object item in items)
			{
				var node = item as ProtocolNode;
				if (node != null && node.name == groupName) return node;
			}
			return null;
		}
	}

	public interface IScript { ScriptAPILib.IScriptHost ScriptHost { get; } }

	public interface IProtocol
	{
		bool load(IXMLDOMNode xmlProtocol, object defaultParameters, object defaultFolder);
		CoParameters Parameters { get; }
		IScript Script { get; }
	}

	public interface CoProtocol : IProtocol { }

	/// <summary>The protocol of an ECU family: &lt;protocol kind= ecu= tester=&gt; with &lt;parameters&gt; groups of units
	/// of &lt;parameter name= value=&gt; and &lt;script&gt; functions that the script host evaluates.</summary>
	public class CoProtocolClass : CoProtocol, IScript, ScriptAPILib.IScriptHost
	{
		private readonly Dictionary<string, string> functions = new Dictionary<string, string>();

		public CoParameters Parameters { get; private set; }
		public IScript Script { get { return this; } }
		public ScriptAPILib.IScriptHost ScriptHost { get { return this; } }
		public CarAPILib.ProtocolType ProtocolType { get; private set; }
		public uint EcuId { get; private set; }
		public uint TesterId { get; private set; }
		public List<CoResponseParameterClass> AllParameters { get; private set; }

		public bool load(IXMLDOMNode xmlProtocol, object defaultParameters, object defaultFolder)
		{
			var root = ((MSXML2.DOMNodeClass)xmlProtocol).Node as XmlElement;
			CarAPILib.ProtocolType kind;
			if (root == null || root.Name != "protocol" || !Enum.TryParse("Protocol_" + root.GetAttribute("kind"), out kind))
				return false;
			ProtocolType = kind;
			EcuId = uint.Parse(root.GetAttribute("ecu"), NumberStyles.HexNumber);
			TesterId = uint.Parse(root.GetAttribute("tester"), NumberStyles.HexNumber);
			AllParameters = new List<CoResponseParameterClass>();
			Parameters = new ProtocolNode(root["parameters"] ?? root.OwnerDocument.CreateElement("parameters"), AllParameters);
			foreach (XmlElement function in root.SelectNodes("script/function"))
				functions[function.GetAttribute("name")] = function.InnerText.Trim();
			return true;
		}

		/// <summary>The value of a script function of the protocol; {0} in it stands for the value given.</summary>
		public object Evaluate(string expression, double value)
		{
			string body;
			if (!functions.TryGetValue(expression, out body)) throw new ArgumentException(expression);
			return string.Format(CultureInfo.InvariantCulture, body, value);
		}
	}
}
