using System;

namespace CarAPIUtilities
{
    public partial class CarAPIUtilities
    {
        // Opens the adapter of the given type, then attaches the protocol manager and its security manager to it
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public bool OpenDevice(CarAPILib.DeviceType type, string connection, string parameters)
        {
            bool opened;
            switch (type)
            {
                case CarAPILib.DeviceType.dtISO:
                    opened = this.OpenSmDevice(connection, parameters);
                    break;
                case CarAPILib.DeviceType.dtSM:
                    opened = this.OpenComDevice(connection, parameters);
                    break;
                case CarAPILib.DeviceType.dtCAN:
                    opened = this.OpenElm327Device(connection, parameters);
                    break;
                case CarAPILib.DeviceType.dtDiSCo2CAN:
                    opened = this.OpenDiSCo2Device(connection, parameters);
                    break;
                default:
                    opened = this.OpenScanMasterDevice(connection, parameters);
                    break;
            }
            if (!opened)
            {
                return false;
            }
            if (!CarAPIUtilities.AttachDiagnosticsToProtocol(this.protocolManager, this.diagDevice)
                || !CarAPIUtilities.AttachDiagnosticsToSecurity(CarAPIUtilities.GetSecurityManager(this.protocolManager), this.securityDiagDevice))
            {
                this.CloseDevice();
                return false;
            }
            return true;
        }

        // Undoes OpenDevice's attachments: the protocol and security managers and the power manager
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void DetachManagers()
        {
            CarAPIUtilities.DetachProtocolDiagnostics(this.protocolManager);
            CarAPIUtilities.DetachSecurityDiagnostics(CarAPIUtilities.GetSecurityManager(this.protocolManager));
            if (this.powerManager != null && this.diagDevice != null)
            {
                CarAPIUtilities.ReleaseDevicePointer(this.diagDevice, CarAPILib.DeviceFunctionality.dfConfigPower, this.powerManager);
            }
            this.powerManager = null;
        }
    }
}
