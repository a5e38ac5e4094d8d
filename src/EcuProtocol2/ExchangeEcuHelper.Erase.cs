using CarExchangeStorageLib;
using Kwp2000Exchange;
using ML2Mini;
using ResourceStrings;

namespace EcuProtocol2 {
	internal partial class ExchangeEcuHelper : ECUHelper {
		public ExchangeEcuHelper(ECUType type) : base(type) {
			exchangeBuilder = new Kwp2000ExchangeBuilder(KWP2000Packet_PacketType.PACKET_TYPE_PHYSICAL_ADDRESSING);
		}

		// The erase of an area: the erase routine, its end awaited within the timeout
		private bool AddAreaErase(IExchangeStorage storage, StorageArea area, double timeout) {
			if (!StoreExchange(exchangeBuilder, storage, 0x31, new byte[] {1, (byte) area}, new byte[] {1}, true)) {
				return false;
			}
			IScriptableExchangeData eraseData = (IScriptableExchangeData) GetStorageItem(storage, GetStorageCount(storage) - 1u);
			SetScriptEvent(eraseData, StringTable.GetString(4316), StringTable.GetString(4344) + timeout + StringTable.GetString(4438));
			SetScriptEvent(eraseData, StringTable.GetString(4444), StringTable.GetString(4472));
			return true;
		}
	}
}
