/*
 * Builds engine-control-unit read and write exchange sequences as script text that is handed to an
 * importer bound to a transport builder. The constructor picks that transport from the ECU type.
 * OnProtocolLoaded then rebuilds the range registry and memory-layout numbers from the loaded
 * protocol, so it must run before either Generate method relies on them. Each Generate method
 * adjusts the registry's locks, offsets and column flags, lets the user tick columns in a check
 * list, and passes the chosen ranges to AddReadExchange or AddWriteExchange. Those methods fill
 * one new exchange storage in the caller's list, stopping at the first failed import.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.IO;
using Strings = ResourceStrings.StringTable;

namespace EcuProtocol5
{
    class EcuReadWriteProtocol : ML2Mini.ECUHelper
    {
        /// <summary>
        /// Every script step of both sequences goes through this importer, so its transport, fixed
        /// in the constructor, applies to all generated exchanges.
        /// </summary>
        protected ExchangeImportKit.ExchangeImporter importer;
        /// <summary>
        /// Replaced by OnProtocolLoaded; the instance made in the constructor serves only until a
        /// protocol is loaded.
        /// </summary>
        protected SheetRanges.RangeRegistry registry;
        private object protocolContext;

        /// <summary>
        /// Layout values read from the protocol; GenerateWriteSequence compares the target file
        /// length against imageSize, dataSize and dataSize + tailSize to decide which columns to
        /// write.
        /// </summary>
        protected uint imageSize;
        protected uint dataStart;
        private uint sectionStart;
        private uint sectionEnd;
        private uint sectionSize;
        private uint sectionOffset;
        private uint tailSize;
        protected uint dataEnd;
        protected uint dataSize;

        public EcuReadWriteProtocol(ML2Mini.ECUHelper.ECUType type)
            : base(type)
        {
            registry = new SheetRanges.RangeRegistry();
            // Only these three types use an ISO-TP builder with fixed target and source addresses;
            // every other type, repair variants included, gets a KWP2000 builder with physical
            // addressing.
            if (type == ML2Mini.ECUHelper.ECUType.M74_5_CAN || type == ML2Mini.ECUHelper.ECUType.M86_Protect || type == ML2Mini.ECUHelper.ECUType.M74_orCAN)
            {
                IsoTpExchange.IsoTpExchangeBuilder builder = new IsoTpExchange.IsoTpExchangeBuilder(CarExchangeStorageLib.ISOTPPacket_PacketType.ISOTP_PACKET_TYPE_NORMAL, CarExchangeStorageLib.ISOTPPacket_TargetAddressType.ISOTP_TARGET_ADDRESS_PHYSICAL);
                builder.TargetAddress = 0x7E0;
                builder.SourceAddress = 0x7E8;
                importer = new ExchangeImportKit.ExchangeImporter(builder.StoreExchange);
            }
            else
            {
                importer = new ExchangeImportKit.ExchangeImporter(new Kwp2000Exchange.Kwp2000ExchangeBuilder(CarExchangeStorageLib.KWP2000Packet_PacketType.PACKET_TYPE_PHYSICAL_ADDRESSING).StoreExchange);
            }
        }

        // The memory layout and the registry's sheets come from the loaded protocol
        public override bool OnProtocolLoaded()
        {
            // The script host is reached through a chain from the API's protocol manager to its
            // protocol and then its script, and is kept for layout loading.
            protocolContext = EcuExchangeProtocol.ExchangeSequenceHelper.GetScriptHost(EcuExchangeProtocol.ExchangeSequenceHelper.GetScriptFromProtocol(EcuExchangeProtocol.ExchangeSequenceHelper.GetProtocolFromManager(api.protocolManager)));
            // A fresh registry is created before loading the layout, so sheets from an earlier
            // protocol do not carry over.
            registry = new SheetRanges.RangeRegistry();
            System.Xml.Linq.XElement layout = EcuExchangeProtocol.ExchangeSequenceHelper.LoadLayout(protocolContext, registry);
            imageSize = EcuExchangeProtocol.ExchangeSequenceHelper.ReadSetting(layout, "imageSize");
            dataStart = EcuExchangeProtocol.ExchangeSequenceHelper.ReadSetting(layout, "dataStart");
            dataEnd = EcuExchangeProtocol.ExchangeSequenceHelper.ReadSetting(layout, "dataEnd");
            dataSize = EcuExchangeProtocol.ExchangeSequenceHelper.ReadSetting(layout, "dataSize");
            tailSize = EcuExchangeProtocol.ExchangeSequenceHelper.ReadSetting(layout, "tailSize");
            sectionStart = EcuExchangeProtocol.ExchangeSequenceHelper.ReadSetting(layout, "sectionStart");
            sectionEnd = EcuExchangeProtocol.ExchangeSequenceHelper.ReadSetting(layout, "sectionEnd");
            // sectionEnd is inclusive, hence the + 1: sectionStart 0x1000 and sectionEnd 0x1FFF
            // give a size of 0x1000.
            sectionSize = sectionEnd - sectionStart + 1u;
            // Offset of the section inside the data area; with uint arithmetic this assumes
            // sectionStart is not below dataStart.
            sectionOffset = sectionStart - dataStart;
            return true;
        }

        public override ML2Mini.ECUHelper.ECUFunctions[] ecuFunctions
        {
            get
            {
                // A new two-element array is built on each get, so callers can change theirs
                // without affecting later reads.
                ML2Mini.ECUHelper.ECUFunctions[] result = new ML2Mini.ECUHelper.ECUFunctions[]{
                ML2Mini.ECUHelper.ECUFunctions.Read,
				ML2Mini.ECUHelper.ECUFunctions.Write
			};
                return result;
            }
        }

        public override string GetProtocolData()
        {
            // Three resource protocols are shared: the plain M75 and Mikas12 types use the M74_5
            // protocol, M86_Protect uses the CAN protocol, and every repair type uses the repair
            // protocol.
            switch (ecuType)
            {
                case ML2Mini.ECUHelper.ECUType.M74_5:
                    return ML2Mini.Properties.Resources.GetM74_5_Protocol();
                case ML2Mini.ECUHelper.ECUType.M74_5_CAN:
                    return ML2Mini.Properties.Resources.GetM74_5_CAN_Protocol();
                case ML2Mini.ECUHelper.ECUType.M74_5_Repair:
                    return ML2Mini.Properties.Resources.GetM74_5_Repair_Protocol();
                case ML2Mini.ECUHelper.ECUType.M75:
					return ML2Mini.Properties.Resources.GetM74_5_Protocol();
                case ML2Mini.ECUHelper.ECUType.M75_Repair:
                    return ML2Mini.Properties.Resources.GetM74_5_Repair_Protocol();
                case ML2Mini.ECUHelper.ECUType.Mikas12:
					return ML2Mini.Properties.Resources.GetM74_5_Protocol();
                case ML2Mini.ECUHelper.ECUType.Mikas12_Repair:
                    return ML2Mini.Properties.Resources.GetM74_5_Repair_Protocol();
				case ML2Mini.ECUHelper.ECUType.M86_Protect:
					return ML2Mini.Properties.Resources.GetM74_5_CAN_Protocol();
                case ML2Mini.ECUHelper.ECUType.M86_Protect_Repair:
                    return ML2Mini.Properties.Resources.GetM74_5_Repair_Protocol();
			}

            // ECU types without a case, such as the group types, get no protocol text.
            return null;
        }

        public override bool GenerateReadSequence(ref List<CarExchangeStorageLib.IExchangeStorage> sequences, object destFileName)
        {
            if (sequences == null)
                return false;

            // For reading, the same range is locked on both sheets and the offset is reset to
            // zero, regardless of what an earlier write set.
            registry.SetRangeLocked(Strings.GetString(64), Strings.GetString(5498), true);
            registry.SetRangeLocked(Strings.GetString(4708), Strings.GetString(5498), true);
            registry.SetRangeOffset(Strings.GetString(116), Strings.GetString(104), 0u);
            // All columns are flagged first, then one sheet's second flag is cleared, so the check
            // list starts from a known state.
            registry.SetAllColumnFlags(true, true);
            registry.SetColumnFlags(Strings.GetString(4708), true, false);

            bool hasSource = false;
            uint[] selectedIndices = null;
            string[] columnNames = registry.CollectShownColumns(ref hasSource, ref selectedIndices);

            // One full-width column by default; when the registry reports a source, the list gets
            // two columns split 70/30.
            uint[] columnWidths = { 100 };
            if (hasSource)
            {
                columnWidths = new uint[] { 70, 30 };
            }

            ScriptAPILib.IScriptUtilities utilities = new ScriptAPILib.CoScriptUtilitiesClass();
            string chosen = (string)utilities.ShowCheckList(Strings.GetString(222), Strings.GetString(268), columnWidths, columnNames, selectedIndices, true, Strings.GetString(348));
            // The check list returns the ticked names joined by '|', and only those columns stay
            // selected for the exchange.
            registry.SelectColumnsOnly(chosen.Split('|'));

            // Reads are split into blocks of 4096 bytes.
            return AddReadExchange(ref sequences, registry, (string)destFileName, Strings.GetString(64), 4096u);
        }

        private bool AddReadExchange(ref List<CarExchangeStorageLib.IExchangeStorage> sequences, SheetRanges.RangeRegistry rangeRegistry, string fileName, string sheet, uint blockSize)
        {
            RangeSets.RangeList rangeList = null;
            List<ScriptCatalog.ScriptRegistry.ScriptEntry> entries = null;
            // The registry resolves the sheet's selected columns into plain address ranges and
            // script entries with event slots.
            rangeRegistry.CollectBindings(sheet, fileName, out rangeList, out entries);

            // Nothing selected is not an error: it returns true without adding a storage to the
            // list.
            if (rangeList.ranges.Count <= 0 && entries.Count <= 0)
                return true;

            CarExchangeStorageLib.IExchangeStorage storage = new CarExchangeStorageLib.CoExchangeStorageClass();
            // The storage joins the list before any import, so after a failed import a partly
            // filled storage stays in the caller's list.
            sequences.Add(storage);

            if (!importer.ImportScript(storage, Strings.GetString(354)))
                return false;

            if (rangeList.ranges.Count > 0)
            {
                if (!importer.ImportScript(storage, Strings.GetString(414) + sheet + Strings.GetString(450)))
                    return false;

                foreach (RangeSets.RangeList.RangeEntry range in rangeList.ranges)
                {
                    uint done = 0;
                    // Each range is cut into blockSize pieces: Length 10000 with blockSize 4096
                    // gives reads at Start, Start + 4096 and Start + 8192 with lengths 4096, 4096
                    // and 1808.
                    while (done < range.Length)
                    {
                        uint address = range.Start + done;
                        uint length = (range.Length - done >= blockSize) ? blockSize : range.Length - done;
                        if (!importer.ImportScript(storage, string.Format(Strings.GetString(476) + sheet + Strings.GetString(508), address, length)))
                            return false;
                        done += length;
                    }
                }
            }

            if (entries.Count > 0)
            {
                foreach (ScriptCatalog.ScriptRegistry.ScriptEntry entry in entries)
                {
                    string text = Strings.GetString(598);
                    int index = 0;
                    // Slots are numbered from 0 in the order the Slots dictionary yields its
                    // values, and each formatted slot line is appended to one script text per
                    // entry.
                    foreach (ScriptCatalog.ScriptRegistry.EventSlot slot in entry.Slots.Values)
                    {
                        text = text + string.Format(Strings.GetString(4852), index, slot.Address, slot.Count, slot.FilePosition);
                        index++;
                    }

                    // The slot lines, a sheet-specific header and the entry's Output with one
                    // substring replaced are sent as a single import, so one entry maps to one
                    // script step.
                    if (!importer.ImportScript(storage, text + string.Format(Strings.GetString(414) + sheet + Strings.GetString(1182), new object[0]) + entry.Output.Replace(Strings.GetString(1512), Strings.GetString(1518)) + Strings.GetString(1526)))
                        return false;
                }
            }

            // A closing script ends the sequence; its result is the method's result.
            return importer.ImportScript(storage, Strings.GetString(1580));
        }

		public override bool GenerateWriteSequence(ref List<CarExchangeStorageLib.IExchangeStorage> sequences, byte[] source, object targetFileName)
		{
            if (sequences == null)
                return false;

            // Non-repair types unlock the ranges for writing, repair types keep them locked, and
            // group types, M86_NoProtect and any other type cannot write.
            switch (ecuType)
            {
                case ML2Mini.ECUHelper.ECUType.M74_5:
                case ML2Mini.ECUHelper.ECUType.M74_5_CAN:
                case ML2Mini.ECUHelper.ECUType.M75:
                case ML2Mini.ECUHelper.ECUType.Mikas12:
                case ML2Mini.ECUHelper.ECUType.M86_Protect:
                    registry.SetRangeLocked(Strings.GetString(64), Strings.GetString(5498), false);
                    registry.SetRangeLocked(Strings.GetString(4708), Strings.GetString(5498), false);
                    break;
                case ML2Mini.ECUHelper.ECUType.M74_5_Repair:
                case ML2Mini.ECUHelper.ECUType.M75_Repair:
                case ML2Mini.ECUHelper.ECUType.Mikas12_Repair:
                case ML2Mini.ECUHelper.ECUType.M86_Protect_Repair:
                    registry.SetRangeLocked(Strings.GetString(64), Strings.GetString(5498), true);
                    registry.SetRangeLocked(Strings.GetString(4708), Strings.GetString(5498), true);
                    break;
                case ML2Mini.ECUHelper.ECUType.GROUP_M75:
                case ML2Mini.ECUHelper.ECUType.GROUP_Mikas12:
                case ML2Mini.ECUHelper.ECUType.GROUP_M86:
                case ML2Mini.ECUHelper.ECUType.M86_NoProtect:
                default:
                    return false;
            }

            // The size used to choose the write layout comes from the file at targetFileName, not
            // from the source array.
            long fileLength = new FileInfo((string)targetFileName).Length;

            switch (ecuType)
            {
                case ML2Mini.ECUHelper.ECUType.M74_5:
                case ML2Mini.ECUHelper.ECUType.M74_5_CAN:
                case ML2Mini.ECUHelper.ECUType.M74_5_Repair:
                    // Only the three M74_5 types are adjusted here; for other types a file of
                    // another size reaches the final else branch and the write is refused.
                    if (fileLength > imageSize)
                    {
                        MessageBox.Show(string.Format(Strings.GetString(10824), fileLength, imageSize));
                        fileLength = imageSize;
                    }
                    // A file of data plus tail is treated as data only: with dataSize 0x10000 and
                    // tailSize 0x100, a 0x10100-byte file becomes 0x10000 and takes the dataSize
                    // branch below.
                    if (fileLength == dataSize + tailSize)
                    {
                        MessageBox.Show(string.Format(Strings.GetString(10824), fileLength, dataSize));
                        fileLength = dataSize;
                    }
                    break;
            }

            registry.SetAllColumnFlags(false, false);
            uint rangeLength = registry.GetRangeLength(Strings.GetString(64));

            // The branches are checked in order, so if imageSize equals the registry's range
            // length the full-image branch wins. A full image writes the main sheet plus the
            // second column, whose offset is moved to dataEnd - dataStart.
            if (fileLength == imageSize)
            {
                registry.SetColumnFlags(Strings.GetString(64), true, true);
                registry.SetColumnFlags(Strings.GetString(116), true, false);
                registry.SetRangeOffset(Strings.GetString(116), Strings.GetString(104), dataEnd - dataStart);
            }
            else if (fileLength == rangeLength)
            {
                registry.SetColumnFlags(Strings.GetString(64), true, true);
            }
            else if (fileLength == dataSize)
            {
                registry.SetColumnFlags(Strings.GetString(116), true, true);
                registry.SetRangeOffset(Strings.GetString(116), Strings.GetString(104), 0u);
            }
            else
            {
                MessageBox.Show(string.Format(Strings.GetString(10918), imageSize, rangeLength, dataSize));
                return false;
            }

            bool hasSource = false;
            uint[] selectedIndices = null;
            string[] columnNames = registry.CollectShownColumns(ref hasSource, ref selectedIndices);

            uint[] columnWidths = { 100 };
            if (hasSource)
            {
                columnWidths = new uint[] { 70, 30 };
            }

            ScriptAPILib.IScriptUtilities utilities = new ScriptAPILib.CoScriptUtilitiesClass();
            string chosen = (string)utilities.ShowCheckList(Strings.GetString(1832), Strings.GetString(1878), columnWidths, columnNames, selectedIndices, true, Strings.GetString(348));
            registry.SelectColumnsOnly(chosen.Split('|'));

			// Writes use 32768-byte erase blocks and 4096-byte write blocks.
			return AddWriteExchange(ref sequences, registry, (string)targetFileName, Strings.GetString(64), 32768u, 4096u);
		}

        protected bool AddWriteExchange(ref List<CarExchangeStorageLib.IExchangeStorage> sequences, SheetRanges.RangeRegistry rangeRegistry, string fileName, string sheet, uint eraseBlockSize, uint writeBlockSize)
        {
            RangeSets.RangeList rangeList = null;
            List<ScriptCatalog.ScriptRegistry.ScriptEntry> entries = null;
            rangeRegistry.CollectBindings(sheet, fileName, out rangeList, out entries);

            if (rangeList.ranges.Count <= 0 && entries.Count <= 0)
                return true;

            CarExchangeStorageLib.IExchangeStorage storage = new CarExchangeStorageLib.CoExchangeStorageClass();
            sequences.Add(storage);

            if (!importer.ImportScript(storage, Strings.GetString(354)))
                return false;

            // Unlike reading, script entries are sent before the plain ranges, one import per
            // slot, combining the entry's Input with that slot's file position, count and address.
            if (entries.Count > 0)
            {
                if (!importer.ImportScript(storage, Strings.GetString(414) + sheet + Strings.GetString(450)))
                    return false;

                foreach (ScriptCatalog.ScriptRegistry.ScriptEntry entry in entries)
                {
                    foreach (ScriptCatalog.ScriptRegistry.EventSlot slot in entry.Slots.Values)
                    {
                        if (!importer.ImportScript(storage, string.Format(Strings.GetString(414) + sheet + Strings.GetString(1960), entry.Input.Replace(Strings.GetString(1512), Strings.GetString(1518)), slot.FilePosition, slot.Count, slot.Address)))
                            return false;
                    }
                }
            }

            if (rangeList.ranges.Count > 0)
            {
                // Before any range, one step is sent with the same template as the erase steps
                // below, using a fixed address and a length of 128.
                if (!importer.ImportScript(storage, string.Format(Strings.GetString(2300) + sheet + Strings.GetString(508), 12586752, 128)))
                    return false;

                foreach (RangeSets.RangeList.RangeEntry range in rangeList.ranges)
                {
                    // Each range is fully erased before it is written, and ranges are handled in
                    // list order. An eraseBlockSize of zero skips erasing.
                    if (eraseBlockSize > 0)
                    {
                        uint erased = 0;
                        while (erased < range.Length)
                        {
                            uint address = range.Start + erased;
                            // With the 32768 erase block, a range of 40000 bytes is erased as
                            // 32768 and then 7232 bytes.
                            uint length = (range.Length - erased >= eraseBlockSize) ? eraseBlockSize : range.Length - erased;
                            if (!importer.ImportScript(storage, string.Format(Strings.GetString(2300) + sheet + Strings.GetString(508), address, length)))
                                return false;
                            erased += length;
                        }
                    }

                    uint written = 0;
                    while (written < range.Length)
                    {
                        uint address = range.Start + written;
                        // The same 40000-byte range is written in 4096-byte blocks: nine full
                        // blocks, 36864 bytes, then a final 3136.
                        uint length = (range.Length - written >= writeBlockSize) ? writeBlockSize : range.Length - written;
                        if (!importer.ImportScript(storage, string.Format(Strings.GetString(2334) + sheet + Strings.GetString(508), address, length)))
                            return false;
                        written += length;
                    }
                }
            }

            return importer.ImportScript(storage, Strings.GetString(1580));
        }
	}
}
