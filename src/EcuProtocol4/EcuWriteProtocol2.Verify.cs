using System.Runtime.CompilerServices;
using CarExchangeStorageLib;
using ML2Mini;

namespace EcuProtocol4
{
    internal partial class EcuWriteProtocol2 : ECUHelper
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public EcuWriteProtocol2(ECUType type)
            : base(type)
        {
        }

        // The check after a download: the erase's result when asked for, then the CRC-32 of the block
        // computed by the ECU against the file's
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool AddDownloadCheck(IExchangeStorage storage, uint beginAddress, uint endAddress, byte[] data, uint dataOffset, bool checkErase, double responseTimeout)
        {
            if (!IsAddressRangeValid(beginAddress, endAddress))
            {
                return false;
            }
            if (checkErase && !AddRoutineResult(storage, 2, responseTimeout))
            {
                return false;
            }
            uint checksum = EcuProtocol.EcuWriteSequencer.ComputeCrc32(data, dataOffset, endAddress - beginAddress + 1);
            byte[] routineData = new byte[] { 1, GetByte(beginAddress, 2), GetByte(beginAddress, 1), GetByte(beginAddress, 0), GetByte(endAddress, 2), GetByte(endAddress, 1), GetByte(endAddress, 0),
                GetByte(checksum, 3), GetByte(checksum, 2), GetByte(checksum, 1), GetByte(checksum, 0) };
            if (!AddPacket(storage, 0x31, routineData, new byte[] { 1 }, false))
            {
                return false;
            }
            return AddRoutineResult(storage, 1, responseTimeout);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool AddRoutineResult(IExchangeStorage storage, byte routine, double timeout)
        {
            if (!AddPacket(storage, 0x33, new byte[] { routine }, new byte[] { routine }, true))
            {
                return false;
            }
            IScriptableExchangeData item = (IScriptableExchangeData)storage.get_Items(storage.count - 1);
            item.SetScriptEventByName(ResourceStrings.StringTable.GetString(4316), ResourceStrings.StringTable.GetString(4344) + timeout + ResourceStrings.StringTable.GetString(4438));
            item.SetScriptEventByName(ResourceStrings.StringTable.GetString(4444), ResourceStrings.StringTable.GetString(9990));
            return true;
        }
    }
}
