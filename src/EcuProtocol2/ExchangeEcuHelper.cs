/*
 * Builds the request sequences for reading and writing an ECU's flash memory as lists of exchange
 * storages, each filled through a shared exchange builder. A read produces one storage: a service
 * 0x3E exchange, one masked 0x35 read per address block, then a closing 0x3E exchange, with script
 * events attached to the first and last exchanges and to each block. A write checks the image size
 * and contents. It may add an external-flash storage, then always adds an internal-flash storage.
 * The internal storage holds, in order, an erase, the block writes, two 0x31 routine exchanges and
 * a 48-byte configuration write. Every step returns false on the first failure, so callers get no
 * partial success flag.
 */
using System.Collections.Generic;
using CarExchangeStorageLib;
using Kwp2000Exchange;
using ML2Mini;
using ML2Mini.Properties;
using ResourceStrings;

namespace EcuProtocol2 {
	internal partial class ExchangeEcuHelper : ECUHelper {
		/// <summary>
		/// Area codes go into byte 0 of each write request, and IsValidRange accepts only fixed
		/// address ranges for them.
		/// </summary>
		private const StorageArea InternalFlashArea = (StorageArea) 129;
		private const StorageArea ExternalFlashArea = (StorageArea) 130;
		private const StorageArea ConfigurationArea = (StorageArea) 131;
		private const ushort CrcPolynomial = 0x8408;

		/// <summary>
		/// Passed as the builder to every StoreExchange and StoreMaskedExchange call, which cast it
		/// to Kwp2000ExchangeBuilder.
		/// </summary>
		private object exchangeBuilder;

		/// <summary>
		/// Element 0 keeps the enum's zero value; only element 1 is set, to Write.
		/// </summary>
		public override ECUHelper.ECUFunctions[] ecuFunctions {
			get {
				ECUHelper.ECUFunctions[] functions = new ECUHelper.ECUFunctions[2];
				functions[1] = ECUHelper.ECUFunctions.Write;
				return functions;
			}
		}

		public override string GetProtocolData() {
			return Resources.GetEMS3132_Protocol();
		}

		/// <summary>
		/// The Yes answer only narrows startAddress and endAddress. The loop always starts at
		/// firstAddress, and startAddress appears only in the script text.
		/// </summary>
		public override bool GenerateReadSequence(ref List<IExchangeStorage> storages, object fileName) {
			if (storages == null) {
				return false;
			}
			uint startAddress = 0u;
			uint firstAddress = 32768u;
			uint endAddress = 262143u;
			if (System.Windows.Forms.DialogResult.Yes == AskConfirmation(StringTable.GetString(19402), StringTable.GetString(19462), System.Windows.Forms.MessageBoxButtons.YesNo)) {
				startAddress = 32768u;
				endAddress = 65519u;
			}
			string[] nameParts = new string[5];
			nameParts[0] = StringTable.GetString(19486);
			nameParts[1] = (string) FormatText(StringTable.GetString(5480), startAddress);
			nameParts[2] = StringTable.GetString(19556);
			nameParts[3] = (string) FormatText(StringTable.GetString(5480), endAddress - startAddress + 1u);
			nameParts[4] = StringTable.GetString(19618);
			string dumpName = (string) JoinText(nameParts);

			IExchangeStorage storage = new CoExchangeStorageClass();
			storages.Add(storage);
			// The script event is set on the item at count - 1, which is the exchange just stored.
			if (!StoreExchange(exchangeBuilder, storage, 0x3E, new byte[0], new byte[0], true)) {
				return false;
			}
			IScriptableExchangeData startData = (IScriptableExchangeData) GetStorageItem(storage, GetStorageCount(storage) - 1u);
			SetScriptEvent(startData, StringTable.GetString(4316), ConcatText(StringTable.GetString(19646), dumpName, StringTable.GetString(19672)));

			uint address = firstAddress;
			// With the full range, steps of 48 from 32768 land exactly on 49136 after 341 blocks,
			// and on 65520 after 341 more. The 16-byte block at 49136 realigns to 49152. The 16
			// bytes at 65520 are skipped, and 196608 / 48 = 4096 blocks fill the rest to 262143.
			while (address <= endAddress) {
				byte blockSize = 48;
				// Clips the last block so it never passes endAddress. For example, 65472 to 65519
				// with the Yes range gives 48, after which the loop stops.
				if (endAddress + 1u - address < blockSize) {
					blockSize = (byte) (endAddress + 1u - address);
				}
				if (address == 49136u) {
					blockSize = 16;
				}
				if (address == 65520u) {
					address += 16u;
					continue;
				}
				// The request is byte 128, three address bytes from GetByte at indices 2, 1, 0,
				// then the block length.
				byte[] request = new byte[5];
				request[0] = 128;
				request[1] = GetByte(address, 2);
				request[2] = GetByte(address, 1);
				request[3] = GetByte(address, 0);
				request[4] = blockSize;

				// The expected reply echoes the request and is followed by blockSize + 2 zero
				// bytes. The mask is 255 only over the echoed part, so the data bytes and the two
				// trailing bytes carry 0 in the mask.
				byte[] expected = new byte[request.Length + blockSize + 2];
				for (int i = 0; i < expected.Length; i++) {
					expected[i] = i < request.Length ? request[i] : (byte) 0;
				}
				byte[] mask = new byte[expected.Length];
				for (int i = 0; i < mask.Length; i++) {
					mask[i] = i < request.Length ? (byte) 255 : (byte) 0;
				}
				if (!StoreMaskedExchange(exchangeBuilder, storage, 0x35, request, expected, mask, true)) {
					return false;
				}
				IScriptableExchangeData blockData = (IScriptableExchangeData) GetStorageItem(storage, GetStorageCount(storage) - 1u);
				SetScriptEvent(blockData, StringTable.GetString(7642), JoinText(new string[] {
					StringTable.GetString(19680),
					(string) FormatText(StringTable.GetString(5480), address),
					StringTable.GetString(19718),
					(string) FormatText(StringTable.GetString(5480), blockSize),
					StringTable.GetString(19788)
				}));
				address += blockSize;
			}

			if (!StoreExchange(exchangeBuilder, storage, 0x3E, new byte[0], new byte[0], true)) {
				return false;
			}
			IScriptableExchangeData endData = (IScriptableExchangeData) GetStorageItem(storage, GetStorageCount(storage) - 1u);
			SetScriptEvent(endData, StringTable.GetString(4316), JoinText(new string[] {
				StringTable.GetString(19796),
				(string) FormatText(StringTable.GetString(5480), startAddress),
				StringTable.GetString(19836),
				(string) FormatText(StringTable.GetString(5480), endAddress - startAddress + 1u),
				StringTable.GetString(19844),
				(string) ReplaceText((string) fileName, StringTable.GetString(1512), StringTable.GetString(1518)),
				StringTable.GetString(19854)
			}));
			return true;
		}

		public override bool GenerateWriteSequence(ref List<IExchangeStorage> storages, byte[] data, object context) {
			if (storages == null) {
				return false;
			}
			bool internalAreaUsed = false;
			// Only a 262144-byte image is scanned, over the internal range 32768 to 65519, for any
			// byte other than 255. An image of that size whose internal range is all 255 fails the
			// check below.
			if (data.Length == 262144) {
				for (int i = 32768; i < 65520; i++) {
					if (data[i] != 255) {
						internalAreaUsed = true;
						break;
					}
				}
			}
			// A bare internal image of 32752 to 32768 bytes is written from offset 0;
			// AppendWriteRequests reads its first 32752 bytes.
			bool isInternalImage = data.Length >= 32752 && data.Length <= 32768;
			if (!internalAreaUsed && !isInternalImage) {
				ShowMessage(StringTable.GetString(19864), StringTable.GetString(4218));
				return false;
			}
			// The external write is added only when the user does not answer Yes. The internal
			// write follows in both cases, in its own storage.
			if (internalAreaUsed && System.Windows.Forms.DialogResult.Yes != AskConfirmation(StringTable.GetString(4234), StringTable.GetString(4292), System.Windows.Forms.MessageBoxButtons.YesNo)) {
				if (!GenerateExternalWriteSequence(ref storages, data, context)) {
					return false;
				}
			}
			return GenerateInternalWriteSequence(ref storages, data, isInternalImage, context);
		}

		public bool GenerateExternalWriteSequence(ref List<IExchangeStorage> storages, byte[] data, object context) {
			IExchangeStorage storage = new CoExchangeStorageClass();
			storages.Add(storage);
			if (!AddAreaErase(storage, ExternalFlashArea, 15000d)) {
				return false;
			}
			// Writes 65536 to 262143, 196608 bytes in 4096 blocks, reading the image at the same
			// offset as the address.
			return AppendWriteRequests(storage, ExternalFlashArea, 65536u, 262143u, data, 65536u, 48u, false);
		}

		public bool GenerateInternalWriteSequence(ref List<IExchangeStorage> storages, byte[] data, bool isInternalImage, object context) {
			IExchangeStorage storage = new CoExchangeStorageClass();
			storages.Add(storage);
			if (!AddAreaErase(storage, InternalFlashArea, 15000d)) {
				return false;
			}
			if (!AppendWriteRequests(storage, InternalFlashArea, 32768u, 65519u, data, (uint) (isInternalImage ? 0 : 32768), 48u, false)) {
				return false;
			}
			if (!AppendRoutineRequests(storage)) {
				return false;
			}
			return AppendConfigurationRequests(storage);
		}

		/// <summary>
		/// IsValidRange rejects any area and range pair it does not list, and any blockSize other
		/// than 48 returns false before anything is stored.
		/// </summary>
		private bool AppendWriteRequests(IExchangeStorage storage, StorageArea area, uint startAddress, uint endAddress, byte[] data, uint dataOffset, uint blockSize, bool storeFlag) {
			uint length = endAddress - startAddress + 1u;
			if (!IsValidRange(area, startAddress, endAddress)) {
				return false;
			}
			if (blockSize != 48u) {
				return false;
			}
			uint position = 0u;
			while (position < length) {
				uint count = length - position;
				if (blockSize < count) {
					count = blockSize;
				}
				// A block whose bytes are all 255 is not sent, so a gap leaves no request for that
				// address.
				bool hasData = false;
				for (uint i = 0u; i < count; i++) {
					if (data[dataOffset + position + i] != 255) {
						hasData = true;
						break;
					}
				}
				if (hasData) {
					uint address = startAddress + position;
					// The layout is area, three address bytes, count, data, two CRC bytes. A
					// 48-byte block gives 55 bytes, with the CRC covering 0x34 followed by the
					// first 53 bytes.
					byte[] request = new byte[7u + count];
					request[0] = (byte) area;
					request[1] = GetByte(address, 2);
					request[2] = GetByte(address, 1);
					request[3] = GetByte(address, 0);
					request[4] = (byte) count;
					CopyArrayData(data, position + dataOffset, request, 5L, count);
					// The first pass over the service id 0x34 has final XOR 0. The second
					// continues from that value with final XOR 0xFFFF, so the result equals one
					// pass over 0x34 plus the request body. The low CRC byte, GetByte index 0, is
					// stored first.
					ushort crc = CalculateCrc(0xFFFF, new byte[] {0x34}, 1, 0);
					crc = CalculateCrc(crc, request, request.Length - 2, 0xFFFF);
					request[request.Length - 2] = GetByte(crc, 0);
					request[request.Length - 1] = GetByte(crc, 1);
					if (!StoreExchange(exchangeBuilder, storage, 0x34, request, new byte[] {0x2}, storeFlag)) {
						return false;
					}
				}
				position += count;
			}
			return true;
		}

		/// <summary>
		/// The first 0x31 exchange sends {130, 0} and expects {130, 1}. The second sends {130, 1},
		/// is stored as scriptable, and carries the script event.
		/// </summary>
		private bool AppendRoutineRequests(IExchangeStorage storage) {
			byte[] request = new byte[2];
			request[0] = 130;
			if (!StoreExchange(exchangeBuilder, storage, 0x31, request, new byte[] {130, 1}, false)) {
				return false;
			}
			if (!StoreExchange(exchangeBuilder, storage, 0x31, new byte[] {130, 1}, new byte[0], true)) {
				return false;
			}
			IScriptableExchangeData routineData = (IScriptableExchangeData) GetStorageItem(storage, GetStorageCount(storage) - 1u);
			SetScriptEvent(routineData, StringTable.GetString(7642), StringTable.GetString(20170));
			return true;
		}

		private bool AppendConfigurationRequests(IExchangeStorage storage) {
			// The zero bytes are never 255, so AppendWriteRequests always stores exactly one
			// request here. That makes count - 1 the configuration write for the three script
			// events.
			byte[] configuration = new byte[48];
			if (!AppendWriteRequests(storage, ConfigurationArea, 0u, 0x2Fu, configuration, 0u, 48u, true)) {
				return false;
			}
			IScriptableExchangeData configurationData = (IScriptableExchangeData) GetStorageItem(storage, GetStorageCount(storage) - 1u);
			SetScriptEvent(configurationData, StringTable.GetString(4316), StringTable.GetString(20220));
			SetScriptEvent(configurationData, StringTable.GetString(7642), StringTable.GetString(20276));
			SetScriptEvent(configurationData, StringTable.GetString(4444), StringTable.GetString(20276));
			return true;
		}

		private bool IsValidRange(StorageArea area, uint startAddress, uint endAddress) {
			if (startAddress > endAddress) {
				return false;
			}
			if (area == ExternalFlashArea && startAddress == 65536u && endAddress == 262143u) {
				return true;
			}
			if (area == InternalFlashArea && startAddress == 32768u && endAddress == 65519u) {
				return true;
			}
			// For the configuration area, only a start of 0 is checked, besides start not
			// exceeding end.
			if (area == ConfigurationArea && startAddress == 0u) {
				return true;
			}
			WriteTrace(StringTable.GetString(4548));
			return false;
		}

		/// <summary>
		/// A reflected CRC-16 that handles each byte least significant bit first. 0x8408 is 0x1021
		/// with its bits reversed. It throws if length exceeds the array, and continuing from a
		/// previous result with final XOR 0 lets a message be fed in parts.
		/// </summary>
		private ushort CalculateCrc(ushort initialValue, byte[] data, int length, ushort finalXor) {
			if (data.Length < length) {
				throw new System.Exception(StringTable.GetString(20324));
			}
			ushort crc = initialValue;
			for (int i = 0; i < length; i++) {
				byte value = data[i];
				for (int bit = 0; bit < 8; bit++) {
					if (((crc ^ value) & 1) == 0) {
						crc >>= 1;
					} else {
						crc = (ushort) (crc >> 1 ^ CrcPolynomial);
					}
					value >>= 1;
				}
			}
			return (ushort) (crc ^ finalXor);
		}

		internal static System.Windows.Forms.DialogResult AskConfirmation(object text, object caption, System.Windows.Forms.MessageBoxButtons buttons) { return System.Windows.Forms.MessageBox.Show((string) text, (string) caption, buttons); }
		internal static object FormatText(object format, object arg) { return string.Format((string) format, arg); }
		internal static object JoinText(object parts) { return string.Concat((string[]) parts); }
		/// <summary>
		/// Each wrapper only casts its object arguments to the concrete types and forwards the
		/// call.
		/// </summary>
		internal static bool StoreExchange(object builder, object storage, byte serviceId, object request, object expectedResponse, bool scriptable) { return ((Kwp2000ExchangeBuilder) builder).StoreExchange((IExchangeStorage) storage, serviceId, (byte[]) request, (byte[]) expectedResponse, scriptable); }
		internal static uint GetStorageCount(object storage) { return ((IExchangeStorage) storage).count; }
		internal static object GetStorageItem(object storage, uint index) { return ((IExchangeStorage) storage).get_Items(index); }
		internal static object ConcatText(object first, object second, object third) { return string.Concat((string) first, (string) second, (string) third); }
		internal static void SetScriptEvent(object data, object eventName, object script) { ((IScriptableExchangeData) data).SetScriptEventByName((string) eventName, (string) script); }
		internal static bool StoreMaskedExchange(object builder, object storage, byte serviceId, object request, object expectedResponse, object mask, bool scriptable) { return ((Kwp2000ExchangeBuilder) builder).StoreExchangeData((IExchangeStorage) storage, serviceId, (byte[]) request, (byte[]) expectedResponse, (byte[]) mask, scriptable); }
		internal static object ReplaceText(object text, object oldValue, object newValue) { return ((string) text).Replace((string) oldValue, (string) newValue); }
		internal static System.Windows.Forms.DialogResult ShowMessage(object text, object caption) { return System.Windows.Forms.MessageBox.Show((string) text, (string) caption); }
		/// <summary>
		/// Lengths and indices are long, so counts passed as uint widen without a cast at the call
		/// site.
		/// </summary>
		internal static void CopyArrayData(object source, long sourceIndex, object destination, long destinationIndex, long length) { System.Array.Copy((System.Array) source, sourceIndex, (System.Array) destination, destinationIndex, length); }
		internal static void WriteTrace(object message) { System.Diagnostics.Trace.WriteLine((string) message); }
	}
}
