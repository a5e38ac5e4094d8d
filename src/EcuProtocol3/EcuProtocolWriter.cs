using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Strings = ResourceStrings.StringTable;

namespace EcuProtocol3
{
    /// <summary>
    /// Reads and writes an M74 CAN ECU over ISO-TP: read as for the M74.5; write a whole image (program and
    /// data, the protected block kept) or the data alone.
    /// </summary>
    class EcuProtocolWriter : EcuProtocol5.EcuReadWriteProtocol
    {
        public EcuProtocolWriter(ML2Mini.ECUHelper.ECUType type)
            : base(type)
        {
        }

        public override string GetProtocolData()
        {
            return ML2Mini.Properties.Resources.GetM74_CAN_Protocol();
        }

        public override bool GenerateWriteSequence(ref List<CarExchangeStorageLib.IExchangeStorage> sequences, byte[] source, object targetFileName)
        {
            if (sequences == null)
                return false;

            long fileLength = new FileInfo((string)targetFileName).Length;
            registry.SetRangeLocked(Strings.GetString(64), Strings.GetString(5498), false);
            registry.SetAllColumnFlags(false, false);
            if (fileLength == imageSize)
            {
                registry.SetColumnFlags(Strings.GetString(64), true, true);
                registry.SetColumnFlags(Strings.GetString(116), true, true);
                registry.SetRangeOffset(Strings.GetString(116), Strings.GetString(104), dataEnd - dataStart);
            }
            else if (fileLength == dataSize)
            {
                registry.SetColumnFlags(Strings.GetString(116), true, true);
                registry.SetRangeOffset(Strings.GetString(116), Strings.GetString(104), 0u);
            }
            else
            {
                MessageBox.Show(string.Format("The M74 CAN file must have {0} bytes (whole image) or {1} bytes (data), this one has {2}.", imageSize, dataSize, fileLength), "Notice");
                return false;
            }
            return AddWriteExchange(ref sequences, registry, (string)targetFileName, Strings.GetString(64), 32768u, 4096u);
        }
    }
}
