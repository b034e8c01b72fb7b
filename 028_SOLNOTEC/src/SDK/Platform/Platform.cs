/*
 * Runs the platform side of the driver. It defines the connection settings, keeps one connection
 * object and turns each device reported by that connection into a sub-extension. The constructor
 * builds the configuration items in establishAttributes. ApplyConfigurationItems then calls
 * establishLink when connection settings change, and establishWildcard when either wildcard count
 * changes. establishLink replaces _cscDev and subscribes add to its onAdd event, so each reported
 * device reaches add, which registers it through establishPairedDevice.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using SOLNOTEC.Device.TalviVex;
using SOLNOTEC.SDK.Platform.Attribute;

using SOLNOTEC.BaseClass;

using Crestron.SimplSharp;
using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.EntityModel.Implementations;
using Crestron.DeviceDrivers.SDK;
using Crestron.DeviceDrivers.SDK.EntityModel;

namespace SOLNOTEC.SDK.Platform
{
    /// <summary>
    /// Root platform controller. It owns the SOLNOTECCs connection and creates a paired or wildcard
    /// extension for each light or motor the connection reports.
    /// </summary>
    public class Platform : CPLLCSDKPlatform
    {
        /// <summary>
        /// Static, so one instance is shared by every Platform and passed to the base constructor.
        /// </summary>
        private static readonly SOLNOTECBaseDevice _base = new SOLNOTECBaseDevice { debugPrefix = HardCodedStrings.Get(1787275322), licenseKey = HardCodedStrings.Get(1787275282) };

        /// <summary>
        /// Starts as an unlinked connection, so Dispose and establishWildcard have an object before
        /// the first establishLink replaces it.
        /// </summary>
        private SOLNOTECCs _devCsc = new SOLNOTECCs();

        #region Constructor

        public Platform(DriverControllerCreationArgs args, DriverImplementationResources resources) :
            base(args, resources, _base)
        {
            establishAttributes();
        }

        #endregion

        #region Properties

        private SOLNOTECCs _cscDev
        {
            get
            {
                return _devCsc;
            }

            set
            {
                _devCsc = value;
            }
        }

        #endregion

        #region Methods

        public override void Dispose()
        {
            // The current connection is disposed before the base class is torn down.
            _cscDev?.Dispose();

            base.Dispose();
        }

        protected void establishAttributes()
        {
            _conf = DataDrivenConfigurationControllerArgs.FromResources(getResources(), getCreationArgs(), ControllerId);
            _io = new CPLLCIO(_attr, _conf);

            if (hasConsoleCommands())
            {
                // Console output from the I/O helper is wired only when console commands are
                // enabled; exceptions are always forwarded.
                _io.onConsole += onConsole;
            }

            _io.onException = onException;

            // Port 23 is the default; establishLink connects on the configured port.
            _io.establishIP(string.Empty, 23, HardCodedStrings.Get(1787275291), HardCodedStrings.Get(1787275274));

            _io.addStep(HardCodedStrings.Get(1787275387));

            // The two number items are given the arguments 0, 0 and 20. establishWildcard reads
            // them back as the light and motor wildcard counts.
            _io.addNumber(HardCodedStrings.Get(1787275373), HardCodedStrings.Get(1787275356), HardCodedStrings.Get(1787275452), 0, 0, 20);
            _io.addNumber(HardCodedStrings.Get(1787275402), HardCodedStrings.Get(1787275513), HardCodedStrings.Get(1787275481), 0, 0, 20);

            _io.addDevelopedBy();

            CPLLCIO.fillIn(_io.Args.Definition.Items, GetType().Assembly);

            // Applied changes are routed to ApplyConfigurationItems below.
            _config = new DelegateDataDrivenConfigurationController(_io.Args, ApplyConfigurationItems);
        }

        /// <summary>
        /// Returns at once for one step id, skipping even the base processing. If the base class
        /// reports no errors, connection settings are handled before wildcard counts, so new
        /// wildcards are made on the connection just linked. An exception is logged, and the usual
        /// return value is still built.
        /// </summary>
        protected override Crestron.DeviceDrivers.SDK.EntityModel.ConfigurationItemErrors ApplyConfigurationItems(DataDrivenConfigurationController.ApplyConfigurationAction action, string stepId, System.Collections.Generic.IDictionary<string, DriverEntityValue?> values)
        {
            try
            {
                onConsole(string.Format(HardCodedStrings.Get(1787275543), action, stepId));

                if (stepId == HardCodedStrings.Get(1787282813))
                {
                    return null;
                }

                base.ApplyConfigurationItems(action, stepId, values);

                if (_errors.Count == 0)
                {
                    // Relinks when any of the four items that establishLink reads has changed, on
                    // one specific step, or when stepId is null or empty.
                    if (_attr[HardCodedStrings.Get(1787294133)].Changed ||
                            _attr[HardCodedStrings.Get(1787294090)].Changed ||
                            _attr[HardCodedStrings.Get(1787294173)].Changed ||
                            _attr[HardCodedStrings.Get(1787294227)].Changed ||
                            stepId == HardCodedStrings.Get(1787294019) ||
                            string.IsNullOrEmpty(stepId))
                    {
                        establishLink(values);
                    }

                    if (_attr[HardCodedStrings.Get(1787275373)].Changed || _attr[HardCodedStrings.Get(1787275402)].Changed)
                    {
                        establishWildcard(values);
                        ForceRemovals(false);
                    }
                }
            }
            catch (Exception e)
            {
                onException(HardCodedStrings.Get(1787275622), e);
            }

            return handleApplyConfigurationItemsReturn();
        }

        /// <summary>
        /// Clears _pair, so add accepts every device the new connection reports. It disposes the
        /// old connection and attaches all handlers to a new one before Link runs. Link is tried at
        /// most three times: fail, count 1, sleep 30 s; fail, count 2, sleep 30 s; fail, count 3,
        /// return without the success log. That blocks the caller for about 60 s.
        /// </summary>
        private void establishLink(IDictionary<string, DriverEntityValue?> values)
        {
            int count;
            var address = _io.getString(HardCodedStrings.Get(1787294133));
            var port = (int)_io.getLong(HardCodedStrings.Get(1787294090));

            var userName = _io.getString(HardCodedStrings.Get(1787294173));
            var userPass = _io.getString(HardCodedStrings.Get(1787294227));

            _pair.Clear();

            _cscDev?.Dispose();
            _cscDev = new SOLNOTECCs();

            if (hasConsoleCommands())
            {
                _cscDev.onConsole += onConsole;
            }

            _cscDev.onInvalidIP += invalidIPAddress;
            _cscDev.onInvalidLogin += invalidUsernamePassword;
            _cscDev.onException += onException;
            _cscDev.onError += onError;
            _cscDev.onEnd += onEnd;

            _cscDev.onUpdate += onUpdate;
            _cscDev.onAdd += add;

            count = 0;
            while (!_cscDev.Link(address, userName, userPass, port, hasConsoleCommands()))
            {
                count++;

                if (count == 3)
                {
                    return;
                }

                System.Threading.Thread.Sleep(30000);
            }

            onConsole(string.Format(HardCodedStrings.Get(1787275597), address, port, userName, "********"));
        }

        /// <summary>
        /// Both counts are cast to ushort and numbered from 1. With 2 lights and 1 motor, the
        /// connection gets light wildcards 1 and 2 and motor wildcard 1. A failure is logged, and
        /// the sub-controllers and the published device list are refreshed either way.
        /// </summary>
        private void establishWildcard(IDictionary<string, DriverEntityValue?> values)
        {
            ushort lightWildcards = (ushort)_io.getLong(HardCodedStrings.Get(1787275373));
            ushort motorWildcards = (ushort)_io.getLong(HardCodedStrings.Get(1787275402));

            onConsole(string.Format(HardCodedStrings.Get(1787275672), lightWildcards, motorWildcards));

            try
            {
                for (int i = 0; i < lightWildcards; i++)
                {
                    _cscDev.establishWildCard(i + 1, true);
                }

                for (int i = 0; i < motorWildcards; i++)
                {
                    _cscDev.establishWildCard(i + 1, false);
                }
            }
            catch (Exception e)
            {
                onException(HardCodedStrings.Get(1787275746), e);
            }

            UpdateSubControllers(_devices, null);
            NotifyPropertyChanged(HardCodedStrings.Get(1787275200), CreateValueForEntries(ManagedDevices));
        }

        /// <summary>
        /// Ignores a device whose ID is already in _pair, so a repeated report creates nothing.
        /// Lights get a light extension and motors a shade extension, each either wildcard or
        /// paired by isWildcard. A light with an Owner is renamed with the owner's name in front.
        /// Keeper and Model are set before registration.
        /// </summary>
        private void add(SOLNOTECBaseDevice device)
        {
            onConsole(HardCodedStrings.Get(1787275171));
            onConsole(string.Format(HardCodedStrings.Get(1787275164), device));
            onConsole(HardCodedStrings.Get(1787275253));

            if (_pair.ContainsKey(device.ID))
            {
                return;
            }

            onConsole(HardCodedStrings.Get(1787275724) + device.ID);

            try
            {
                Interfaces.IPlatformExtension platform = null;
                // Starts as Light and changes only for a motor.
                Definitions.DeviceUxCategory category = Definitions.DeviceUxCategory.Light;
                CsLight light;
                CsMotor motor;

                if ((light = device as CsLight) != null)
                {
                    platform = light.isWildcard ?
                        (Interfaces.IPlatformExtension)new CPLLCSDKLightWildcard(this, light) :
                        (Interfaces.IPlatformExtension)new CPLLCSDKPairedLight(this, light, false);

                    category = Definitions.DeviceUxCategory.Light;

                    light.Name = light.Owner != null ?
                        light.Owner.Name + HardCodedStrings.Get(1787290197) + light.Name :
                        light.Name;
                }
                else if ((motor = device as CsMotor) != null)
                {
                    platform = motor.isWildcard ?
                        (Interfaces.IPlatformExtension)new CPLLCCSMotorWildcard(this, motor) :
                        (Interfaces.IPlatformExtension)new Motor.CPLLCCSPairedMotor(this, motor, false);

                    category = Definitions.DeviceUxCategory.Shade;
                }

                device.Keeper = _cscDev;
                device.Model = device.Model + HardCodedStrings.Get(1787275809) + device.Address + HardCodedStrings.Get(1787283497);

                establishPairedDevice(platform, device, category);
            }
            catch (Exception e)
            {
                onException(HardCodedStrings.Get(1787275818), e);
            }
        }
        #endregion
    }
}
