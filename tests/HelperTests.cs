using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using CarExchangeStorageLib;
using Xunit;
using Strings = ResourceStrings.StringTable;

namespace ML2Mini.Tests
{
    /// <summary>The sequences that the helpers which CreateEcuHelper gives build, after their protocol is loaded.</summary>
    public class HelperTests
    {
        // The helper for an entry with its protocol loaded, as ConnectEcu has it
        internal static ECUHelper Helper(ML2Mini form, ECUHelper.ECUType type)
        {
            var helper = (ECUHelper)Ui.Call(form, "CreateEcuHelper", type);
            Assert.True(helper.LoadProtocol(new CarAPIUtilities.CarAPIUtilities()));
            return helper;
        }

        // The exchanges of a storage as "SID data > response data" in hex, scriptable ones marked with '*'
        internal static List<string> Exchanges(IExchangeStorage storage)
        {
            var list = new List<string>();
            for (uint i = 0; i < storage.count; i++)
            {
                object item = storage.get_Items(i);
                var scriptable = item as IScriptableExchangeData;
                var exchange = (IExchangeData)(scriptable != null ? scriptable.exchangeData : item);
                var request = (IPacket)exchange.Request;
                var response = (IPacket)exchange.Response;
                list.Add((scriptable != null ? "*" : "") + (request == null ? "" : Hex(request.SID) + " " + Hex(request.data))
                    + (response == null ? "" : " > " + Hex(response.SID) + " " + Hex(response.data)));
            }
            return list;
        }

        internal static string Hex(params byte[] data) { return BitConverter.ToString(data).Replace("-", ""); }

        internal static string TempFile(int size, byte fill = 0x5A)
        {
            string file = Path.Combine(Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "ML2Mini.Tests", "files")).FullName, Guid.NewGuid() + ".bin");
            File.WriteAllBytes(file, Enumerable.Repeat(fill, size).ToArray());
            return file;
        }

        internal static List<IExchangeStorage> Write(ECUHelper helper, string file, bool expected = true)
        {
            var storages = new List<IExchangeStorage>();
            Assert.Equal(expected, helper.GenerateWriteSequence(ref storages, File.ReadAllBytes(file), file));
            return storages;
        }

        internal static List<IExchangeStorage> Read(ECUHelper helper, string file)
        {
            var storages = new List<IExchangeStorage>();
            Assert.True(helper.GenerateReadSequence(ref storages, file));
            return storages;
        }

        private static void WithHelper(ECUHelper.ECUType type, Action<ECUHelper> action, DialogResult[] answers = null, Func<string, bool> check = null)
        {
            Ui.WithForm(form => action(Helper(form, type)), new[] { DialogResult.OK }.Concat(answers ?? new DialogResult[0]).ToArray(), check);
        }

        private static byte[] Bytes(uint value) { return BitConverter.GetBytes(value).Reverse().ToArray(); }

        private static string Xml(IExchangeStorage storage) { return ((MSXML2.DOMNodeClass)storage.xmlData).Node.OuterXml; }

        [Theory]
        [InlineData(ECUHelper.ECUType.ME17_9_7_VAZ, 1, "*31 02000000007FFF > 71 02")]
        [InlineData(ECUHelper.ECUType.ME17_9_7_UAZ_M_E3, 1, "*31 02000000007FFF > 71 02")]
        [InlineData(ECUHelper.ECUType.ME17_9_7_UAZ_ME_E3, 1, "*31 02008000013FFF > 71 02")]
        [InlineData(ECUHelper.ECUType.ME17_9_7_UAZ_M_ME_E4, 4, "*31 02008000013FFF > 71 02")]
        public void Me1797WritesEraseDownloadAndCrcCheck(ECUHelper.ECUType type, int storageCount, string first)
        {
            string file = TempFile(0x100000);
            WithHelper(type, helper =>
            {
                var storages = Write(helper, file);
                Assert.Equal(storageCount, storages.Count);
                var exchanges = Exchanges(storages[0]);
                Assert.Equal(first, exchanges[0]);
                uint begin = Convert.ToUInt32(exchanges[2].Substring(3, 6), 16), length = Convert.ToUInt32(exchanges[2].Substring(11, 6), 16);
                uint crc = EcuProtocol.EcuWriteSequencer.ComputeCrc32(File.ReadAllBytes(file), begin, length);
                Assert.Equal("36 " + Hex(File.ReadAllBytes(file).Skip((int)begin).Take(0xF0).ToArray()) + " > 76 ", exchanges[3]);
                Assert.Contains("31 01" + exchanges[2].Substring(3, 6) + (begin + length - 1).ToString("X6") + Hex(Bytes(crc)) + " > 71 01", exchanges);
            });
        }

        [Fact]
        public void M797WritesWithCrc32Check()
        {
            Assert.Equal(0xCBF43926u, EcuProtocol.EcuWriteSequencer.ComputeCrc32(System.Text.Encoding.ASCII.GetBytes("123456789"), 0, 9));
            string file = TempFile(851968);
            byte[] image = File.ReadAllBytes(file);
            WithHelper(ECUHelper.ECUType.M7_9_7, helper =>
            {
                var exchanges = Exchanges(Write(helper, file).Single());
                Assert.Equal("*31 020000000CFFFF > 71 02", exchanges[0]);
                Assert.Contains("31 01000000007FFF" + Hex(Bytes(EcuProtocol.EcuWriteSequencer.ComputeCrc32(image, 0, 32768))) + " > 71 01", exchanges);
                Assert.Contains("31 01018000" + "0CFFFF" + Hex(Bytes(EcuProtocol.EcuWriteSequencer.ComputeCrc32(image, 98304, 753664))) + " > 71 01", exchanges);
                Assert.Equal("36 " + Hex(image.Skip(98304).Take(240).ToArray()) + " > 76 ", exchanges[exchanges.IndexOf("34 018000000B8000 > 74 FE") + 1]);
            });
        }

        [Fact]
        public void Ems3132ReadsTheChosenRangeAndWritesWithCrc()
        {
            string file = TempFile(262144);
            WithHelper(ECUHelper.ECUType.EMS3132, helper =>
            {
                var internalOnly = Exchanges(Read(helper, "dump.bin").Single());
                Assert.Equal("*35 8000800030 > 75 8000800030" + new string('0', 100), internalOnly[1]);
                var mask = ((IPacket)((IExchangeData)((IScriptableExchangeData)Read(helper, "dump.bin")[0].get_Items(1)).exchangeData).Response).IsEqualOption_DataVerificationMask;
                Assert.Equal(Hex(Enumerable.Repeat((byte)0xFF, 5).Concat(new byte[50]).ToArray()), Hex(mask));
                Assert.Equal(1 + 682 + 1 + 1, internalOnly.Count);
                var external = Read(helper, "dump.bin").Single();
                Assert.Equal(1 + 4779 + 1, Exchanges(external).Count);
                Assert.Contains("file.save(0x0, 0x40000, \"dump.bin\");", Xml(external));

                var storages = Write(helper, file);
                Assert.Equal(2, storages.Count);
                var writes = Exchanges(storages[1]).Where(x => x.StartsWith("34 81")).ToList();
                Assert.Equal((65520 - 32768) / 48 + 1, writes.Count);
                byte[] request = Enumerable.Range(0, (writes[0].Length - 11) / 2).Select(i => Convert.ToByte(writes[0].Substring(3 + 2 * i, 2), 16)).ToArray();
                ushort crc = X25(new byte[] { 0x34 }.Concat(request.Take(request.Length - 2)).ToArray());
                Assert.Equal(new[] { (byte)crc, (byte)(crc >> 8) }, request.Skip(request.Length - 2));
                Write(helper, TempFile(32751), false);
            }, new[] { DialogResult.Yes, DialogResult.Yes, DialogResult.No, DialogResult.No });
            Assert.Equal(new[] { Strings.GetString(19402), Strings.GetString(19402), Strings.GetString(19402), Strings.GetString(4234), Strings.GetString(19864) }, Ui.Dialogs.Skip(1));
        }

        private static ushort X25(byte[] data)
        {
            ushort crc = 0xFFFF;
            foreach (byte b in data)
                for (int i = 0, v = b; i < 8; i++, v >>= 1)
                    crc = (ushort)(((crc ^ v) & 1) != 0 ? (crc >> 1) ^ 0x8408 : crc >> 1);
            return (ushort)~crc;
        }

        [Fact]
        public void M798WritesOverIsoTpWithSizeCheckAndPatchQuestion()
        {
            WithHelper(ECUHelper.ECUType.M7_9_8, helper =>
            {
                Write(helper, TempFile(1000), false);
                var plain = Write(helper, TempFile(851968, 0xFF)).Single();
                Assert.Equal(new[] { "*31 0100 > 71 01", "34 0A0000" + "00020000 > 74 FE" }, Exchanges(plain).Take(2));
                Assert.Equal("11 01 > 51 ", Exchanges(plain).Last());
                var request = (IISOTPPacket)((IExchangeData)plain.get_Items(1)).Request;
                Assert.Equal(0x7E0, request.TargetAddress);
                var patched = Write(helper, TempFile(851968)).Single();
                Assert.Equal(new[] { "*31 0001", "*31 0002", "*31 0100", "*31 0000" }, Exchanges(patched).Where(x => x.StartsWith("*31")).Select(x => x.Substring(0, 8)));
                var unsure = Write(helper, TempFile(851968)).Single();
                Assert.Equal(new[] { "*31 0100" }, Exchanges(unsure).Where(x => x.StartsWith("*31")).Select(x => x.Substring(0, 8)));
            }, new[] { DialogResult.OK, DialogResult.Yes, DialogResult.No });
            Assert.Equal("Turn off patch mode to write the 1 MB binaries", Ui.Dialogs[1]);
            Assert.StartsWith("Patch file for M7.98", Ui.Dialogs[2]);
        }
    }
}
