using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using CarExchangeStorageLib;
using ExchangeImportKit;
using RangeSets;
using ScriptAPILib;
using ScriptCatalog;
using SheetRanges;

namespace EcuExchangeProtocol
{
    internal class ExchangeSequenceHelper : ML2Mini.ECUHelper
    {
        private object exchangeImporter;
        private object scriptContext;
        private object rangeRegistry;
        private uint imageSize;
        private uint dataOffset;
        private uint dataSize;
        private uint programSize;
        private uint tailSize;
        private uint writeBlock;
        private uint readBlock;

        public ExchangeSequenceHelper(ECUType type)
            : base(type)
        {
            exchangeImporter = new ExchangeImporter(new Kwp2000Exchange.Kwp2000ExchangeBuilder(KWP2000Packet_PacketType.PACKET_TYPE_PHYSICAL_ADDRESSING).StoreExchange);
            rangeRegistry = new RangeRegistry();
        }

        // The sizes and the registry's sheets come from the loaded protocol's layout
        public override bool OnProtocolLoaded()
        {
            scriptContext = GetScriptHost(GetScriptFromProtocol(GetProtocolFromManager(api.protocolManager)));
            rangeRegistry = new RangeRegistry();
            XElement layout = LoadLayout(scriptContext, rangeRegistry);
            imageSize = ReadSetting(layout, "imageSize");
            dataOffset = ReadSetting(layout, "dataOffset");
            dataSize = ReadSetting(layout, "dataSize");
            programSize = ReadSetting(layout, "programSize");
            tailSize = ReadSetting(layout, "tailSize");
            writeBlock = ReadSetting(layout, "writeBlock");
            readBlock = ReadSetting(layout, "readBlock");
            return true;
        }

        // A whole image, the program alone or the data alone (with or without its tail); repair units write the protected block too
        public override bool GenerateWriteSequence(ref List<IExchangeStorage> storages, byte[] data, object fileName)
        {
            if (null == storages)
            {
                return false;
            }
            long length = GetFileLength(new FileInfo((string)fileName));
            SetAllColumnFlags(rangeRegistry, false, false);
            if (length == imageSize)
            {
                SetColumnFlags(rangeRegistry, ResourceStrings.StringTable.GetString(64), true, true);
                SetColumnFlags(rangeRegistry, ResourceStrings.StringTable.GetString(5550), true, false);
                SetRangeOffset(rangeRegistry, ResourceStrings.StringTable.GetString(5550), ResourceStrings.StringTable.GetString(104), dataOffset);
            }
            else if (length == programSize)
            {
                SetColumnFlags(rangeRegistry, ResourceStrings.StringTable.GetString(64), true, true);
            }
            else if (length == dataSize || length == dataSize + tailSize)
            {
                SetColumnFlags(rangeRegistry, ResourceStrings.StringTable.GetString(5550), true, true);
                SetRangeOffset(rangeRegistry, ResourceStrings.StringTable.GetString(5550), ResourceStrings.StringTable.GetString(104), 0u);
            }
            else
            {
                ShowMessage(FormatArgs(ResourceStrings.StringTable.GetString(10918), new object[] { imageSize, programSize, dataSize }));
                return false;
            }
            bool hasSource = false;
            uint[] selectedIndices = null;
            string[] columnNames = ((RangeRegistry)rangeRegistry).CollectShownColumns(ref hasSource, ref selectedIndices);
            string chosen = (string)ShowCheckListDialog(new CoScriptUtilitiesClass(), ResourceStrings.StringTable.GetString(1832), ResourceStrings.StringTable.GetString(1878), hasSource ? new uint[2] { 70, 30 } : new uint[1] { 100 }, columnNames, selectedIndices, true, ResourceStrings.StringTable.GetString(348));
            if (IsEmptyString(chosen))
            {
                return true;
            }
            SelectColumns(rangeRegistry, SplitString(chosen, new char[] { '|' }));
            SetRangeLocked(rangeRegistry, ResourceStrings.StringTable.GetString(64), ResourceStrings.StringTable.GetString(5498), ecuType == ECUType.Delphi_MR140_Repair || ecuType == ECUType.Delphi_HV240_Repair);
            try
            {
                return AppendWriteSequence(ref storages, (RangeRegistry)rangeRegistry, (string)fileName, ResourceStrings.StringTable.GetString(64), writeBlock);
            }
            finally
            {
                // the read takes the protected block of the program as a fresh connection has it
                SetRangeLocked(rangeRegistry, ResourceStrings.StringTable.GetString(64), ResourceStrings.StringTable.GetString(5498), true);
            }
        }

        // Fills the registry from the protocol's "layout" script: sheets of columns of ranges (hex file position, address and length)
        internal static XElement LoadLayout(object scriptHost, object registry)
        {
            XElement layout = (XElement)GetRootElement(ParseXDocument(EvaluateScript(scriptHost, "layout", 0.0)));
            foreach (XElement sheet in layout.Elements("sheet"))
            {
                string sheetName = (string)GetAttributeValue(GetAttribute(sheet, ToXName("name")));
                AddSheet(registry, sheetName);
                foreach (XElement column in sheet.Elements("column"))
                {
                    string columnName = (string)GetAttributeValue(GetAttribute(column, ToXName("name")));
                    AddColumn(registry, sheetName, columnName, (string)column.Attribute("source"), (bool)column.Attribute("shown"), (bool)column.Attribute("selected"), (string)column.Attribute("description"));
                    foreach (XElement range in column.Elements("range"))
                    {
                        AddRangeLocked(registry, sheetName, columnName, GetAttributeValue(GetAttribute(range, ToXName("name"))), ReadSetting(range, "file"), ReadSetting(range, "address"), ReadSetting(range, "length"));
                    }
                }
            }
            return layout;
        }

        internal static uint ReadSetting(object element, string name)
        {
            return ParseUInt32(GetAttributeValue(GetAttribute(element, ToXName(name))), 16);
        }

        public override ECUFunctions[] ecuFunctions
        {
            get
            {
                ECUFunctions[] functions = new ECUFunctions[2];
                functions[0] = ECUFunctions.Write;
                return functions;
            }
        }

        public override string GetProtocolData()
        {
            return (string)GetProtocolResource();
        }

        public override bool GenerateReadSequence(ref List<IExchangeStorage> storages, object selection)
        {
            if (null == storages)
            {
                return false;
            }
            SetRangeOffset(rangeRegistry, ResourceStrings.StringTable.GetString(5550), ResourceStrings.StringTable.GetString(104), 0u);
            SetRangeLocked(rangeRegistry, ResourceStrings.StringTable.GetString(4708), ResourceStrings.StringTable.GetString(5498), true);
            SetAllColumnFlags(rangeRegistry, true, true);
            bool hasSource = false;
            uint[] selectedIndices = null;
            string[] columnNames = ((RangeRegistry)rangeRegistry).CollectShownColumns(ref hasSource, ref selectedIndices);
            uint[] columnWidths;
            if (!hasSource)
            {
                columnWidths = new uint[1] { 100 };
            }
            else
            {
                columnWidths = new uint[2] { 70, 30 };
            }

            CoScriptUtilities utilities = new CoScriptUtilitiesClass();
            string chosen = (string)ShowCheckListDialog(utilities, ResourceStrings.StringTable.GetString(222), ResourceStrings.StringTable.GetString(268), columnWidths, columnNames, selectedIndices, true, ResourceStrings.StringTable.GetString(348));
            if (IsEmptyString(chosen))
            {
                return true;
            }
            SelectColumns(rangeRegistry, SplitString(chosen, new char[] { '|' }));
            return AppendReadSequence(ref storages, (RangeRegistry)rangeRegistry, (string)selection, ResourceStrings.StringTable.GetString(64), readBlock);
        }

        private bool AppendReadSequence(ref List<IExchangeStorage> storages, RangeRegistry registry, string source, string prefix, uint chunkSize)
        {
            RangeList rangeList = null;
            List<ScriptRegistry.ScriptEntry> scripts = null;
            registry.CollectBindings(prefix, source, out rangeList, out scripts);
            if (0 >= CountItems(rangeList.ranges) && 0 >= CountEntries(scripts))
            {
                return true;
            }

            IExchangeStorage storage = new CoExchangeStorageClass();
            storages.Add(storage);
            SetScriptEvent(storage, ResourceStrings.StringTable.GetString(5608), ResourceStrings.StringTable.GetString(5644));
            if (!ImportScript(exchangeImporter, storage, ResourceStrings.StringTable.GetString(5802)))
            {
                return false;
            }

            if (0 < CountItems(rangeList.ranges))
            {
                if (!ImportScript(exchangeImporter, storage, JoinThree(ResourceStrings.StringTable.GetString(414), prefix, ResourceStrings.StringTable.GetString(450))))
                {
                    return false;
                }
                foreach (RangeList.RangeEntry range in rangeList.ranges)
                {
                    if (!ImportScript(exchangeImporter, storage, JoinStrings(new string[]
                    {
                        ResourceStrings.StringTable.GetString(5860),
                        prefix,
                        ResourceStrings.StringTable.GetString(5906),
                        (string)FormatThree(ResourceStrings.StringTable.GetString(5954), range.Start, range.Length),
                        ResourceStrings.StringTable.GetString(5990),
                        prefix,
                        ResourceStrings.StringTable.GetString(6180),
                        (string)FormatThree(ResourceStrings.StringTable.GetString(6212), range.Start, (range.Length - 1u)),
                        ResourceStrings.StringTable.GetString(6342)
                    })))
                    {
                        return false;
                    }
                    uint done = 0u;
                    while (done < range.Length)
                    {
                        uint address = range.Start + done;
                        uint size = (range.Length - done >= chunkSize) ? chunkSize : (range.Length - done);
                        if (!ImportScript(exchangeImporter, storage, FormatThree(JoinThree(ResourceStrings.StringTable.GetString(476), prefix, ResourceStrings.StringTable.GetString(508)), address, size)))
                        {
                            return false;
                        }
                        done += size;
                    }
                }
            }

            if (0 < CountEntries(scripts))
            {
                foreach (ScriptRegistry.ScriptEntry script in scripts)
                {
                    string events = ResourceStrings.StringTable.GetString(598);
                    int index = 0;
                    foreach (ScriptRegistry.EventSlot slot in script.Slots.Values)
                    {
                        events = (string)ConcatStrings(events, FormatArgs(ResourceStrings.StringTable.GetString(4852), new object[] { index, slot.Address, slot.Count, slot.FilePosition }));
                        index++;
                    }
                    if (!ImportScript(exchangeImporter, storage, JoinFour(events, FormatArgs(JoinThree(ResourceStrings.StringTable.GetString(414), prefix, ResourceStrings.StringTable.GetString(1182)), new object[0]), ReplaceText(script.Output, ResourceStrings.StringTable.GetString(1512), ResourceStrings.StringTable.GetString(1518)), ResourceStrings.StringTable.GetString(1526))))
                    {
                        return false;
                    }
                }
            }

            return ImportScript(exchangeImporter, storage, ResourceStrings.StringTable.GetString(1580));
        }

        private bool AppendWriteSequence(ref List<IExchangeStorage> storages, RangeRegistry registry, string source, string prefix, uint chunkSize)
        {
            RangeList rangeList = null;
            List<ScriptRegistry.ScriptEntry> scripts = null;
            registry.CollectBindings(prefix, source, out rangeList, out scripts);
            if (0 >= CountItems(rangeList.ranges) && 0 >= CountEntries(scripts))
            {
                return true;
            }

            IExchangeStorage storage = new CoExchangeStorageClass();
            storages.Add(storage);
            SetScriptEvent(storage, ResourceStrings.StringTable.GetString(5608), ResourceStrings.StringTable.GetString(5644));
            if (!ImportScript(exchangeImporter, storage, ResourceStrings.StringTable.GetString(6696)))
            {
                return false;
            }

            if (0 < CountEntries(scripts))
            {
                if (!ImportScript(exchangeImporter, storage, JoinThree(ResourceStrings.StringTable.GetString(414), prefix, ResourceStrings.StringTable.GetString(450))))
                {
                    return false;
                }
                foreach (ScriptRegistry.ScriptEntry script in scripts)
                {
                    foreach (ScriptRegistry.EventSlot slot in script.Slots.Values)
                    {
                        if (!ImportScript(exchangeImporter, storage, FormatArgs(JoinThree(ResourceStrings.StringTable.GetString(414), prefix, ResourceStrings.StringTable.GetString(6860)), new object[] { ReplaceText(script.Input, ResourceStrings.StringTable.GetString(1512), ResourceStrings.StringTable.GetString(1518)), slot.FilePosition, slot.Count, slot.Address })))
                        {
                            return false;
                        }
                    }
                }
            }

            if (0 < CountItems(rangeList.ranges))
            {
                foreach (RangeList.RangeEntry range in rangeList.ranges)
                {
                    if (!ImportScript(exchangeImporter, storage, FormatThree(JoinThree(ResourceStrings.StringTable.GetString(2300), prefix, ResourceStrings.StringTable.GetString(508)), range.Start, range.Length)))
                    {
                        return false;
                    }
                    uint done = 0u;
                    while (done < range.Length)
                    {
                        uint address = range.Start + done;
                        uint size = (range.Length - done >= chunkSize) ? chunkSize : (range.Length - done);
                        if (!ImportScript(exchangeImporter, storage, FormatThree(JoinThree(ResourceStrings.StringTable.GetString(2334), prefix, ResourceStrings.StringTable.GetString(508)), address, size)))
                        {
                            return false;
                        }
                        done += size;
                    }
                }
            }

            return ImportScript(exchangeImporter, storage, ResourceStrings.StringTable.GetString(7034));
        }

        internal static void RaiseErrorEvent(object helper, object args)
        {
            ((ML2Mini.ECUHelper)helper).FireOnError((ML2Mini.ErrorEventArgs)args);
        }

        internal static object GetProtocolResource()
        {
            return ML2Mini.Properties.Resources.GetMT05_2_Protocol();
        }

        internal static object GetProtocolFromManager(object manager)
        {
            return ((CarAPILib.IProtocolManager)manager).Protocol;
        }

        internal static object GetScriptFromProtocol(object protocol)
        {
            return ((ECUConfiguratorLib.IProtocol)protocol).Script;
        }

        internal static object GetScriptHost(object script)
        {
            return ((ECUConfiguratorLib.IScript)script).ScriptHost;
        }

        internal static object EvaluateScript(object host, object expression, double value)
        {
            return ((ScriptAPILib.IScriptHost)host).Evaluate((string)expression, value);
        }

        internal static object ParseXDocument(object text)
        {
            return XDocument.Parse((string)text);
        }

        internal static object GetRootElement(object document)
        {
            return ((XDocument)document).Root;
        }

        internal static object ToXName(object name)
        {
            return (XName)(string)name;
        }

        internal static object GetAttribute(object element, object name)
        {
            return ((XElement)element).Attribute((XName)name);
        }

        internal static object GetAttributeValue(object attribute)
        {
            return ((XAttribute)attribute).Value;
        }

        internal static uint ParseUInt32(object text, int fromBase)
        {
            return System.Convert.ToUInt32((string)text, fromBase);
        }

        internal static object FormatString(object format, object arg)
        {
            return string.Format((string)format, arg);
        }

        internal static object ConcatStrings(object first, object second)
        {
            return string.Concat((string)first, (string)second);
        }

        internal static void AddSheet(object registry, object sheet)
        {
            ((RangeRegistry)registry).AddSheet((string)sheet);
        }

        internal static void AddColumn(object registry, object sheet, object column, object source, bool isShown, bool isSelected, object description)
        {
            ((RangeRegistry)registry).AddColumn((string)sheet, (string)column, (string)source, isShown, isSelected, (string)description);
        }

        internal static void AddRangeLocked(object registry, object sheet, object column, object range, uint filePosition, uint address, uint length)
        {
            ((RangeRegistry)registry).AddRangeLocked((string)sheet, (string)column, (string)range, filePosition, address, length);
        }

        internal static void SetRangeOffset(object registry, object sheet, object range, uint offset)
        {
            ((RangeRegistry)registry).SetRangeOffset((string)sheet, (string)range, offset);
        }

        internal static void SetRangeLocked(object registry, object sheet, object range, bool locked)
        {
            ((RangeRegistry)registry).SetRangeLocked((string)sheet, (string)range, locked);
        }

        internal static void SetAllColumnFlags(object registry, bool isShown, bool isSelected)
        {
            ((RangeRegistry)registry).SetAllColumnFlags(isShown, isSelected);
        }

        internal static object ShowCheckListDialog(object utilities, object title, object caption, object columnWidths, object items, object checkedItems, bool multiSelect, object extra)
        {
            return ((ScriptAPILib.IScriptUtilities)utilities).ShowCheckList((string)title, (string)caption, columnWidths, items, checkedItems, multiSelect, (string)extra);
        }

        internal static bool IsEmptyString(object text)
        {
            return string.IsNullOrEmpty((string)text);
        }

        internal static object SplitString(object text, object separators)
        {
            return ((string)text).Split((char[])separators);
        }

        internal static void SelectColumns(object registry, object columns)
        {
            ((RangeRegistry)registry).SelectColumnsOnly((string[])columns);
        }

        internal static int CountItems(object list)
        {
            return ((List<RangeList.RangeEntry>)list).Count;
        }

        internal static int CountEntries(object list)
        {
            return ((List<ScriptRegistry.ScriptEntry>)list).Count;
        }

        internal static void SetScriptEvent(object storage, object name, object script)
        {
            ((IExchangeStorage)storage).SetScriptEventByName((string)name, (string)script);
        }

        internal static bool ImportScript(object importer, object storage, object script)
        {
            return ((ExchangeImporter)importer).ImportScript((IExchangeStorage)storage, (string)script);
        }

        internal static object JoinThree(object first, object second, object third)
        {
            return string.Concat((string)first, (string)second, (string)third);
        }

        internal static object FormatThree(object format, object arg0, object arg1)
        {
            return string.Format((string)format, arg0, arg1);
        }

        internal static object JoinStrings(object parts)
        {
            return string.Concat((string[])parts);
        }

        internal static object FormatArgs(object format, object args)
        {
            return string.Format((string)format, (object[])args);
        }

        internal static object ReplaceText(object text, object oldValue, object newValue)
        {
            return ((string)text).Replace((string)oldValue, (string)newValue);
        }

        internal static object JoinFour(object first, object second, object third, object fourth)
        {
            return string.Concat((string)first, (string)second, (string)third, (string)fourth);
        }

        internal static long GetFileLength(object file)
        {
            return ((FileInfo)file).Length;
        }

        internal static void SetColumnFlags(object registry, object column, bool isShown, bool isSelected)
        {
            ((RangeRegistry)registry).SetColumnFlags((string)column, isShown, isSelected);
        }

        internal static System.Windows.Forms.DialogResult ShowMessage(object text)
        {
            return System.Windows.Forms.MessageBox.Show((string)text);
        }
    }
}
