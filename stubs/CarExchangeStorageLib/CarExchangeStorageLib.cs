// Stand-in for the CarExchangeStorageLib COM library: a small working replacement that keeps the exchanges
// (requests, expected responses and their script events) of a sequence and gives them back as XML.
using System;
using System.Collections.Generic;
using System.Xml;

namespace CarExchangeStorageLib
{
	public enum Packet_PacketType { Packet_Undefined, Packet_Script, Packet_KWP2000, Packet_ISOTP }

	public enum KWP2000Packet_PacketType { PACKET_TYPE_REQUEST, PACKET_TYPE_PHYSICAL_ADDRESSING }

	public enum ISOTPPacket_PacketType { ISOTP_PACKET_TYPE_NORMAL }

	public enum ISOTPPacket_TargetAddressType { ISOTP_TARGET_ADDRESS_PHYSICAL }

	public enum StorageArea { }

	public interface IXMLDOMNode { }

	public interface IExchangeStorage : CarAPILib.IExchangeStorage
	{
		void AddItem(object item);
		object xmlData { get; }
		void SetScriptEventByName(string eventName, string script);
	}

	public interface CoExchangeStorage : IExchangeStorage { }

	public interface IPacket
	{
		byte SID { get; set; }
		byte[] data { get; set; }
		byte[] IsEqualOption_DataVerificationMask { get; set; }
		object CreateEmptyPositiveResponse();
	}

	public interface IKWP2000Packet : IPacket
	{
		KWP2000Packet_PacketType KWP2000Type { get; set; }
		bool UseAdditionalLength { get; set; }
	}

	public interface CoKWP2000Packet : IKWP2000Packet { }

	public interface IISOTPPacket : IPacket
	{
		ISOTPPacket_PacketType ISOTPPacketType { get; set; }
		ISOTPPacket_TargetAddressType TargetAddressType { get; set; }
		ushort TargetAddress { get; set; }
		ushort SourceAddress { get; set; }
	}

	public interface CoISOTPPacket : IISOTPPacket { }

	public interface IExchangeData : CarAPILib.IExchangeData
	{
		object Request { get; set; }
		object Response { get; set; }
		Packet_PacketType Type { get; }
	}

	public interface CoExchangeData : IExchangeData { }

	public interface IScriptableExchangeData : IExchangeData
	{
		object exchangeData { get; set; }
		void SetScriptEventByName(string eventName, string script);
	}

	public interface CoScriptableExchangeData : IScriptableExchangeData { }

	/// <summary>A KWP2000 or ISO-TP packet: service id and data.</summary>
	public class CoKWP2000PacketClass : CoKWP2000Packet, CoISOTPPacket, CarAPILib.IPacket
	{
		public byte SID { get; set; }
		public byte[] data { get; set; }
		public byte[] IsEqualOption_DataVerificationMask { get; set; }
		public KWP2000Packet_PacketType KWP2000Type { get; set; }
		public bool UseAdditionalLength { get; set; }
		public ISOTPPacket_PacketType ISOTPPacketType { get; set; }
		public ISOTPPacket_TargetAddressType TargetAddressType { get; set; }
		public ushort TargetAddress { get; set; }
		public ushort SourceAddress { get; set; }
		internal Packet_PacketType Kind = Packet_PacketType.Packet_KWP2000;

		/// <summary>The response that a positive answer to this request has: SID + 0x40, the same addressing.</summary>
		public object CreateEmptyPositiveResponse()
		{
			var response = (CoKWP2000PacketClass)MemberwiseClone();
			response.SID = (byte)(SID + 0x40);
			response.data = new byte[0];
			response.IsEqualOption_DataVerificationMask = null;
			response.TargetAddress = SourceAddress;
			response.SourceAddress = TargetAddress;
			return response;
		}

		internal void AppendTo(XmlElement parent, string name)
		{
			XmlElement element = parent.OwnerDocument.CreateElement(name);
			element.SetAttribute("type", Kind.ToString());
			element.SetAttribute("sid", SID.ToString("X2"));
			element.SetAttribute("data", BitConverter.ToString(data ?? new byte[0]).Replace("-", ""));
			if (IsEqualOption_DataVerificationMask != null)
				element.SetAttribute("mask", BitConverter.ToString(IsEqualOption_DataVerificationMask).Replace("-", ""));
			parent.AppendChild(element);
		}
	}

	public class CoISOTPPacketClass : CoKWP2000PacketClass
	{
		public CoISOTPPacketClass() { Kind = Packet_PacketType.Packet_ISOTP; }
	}

	/// <summary>A request with its expected response.</summary>
	public class CoExchangeDataClass : CoExchangeData
	{
		public object Request { get; set; }
		public object Response { get; set; }

		public Packet_PacketType Type
		{
			get
			{
				var packet = (Request ?? Response) as CoKWP2000PacketClass;
				return packet == null ? Packet_PacketType.Packet_Undefined : packet.Kind;
			}
		}

		internal virtual void AppendTo(XmlElement parent)
		{
			XmlElement element = parent.OwnerDocument.CreateElement("exchange");
			if (Request != null) ((CoKWP2000PacketClass)Request).AppendTo(element, "request");
			if (Response != null) ((CoKWP2000PacketClass)Response).AppendTo(element, "response");
			parent.AppendChild(element);
		}
	}

	/// <summary>An exchange with scripts run on its events.</summary>
	public class CoScriptableExchangeDataClass : CoScriptableExchangeData
	{
		private readonly Dictionary<string, string> events = new Dictionary<string, string>();

		public object exchangeData { get; set; }
		public object Request { get { return Exchange == null ? null : Exchange.Request; } set { Exchange.Request = value; } }
		public object Response { get { return Exchange == null ? null : Exchange.Response; } set { Exchange.Response = value; } }
		public Packet_PacketType Type { get { return Packet_PacketType.Packet_Script; } }
		private IExchangeData Exchange { get { return exchangeData as IExchangeData; } }

		public void SetScriptEventByName(string eventName, string script) { events[eventName] = script; }

		internal void AppendTo(XmlElement parent)
		{
			XmlElement element = parent.OwnerDocument.CreateElement("scriptable");
			AppendEvents(element, events);
			var exchange = exchangeData as CoExchangeDataClass;
			if (exchange != null) exchange.AppendTo(element);
			parent.AppendChild(element);
		}

		internal static void AppendEvents(XmlElement parent, Dictionary<string, string> events)
		{
			foreach (KeyValuePair<string, string> pair in events)
			{
				XmlElement script = parent.OwnerDocument.CreateElement("event");
				script.SetAttribute("name", pair.Key);
				script.InnerText = pair.Value;
				parent.AppendChild(script);
			}
		}
	}

	/// <summary>The exchanges of one sequence, in order.</summary>
	public class CoExchangeStorageClass : CoExchangeStorage
	{
		private readonly List<object> items = new List<object>();
		private readonly Dictionary<string, string> events = new Dictionary<string, string>();

		public uint count { get { return (uint)items.Count; } }

		public object get_Items(uint index) { return items[(int)index]; }

		public void AddItem(object item) { items.Add(item); }

		public void SetScriptEventByName(string eventName, string script) { events[eventName] = script; }

		/// <summary>The sequence as an XML node of the MSXML2 stand-in.</summary>
		public object xmlData
		{
			get
			{
				var document = new XmlDocument();
				XmlElement root = document.CreateElement("sequence");
				document.AppendChild(root);
				CoScriptableExchangeDataClass.AppendEvents(root, events);
				foreach (object item in items)
				{
					if (item is CoScriptableExchangeDataClass) ((CoScriptableExchangeDataClass)item).AppendTo(root);
					else ((CoExchangeDataClass)item).AppendTo(root);
				}
				return new MSXML2.DOMNodeClass(root);
			}
		}
	}
}
