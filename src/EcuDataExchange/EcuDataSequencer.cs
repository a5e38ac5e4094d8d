using System.Collections.Generic;
using System.Windows.Forms;
using CarExchangeStorageLib;
using ML2Mini;

namespace EcuDataExchange
{
    /// <summary>
    /// Writes the flash of an ME17.9.71 ECU: a 1 MB image, the blocks after the boot block erased, downloaded
    /// and checked as for the ME17.9.7.
    /// </summary>
    internal class EcuDataSequencer : EcuProtocol4.EcuWriteProtocol2
    {
        private const int ImageSize = 0x100000;

        public EcuDataSequencer(ECUType type)
            : base(type)
        {
        }

        public override string GetProtocolData()
        {
            return ML2Mini.Properties.Resources.GetME17_9_71_Protocol();
        }

        public override bool GenerateWriteSequence(ref List<IExchangeStorage> storages, byte[] ecuData, object param)
        {
            if (storages == null)
            {
                return false;
            }
            if (ecuData.Length != ImageSize)
            {
                MessageBox.Show(string.Format("The ME17.9.71 file must have {0} bytes, this one has {1}.", ImageSize, ecuData.Length), "Notice");
                return false;
            }
            storages.Add(new CoExchangeStorageClass());
            IExchangeStorage storage = storages[0];
            return AddBlockWrite(storage, ecuData, 0xA0008000, 0xA0013FFF, 0xA0013FFF, ecuData, 0x8000, 0xF0, true, true, 15000.0, 15000.0)
                && AddBlockWrite(storage, ecuData, 0xA0020000, 0xA003FFFF, 0xA003FFFF, ecuData, 0x20000, 0xF0, true, true, 15000.0, 15000.0)
                && AddBlockWrite(storage, ecuData, 0xA0040000, 0xA00FFFFF, 0xA00FFFFF, ecuData, 0x40000, 0xF0, true, true, 15000.0, 15000.0);
        }
    }
}
