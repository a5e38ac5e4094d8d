namespace EcuFlash
{
    /// <summary>
    /// Reads and writes the Delphi MR140 and HV240 ECUs (normal and repair) as the MT05.2, with their own protocol.
    /// </summary>
    internal class FlashProtocolHelper : EcuExchangeProtocol.ExchangeSequenceHelper
    {
        public FlashProtocolHelper(ECUType type)
            : base(type)
        {
        }

        public override string GetProtocolData()
        {
            return ML2Mini.Properties.Resources.GetMR140_HV240_Protocol();
        }
    }
}
