/*
 * Builds KWP2000 request and response exchange records and adds them to an exchange storage. The
 * packet type and an optional additional-length flag are fixed at construction. StoreExchange
 * passes a null mask to StoreExchangeData, which builds the exchange and adds it either inside a
 * scriptable wrapper or directly.
 */
using CarExchangeStorageLib;

namespace Kwp2000Exchange
{
    class Kwp2000ExchangeBuilder
    {
        private KWP2000Packet_PacketType packetType;
        private bool useAdditionalLength;

        /// <summary>
        /// Leaves useAdditionalLength false, so BuildExchangeData never writes the request's
        /// UseAdditionalLength.
        /// </summary>
        public Kwp2000ExchangeBuilder(KWP2000Packet_PacketType packetType)
        {
            this.packetType = packetType;
        }

        public Kwp2000ExchangeBuilder(KWP2000Packet_PacketType packetType, bool useAdditionalLength)
        {
            this.packetType = packetType;
            this.useAdditionalLength = useAdditionalLength;
        }

        public bool StoreExchange(IExchangeStorage storage, byte serviceId, byte[] requestData, byte[] responseData, bool scriptable)
        {
            return StoreExchangeData(storage, serviceId, requestData, responseData, null, scriptable);
        }

        /// <summary>
        /// Always returns true. Scriptable only chooses whether the exchange goes into storage
        /// wrapped or unwrapped.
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

        public IExchangeData BuildExchangeData(byte serviceId, byte[] requestData, byte[] responseData, byte[] dataVerificationMask)
        {
            CoExchangeData exchangeData = new CoExchangeDataClass();

            // Create request
            IKWP2000Packet request = new CoKWP2000PacketClass();
            request.KWP2000Type = this.packetType;
            request.SID = serviceId;

            // Only true is ever written. When the flag is false, the new packet's
            // UseAdditionalLength is left untouched.
            if (useAdditionalLength)
            {
                request.UseAdditionalLength = true;
            }

            // With null requestData the request still exists to derive the response from, but the
            // exchange carries no request.
            if (requestData != null)
            {
                request.data = requestData;
                exchangeData.Request = request;
            }

            // Create response
            if (responseData != null)
            {
                // The response is derived from the request, so it is created after the type, SID
                // and length flag are set.
                IKWP2000Packet response = (CoKWP2000Packet)request.CreateEmptyPositiveResponse();
                response.data = responseData;

                // Without a mask the response's verification mask option is not assigned.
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
