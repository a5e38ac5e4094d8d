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
        private uint setting1;
        private uint setting2;
        private uint setting3;
        private uint setting4;
        private uint setting5;
        private uint setting6;
        private uint setting7;

        public ExchangeSequenceHelper(ECUType type)
            : base(type)
        {
            exchangeImporter = new ExchangeImporter(new Kwp2000Exchange.Kwp2000ExchangeBuilder(KWP2000Packet_PacketType.PACKET_TYPE_PHYSICAL_ADDRESSING).StoreExchange);
            rangeRegistry = new RangeRegistry();
        }

        // The sizes (setting1..setting7) and the registry's sheets come from the loaded protocol's layout
        public override bool OnProtocolLoaded()
        {
            scriptContext = GetScriptHost(GetScriptFromProtocol(GetProtocolFromManager(api.protocolManager)));
            rangeRegistry = new RangeRegistry();
            XElement layout = LoadLayout(scriptContext, rangeRegistry);
            setting1 = ReadSetting(layout, "imageSize");
            setting2 = ReadSetting(layout, "dataOffset");
            setting3 = ReadSetting(layout, "dataSize");
            setting4 = ReadSetting(layout, "programSize");
            setting5 = ReadSetting(layout, "tailSize");
            setting6 = ReadSetting(layout, "writeBlock");
            setting7 = ReadSetting(layout, "readBlock");
            return true;
        }

        // A whole image, the program alone or the data alone (with or without its tail); repair units write the protected block too
        public override bool GenerateWriteSequence(ref List<IExchangeStorage> storages, byte[] data, object fileName)
        {
            if (null == (object)storages)
            {
                return false;
            }
            long length = GetFileLength(new FileInfo((string)fileName));
            SetStatusFlags(rangeRegistry, false, false);
            if (length == setting1)
            {
                ConfigureTransfer(rangeRegistry, ResourceStrings.StringTable.GetString(64), true, true);
                ConfigureTransfer(rangeRegistry, ResourceStrings.StringTable.GetString(5550), true, false);
                SetParameter(rangeRegistry, ResourceStrings.StringTable.GetString(5550), ResourceStrings.StringTable.GetString(104), setting2);
            }
            else if (length == setting4)
            {
                ConfigureTransfer(rangeRegistry, ResourceStrings.StringTable.GetString(64), true, true);
            }
            else if (length == setting3 || length == setting3 + setting5)
            {
                ConfigureTransfer(rangeRegistry, ResourceStrings.StringTable.GetString(5550), true, true);
                SetParameter(rangeRegistry, ResourceStrings.StringTable.GetString(5550), ResourceStrings.StringTable.GetString(104), 0u);
            }
            else
            {
                ShowMessage(FormatArgs(ResourceStrings.StringTable.GetString(10918), new object[] { setting1, setting4, setting3 }));
                return false;
            }
            bool hasMatches = false;
            uint[] matchIndices = null;
            string[] sheetNames = ((RangeRegistry)rangeRegistry).CollectMatches(ref hasMatches, ref matchIndices);
            string chosen = (string)ShowCheckListDialog(new CoScriptUtilitiesClass(), ResourceStrings.StringTable.GetString(1832), ResourceStrings.StringTable.GetString(1878), hasMatches ? new uint[2] { 70, 30 } : new uint[1] { 100 }, sheetNames, matchIndices, true, ResourceStrings.StringTable.GetString(348));
            if (IsEmptyString(chosen))
            {
                return true;
            }
            SetOptions(rangeRegistry, SplitString(chosen, new char[] { '|' }));
            SetFlag(rangeRegistry, ResourceStrings.StringTable.GetString(64), ResourceStrings.StringTable.GetString(5498), ecuType == ECUType.Delphi_MR140_Repair || ecuType == ECUType.Delphi_HV240_Repair);
            try
            {
                return AppendWriteSequence(ref storages, (RangeRegistry)rangeRegistry, (string)fileName, ResourceStrings.StringTable.GetString(64), setting6);
            }
            finally
            {
                // the read takes the protected block of the program as a fresh connection has it
                SetFlag(rangeRegistry, ResourceStrings.StringTable.GetString(64), ResourceStrings.StringTable.GetString(5498), true);
            }
        }

        // Fills the registry from the protocol's "layout" script: sheets of columns of ranges (hex file position, address and length)
        internal static XElement LoadLayout(object scriptHost, object registry)
        {
            XElement layout = (XElement)GetRootElement(ParseXDocument(EvaluateScript(scriptHost, "layout", 0.0)));
            foreach (XElement sheet in layout.Elements("sheet"))
            {
                string sheetName = (string)GetAttributeValue(GetAttribute(sheet, ToXName("name")));
                SendMessageText(registry, sheetName);
                foreach (XElement column in sheet.Elements("column"))
                {
                    string columnName = (string)GetAttributeValue(GetAttribute(column, ToXName("name")));
                    RequestTransfer(registry, sheetName, columnName, (string)column.Attribute("source"), (bool)column.Attribute("shown"), (bool)column.Attribute("selected"), (string)column.Attribute("description"));
                    foreach (XElement range in column.Elements("range"))
                    {
                        ConfigureBlock(registry, sheetName, columnName, GetAttributeValue(GetAttribute(range, ToXName("name"))), ReadSetting(range, "file"), ReadSetting(range, "address"), ReadSetting(range, "length"));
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
            if (null == (object)storages)
            {
                return false;
            }
            SetParameter(rangeRegistry, ResourceStrings.StringTable.GetString(5550), ResourceStrings.StringTable.GetString(104), 0u);
            SetFlag(rangeRegistry, ResourceStrings.StringTable.GetString(4708), ResourceStrings.StringTable.GetString(5498), true);
            SetStatusFlags(rangeRegistry, true, true);
            bool hasMatches = false;
            uint[] matchIndices = null;
            string[] sheetNames = ((RangeRegistry)rangeRegistry).CollectMatches(ref hasMatches, ref matchIndices);
            uint[] columnWidths;
            if (!hasMatches)
            {
                columnWidths = new uint[1] { 100 };
            }
            else
            {
                columnWidths = new uint[2] { 70, 30 };
            }

            CoScriptUtilities utilities = new CoScriptUtilitiesClass();
            string chosen = (string)ShowCheckListDialog(utilities, ResourceStrings.StringTable.GetString(222), ResourceStrings.StringTable.GetString(268), columnWidths, sheetNames, matchIndices, true, ResourceStrings.StringTable.GetString(348));
            if (IsEmptyString(chosen))
            {
                return true;
            }
            SetOptions(rangeRegistry, SplitString(chosen, new char[] { '|' }));
            return AppendReadSequence(ref storages, (RangeRegistry)rangeRegistry, (string)selection, ResourceStrings.StringTable.GetString(64), setting7);
        }

        private bool AppendReadSequence(ref List<IExchangeStorage> storages, RangeRegistry registry, string source, string prefix, uint chunkSize)
        {
            RangeList rangeList = null;
            List<ScriptRegistry.ScriptEntry> scripts = null;
            registry.CollectBindings(prefix, source, out rangeList, out scripts);
            if (0 >= CountItems(rangeList.ranges) && 0 >= CountGroups(scripts))
            {
                return true;
            }

            IExchangeStorage storage = new CoExchangeStorageClass();
            storages.Add(storage);
            SetScriptEvent(storage, ResourceStrings.StringTable.GetString(5608), ResourceStrings.StringTable.GetString(5644));
            if (!TryWriteStorage(exchangeImporter, storage, ResourceStrings.StringTable.GetString(5802)))
            {
                return false;
            }

            if (0 < CountItems(rangeList.ranges))
            {
                if (!TryWriteStorage(exchangeImporter, storage, JoinThree(ResourceStrings.StringTable.GetString(414), prefix, ResourceStrings.StringTable.GetString(450))))
                {
                    return false;
                }
                foreach (RangeList.RangeEntry range in rangeList.ranges)
                {
                    if (!TryWriteStorage(exchangeImporter, storage, JoinStrings(new string[]
                    {
                        ResourceStrings.StringTable.GetString(5860),
                        prefix,
                        ResourceStrings.StringTable.GetString(5906),
                        (string)FormatThree(ResourceStrings.StringTable.GetString(5954), (object)range.Start, (object)range.Length),
                        ResourceStrings.StringTable.GetString(5990),
                        prefix,
                        ResourceStrings.StringTable.GetString(6180),
                        (string)FormatThree(ResourceStrings.StringTable.GetString(6212), (object)range.Start, (object)(range.Length - 1u)),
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
                        if (!TryWriteStorage(exchangeImporter, storage, FormatThree(JoinThree(ResourceStrings.StringTable.GetString(476), prefix, ResourceStrings.StringTable.GetString(508)), (object)address, (object)size)))
                        {
                            return false;
                        }
                        done += size;
                    }
                }
            }

            if (0 < CountGroups(scripts))
            {
                foreach (ScriptRegistry.ScriptEntry script in scripts)
                {
                    string events = ResourceStrings.StringTable.GetString(598);
                    int index = 0;
                    foreach (ScriptRegistry.EventSlot slot in script.Slots.Values)
                    {
                        events = (string)ConcatStrings(events, FormatArgs(ResourceStrings.StringTable.GetString(4852), new object[] { (object)index, (object)slot.Address, (object)slot.Count, (object)slot.FilePosition }));
                        index++;
                    }
                    if (!TryWriteStorage(exchangeImporter, storage, JoinFour(events, FormatArgs(JoinThree(ResourceStrings.StringTable.GetString(414), prefix, ResourceStrings.StringTable.GetString(1182)), new object[0]), ReplaceText(script.Output, ResourceStrings.StringTable.GetString(1512), ResourceStrings.StringTable.GetString(1518)), ResourceStrings.StringTable.GetString(1526))))
                    {
                        return false;
                    }
                }
            }

            return TryWriteStorage(exchangeImporter, storage, ResourceStrings.StringTable.GetString(1580));
        }

        private bool AppendWriteSequence(ref List<IExchangeStorage> storages, RangeRegistry registry, string source, string prefix, uint chunkSize)
        {
            RangeList rangeList = null;
            List<ScriptRegistry.ScriptEntry> scripts = null;
            registry.CollectBindings(prefix, source, out rangeList, out scripts);
            if (0 >= CountItems(rangeList.ranges) && 0 >= CountGroups(scripts))
            {
                return true;
            }

            IExchangeStorage storage = new CoExchangeStorageClass();
            storages.Add(storage);
            SetScriptEvent(storage, ResourceStrings.StringTable.GetString(5608), ResourceStrings.StringTable.GetString(5644));
            if (!TryWriteStorage(exchangeImporter, storage, ResourceStrings.StringTable.GetString(6696)))
            {
                return false;
            }

            if (0 < CountGroups(scripts))
            {
                if (!TryWriteStorage(exchangeImporter, storage, JoinThree(ResourceStrings.StringTable.GetString(414), prefix, ResourceStrings.StringTable.GetString(450))))
                {
                    return false;
                }
                foreach (ScriptRegistry.ScriptEntry script in scripts)
                {
                    foreach (ScriptRegistry.EventSlot slot in script.Slots.Values)
                    {
                        if (!TryWriteStorage(exchangeImporter, storage, FormatArgs(JoinThree(ResourceStrings.StringTable.GetString(414), prefix, ResourceStrings.StringTable.GetString(6860)), new object[] { ReplaceText(script.Input, ResourceStrings.StringTable.GetString(1512), ResourceStrings.StringTable.GetString(1518)), slot.FilePosition, slot.Count, slot.Address })))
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
                    if (!TryWriteStorage(exchangeImporter, storage, FormatThree(JoinThree(ResourceStrings.StringTable.GetString(2300), prefix, ResourceStrings.StringTable.GetString(508)), (object)range.Start, (object)range.Length)))
                    {
                        return false;
                    }
                    uint done = 0u;
                    while (done < range.Length)
                    {
                        uint address = range.Start + done;
                        uint size = (range.Length - done >= chunkSize) ? chunkSize : (range.Length - done);
                        if (!TryWriteStorage(exchangeImporter, storage, FormatThree(JoinThree(ResourceStrings.StringTable.GetString(2334), prefix, ResourceStrings.StringTable.GetString(508)), (object)address, (object)size)))
                        {
                            return false;
                        }
                        done += size;
                    }
                }
            }

            return TryWriteStorage(exchangeImporter, storage, ResourceStrings.StringTable.GetString(7034));
        }

        internal static void RaiseErrorEvent(object helper, object args)
        {
            ((ML2Mini.ECUHelper)helper).FireOnError((ML2Mini.ErrorEventArgs)args);
        }

        internal static object GetProtocolResource()
        {
            return (object)ML2Mini.Properties.Resources.GetResourceString12();
        }

        internal static object GetProtocolFromManager(object manager)
        {
            return (object)((CarAPILib.IProtocolManager)manager).Protocol;
        }

        internal static object GetScriptFromProtocol(object protocol)
        {
            return (object)((ECUConfiguratorLib.IProtocol)protocol).Script;
        }

        internal static object GetScriptHost(object script)
        {
            return (object)((ECUConfiguratorLib.IScript)script).ScriptHost;
        }

        internal static object EvaluateScript(object host, object expression, double value)
        {
            return (object)((ScriptAPILib.IScriptHost)host).Evaluate((string)expression, value);
        }

        internal static object ParseXDocument(object text)
        {
            return (object)XDocument.Parse((string)text);
        }

        internal static object GetRootElement(object document)
        {
            return (object)((XDocument)document).Root;
        }

        internal static object ToXName(object name)
        {
            return (object)(XName)(string)name;
        }

        internal static object GetAttribute(object element, object name)
        {
            return (object)((XElement)element).Attribute((XName)name);
        }

        internal static object GetAttributeValue(object attribute)
        {
            return (object)((XAttribute)attribute).Value;
        }

        internal static uint ParseUInt32(object text, int fromBase)
        {
            return (uint)System.Convert.ToUInt32((string)text, fromBase);
        }

        internal static object FormatString(object format, object arg)
        {
            return (object)string.Format((string)format, arg);
        }

        internal static object ConcatStrings(object first, object second)
        {
            return (object)string.Concat((string)first, (string)second);
        }

        internal static void SendMessageText(object registry, object sheet)
        {
            ((RangeRegistry)registry).AddSheet((string)sheet);
        }

        internal static void RequestTransfer(object registry, object first, object second, object third, bool flag1, bool flag2, object fourth)
        {
            ((RangeRegistry)registry).AddColumn((string)first, (string)second, (string)third, flag1, flag2, (string)fourth);
        }

        internal static void ConfigureBlock(object registry, object first, object second, object third, uint value1, uint value2, uint value3)
        {
            ((RangeRegistry)registry).AddRangeLocked((string)first, (string)second, (string)third, value1, value2, value3);
        }

        internal static void SetParameter(object registry, object sheet, object range, uint offset)
        {
            ((RangeRegistry)registry).SetRangeOffset((string)sheet, (string)range, offset);
        }

        internal static void SetFlag(object registry, object sheet, object range, bool locked)
        {
            ((RangeRegistry)registry).SetRangeLocked((string)sheet, (string)range, locked);
        }

        internal static void SetStatusFlags(object registry, bool flag1, bool flag2)
        {
            ((RangeRegistry)registry).SetAllColumnFlags(flag1, flag2);
        }

        internal static object ShowCheckListDialog(object utilities, object title, object caption, object columnWidths, object items, object checkedItems, bool multiSelect, object extra)
        {
            return (object)((ScriptAPILib.IScriptUtilities)utilities).ShowCheckList((string)title, (string)caption, columnWidths, items, checkedItems, multiSelect, (string)extra);
        }

        internal static bool IsEmptyString(object text)
        {
            return string.IsNullOrEmpty((string)text);
        }

        internal static object SplitString(object text, object separators)
        {
            return (object)((string)text).Split((char[])separators);
        }

        internal static void SetOptions(object registry, object sheets)
        {
            ((RangeRegistry)registry).RemoveSheetsExcept((string[])sheets);
        }

        internal static int CountItems(object list)
        {
            return ((List<RangeList.RangeEntry>)list).Count;
        }

        internal static int CountGroups(object list)
        {
            return ((List<ScriptRegistry.ScriptEntry>)list).Count;
        }

        internal static void SetScriptEvent(object storage, object name, object script)
        {
            ((IExchangeStorage)storage).SetScriptEventByName((string)name, (string)script);
        }

        internal static bool TryWriteStorage(object importer, object storage, object script)
        {
            return ((ExchangeImporter)importer).ImportScript((IExchangeStorage)storage, (string)script);
        }

        internal static object JoinThree(object first, object second, object third)
        {
            return (object)string.Concat((string)first, (string)second, (string)third);
        }

        internal static object FormatThree(object format, object arg0, object arg1)
        {
            return (object)string.Format((string)format, arg0, arg1);
        }

        internal static object JoinStrings(object parts)
        {
            return (object)string.Concat((string[])parts);
        }

        internal static object FormatArgs(object format, object args)
        {
            return (object)string.Format((string)format, (object[])args);
        }

        internal static object ReplaceText(object text, object oldValue, object newValue)
        {
            return (object)((string)text).Replace((string)oldValue, (string)newValue);
        }

        internal static object JoinFour(object first, object second, object third, object fourth)
        {
            return (object)string.Concat((string)first, (string)second, (string)third, (string)fourth);
        }

        internal static long GetFileLength(object file)
        {
            return ((FileInfo)file).Length;
        }

        internal static void ConfigureTransfer(object registry, object column, bool flag1, bool flag2)
        {
            ((RangeRegistry)registry).SetColumnFlags((string)column, flag1, flag2);
        }

        internal static System.Windows.Forms.DialogResult ShowMessage(object text)
        {
            return System.Windows.Forms.MessageBox.Show((string)text);
        }
    }
}
