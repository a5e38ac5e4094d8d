using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Strings = ResourceStrings.StringTable;

namespace EcuProtocols
{
    /// <summary>
    /// Reads and writes an unprotected M86 ECU: read as for the M86; write a whole image, the protected block
    /// included, since nothing guards it.
    /// </summary>
    class EcuProtocolSequencer : EcuProtocol5.EcuReadWriteProtocol
    {
        public EcuProtocolSequencer(ML2Mini.ECUHelper.ECUType type)
            : base(type)
        {
        }

        public override string GetProtocolData()
        {
            return ML2Mini.Properties.Resources.GetM86_Protocol();
        }

        public override bool GenerateWriteSequence(ref List<CarExchangeStorageLib.IExchangeStorage> sequences, byte[] source, object targetFileName)
        {
            if (sequences == null)
                return false;

            long fileLength = new FileInfo((string)targetFileName).Length;
            if (fileLength != imageSize)
            {
                MessageBox.Show(string.Format("The M86 unprotected file must have {0} bytes, this one has {1}.", imageSize, fileLength), "Notice");
                return false;
            }
            registry.SetRangeLocked(Strings.GetString(64), Strings.GetString(5498), true);
            registry.SetAllColumnFlags(false, false);
            registry.SetColumnFlags(Strings.GetString(64), true, true);
            registry.SetColumnFlags(Strings.GetString(116), true, true);
            registry.SetRangeOffset(Strings.GetString(116), Strings.GetString(104), dataEnd - dataStart);
            return AddWriteExchange(ref sequences, registry, (string)targetFileName, Strings.GetString(64), 32768u, 4096u);
        }
    }
}
