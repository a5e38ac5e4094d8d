/*
 * Builds ISO-TP request and response exchange records and adds them to an exchange storage. The
 * constructor fixes the packet type and target address type used for every exchange built. The
 * optional target and source addresses reach a request only after their properties have been
 * assigned. StoreExchange passes a null mask to StoreExchangeData, which calls BuildExchangeData
 * and adds the result either inside a scriptable wrapper or on its own.
 */
using CarExchangeStorageLib;

namespace IsoTpExchange
{
    class IsoTpExchangeBuilder
    {
        private ISOTPPacket_PacketType packetType;
        private ISOTPPacket_TargetAddressType targetAddressType;
        private ushort targetAddress;
        /// <summary>
        /// Set only by the TargetAddress setter, so assigning 0 still counts as set and is copied
        /// into the request.
        /// </summary>
        private bool targetAddressSet;
        /// <summary>
        /// Writing this public field directly does not set sourceAddressSet, so only the
        /// SourceAddress property makes BuildExchangeData copy the value.
        /// </summary>
        public ushort sourceAddress;
        private bool sourceAddressSet;

        public ushort TargetAddress { get { return targetAddress; } set { targetAddress = value; targetAddressSet = true; } }
        public ushort SourceAddress { get { return sourceAddress; } set { sourceAddress = value; sourceAddressSet = true; } }

        public IsoTpExchangeBuilder(ISOTPPacket_PacketType packetType, ISOTPPacket_TargetAddressType targetAddressType)
        {
            this.packetType = packetType;
            this.targetAddressType = targetAddressType;
        }

        public bool StoreExchange(IExchangeStorage storage, byte serviceId, byte[] requestData, byte[] responseData, bool scriptable)
        {
            return StoreExchangeData(storage, serviceId, requestData, responseData, null, scriptable);
        }

        /// <summary>
        /// Always returns true. The scriptable flag only decides whether the built exchange is
        /// wrapped before AddItem.
        /// </summary>
        public bool StoreExchangeData(IExchangeStorage storage, byte serviceId, byte[] requestData, byte[] responseData, byte[] dataVerificationMask, bool scriptable)
        {
            CoScriptableExchangeData scriptableData = default(CoScriptableExchangeData);
            if (scriptable)
            {
                scriptableData = new CoScriptableExchangeDataClass();
                scriptableData.exchangeData = BuildExchangeData(serviceId, requestData, responseData, dataVerificationMask);
                storage.AddItem(scriptableData);
            }
            else
            {
                storage.AddItem(BuildExchangeData(serviceId, requestData, responseData, dataVerificationMask));
            }

            return true;
        }

        /// <summary>
        /// A request packet is always created because the response is derived from it. It is
        /// attached only when requestData is non-null, and the response only when responseData is
        /// non-null, so two nulls yield an exchange with neither.
        /// </summary>
        public IExchangeData BuildExchangeData(byte serviceId, byte[] requestData, byte[] responseData, byte[] dataVerificationMask)
        {
            CoExchangeData exchangeData = new CoExchangeDataClass();

            // Create request
            IISOTPPacket request = new CoISOTPPacketClass();
            request.ISOTPPacketType = this.packetType;
            request.TargetAddressType = this.targetAddressType;
            if (this.targetAddressSet)
            {
                request.TargetAddress = targetAddress;
            }
            if (this.sourceAddressSet)
            {
                request.SourceAddress = sourceAddress;
            }
            request.SID = serviceId;
            if (requestData != null)
            {
                request.data = requestData;
                exchangeData.Request = request;
            }

            // Create response
            if (responseData != null)
            {
                // The response is created from the request even when the request was not attached
                // to the exchange.
                IISOTPPacket response = (CoISOTPPacket)request.CreateEmptyPositiveResponse();
                response.data = responseData;

                // A null mask leaves the response's data verification mask option as
                // CreateEmptyPositiveResponse produced it.
                if (dataVerificationMask != null)
                {
                    response.IsEqualOption_DataVerificationMask = dataVerificationMask;
                }

                exchangeData.Response = response;
            }

            return exchangeData;
        }
    }
}
