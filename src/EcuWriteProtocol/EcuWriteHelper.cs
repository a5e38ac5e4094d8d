/*
 * Builds a list of ISO-TP exchanges that erase and rewrite the flash of an M7_9_8 ECU from an
 * 851968-byte image, ending with a reset request. GenerateWriteSequence checks its inputs, and
 * addWriteRequests then checks the image size, scans its start to decide on patch mode with the
 * user's consent, and fills one exchange sequence region by region. eraseMemory and writeMemory
 * accept a region only if getRoutineId knows its exact start and end, so just four fixed regions
 * can be written. Every exchange goes through the shared exchangeBuilder, whose addresses are set
 * once in the constructor.
 */
using System;
using System.Collections.Generic;
using System.Text;
using CarExchangeStorageLib;
using System.Windows.Forms;
using ML2Mini;
using IsoTpExchange;

namespace EcuWriteProtocol
{
    /// <summary>
    /// Writes the flash of an ECU with the M7.9.8 type processor.
    /// </summary>
    internal class EcuWriteHelper : ECUHelper
    {
        /// <summary>
        /// Shared by the erase, write and reset methods, so every stored exchange uses the physical
        /// addressing set in the constructor.
        /// </summary>
        private IsoTpExchangeBuilder exchangeBuilder;

        public EcuWriteHelper(ECUType type)
            : base(type)
        {
            exchangeBuilder = new IsoTpExchangeBuilder(ISOTPPacket_PacketType.ISOTP_PACKET_TYPE_NORMAL, ISOTPPacket_TargetAddressType.ISOTP_TARGET_ADDRESS_PHYSICAL);
            exchangeBuilder.TargetAddress = 0x7E0;
            exchangeBuilder.SourceAddress = 0x7E8;
        }

        /// <summary>
        /// The functionality available for this ECU.
        /// </summary>
        public override ECUHelper.ECUFunctions[] ecuFunctions
        {
            get
            {
                // Only Write is offered, matching the single sequence this class can build.
                return new ECUFunctions[] {
                ECUHelper.ECUFunctions.Write
             };
            }
        }

        public override string GetProtocolData()
        {
            return ML2Mini.Properties.Resources.GetM7_9_8_Protocol();
        }

        /// <summary>
        /// Builds the exchanges that write the file data to the ECU.
        /// </summary>
        /// <param name="storage">list that receives the exchanges</param>
        /// <param name="fileData">data to write</param>
        /// <param name="passedData"></param>
        /// <returns>true if successful, false otherwise</returns>
        public override bool GenerateWriteSequence(ref List<IExchangeStorage> storage, byte[] fileData, object passedData)
        {
            if (storage == null)
            {
                return false;
            }

            // Any other ECU type gets false before anything is added to storage.
            if (ecuType != ECUType.M7_9_8)
            {
                return false;
            }

            return addWriteRequests(ref storage, fileData);
        }

        /// <summary>
        /// Adds the erase and write requests for all memory regions.
        /// </summary>
        /// <param name="storage"></param>
        /// <param name="writeData"></param>
        /// <returns>true if all requests were added</returns>
        private bool addWriteRequests(ref List<IExchangeStorage> storage, byte[] writeData)
        {
            // true when the additional regions are written as well
            bool patch = false;

            bool bootDataFound = false;

            int currentPart = 0;

            if (storage == null)
            {
                return false;
            }

            // The largest region ends at 851967, so an image of exactly 851968 bytes lets image
            // offsets equal flash addresses.
            if (writeData.Length != 851968)
            {
                System.Windows.Forms.MessageBox.Show("Turn off patch mode to write the 1 MB binaries", "Notice");
                return false;
            }

            // Scans indices 0 through 32766 for a byte other than 0xFF; finding one is what counts
            // as boot data.
            for (currentPart = 0; currentPart < 32767; currentPart++)
            {
                if (writeData[currentPart] != 0xFF)
                {
                    bootDataFound = true;
                    break;
                }
            }

            // Patch mode needs both boot data and a Yes answer; otherwise only the 655360 to
            // 786431 region is erased and written.
            if (bootDataFound)
            {
                if (System.Windows.Forms.DialogResult.Yes == System.Windows.Forms.MessageBox.Show("Patch file for M7.98 should be used only with files written for the 540dA. Otherwise the DME control unit will refuse to start up. Are you sure that you're working with a good file (Y/N) ?", "Notice", System.Windows.Forms.MessageBoxButtons.YesNo))
                {
                    patch = true;
                }
            }

            storage.Add(new CoExchangeStorageClass());

            // All erase, write and reset exchanges below are appended to this first entry of
            // storage.
            IExchangeStorage sequence = storage[0];

            // In patch mode the order is 98304 to 655359, then 786432 to 851967, then the
            // always-written 655360 to 786431, and last the boot region 0 to 32767 before the
            // reset.
            if (patch)
            {
                if (eraseMemory(sequence, 98304, 655359, 10000) == false)
                {
                    return false;
                }

                // The base offset equals the start address, so flash address N is read from
                // writeData[N].
                if (writeMemory(sequence, 98304, 655359, writeData, 98304, 0xFE) == false)
                {
                    return false;
                }

                if (eraseMemory(sequence, 786432, 851967, 10000) == false)
                {
                    return false;
                }

                if (writeMemory(sequence, 786432, 851967, writeData, 786432, 0xFE) == false)
                {
                    return false;
                }
            }

            if (eraseMemory(sequence, 655360, 786431, 10000) == false)
            {
                return false;
            }

            if (writeMemory(sequence, 655360, 786431, writeData, 655360, 0xFE) == false)
            {
                return false;
            }

            if (patch)
            {
                if (eraseMemory(sequence, 0, 32767, 10000) == false)
                {
                    return false;
                }

                if (writeMemory(sequence, 0, 32767, writeData, 0, 0xFE) == false)
                {
                    return false;
                }
            }

            return resetDme(sequence);
        }

        /// <summary>
        /// Only these exact start and end pairs are accepted, for example 655360 and 786431 give
        /// 0x100; any other pair returns false and leaves routineId as passed in.
        /// </summary>
        private bool getRoutineId(uint startAddress, uint finalAddress, ref ushort routineId)
        {
            if (0 == startAddress && 0x7fff == finalAddress)
            {
                routineId = 0x0;
            }
            else if (98304 == startAddress && 655359 == finalAddress)
            {
                routineId = 0x1;
            }
            else if (786432 == startAddress && 851967 == finalAddress)
            {
                routineId = 0x2;
            }
            else if (655360 == startAddress && 786431 == finalAddress)
            {
                routineId = 0x100;
            }
            else
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Requests the erase routine for a memory region.
        /// </summary>
        /// <returns>If the process was successful</returns>
        private bool eraseMemory(IExchangeStorage sequence, uint startAddress, uint finalAddress, double timeout)
        {
            ushort routineId = 0;

            if (getRoutineId(startAddress, finalAddress, ref routineId) == false)
            {
                return false;
            }

            // Service 0x31 is sent with the routine id's bytes at index 1 then index 0, and the
            // byte at index 1 is given as the expected response.
            if (!exchangeBuilder.StoreExchange(sequence, 0x31, new byte[] { GetByte(routineId, 1), GetByte(routineId, 0) }, new byte[] { GetByte(routineId, 1) }, true))
            {
                return false;
            }

            // The exchange just stored is taken to be the last item of the sequence, and the
            // timeout number is joined between two string-table entries to form its script event.
            IScriptableExchangeData scriptData = (IScriptableExchangeData)sequence.get_Items(sequence.count - 1);

            scriptData.SetScriptEventByName(ResourceStrings.StringTable.GetString(4316), ResourceStrings.StringTable.GetString(4344) + timeout + ResourceStrings.StringTable.GetString(4438));

            return true;
        }

        /// <summary>
        /// Requests the download of a memory region and transfers its data.
        /// </summary>
        /// <returns>If the process was successful</returns>
        private bool writeMemory(IExchangeStorage sequence, uint startAddress, uint finalAddress, byte[] writeData, uint baseOffset, uint maxPacketSize)
        {
            // The end address is inclusive, so 655360 to 786431 gives 131072 bytes.
            uint length = finalAddress - startAddress + 1;
            ushort routineId = 0;
            int writeStart = 0;

            if (getRoutineId(startAddress, finalAddress, ref routineId) == false)
            {
                return false;
            }

            // Packets must hold 1 to 254 bytes; a zero size would make the loop below never
            // advance.
            if (maxPacketSize == 0 || maxPacketSize > 0xFE)
            {
                return false;
            }

            // Service 0x34 carries three start-address bytes, a 0x00 byte and three length bytes,
            // with 0xFE as the expected response.
            if (!exchangeBuilder.StoreExchange(sequence, 0x34, new byte[] { GetByte(startAddress, 2), GetByte(startAddress, 1), GetByte(startAddress, 0), 0x00, GetByte(length, 2), GetByte(length, 1), GetByte(length, 0) }, new byte[] { 0xFE }, false))
            {
                return false;
            }

            // With 131072 bytes and 254-byte packets this stores 516 full packets and one last
            // 8-byte packet, 517 exchanges in total.
            while (writeStart < length)
            {
                uint packetSize = length - (uint)writeStart;

                if (packetSize > maxPacketSize)
                    packetSize = maxPacketSize;

                byte[] packet = new byte[packetSize];

                // copy the data into a short buffer array
                System.Array.Copy(writeData, writeStart + baseOffset, packet, 0, packetSize);

                if (!exchangeBuilder.StoreExchange(sequence, 0x36, packet, new byte[0], false))
                {
                    return false;
                }

                writeStart += (int)packetSize;
            }

            // Service 0x37 with no data ends the transfer opened by the 0x34 request.
            if (!exchangeBuilder.StoreExchange(sequence, 0x37, new byte[0], new byte[0], false))
            {
                return false;
            }

            return true;
        }

        private bool resetDme(IExchangeStorage sequence)
        {
            // Service 0x11 with the single byte 0x01 is the last exchange of the whole sequence.
            if (!exchangeBuilder.StoreExchange(sequence, 0x11, new byte[] { 0x01 }, new byte[0], false))
            {
                return false;
            }

            return true;
        }
    }
}
