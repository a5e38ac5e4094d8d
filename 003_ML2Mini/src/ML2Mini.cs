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
            SetParameter(rangeRegistry, ResourceStrings.StringTable.atFeP0Bu5C(5550), ResourceStrings.StringTable.atFeP0Bu5C(104), 0u);
            SetFlag(rangeRegistry, ResourceStrings.StringTable.atFeP0Bu5C(4708), ResourceStrings.StringTable.atFeP0Bu5C(5498), true);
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
            string chosen = (string)ShowCheckListDialog(utilities, ResourceStrings.StringTable.atFeP0Bu5C(222), ResourceStrings.StringTable.atFeP0Bu5C(268), columnWidths, sheetNames, matchIndices, true, ResourceStrings.StringTable.atFeP0Bu5C(348));
            if (IsEmptyString(chosen))
            {
                return true;
            }
            SetOptions(rangeRegistry, SplitString(chosen, new char[] { '|' }));
            return AppendReadSequence(ref storages, (RangeRegistry)rangeRegistry, (string)selection, ResourceStrings.StringTable.atFeP0Bu5C(64), 512u);
        }

        private bool AppendReadSequence(ref List<IExchangeStorage> storages, RangeRegistry registry, string source, string prefix, uint chunkSize)
        {
            RangeList rangeList = null;
            List<ScriptRegistry.ScriptEntry> scripts = null;
            registry.aajed1Clcv(prefix, source, out rangeList, out scripts);
            if (0 >= CountItems(rangeList.ranges) && 0 >= CountGroups(scripts))
            {
                return true;
            }

            IExchangeStorage storage = new CoExchangeStorageClass();
            storages.Add(storage);
            SetScriptEvent(storage, ResourceStrings.StringTable.atFeP0Bu5C(5608), ResourceStrings.StringTable.atFeP0Bu5C(5644));
            if (!TryWriteStorage(exchangeImporter, storage, ResourceStrings.StringTable.atFeP0Bu5C(5802)))
            {
                return false;
            }

            if (0 < CountItems(rangeList.ranges))
            {
                if (!TryWriteStorage(exchangeImporter, storage, JoinThree(ResourceStrings.StringTable.atFeP0Bu5C(414), prefix, ResourceStrings.StringTable.atFeP0Bu5C(450))))
                {
                    return false;
                }
                foreach (RangeList.RangeEntry range in rangeList.ranges)
                {
                    if (!TryWriteStorage(exchangeImporter, storage, JoinStrings(new string[]
                    {
                        ResourceStrings.StringTable.atFeP0Bu5C(5860),
                        prefix,
                        ResourceStrings.StringTable.atFeP0Bu5C(5906),
                        (string)FormatThree(ResourceStrings.StringTable.atFeP0Bu5C(5954), (object)range.Start, (object)range.Length),
                        ResourceStrings.StringTable.atFeP0Bu5C(5990),
                        prefix,
                        ResourceStrings.StringTable.atFeP0Bu5C(6180),
                        (string)FormatThree(ResourceStrings.StringTable.atFeP0Bu5C(6212), (object)range.Start, (object)(range.Length - 1u)),
                        ResourceStrings.StringTable.atFeP0Bu5C(6342)
                    })))
                    {
                        return false;
                    }
                    uint done = 0u;
                    while (done < range.Length)
                    {
                        uint address = range.Start + done;
                        uint size = (range.Length - done >= chunkSize) ? chunkSize : (range.Length - done);
                        if (!TryWriteStorage(exchangeImporter, storage, FormatThree(JoinThree(ResourceStrings.StringTable.atFeP0Bu5C(476), prefix, ResourceStrings.StringTable.atFeP0Bu5C(508)), (object)address, (object)size)))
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
                    string events = ResourceStrings.StringTable.atFeP0Bu5C(598);
                    int index = 0;
                    foreach (ScriptRegistry.EventSlot slot in script.HuieROwv4L.Values)
                    {
                        events = (string)ConcatStrings(events, FormatArgs(ResourceStrings.StringTable.atFeP0Bu5C(4852), new object[] { (object)index, (object)slot.Offset, (object)slot.Count, (object)slot.Mask }));
                        index++;
                    }
                    if (!TryWriteStorage(exchangeImporter, storage, JoinFour(events, FormatArgs(JoinThree(ResourceStrings.StringTable.atFeP0Bu5C(414), prefix, ResourceStrings.StringTable.atFeP0Bu5C(1182)), new object[0]), ReplaceText(script.Output, ResourceStrings.StringTable.atFeP0Bu5C(1512), ResourceStrings.StringTable.atFeP0Bu5C(1518)), ResourceStrings.StringTable.atFeP0Bu5C(1526))))
                    {
                        return false;
                    }
                }
            }

            return TryWriteStorage(exchangeImporter, storage, ResourceStrings.StringTable.atFeP0Bu5C(1580));
        }

        private bool AppendWriteSequence(ref List<IExchangeStorage> storages, RangeRegistry registry, string source, string prefix, uint chunkSize)
        {
            RangeList rangeList = null;
            List<ScriptRegistry.ScriptEntry> scripts = null;
            registry.aajed1Clcv(prefix, source, out rangeList, out scripts);
            if (0 >= CountItems(rangeList.ranges) && 0 >= CountGroups(scripts))
            {
                return true;
            }

            IExchangeStorage storage = new CoExchangeStorageClass();
            storages.Add(storage);
            SetScriptEvent(storage, ResourceStrings.StringTable.atFeP0Bu5C(5608), ResourceStrings.StringTable.atFeP0Bu5C(5644));
            if (!TryWriteStorage(exchangeImporter, storage, ResourceStrings.StringTable.atFeP0Bu5C(6696)))
            {
                return false;
            }

            if (0 < CountGroups(scripts))
            {
                if (!TryWriteStorage(exchangeImporter, storage, JoinThree(ResourceStrings.StringTable.atFeP0Bu5C(414), prefix, ResourceStrings.StringTable.atFeP0Bu5C(450))))
                {
                    return false;
                }
                foreach (ScriptRegistry.ScriptEntry script in scripts)
                {
                    foreach (ScriptRegistry.EventSlot slot in script.HuieROwv4L.Values)
                    {
                        if (!TryWriteStorage(exchangeImporter, storage, FormatArgs(JoinThree(ResourceStrings.StringTable.atFeP0Bu5C(414), prefix, ResourceStrings.StringTable.atFeP0Bu5C(6860)), new object[] { ReplaceText(script.Input, ResourceStrings.StringTable.atFeP0Bu5C(1512), ResourceStrings.StringTable.atFeP0Bu5C(1518)), slot.Mask, slot.Count, slot.Offset })))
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
                    if (!TryWriteStorage(exchangeImporter, storage, FormatThree(JoinThree(ResourceStrings.StringTable.atFeP0Bu5C(2300), prefix, ResourceStrings.StringTable.atFeP0Bu5C(508)), (object)range.Start, (object)range.Length)))
                    {
                        return false;
                    }
                    uint done = 0u;
                    while (done < range.Length)
                    {
                        uint address = range.Start + done;
                        uint size = (range.Length - done >= chunkSize) ? chunkSize : (range.Length - done);
                        if (!TryWriteStorage(exchangeImporter, storage, FormatThree(JoinThree(ResourceStrings.StringTable.atFeP0Bu5C(2334), prefix, ResourceStrings.StringTable.atFeP0Bu5C(508)), (object)address, (object)size)))
                        {
                            return false;
                        }
                        done += size;
                    }
                }
            }

            return TryWriteStorage(exchangeImporter, storage, ResourceStrings.StringTable.atFeP0Bu5C(7034));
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
