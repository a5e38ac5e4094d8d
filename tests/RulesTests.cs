using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using CarExchangeStorageLib;
using Xunit;
using static ML2Mini.Tests.HelperTests;

namespace ML2Mini.Tests
{
    /// <summary>The rules that the sequences rest on: the importer's script text, the range list, the registry's bindings and the address checks.</summary>
    public class RulesTests
    {
        private static ExchangeImportKit.ExchangeImporter Importer()
        {
            return new ExchangeImportKit.ExchangeImporter(new Kwp2000Exchange.Kwp2000ExchangeBuilder(KWP2000Packet_PacketType.PACKET_TYPE_PHYSICAL_ADDRESSING).StoreExchange);
        }

        [Fact]
        public void ImporterTurnsScriptTextIntoExchanges()
        {
            var storage = new CoExchangeStorageClass();
            Assert.True(Importer().ImportScript(storage, "!OnStart open()\n!OnEnd close()\n> 3E"));
            Assert.True(Importer().ImportScript(storage, "!OnStart open()\n"));
            Assert.True(Importer().ImportScript(storage, "> 10 85\n< 85\n> 23 0A0000 1000\n< \n!OnResponse a\n!OnResponse b\n> 82"));
            Assert.Equal(new[] { "3E ", "10 85 > 50 85", "*23 0A00001000 > 63 ", "82 " }, Exchanges(storage));
            string xml = ((MSXML2.DOMNodeClass)storage.xmlData).Node.OuterXml;
            Assert.Contains("<scriptable><event name=\"OnResponse\">a\nb</event><exchange><request type=\"Packet_KWP2000\" sid=\"23\"", xml);
            Assert.StartsWith("<sequence><event name=\"OnStart\">open()\nopen()</event><event name=\"OnEnd\">close()</event><exchange>", xml);
        }

        [Theory]
        [InlineData("> 1")]
        [InlineData("> 10 8G")]
        [InlineData("> ")]
        [InlineData("< 85")]
        [InlineData("> 10\nwhat")]
        public void ImporterRefusesMalformedText(string script)
        {
            Assert.False(Importer().ImportScript(new CoExchangeStorageClass(), script));
        }

        [Fact]
        public void RangeListJoinsOverlappingAndAdjacentRangesInOrder()
        {
            var list = new RangeSets.RangeList();
            list.Add(0x300, 0x100);
            list.Add(0x000, 0x100);
            list.Add(0x100, 0x80);
            list.Add(0x2F0, 0x20);
            list.Add(0x500, 0x10);
            list.Add(0x000, 0x600);
            list.Add(0x700, 0x10);
            Assert.Equal(new[] { "0-600", "700-10" }, list.ranges.Select(r => r.Start.ToString("X") + "-" + r.Length.ToString("X")));
        }

        [Fact]
        public void RegistryBindsOnlyChosenColumnsAndActiveSlots()
        {
            var registry = new SheetRanges.RangeRegistry();
            registry.AddSheet("S");
            registry.AddColumn("S", "A", "", true, true, "");
            registry.AddColumn("S", "B", ".b", true, false, "");
            registry.AddColumn("S", "C", ".c", true, true, "");
            registry.AddRange("S", "A", "x", 0, 0x000, 0x100, true);
            registry.AddRange("S", "A", "y", 0x100, 0x100, 0x100, false);
            registry.AddRange("S", "B", "x", 0, 0x800, 0x100, true);
            registry.AddRange("S", "C", "x", 0, 0x080, 0x100, true);
            Assert.Throws<Exception>(() => registry.AddColumn("S", "A", "", true, true, ""));
            Assert.Throws<Exception>(() => registry.AddRange("S", "Z", "x", 0, 0, 1, true));
            Assert.Throws<Exception>(() => registry.SetColumnFlags("A", false, true));

            registry.CollectBindings("S", "f", out RangeSets.RangeList ranges, out List<ScriptCatalog.ScriptRegistry.ScriptEntry> entries);
            Assert.Equal(new[] { 0u, 0x180u }, new[] { ranges.ranges.Single().Start, ranges.ranges.Single().Length });
            Assert.Equal(new[] { "A:f:f:x", "C:f:f.c:x" }, entries.Select(e => e.Name + ":" + e.Input + ":" + e.Output + ":" + string.Join(",", e.Slots.Keys)));

            registry.CollectBindings("T", "f", out ranges, out entries);
            Assert.Empty(ranges.ranges);
            Assert.Empty(entries);
        }

        private class TraceLines : TraceListener
        {
            public readonly List<string> Lines = new List<string>();
            public override void Write(string message) { }
            public override void WriteLine(string message) { Lines.Add(message); }
        }

        [Theory]
        [InlineData(typeof(EcuProtocol.EcuWriteSequencer), "EraseMemory", 0u, 851968u)]
        [InlineData(typeof(EcuProtocol.EcuWriteSequencer), "EraseMemory", 32768u, 40000u)]
        [InlineData(typeof(EcuProtocol4.EcuWriteProtocol2), "AddEraseRoutine", 0x9FFFFFFFu, 0xA0000010u)]
        [InlineData(typeof(EcuProtocol4.EcuWriteProtocol2), "AddDownloadCheck", 0xA0000010u, 0xA0000000u)]
        public void RangeOutsideTheEcuMemoryGivesFalseAndItsMessage(Type type, string method, uint begin, uint end)
        {
            var helper = Activator.CreateInstance(type, ECUHelper.ECUType.Undefined);
            var storage = new CoExchangeStorageClass();
            var trace = new TraceLines();
            Trace.Listeners.Add(trace);
            try
            {
                object[] args = method == "AddDownloadCheck" ? new object[] { storage, begin, end, new byte[16], 0u, false, 1.0 } : new object[] { storage, begin, end, 1.0 };
                Assert.False((bool)Ui.Call(helper, method, args));
            }
            finally
            {
                Trace.Listeners.Remove(trace);
            }
            Assert.Equal(0u, storage.count);
            Assert.Equal(new[] { ResourceStrings.StringTable.GetString(4548) }, trace.Lines);
        }

        [Fact]
        public void ProtocolThatCannotBeReadIsNotLoaded()
        {
            var api = new CarAPIUtilities.CarAPIUtilities();
            Ui.Run(() => Assert.False(new ECUHelper(ECUHelper.ECUType.Undefined).LoadProtocol(api)));
            Assert.Null(api.protocolManager.Protocol);
        }
    }
}
