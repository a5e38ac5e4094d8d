/*
 * Builds KWP2000 flash-write sequences for several ME17.9.7 engine-control variants by filling
 * IExchangeStorage lists with request/expected-response packets; it sends nothing itself.
 * GenerateWriteSequence picks a variant layout, each layout calls AddBlockWrite once per memory
 * region, and AddBlockWrite chains an erase routine, a download, and an optional verification into
 * the storage in that order. Every address range passes through IsAddressRangeValid, which
 * confines it to 0xA0000000–0xA0FFFFFF. The TRACE symbol is defined here so the Trace.WriteLine
 * call in that check is compiled in whatever the build configuration.
 */
#define TRACE

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using CarExchangeStorageLib;
using ML2Mini;

namespace EcuProtocol4
{
    internal partial class EcuWriteProtocol2 : ECUHelper
    {
        /// <summary>
        /// Advertises writing as the only operation this helper supports.
        /// </summary>
        public override ECUFunctions[] ecuFunctions
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return new ECUFunctions[] { ECUFunctions.Write };
            }
        }

        /// <summary>
        /// Supplies the ME17.9.7 protocol description from the ML2Mini embedded resources; the same
        /// text serves all four variants handled below.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override string GetProtocolData()
        {
            return ML2Mini.Properties.Resources.GetME17_9_7_Protocol();
        }

        /// <summary>
        /// Returns false without touching the list when storages is null or when ecuType is not one
        /// of the four handled variants; param is not used by any path.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool GenerateWriteSequence(ref List<IExchangeStorage> storages, byte[] ecuData, object param)
        {
            if (storages == null)
            {
                return false;
            }
            switch (ecuType)
            {
                case ECUType.ME17_9_7_UAZ_M_ME_E4:
                    return GenerateWriteSequence_ME17_9_7_UAZ_M_ME_E4(ref storages, ecuData);
                case ECUType.ME17_9_7_VAZ:
                    return GenerateWriteSequence_ME17_9_7_VAZ(ref storages, ecuData);
                case ECUType.ME17_9_7_UAZ_ME_E3:
                    return GenerateWriteSequence_ME17_9_7_ME_E3(ref storages, ecuData);
                case ECUType.ME17_9_7_UAZ_M_E3:
                    return GenerateWriteSequence_ME17_9_7_M_E3(ref storages, ecuData);
                default:
                    return false;
            }
        }

        /// <summary>
        /// Uses a single storage for three regions, written in the order 0x0000, 0x40000, 0x20000
        /// of the image, with verification on but no erase check; the M_E3 layout below is
        /// identical.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool GenerateWriteSequence_ME17_9_7_VAZ(ref List<IExchangeStorage> storages, byte[] ecuData)
        {
            // storages[0] is the storage just added only when the caller passes an empty list;
            // otherwise the blocks go into whatever storage was already first.
            storages.Add(new CoExchangeStorageClass());
            IExchangeStorage storage = storages[0];
            if (!AddBlockWrite(storage, ecuData, 0xA0000000, 0xA0007FFF, 0xA0007FFF, ecuData, 0, 0xF0, true, false, 15000.0, 15000.0))
            {
                return false;
            }
            if (!AddBlockWrite(storage, ecuData, 0xA0040000, 0xA00FFFFF, 0xA00FFFFF, ecuData, 0x40000, 0xF0, true, false, 15000.0, 15000.0))
            {
                return false;
            }
            if (!AddBlockWrite(storage, ecuData, 0xA0020000, 0xA003FFFF, 0xA003FFFF, ecuData, 0x20000, 0xF0, true, false, 15000.0, 15000.0))
            {
                return false;
            }
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool GenerateWriteSequence_ME17_9_7_M_E3(ref List<IExchangeStorage> storages, byte[] ecuData)
        {
            storages.Add(new CoExchangeStorageClass());
            IExchangeStorage storage = storages[0];
            if (!AddBlockWrite(storage, ecuData, 0xA0000000, 0xA0007FFF, 0xA0007FFF, ecuData, 0, 0xF0, true, false, 15000.0, 15000.0))
            {
                return false;
            }
            if (!AddBlockWrite(storage, ecuData, 0xA0040000, 0xA00FFFFF, 0xA00FFFFF, ecuData, 0x40000, 0xF0, true, false, 15000.0, 15000.0))
            {
                return false;
            }
            if (!AddBlockWrite(storage, ecuData, 0xA0020000, 0xA003FFFF, 0xA003FFFF, ecuData, 0x20000, 0xF0, true, false, 15000.0, 15000.0))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Unlike the other layouts, the first region is erased up to 0xA0013FFF but written only
        /// up to 0xA0012FFF: the download covers 0xA0012FFF − 0xA0008000 + 1 = 0xB000 bytes while
        /// the erase spans 0xC000. All four blocks also pass checkErase as true.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool GenerateWriteSequence_ME17_9_7_ME_E3(ref List<IExchangeStorage> storages, byte[] ecuData)
        {
            storages.Add(new CoExchangeStorageClass());
            IExchangeStorage storage = storages[0];
            if (!AddBlockWrite(storage, ecuData, 0xA0008000, 0xA0013FFF, 0xA0012FFF, ecuData, 0x8000, 0xF0, true, true, 15000.0, 15000.0))
            {
                return false;
            }
            if (!AddBlockWrite(storage, ecuData, 0xA0040000, 0xA00FFFFF, 0xA00FFFFF, ecuData, 0x40000, 0xF0, true, true, 15000.0, 15000.0))
            {
                return false;
            }
            if (!AddBlockWrite(storage, ecuData, 0xA0000000, 0xA0007FFF, 0xA0007FFF, ecuData, 0, 0xF0, true, true, 15000.0, 15000.0))
            {
                return false;
            }
            if (!AddBlockWrite(storage, ecuData, 0xA0020000, 0xA003FFFF, 0xA003FFFF, ecuData, 0x20000, 0xF0, true, true, 15000.0, 15000.0))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Puts each of the four regions into its own storage, indexed 0 to 3 in the order added,
        /// and uses a 3000 response timeout for the verification step instead of 15000.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool GenerateWriteSequence_ME17_9_7_UAZ_M_ME_E4(ref List<IExchangeStorage> storages, byte[] ecuData)
        {
            storages.Add(new CoExchangeStorageClass());
            if (!AddBlockWrite(storages[0], ecuData, 0xA0008000, 0xA0013FFF, 0xA0013FFF, ecuData, 0x8000, 0xF0, true, false, 15000.0, 3000.0))
            {
                return false;
            }
            storages.Add(new CoExchangeStorageClass());
            if (!AddBlockWrite(storages[1], ecuData, 0xA0000000, 0xA0007FFF, 0xA0007FFF, ecuData, 0, 0xF0, true, false, 15000.0, 3000.0))
            {
                return false;
            }
            storages.Add(new CoExchangeStorageClass());
            if (!AddBlockWrite(storages[2], ecuData, 0xA0040000, 0xA00FFFFF, 0xA00FFFFF, ecuData, 0x40000, 0xF0, true, false, 15000.0, 3000.0))
            {
                return false;
            }
            storages.Add(new CoExchangeStorageClass());
            if (!AddBlockWrite(storages[3], ecuData, 0xA0020000, 0xA003FFFF, 0xA003FFFF, ecuData, 0x20000, 0xF0, true, false, 15000.0, 3000.0))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// endAddress bounds only the erase, while endNextAddress bounds the download and the
        /// check, so a caller can erase more than it writes. checksumData is accepted but not read.
        /// A false from any step stops the chain, leaving earlier packets already in the storage.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected bool AddBlockWrite(IExchangeStorage storage, byte[] data, uint beginAddress, uint endAddress,
            uint endNextAddress, byte[] checksumData, uint dataOffset, uint maxBlockLength, bool verify, bool checkErase, double sendTimeout, double responseTimeout)
        {
            if (!AddEraseRoutine(storage, beginAddress, endAddress, sendTimeout))
            {
                return false;
            }
            if (!AddDownloadSequence(storage, beginAddress, endNextAddress, data, dataOffset, maxBlockLength))
            {
                return false;
            }
            if (!verify)
            {
                return true;
            }
            return AddDownloadCheck(storage, beginAddress, endNextAddress, data, dataOffset, checkErase, responseTimeout);
        }

        /// <summary>
        /// Adds two scriptable packets: service 0x31 carrying the range to erase, then 0x33 polling
        /// for its result, each expecting a positive response echoing the byte 2.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool AddEraseRoutine(IExchangeStorage storage, uint beginAddress, uint endAddress, double timeout)
        {
            if (!IsAddressRangeValid(beginAddress, endAddress))
            {
                return false;
            }
            // Seven bytes: the value 2, then three bytes each of the begin and end address taken
            // at GetByte positions 2, 1, 0.
            byte[] routineData = new byte[] { 2, GetByte(beginAddress, 2), GetByte(beginAddress, 1), GetByte(beginAddress, 0), GetByte(endAddress, 2), GetByte(endAddress, 1), GetByte(endAddress, 0) };
            if (!AddPacket(storage, 0x31, routineData, new byte[] { 2 }, true))
            {
                return false;
            }
            // The packet just appended is the last item, so count − 1 retrieves it for attaching
            // script events; the timeout is concatenated into one of the event texts.
            IScriptableExchangeData item = (IScriptableExchangeData)storage.get_Items(storage.count - 1);
            item.SetScriptEventByName(ResourceStrings.StringTable.GetString(4316), ResourceStrings.StringTable.GetString(4344) + timeout + ResourceStrings.StringTable.GetString(4438));
            item.SetScriptEventByName(ResourceStrings.StringTable.GetString(7642), ResourceStrings.StringTable.GetString(9956));
            if (!AddPacket(storage, 0x33, new byte[] { 2 }, new byte[] { 2 }, true))
            {
                return false;
            }
            item = (IScriptableExchangeData)storage.get_Items(storage.count - 1);
            item.SetScriptEventByName(ResourceStrings.StringTable.GetString(4444), ResourceStrings.StringTable.GetString(9990));
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool AddDownloadSequence(IExchangeStorage storage, uint beginAddress, uint endAddress, byte[] data, uint dataOffset, uint maxBlockLength)
        {
            // The end address is inclusive: 0xA0007FFF − 0xA0000000 + 1 gives 0x8000 bytes.
            uint blockSize = endAddress - beginAddress + 1;
            if (!IsAddressRangeValid(beginAddress, beginAddress + blockSize))
            {
                return false;
            }
            if (maxBlockLength == 0)
            {
                return false;
            }
            // Chunk lengths above 0xFE are rejected; the 0xF0 used by every layout passes.
            if (maxBlockLength > 0xFE)
            {
                return false;
            }
            // Request download (0x34) payload: three address bytes, byte 3 left zero, then three
            // length bytes; the expected reply carries 0xFE.
            byte[] requestData = new byte[7];
            requestData[0] = GetByte(beginAddress, 2);
            requestData[1] = GetByte(beginAddress, 1);
            requestData[2] = GetByte(beginAddress, 0);
            requestData[4] = GetByte(blockSize, 2);
            requestData[5] = GetByte(blockSize, 1);
            requestData[6] = GetByte(blockSize, 0);
            if (!AddPacket(storage, 0x34, requestData, new byte[] { 0xFE }, false))
            {
                return false;
            }
            int i = 0;
            // Splits the block into transfer-data (0x36) packets of at most maxBlockLength bytes.
            // For 0x8000 bytes at 0xF0 that is 136 full packets of 240 bytes plus a last one of
            // 128.
            while (i < blockSize)
            {
                uint length = blockSize - (uint)i;
                if (length > maxBlockLength)
                {
                    length = maxBlockLength;
                }
                byte[] block = new byte[length];
                // data must hold dataOffset + blockSize bytes or Array.Copy throws; the VAZ block
                // at offset 0x40000 of size 0xC0000 needs an image of at least 0x100000 bytes.
                Array.Copy(data, i + dataOffset, block, 0L, length);
                if (!AddPacket(storage, 0x36, block, new byte[0], false))
                {
                    return false;
                }
                i += (int)length;
            }
            // Closes the download with a transfer-exit (0x37) packet expecting an empty positive
            // response.
            return AddPacket(storage, 0x37, new byte[0], new byte[0], false);
        }

        /// <summary>
        /// Queues an ECU reset (0x11 with sub-byte 1) followed by service 130; passing null as the
        /// second response means that packet gets no expected reply.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool AddResetSequence(IExchangeStorage storage)
        {
            if (!AddPacket(storage, 0x11, new byte[] { 1 }, new byte[] { 1 }, false))
            {
                return false;
            }
            if (!AddPacket(storage, 130, new byte[0], null, false))
            {
                return false;
            }
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool AddPacket(IExchangeStorage storage, byte sid, byte[] data, byte[] responseData, bool scriptable)
        {
            // Scriptable packets are wrapped so script events can later be attached to them, as
            // AddEraseRoutine does right after adding.
            if (scriptable)
            {
                CoScriptableExchangeData item = new CoScriptableExchangeDataClass();
                item.exchangeData = CreateExchangeData(sid, data, responseData);
                storage.AddItem(item);
            }
            else
            {
                storage.AddItem(CreateExchangeData(sid, data, responseData));
            }
            // Returns true unconditionally, so the callers' checks on it never take the false
            // branch.
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private IExchangeData CreateExchangeData(byte sid, byte[] data, byte[] responseData)
        {
            CoExchangeData result = new CoExchangeDataClass();
            CoKWP2000Packet request = new CoKWP2000PacketClass();
            request.KWP2000Type = KWP2000Packet_PacketType.PACKET_TYPE_REQUEST;
            request.SID = sid;
            // A null payload leaves the exchange without a request, and a null responseData leaves
            // it without an expected response.
            if (data != null)
            {
                request.data = data;
                result.Request = request;
            }
            if (responseData != null)
            {
                // The expected reply is derived from the request so it matches its service, then
                // given the caller's payload.
                CoKWP2000Packet response = (CoKWP2000Packet)request.CreateEmptyPositiveResponse();
                response.data = responseData;
                result.Response = response;
            }
            return result;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool IsAddressRangeValid(uint beginAddress, uint endAddress)
        {
            // Both ends must lie in 0xA0000000–0xA0FFFFFF with begin not after end;
            // AddDownloadSequence passes begin + blockSize, one past the inclusive end, so
            // 0xA00FFFFF still checks as 0xA0100000.
            if (beginAddress > endAddress
                || beginAddress < 0xA0000000
                || endAddress < 0xA0000000
                || beginAddress > 0xA0FFFFFF
                || endAddress > 0xA0FFFFFF)
            {
                // Logs a fixed resource message before rejecting the range; the caller only sees
                // false.
                Trace.WriteLine(ResourceStrings.StringTable.GetString(4548));
                return false;
            }
            return true;
        }
    }
}
