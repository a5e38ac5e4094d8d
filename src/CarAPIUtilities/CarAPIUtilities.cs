/*
 * Manages a single diagnostics connection: one of five private open routines creates a CarAPILib
 * device object of a given class, attaches it with a device type, connection and parameters, then
 * opens a device functionality or catches a power-management pointer. Two fields hold devices:
 * diagDevice, the primary one that DeviceOpened tests, and securityDiagDevice, which either is the
 * same object or is a separate SM-class device attached first. On failure an open routine returns
 * false, and once it has created a device it clears or releases the device fields.
 * CheckPowerSupply reads an ADC channel through powerManager, formats it, and logs when it moves
 * more than 0.2 from the last logged value.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using CarAPILib;

namespace CarAPIUtilities
{
    using System;

    public partial class CarAPIUtilities
    {
        /// <summary>
        /// Primary device created by the open routines; DeviceOpened is true exactly when this is
        /// non-null, and ReleaseDevices detaches it and sets it to null.
        /// </summary>
        public CarAPILib.IDiagnosticsDevice diagDevice;
        /// <summary>
        /// The SM, DiSCo2 and ScanMaster routines make this the same object as diagDevice when it
        /// is still null, while the COM and ELM327 routines attach a separate SM-class device here
        /// before the primary one; a non-null value is kept and reused by a later open.
        /// </summary>
        public CarAPILib.IDiagnosticsDevice securityDiagDevice;
        /// <summary>
        /// Created in the constructor as a CoProtocolManagerClass instance.
        /// </summary>
        public CarAPILib.CoProtocolManager protocolManager;
        /// <summary>
        /// Only the ScanMaster routine assigns this, from the device's dfConfigPower internal
        /// pointer; CheckPowerSupply reads ADC values through it.
        /// </summary>
        public CarAPILib.IPowerManagment powerManager;

        /// <summary>
        /// Created in the constructor; CheckPowerSupply posts voltage changes through it as LogUser
        /// entries.
        /// </summary>
        private ServiceAPILib.CoLogHelper logHelper;

        /// <summary>
        /// Last voltage that was logged, not the last one read; it starts at -1.0, so any first
        /// reading above -0.8 differs by more than 0.2 and is logged.
        /// </summary>
        private double lastVoltage;


        /// <summary>
        /// Checks only diagDevice; it says nothing about securityDiagDevice or powerManager.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public bool DeviceOpened()
        {
            if (this.diagDevice == null)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// DetachManagers runs while the device objects are still held, and only after it does
        /// ReleaseDevices detach and null them.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void CloseDevice()
        {
            this.DetachManagers();
            this.ReleaseDevices();
        }

        /// <summary>
        /// Skips any field that is already null, so it can be called repeatedly and from every
        /// failure path in the open routines.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void ReleaseDevices()
        {
            if (this.diagDevice != null)
            {
                this.diagDevice.DetachDevice();
                this.diagDevice = null;
            }
            if (this.securityDiagDevice != null)
            {
                this.securityDiagDevice.DetachDevice();
                this.securityDiagDevice = null;
            }
        }

        /// <summary>
        /// Creates an SM-class primary device, attaches it as dtISO with the caller's connection
        /// and parameters, and opens dfProtocolManager. Any exception, including one from creating
        /// the device object, releases the devices and yields false.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool OpenSmDevice(string connection, string parameters)
        {
            try
            {
                this.diagDevice = new CarAPILib.CoDiagnosticsDevice_SMClass();
                // Shares the primary as the security device only when none exists yet; an earlier
                // separate security device is kept.
                if (this.securityDiagDevice == null)
                {
                    this.securityDiagDevice = this.diagDevice;
                }

                // An attach failure clears both fields directly rather than going through
                // ReleaseDevices.
                if (!CarAPIUtilities.AttachDevice(this.diagDevice, CarAPILib.DeviceType.dtISO, connection, parameters))
                {
                    this.diagDevice = null;
                    this.securityDiagDevice = null;
                    return false;
                }

                // Availability must be confirmed before OpenFunctionality; if it is missing, the
                // already attached devices are detached through ReleaseDevices.
                if (!CarAPIUtilities.IsFunctionalityAvailable(this.diagDevice, CarAPILib.DeviceFunctionality.dfProtocolManager))
                {
                    this.ReleaseDevices();
                    return false;
                }

                CarAPIUtilities.OpenFunctionality(this.diagDevice, CarAPILib.DeviceFunctionality.dfProtocolManager);
            }
            catch (Exception)
            {
                this.ReleaseDevices();
                return false;
            }

            return true;
        }

        /// <summary>
        /// Requires a security device before the COM-class primary: if none exists, an SM-class
        /// device is attached as dtISO with one resource string used as both connection and
        /// parameters, and if that fails a message box is shown and false returned before any
        /// primary device is created.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool OpenComDevice(string connection, string parameters)
        {
            try
            {
                if (this.securityDiagDevice == null)
                {
                    this.securityDiagDevice = new CarAPILib.CoDiagnosticsDevice_SMClass();
                    if (!CarAPIUtilities.AttachDevice(this.securityDiagDevice, CarAPILib.DeviceType.dtISO, ResourceStrings.StringTable.GetString(13552), ResourceStrings.StringTable.GetString(13552)))
                    {
                        this.securityDiagDevice = null;
                        CarAPIUtilities.ShowMessage(ResourceStrings.StringTable.GetString(20436));
                        return false;
                    }
                }

                // The primary is attached as dtSM with the caller's connection and an empty
                // parameter string; on any later failure ReleaseDevices detaches both the primary
                // and the security device, including one created just above.
                this.diagDevice = new CarAPILib.CoDiagnosticsDevice_COMClass();

                if (!CarAPIUtilities.AttachDevice(this.diagDevice, CarAPILib.DeviceType.dtSM, connection, ""))
                {
                    this.ReleaseDevices();
                    return false;
                }

                if (!CarAPIUtilities.IsFunctionalityAvailable(this.diagDevice, CarAPILib.DeviceFunctionality.dfProtocolManager))
                {
                    this.ReleaseDevices();
                    return false;
                }

                CarAPIUtilities.OpenFunctionality(this.diagDevice, CarAPILib.DeviceFunctionality.dfProtocolManager);
            }
            catch (Exception)
            {
                this.ReleaseDevices();
                return false;
            }

            return true;
        }

        /// <summary>
        /// Same security-device setup as OpenComDevice, but the primary is an ELM327-class device
        /// attached as dtCAN, and the functionality checked and opened is dfCANCar rather than
        /// dfProtocolManager.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool OpenElm327Device(string connection, string parameters)
        {
            try
            {
                if (this.securityDiagDevice == null)
                {
                    this.securityDiagDevice = new CarAPILib.CoDiagnosticsDevice_SMClass();
                    if (!CarAPIUtilities.AttachDevice(this.securityDiagDevice, CarAPILib.DeviceType.dtISO, ResourceStrings.StringTable.GetString(13552), ResourceStrings.StringTable.GetString(13552)))
                    {
                        this.securityDiagDevice = null;
                        CarAPIUtilities.ShowMessage(ResourceStrings.StringTable.GetString(20436));
                        return false;
                    }
                }

                this.diagDevice = new CarAPILib.CoDiagnosticsDevice_ELM327Class();

                if (!CarAPIUtilities.AttachDevice(this.diagDevice, CarAPILib.DeviceType.dtCAN, connection, ""))
                {
                    this.ReleaseDevices();
                    return false;
                }

                if (!CarAPIUtilities.IsFunctionalityAvailable(this.diagDevice, CarAPILib.DeviceFunctionality.dfCANCar))
                {
                    this.ReleaseDevices();
                    return false;
                }

                CarAPIUtilities.OpenFunctionality(this.diagDevice, CarAPILib.DeviceFunctionality.dfCANCar);
            }
            catch (Exception)
            {
                this.ReleaseDevices();
                return false;
            }

            return true;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool OpenDiSCo2Device(string connection, string parameters)
        {
            try
            {
                // Proceeds only when connection equals a fixed resource string; a mismatch returns
                // false before any device is created, leaving existing fields untouched.
                if (CarAPIUtilities.StringsDiffer(ResourceStrings.StringTable.GetString(20542), connection))
                {
                    return false;
                }

                // From here the steps follow OpenSmDevice, with a DiSco2CAN-class device,
                // dtDiSCo2CAN as the type and dfDiSCo2Security as the functionality.
                this.diagDevice = new CarAPILib.CoDiagnosticsDevice_DiSco2CANClass();
                if (this.securityDiagDevice == null)
                {
                    this.securityDiagDevice = this.diagDevice;
                }

                if (!CarAPIUtilities.AttachDevice(this.diagDevice, CarAPILib.DeviceType.dtDiSCo2CAN, connection, parameters))
                {
                    this.diagDevice = null;
                    this.securityDiagDevice = null;
                    return false;
                }

                if (!CarAPIUtilities.IsFunctionalityAvailable(this.diagDevice, CarAPILib.DeviceFunctionality.dfDiSCo2Security))
                {
                    this.ReleaseDevices();
                    return false;
                }

                CarAPIUtilities.OpenFunctionality(this.diagDevice, CarAPILib.DeviceFunctionality.dfDiSCo2Security);
            }
            catch (Exception)
            {
                this.ReleaseDevices();
                return false;
            }

            return true;
        }

        /// <summary>
        /// Like OpenDiSCo2Device it requires connection to match a fixed resource string, but after
        /// attaching as dtScanMasterCAN it opens no functionality; it only catches the
        /// dfConfigPower internal pointer into powerManager.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool OpenScanMasterDevice(string connection, string parameters)
        {
            try
            {
                if (CarAPIUtilities.StringsDiffer(ResourceStrings.StringTable.GetString(13538), connection))
                {
                    return false;
                }

                this.diagDevice = new CarAPILib.CoDiagnosticsDevice_ScanMasterCANClass();
                if (this.securityDiagDevice == null)
                {
                    this.securityDiagDevice = this.diagDevice;
                }

                if (!CarAPIUtilities.AttachDevice(this.diagDevice, CarAPILib.DeviceType.dtScanMasterCAN, connection, parameters))
                {
                    this.diagDevice = null;
                    this.securityDiagDevice = null;
                    return false;
                }

                // The cast throws InvalidCastException if the pointer does not implement
                // IPowerManagment, which the catch turns into released devices and false; a null
                // pointer casts to null without throwing.
                this.powerManager = (CarAPILib.IPowerManagment)CarAPIUtilities.CatchDevicePointer(this.diagDevice, CarAPILib.DeviceFunctionality.dfConfigPower);
            }
            catch (Exception)
            {
                this.ReleaseDevices();
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns an empty string when diagDevice is null or the ADC read returns null; otherwise
        /// returns the voltage formatted with a resource format string followed by a resource
        /// suffix.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public string CheckPowerSupply()
        {
            if (!this.DeviceOpened())
            {
                return "";
            }

            object value = CarAPIUtilities.ReadAdcValue(this.powerManager, ResourceStrings.StringTable.GetString(20556));
            if (value == null)
            {
                return "";
            }

            // This cast unboxes, so the ADC result must be a boxed double; anything else throws
            // InvalidCastException, which this method does not catch.
            double voltage = (double)value;
            string text = (string)CarAPIUtilities.ConcatStrings(voltage.ToString(ResourceStrings.StringTable.GetString(20592)), ResourceStrings.StringTable.GetString(20600));

            // Logs only when the reading moved strictly more than 0.2 from the last logged value,
            // and updates lastVoltage only then, so slow drift is measured from the last logged
            // point. Example: from -1.0, a reading of 12.4 differs by 13.4 and logs; 12.5 then
            // differs by 0.1 and does not; 12.7 differs by 0.3 from 12.4 and logs.
            if (0.2 < CarAPIUtilities.AbsoluteValue(voltage - this.lastVoltage))
            {
                CarAPIUtilities.PostLogString(this.logHelper, ServiceAPILib.LogStringType.LogUser, CarAPIUtilities.ConcatStrings(ResourceStrings.StringTable.GetString(20606), text));
                this.lastVoltage = voltage;
            }

            return text;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public CarAPIUtilities()
        {
            // Each instance gets its own protocol manager and log helper; the -1.0 start makes the
            // first power reading count as a change.
            this.protocolManager = new CarAPILib.CoProtocolManagerClass();
            this.logHelper = new ServiceAPILib.CoLogHelperClass();
            this.lastVoltage = -1.0;
        }

        /// <summary>
        /// The static helpers below take object arguments and cast them to a library interface or
        /// to string before the call, so a wrong argument type throws InvalidCastException. This
        /// one returns the device's own attach result.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static bool AttachDevice(object device, CarAPILib.DeviceType type, object connection, object parameters)
        {
            return ((CarAPILib.IDiagnosticsDevice)device).AttachDevice(type, (string)connection, (string)parameters);
        }

        /// <summary>
        /// string.Concat treats a null part as empty, so the result is never null.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object ConcatStrings(object first, object second)
        {
            return string.Concat((string)first, (string)second);
        }

        /// <summary>
        /// Shows a modal message box with the text and returns the button the user pressed.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static System.Windows.Forms.DialogResult ShowMessage(object text)
        {
            return System.Windows.Forms.MessageBox.Show((string)text);
        }

        /// <summary>
        /// Reads the SecurityManager property of a protocol manager and returns it as object.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object GetSecurityManager(object manager)
        {
            return ((CarAPILib.IProtocolManager)manager).SecurityManager;
        }

        /// <summary>
        /// Returns the security manager's own result for attaching the device.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static bool AttachDiagnosticsToSecurity(object manager, object device)
        {
            return ((CarAPILib.ISecurityManager)manager).AttachDiagnostics((CarAPILib.IDiagnosticsDevice)device);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static bool AttachDiagnosticsToProtocol(object manager, object device)
        {
            return ((CarAPILib.IProtocolManager)manager).AttachDiagnostics((CarAPILib.IDiagnosticsDevice)device);
        }

        /// <summary>
        /// Like the next three helpers, a plain forwarding call: detaching a device, releasing a
        /// caught internal pointer, or detaching diagnostics from a protocol or security manager.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void DetachDeviceHandle(object device)
        {
            ((CarAPILib.IDiagnosticsDevice)device).DetachDevice();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void ReleaseDevicePointer(object device, CarAPILib.DeviceFunctionality functionality, object pointer)
        {
            ((CarAPILib.IDiagnosticsDevice)device).ReleaseInternalDevicePointer(functionality, pointer);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void DetachProtocolDiagnostics(object manager)
        {
            ((CarAPILib.IProtocolManager)manager).DetachDiagnostics();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void DetachSecurityDiagnostics(object manager)
        {
            ((CarAPILib.ISecurityManager)manager).DetachDiagnostics();
        }

        /// <summary>
        /// The open routines call OpenFunctionality only after this returns true.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static bool IsFunctionalityAvailable(object device, CarAPILib.DeviceFunctionality functionality)
        {
            return ((CarAPILib.IDiagnosticsDevice)device).IsDeviceFunctionalityAvailableForOpening(functionality);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void OpenFunctionality(object device, CarAPILib.DeviceFunctionality functionality)
        {
            ((CarAPILib.IDiagnosticsDevice)device).OpenDeviceFunctionality(functionality);
        }

        /// <summary>
        /// String inequality compares by ordinal character value and treats two nulls as equal.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static bool StringsDiffer(object first, object second)
        {
            return (string)first != (string)second;
        }

        /// <summary>
        /// Returns the library's internal pointer for the functionality as object; the caller casts
        /// it to the interface it needs.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object CatchDevicePointer(object device, CarAPILib.DeviceFunctionality functionality)
        {
            return ((CarAPILib.IDiagnosticsDevice)device).CatchInternalDevicePointer(functionality);
        }

        /// <summary>
        /// channel is cast to string; the result comes back as object and may be null, which
        /// CheckPowerSupply treats as no reading.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object ReadAdcValue(object manager, object channel)
        {
            return ((CarAPILib.IPowerManagment)manager).GetADCValue((string)channel);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static double AbsoluteValue(double value)
        {
            return System.Math.Abs(value);
        }

        /// <summary>
        /// Forwards the text to PostString with the given log type; a non-string text throws on the
        /// cast.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void PostLogString(object helper, ServiceAPILib.LogStringType type, object text)
        {
            ((ServiceAPILib.ILogHelper)helper).PostString(type, (string)text);
        }
    }
}
