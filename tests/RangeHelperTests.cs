using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using CarExchangeStorageLib;
using Xunit;
using Strings = ResourceStrings.StringTable;
using static ML2Mini.Tests.HelperTests;

namespace ML2Mini.Tests
{
    /// <summary>The helpers that build their sequences from the protocol's layout through the range registry,
    /// the check-list and the exchange importer.</summary>
    public class RangeHelperTests
    {
        private static List<string> Run(ECUHelper.ECUType type, System.Func<ECUHelper, List<IExchangeStorage>> build, System.Func<string, bool> check = null)
        {
            List<string> exchanges = null;
            Ui.WithForm(form => exchanges = build(Helper(form, type)).SelectMany(Exchanges).ToList(), null, check);
            return exchanges;
        }

        private static string Xml(ECUHelper.ECUType type, string file)
        {
            string xml = null;
            Ui.WithForm(form => xml = ((MSXML2.DOMNodeClass)Read(Helper(form, type), file).Single().xmlData).Node.OuterXml);
            return xml;
        }

        [Theory]
        [InlineData(ECUHelper.ECUType.M74_5, 128 + 4, null, "000000")]
        [InlineData(ECUHelper.ECUType.M75, 16 + 3, "Calibration", "070000")]
        [InlineData(ECUHelper.ECUType.Delphi_MT05_opdot2, 512 + 6, null, "000000")]
        [InlineData(ECUHelper.ECUType.Delphi_HV240, 128 + 4, "Calibration", "030000")]
        public void ReadsTheAreasTickedInTheCheckList(ECUHelper.ECUType type, int count, string ticked, string first)
        {
            var exchanges = Run(type, helper => Read(helper, "/tmp/dump.bin"), ticked == null ? null : (System.Func<string, bool>)(name => name == ticked));
            Assert.Equal(count, exchanges.Count);
            Assert.Equal(first, exchanges.First(x => x.StartsWith("*23")).Substring(4, 6));
            Assert.Equal(new[] { "Read from the ECU" }, Ui.Dialogs.Skip(1));
        }

        [Fact]
        public void ReadSavesEachColumnToItsFile()
        {
            string xml = Xml(ECUHelper.ECUType.M74_5_CAN, "/tmp/dump.bin");
            Assert.Contains("<request type=\"Packet_ISOTP\" sid=\"23\" data=\"0700001000\" />", xml);
            Assert.Contains("<event name=\"OnRequest\">slots()\nslot(0, 000000, 65536, 0)\nslot(1, 010000, 393216, 65536)\nbuffer(\"Flash\").save(\"/tmp/dump.bin\")</event>", xml);
            Assert.Contains("<event name=\"OnRequest\">slots()\nslot(0, 070000, 65536, 0)\nbuffer(\"Flash\").save(\"/tmp/dump.bin.cal\")</event>", xml);
        }

        [Theory]
        [InlineData(ECUHelper.ECUType.M74_5, 0x80000, "*31 FF00010000008000", 12 + 96)]
        [InlineData(ECUHelper.ECUType.M74_5_Repair, 0x80000, "*31 FF00000000008000", 14 + 112)]
        [InlineData(ECUHelper.ECUType.Mikas12, 0x70000, "*31 FF00010000008000", 12 + 96)]
        [InlineData(ECUHelper.ECUType.M86_Protect, 0x10000, "*31 FF00070000008000", 2 + 16)]
        [InlineData(ECUHelper.ECUType.M74_5_CAN, 0x80001, "*31 FF00010000008000", 12 + 96)]
        [InlineData(ECUHelper.ECUType.M74_5, 0x10100, "*31 FF00070000008000", 2 + 16)]
        [InlineData(ECUHelper.ECUType.Delphi_MT05_opdot2, 0x40000, "*31 FF00008000028000", 1 + 0x28000 / 0x80)]
        [InlineData(ECUHelper.ECUType.Delphi_MR140_Repair, 0x40000, "*31 FF00000000030000", 1 + 0x30000 / 0x80)]
        [InlineData(ECUHelper.ECUType.Delphi_HV240, 0x10000, "*31 FF00030000010000", 1 + 0x10000 / 0x80)]
        [InlineData(ECUHelper.ECUType.M74_orCAN, 0x80000, "*31 FF00010000008000", 14 + 112)]
        [InlineData(ECUHelper.ECUType.M86_NoProtect, 0x80000, "*31 FF00000000008000", 16 + 128)]
        [InlineData(ECUHelper.ECUType.Delphi_MR140, 0x30000, "*31 FF00008000028000", 1 + 0x28000 / 0x80)]
        public void WritesTheAreasThatTheFileSizeSelects(ECUHelper.ECUType type, int size, string firstErase, int erasesAndWrites)
        {
            string file = TempFile(size);
            var exchanges = Run(type, helper => Write(helper, file));
            Assert.Equal(firstErase, exchanges.First(x => x.StartsWith("*31 FF00") && !x.StartsWith("*31 FF00C00F00")).Substring(0, 20));
            Assert.Equal(erasesAndWrites, exchanges.Count(x => (x.StartsWith("*31 FF00") && !x.StartsWith("*31 FF00C00F00")) || x.StartsWith("*36")));
            Assert.Contains(exchanges, x => x.StartsWith("11 01"));
        }

        [Theory]
        [InlineData(ECUHelper.ECUType.M74_5, 1000, null)]
        [InlineData(ECUHelper.ECUType.M74_orCAN, 0x70000, "The M74 CAN file must have 524288 bytes (whole image) or 65536 bytes (data), this one has 458752.")]
        [InlineData(ECUHelper.ECUType.M86_NoProtect, 0x10000, "The M86 unprotected file must have 524288 bytes, this one has 65536.")]
        [InlineData(ECUHelper.ECUType.Delphi_MT05_opdot2, 1000, null)]
        [InlineData(ECUHelper.ECUType.Delphi_HV240_Repair, 0x40001, null)]
        [InlineData(ECUHelper.ECUType.ME17_9_71, 0x80000, "The ME17.9.71 file must have 1048576 bytes")]
        public void WrongFileSizeIsRefusedWithItsMessage(ECUHelper.ECUType type, int size, string message)
        {
            string file = TempFile(size);
            Ui.WithForm(form => Write(Helper(form, type), file, false));
            Assert.Equal(2, Ui.Dialogs.Count);
            Assert.StartsWith(message ?? Strings.GetString(10918).Substring(0, 30), Ui.Dialogs[1]);
        }

        [Fact]
        public void WriteOfTwoAreasLoadsEverySlotFromTheFile()
        {
            string file = TempFile(0x80000), xml = null;
            Ui.WithForm(form => xml = ((MSXML2.DOMNodeClass)Write(Helper(form, ECUHelper.ECUType.M74_5), file).Single().xmlData).Node.OuterXml, null, name => true);
            Assert.Contains("<event name=\"OnRequest\">buffer(\"Flash\").clear()\nbuffer(\"Flash\").load(\"" + file + "\", 65536, 393216, 65536)\nbuffer(\"Flash\").load(\"" + file + "\", 458752, 65536, 458752)</event>", xml);
        }

        [Fact]
        public void DelphiReadAfterAWriteReadsTheWholeProgram()
        {
            string file = TempFile(0x40000);
            var exchanges = Run(ECUHelper.ECUType.Delphi_MT05_opdot2, helper => { Write(helper, file); return Read(helper, "/tmp/dump.bin"); }, name => name == "Flash");
            var reads = exchanges.Where(x => x.StartsWith("*23")).ToList();
            Assert.Equal(0x30000 / 0x200, reads.Count);
            Assert.Equal("000000", reads[0].Substring(4, 6));
        }

        [Fact]
        public void Me17971WritesTheBlocksAfterTheBootWithEraseAndCrcChecks()
        {
            string file = TempFile(0x100000);
            var exchanges = Run(ECUHelper.ECUType.ME17_9_71, helper => Write(helper, file));
            Assert.Equal(new[] { "*31 02008000013FFF", "*31 0202000003FFFF", "*31 020400000FFFFF" }, exchanges.Where(x => x.StartsWith("*31 02")).Select(x => x.Substring(0, 18)));
            Assert.Equal(3, exchanges.Count(x => x.StartsWith("31 01")));
            Assert.Equal(6, exchanges.Count(x => x == "*33 02 > 73 02"));
        }
    }
}
