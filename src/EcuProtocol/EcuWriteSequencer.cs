/*
 * Records, as a list of KWP2000 exchanges, the steps that reflash an ECU image. The steps are:
 * erase 0–851967, download and CRC-check the low region 0–32767, then download and CRC-check the
 * high region 98304–851967. GenerateWriteSequence fixes this order, and EraseMemory, WriteMemory
 * and VerifyChecksum each append exchanges to one IExchangeStorage through the shared
 * exchangeBuilder, returning false at the first refused step. The static wrappers cast their
 * object arguments back to concrete types, so a wrong type throws InvalidCastException. TRACE is
 * defined so the Trace.WriteLine call in WriteTrace is compiled in.
 */
#define TRACE
using CarExchangeStorageLib;
using ECUConfiguratorLib;
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Runtime.Versioning;
using ML2Mini;
namespace EcuProtocol
{
    internal class EcuWriteSequencer : ECUHelper
    {
        /// <summary>
        /// Kwp2000ExchangeBuilder held as object and cast back in SendProtocolCommand; every
        /// exchange this class records goes through it.
        /// </summary>
        object exchangeBuilder;

        public EcuWriteSequencer(ECUType type)
            : base(type)
        {
            exchangeBuilder = new Kwp2000Exchange.Kwp2000ExchangeBuilder(KWP2000Packet_PacketType.PACKET_TYPE_PHYSICAL_ADDRESSING);
        }
        /// <summary>
        /// Only Write is offered, so this helper is used for writing and nothing else.
        /// </summary>
        public override ECUHelper.ECUFunctions[] ecuFunctions
        {
            get
            {
                return new ECUHelper.ECUFunctions[] { ECUHelper.ECUFunctions.Write };
            }
        }
        public override string GetProtocolData()
        {
            return (string)LoadProtocolResource();
        }

        /// <summary>
        /// Returns false for a null list or on the first failed step; exchanges recorded before the
        /// failure stay in the storage.
        /// </summary>
        public override bool GenerateWriteSequence(ref List<IExchangeStorage> exchanges, byte[] image, object options)
        {
            if (exchanges == null)
            {
                return false;
            }
            exchanges.Add(new CoExchangeStorageClass());
            // Index 0 is the storage added just above only when the list arrived empty.
            IExchangeStorage storage = exchanges[0];
            // Passes IsValidRange even though it spans the 32768–98303 gap, because only its
            // endpoints are checked: start 0 < 32768 and end 851967 ≥ 98304.
            if (!EraseMemory(storage, 0u, 851967u, 15000.0))
            {
                return false;
            }
            if (!WriteMemory(storage, 0u, 32767u, image, 0u, 240u))
            {
                return false;
            }
            if (!VerifyChecksum(storage, 0u, 32767u, image, 0u))
            {
                return false;
            }
            // Image offset equals the address, so the image is laid out as a full address-space
            // copy and must hold at least 851968 bytes.
            if (!WriteMemory(storage, 98304u, 851967u, image, 98304u, 240u))
            {
                return false;
            }
            return VerifyChecksum(storage, 98304u, 851967u, image, 98304u);
        }

        bool EraseMemory(IExchangeStorage storage, uint start, uint end, double timeout)
        {
            if (!IsValidRange(start, end))
            {
                return false;
            }
            // Leading 2 selects the erase variant, followed by three bytes of start and three of
            // end taken by GetByte with indices 2, 1, 0.
            byte[] request = new byte[7] { 2, GetByte(start, 2), GetByte(start, 1), GetByte(start, 0), GetByte(end, 2), GetByte(end, 1), GetByte(end, 0) };
            if (!SendProtocolCommand(exchangeBuilder, storage, 49, request, new byte[1] { 2 }, true))
            {
                return false;
            }
            IScriptableExchangeData item = (IScriptableExchangeData)GetItem(storage, GetItemCount(storage) - 1u);
            // The timeout is only formatted into the script text attached to the last stored
            // exchange; nothing here waits on it.
            SetScriptEvent(item, ResourceStrings.StringTable.GetString(4316), ConcatStrings(ResourceStrings.StringTable.GetString(4344), timeout, ResourceStrings.StringTable.GetString(4438)));
            if (!SendProtocolCommand(exchangeBuilder, storage, 51, new byte[1] { 2 }, new byte[1] { 2 }, true))
            {
                return false;
            }
            item = (IScriptableExchangeData)GetItem(storage, GetItemCount(storage) - 1u);
            SetScriptEvent(item, ResourceStrings.StringTable.GetString(4444), ResourceStrings.StringTable.GetString(4472));
            return true;
        }

        bool WriteMemory(IExchangeStorage storage, uint start, uint end, byte[] image, uint imageOffset, uint blockSize)
        {
            // Length is inclusive; for 0–32767 it is 32768.
            uint length = end - start + 1u;
            if (!IsValidRange(start, end))
            {
                return false;
            }
            // Block size must be 1..254.
            if (blockSize == 0u)
            {
                return false;
            }
            if (blockSize > 254u)
            {
                return false;
            }
            // Byte 3 stays zero; bytes 0–2 hold start and 4–6 hold length.
            byte[] request = new byte[7];
            request[0] = GetByte(start, 2);
            request[1] = GetByte(start, 1);
            request[2] = GetByte(start, 0);
            request[4] = GetByte(length, 2);
            request[5] = GetByte(length, 1);
            request[6] = GetByte(length, 0);
            // Service 52 announces the address and length and expects a reply of 254; the data
            // blocks follow it.
            if (!SendProtocolCommand(exchangeBuilder, storage, 52, request, new byte[1] { 254 }, false))
            {
                return false;
            }
            int offset = 0;
            while (offset < length)
            {
                // Last block is whatever remains. With 32768 bytes and blockSize 240 that is 136
                // blocks of 240 plus one of 128; for the high region, 753664 bytes gives 3140
                // blocks plus one of 64.
                uint chunk = (uint)((long)length - offset);
                if (blockSize < chunk)
                {
                    chunk = blockSize;
                }
                byte[] block = new byte[chunk];
                // Array.Copy throws if the image is shorter than imageOffset plus length.
                CopyArray(image, offset + imageOffset, block, 0L, chunk);
                if (!SendProtocolCommand(exchangeBuilder, storage, 54, block, new byte[0], false))
                {
                    return false;
                }
                offset += (int)chunk;
            }
            // Service 55 closes the transfer after the last block.
            return SendProtocolCommand(exchangeBuilder, storage, 55, new byte[0], new byte[0], false);
        }

        bool VerifyChecksum(IExchangeStorage storage, uint start, uint end, byte[] image, uint imageOffset)
        {
            if (!IsValidRange(start, end))
            {
                return false;
            }
            // CRC covers the same bytes WriteMemory sent from the image, so the ECU can compare it
            // with what it received.
            uint checksum = CalculateCrc32(image, imageOffset, end - start + 1u);
            // Leading 1 selects the checksum variant, then the range, then four CRC bytes taken
            // with indices 3 down to 0.
            byte[] request = new byte[11]
            {
                1,
                GetByte(start, 2),
                GetByte(start, 1),
                GetByte(start, 0),
                GetByte(end, 2),
                GetByte(end, 1),
                GetByte(end, 0),
                GetByte(checksum, 3),
                GetByte(checksum, 2),
                GetByte(checksum, 1),
                GetByte(checksum, 0)
            };
            if (!SendProtocolCommand(exchangeBuilder, storage, 49, request, new byte[1] { 1 }, false))
            {
                return false;
            }
            // The result request is stored as scriptable so the script event below can be attached
            // to it as the newest item.
            if (!SendProtocolCommand(exchangeBuilder, storage, 51, new byte[1] { 1 }, new byte[1] { 1 }, true))
            {
                return false;
            }
            IScriptableExchangeData item = (IScriptableExchangeData)GetItem(storage, GetItemCount(storage) - 1u);
            SetScriptEvent(item, ResourceStrings.StringTable.GetString(4444), ResourceStrings.StringTable.GetString(4472));
            return true;
        }

        bool IsValidRange(uint start, uint end)
        {
            // Both endpoints must lie outside 32768–98303 and the end must not pass 851967; for
            // example, 0–40000 fails on the end.
            if (start <= end && end <= 851967u && (start < 32768u || start >= 98304u))
            {
                if (end < 32768u || end >= 98304u)
                {
                    return true;
                }
            }
            WriteTrace(ResourceStrings.StringTable.GetString(4548));
            return false;
        }

        /// <summary>
        /// Standard reflected CRC-32: initial value all ones, final inversion. Zero length returns
        /// 0. Throws when data is shorter than offset plus length.
        /// </summary>
        public static uint ComputeCrc32(object data, uint offset, uint length)
        {
            if (((Array)data).Length < offset + length)
            {
                throw new Exception(ResourceStrings.StringTable.GetString(4582));
            }
            // The 256-entry table is rebuilt on every call.
            uint[] table = new uint[256];
            for (uint index = 0u; index < 256u; index++)
            {
                uint value = index;
                for (int bit = 8; bit > 0; bit--)
                {
                    if ((value & 1u) == 1u)
                    {
                        value = value >> 1 ^ 0xEDB88320u;
                    }
                    else
                    {
                        value >>= 1;
                    }
                }
                table[index] = value;
            }
            uint crc = uint.MaxValue;
            for (uint position = 0u; position < length; position++)
            {
                // Low byte of the running CRC, XORed with the next data byte, indexes the table.
                crc = crc >> 8 ^ table[((byte[])data)[offset + position] ^ crc & 255u];
            }
            return ~crc;
        }

        internal static void InitializeTransport()
        {
            ResourceStrings.StringTable.MakeReady();
        }

        internal static void RaiseErrorEvent(object helper, object args)
        {
            ((ECUHelper)helper).FireOnError((ErrorEventArgs)args);
        }

        /// <summary>
        /// Loads the embedded protocol description returned by GetProtocolData.
        /// </summary>
        internal static object LoadProtocolResource()
        {
            return global::ML2Mini.Properties.Resources.GetM7_9_7_Protocol();
        }

        /// <summary>
        /// Appends one request/expected-response pair to the storage; the bool result decides
        /// whether the calling sequence continues.
        /// </summary>
        internal static bool SendProtocolCommand(object builder, object storage, byte serviceId, object request, object expectedResponse, bool scriptable)
        {
            return ((Kwp2000Exchange.Kwp2000ExchangeBuilder)builder).StoreExchange((IExchangeStorage)storage, serviceId, (byte[])request, (byte[])expectedResponse, scriptable);
        }

        internal static uint GetItemCount(object storage)
        {
            return ((IExchangeStorage)storage).count;
        }

        internal static object GetItem(object storage, uint index)
        {
            return ((IExchangeStorage)storage).get_Items(index);
        }

        internal static object ConcatStrings(object first, object second, object third)
        {
            return string.Concat(first, second, third);
        }

        internal static void SetScriptEvent(object item, object eventName, object script)
        {
            ((IScriptableExchangeData)item).SetScriptEventByName((string)eventName, (string)script);
        }

        /// <summary>
        /// Long indices let the int block offset and the uint image offset be added without
        /// overflow.
        /// </summary>
        internal static void CopyArray(object source, long sourceIndex, object destination, long destinationIndex, long length)
        {
            Array.Copy((Array)source, sourceIndex, (Array)destination, destinationIndex, length);
        }

        internal static uint CalculateCrc32(object data, uint offset, uint length)
        {
            return ComputeCrc32(data, offset, length);
        }

        internal static void WriteTrace(object message)
        {
            System.Diagnostics.Trace.WriteLine((string)message);
        }

    }
}
