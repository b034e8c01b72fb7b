/*
 * Presents one multi-outlet cloud power strip as a tile with up to six per-outlet rows, turning
 * tile commands, property writes and programmable operations into per-outlet cloud calls. Every
 * switching path ends in handlePlug, which sends one outlet to the cloud client and then raises
 * that slot's programmable on or off event. After a change, and whenever the gateway calls
 * onKasaUpdate, onUpdate copies the device's outlet list into the numbered T, N and V properties
 * and commits them. DoCommand, SetDriverPropertyValue and the programmable operations return early
 * when the license flag is off.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using Crestron.RAD.Common;
using Crestron.RAD.Common.Attributes.Programming;
using Crestron.RAD.Common.Enums;
using Crestron.RAD.Common.Exceptions;
using Crestron.RAD.Common.Interfaces.ExtensionDevice;
using Crestron.RAD.DeviceTypes.ExtensionDevice;
using SOLNOTEC.Device;
using SOLNOTEC.Gateway;
using SOLNOTEC.HomeAssistant.Platform;
using System.Timers;

namespace SOLNOTEC.Extensions
{
    public class KasaOutletExtension : SOLNOTECGatewayExtension, IKasaExtension, IPlatformExtension
    {
        #region [Private Properties]
        /// <summary>
        /// Owning gateway; the constructor also stores it in the base _platform field, whose debug
        /// and license events the tile subscribes to.
        /// </summary>
        private PlatformGateway _owner { get; set; } = null;
        /// <summary>
        /// Cloud client that carries out every outlet switch made by this tile.
        /// </summary>
        private SOLNOTECKasa _cloud { get; set; } = null;
        /// <summary>
        /// Device record whose Outlets list order defines the plug index used by the T/N/V slots,
        /// the events and handlePlug.
        /// </summary>
        private SOLNOTECKasaDevice _device { get; set; } = null;
        #endregion

        /// <summary>
        /// One tile for a cloud Outlet, paired under the device id, the key the gateway sends its updates by.
        /// </summary>
        public KasaOutletExtension(PlatformGateway owner, SOLNOTECKasa cloud, SOLNOTECKasaDevice device)
        {
            _owner = owner;
            _cloud = cloud;
            _device = device;
            // Subscribing through _platform lets debug and license changes on the gateway reach
            // this tile's onDebug and onLicense handlers.
            _platform = owner;
            ID = device.ID;
            Name = device.Name;
            Desc = "Kasa Outlet";
            Manuf = "Kasa";
            Model = "Kasa Outlet";
            DeviceType = DeviceTypes.Gateway.ToString();
            _platform.onPlatformDebug += onDebug;
            _platform.onPlatformLicense += onLicense;
            // Properties are built in the constructor because onUpdate and onClear look them up by
            // key and would throw on a missing one.
            establishAttributes();
            establishProperties();
        }

        #region [Virtual Parent Implementation]
        /// <summary>
        /// Gateway hook for fresh device state; it only republishes what the device record already
        /// holds and switches nothing.
        /// </summary>
        public void onKasaUpdate()
        {
            onUpdate();
        }

        #endregion

        #region [Private Methods]
        private void establishAttributes()
        {
            this.establishAttributesScreen(false, true);
            this.establishAttributesClick(true);
            this.establishAttributesTileOnly(false);
            this.xmlVersion = "Outlet.xml";
        }
        private void establishProperties()
        {
            this.establishPropertiesMain();
            // Six fixed slots keyed by a two-digit index: ll = 3 creates T03, N03 and V03.
            // onUpdate fills T03 with the on state, N03 with the name and sets V03 true, and
            // onClear sets V03 false.
            for (int ll = 0; ll < 6; ll++)
            {
                _properties[$"T{ll:00}"] = this.CreateProperty<bool>(new PropertyDefinition($"T{ll:00}", "", DevicePropertyType.Boolean));
                _properties[$"N{ll:00}"] = this.CreateProperty<string>(new PropertyDefinition($"N{ll:00}", "", DevicePropertyType.StringValue));
                _properties[$"V{ll:00}"] = this.CreateProperty<bool>(new PropertyDefinition($"V{ll:00}", "", DevicePropertyType.Boolean));
            }
            // refv and multi are recomputed on each update: multi is true only when the device has
            // more than one outlet, and refv is reset to false.
            _properties["RefreshIcon"] = this.CreateProperty<string>(new PropertyDefinition($"RefreshIcon", "", DevicePropertyType.StringValue));
            _properties["refv"] = this.CreateProperty<bool>(new PropertyDefinition($"refv", "", DevicePropertyType.Boolean));
            _properties["multi"] = this.CreateProperty<bool>(new PropertyDefinition($"multi", "", DevicePropertyType.Boolean));
        }
        #endregion

        #region [Parent Overrides]
        protected override IOperationResult DoCommand(string command, string[] parameters)
        {
            onConsole($"SOLNOTECKasa Outlet DoCommand  OC:{_onClick} C:{command} P:{(parameters.Length > 0 ? parameters[0] : "")}");
            // An unlicensed tile rejects every command before touching the device.
            if (!_isLicensed) return new OperationResult(OperationResultCode.Failure, "License Expired");
            try
            {
                switch (command)
                {
                    case "startAll": allOn(); 
                        break;
                    case "stopAll": allOff(); 
                        break;
                    case "toggle":
                        // Toggle acts only when the click flag is set. It turns everything off if
                        // any outlet is on, so a strip with one of three outlets on goes all off;
                        // it turns all on only when none are on.
                        if (_onClick)
                        {
                            var isOn = _device.Outlets.Any(x => x.isOn);
                            if (isOn)
                            { allOff(); }
                            else
                            { allOn(); }
                        }
                        break;
                    // sync is accepted and has no effect here.
                    case "sync":
                        break;
                }
            }
            catch (Exception e)
            {
                // Failures are only logged through onException; the command still reports Success.
                onException("DoCommand", e);
            }
            return new OperationResult(OperationResultCode.Success);
        }

        protected override IOperationResult SetDriverPropertyValue<T>(string propertyKey, T value)
        {
            onConsole($"SOLNOTECKasa Outlet SDPV\t[{propertyKey}]:[{value}]");
            if (!_isLicensed) return new OperationResult(OperationResultCode.Failure, "License Expired");
            (_properties[propertyKey] as PropertyValue<T>).Value = value;
            // The written value is stored and committed before the outlet is switched, so the UI
            // shows the requested state at once; the onUpdate call below then overwrites every T
            // slot with the device's actual isOn.
            this.Commit();


            // Only T00 to T05 switch an outlet, by the index in the key: writing true to T02
            // switches the third outlet on. Writes to any other key are just stored.
            switch (propertyKey)
            {
                case "T00": handlePlug(0, Convert.ToBoolean(value)); break;
                case "T01": handlePlug(1, Convert.ToBoolean(value)); break;
                case "T02": handlePlug(2, Convert.ToBoolean(value)); break;
                case "T03": handlePlug(3, Convert.ToBoolean(value)); break;
                case "T04": handlePlug(4, Convert.ToBoolean(value)); break;
                case "T05": handlePlug(5, Convert.ToBoolean(value)); break;
            }
            this.onUpdate();

            return new OperationResult(OperationResultCode.Success);
        }
        #endregion

        #region [Availability Operations]
        /// <summary>
        /// Gates the all-on and all-off operations so they are offered only on devices with several
        /// plugs.
        /// </summary>
        private bool hasMultiple() => _device.hasMultiplePlugs;
        private bool hasSingle() => !_device.hasMultiplePlugs;
        /// <summary>
        /// Supplies the choice list for the outlet parameter, so the names passed to PlugOn,
        /// PlugOff and PlugToggle come from the device's own outlet names.
        /// </summary>
        private List<string> Names() => _device.Outlets.Select(x => x.Name).ToList();
        #endregion
        #region [Actions]
        [ProgrammableOperation("All Outlets On"), IsSupported(nameof(KasaOutletExtension), nameof(hasMultiple))]
        public void allOn()
        {
            onConsole($"SOLNOTECKasa Outlet All On L:{_isLicensed}");
            if (!_isLicensed) return;
            // Walks the whole Outlets list, so outlets past the sixth are switched too but raise
            // no event and have no slot.
            for (int ll = 0; ll < _device.Outlets.Count; ll++)
            {
                handlePlug(ll, true);
            }
            // One onUpdate after the loop refreshes all slots at once, rather than once per
            // outlet.
            this.onUpdate();
        }

        [ProgrammableOperation("All Outlets Off"), IsSupported(nameof(KasaOutletExtension), nameof(hasMultiple))]
        public void allOff()
        {
            onConsole($"SOLNOTECKasa Outlet All Off L:{_isLicensed}");
            if (!_isLicensed) return;
            for (int ll = 0; ll < _device.Outlets.Count; ll++)
            {
                handlePlug(ll, false);
            }
            this.onUpdate();
        }

        [ProgrammableOperation("Outlet On")]
        public void PlugOn([DynamicAvailableValues(nameof(KasaOutletExtension), nameof(Names))] string outlet)
        {
            onConsole($"SOLNOTECKasa Outlet On L:{_isLicensed}");
            if (!_isLicensed) return;
            // The name is resolved to its position in Outlets, which is the index handlePlug and
            // the slots use; with duplicate names the first match wins.
            var plug = _device.Outlets.FindIndex(x => x.Name == outlet);
            handlePlug(plug, true);
            this.onUpdate();
        }

        [ProgrammableOperation("Outlet Off")]
        public void PlugOff([DynamicAvailableValues(nameof(KasaOutletExtension), nameof(Names))] string outlet)
        {
            onConsole($"SOLNOTECKasa Outlet Off L:{_isLicensed}");
            if (!_isLicensed) return;
            var plug = _device.Outlets.FindIndex(x => x.Name == outlet);
            handlePlug(plug, false);
            this.onUpdate();
        }
        [ProgrammableOperation("Plug Toggle")]
        public void PlugToggle([DynamicAvailableValues(nameof(KasaOutletExtension), nameof(Names))] string outlet)
        {
            onConsole($"TCPLLCKasa Outlet oggle L:{_isLicensed}");
            if (!_isLicensed) return;
            var plug = _device.Outlets.FindIndex(x => x.Name == outlet);
            // The new state is chosen from the cached isOn of the named outlet.
            if (_device.Outlets[plug].isOn)
            {
                handlePlug(plug, false);
            }
            else
            {
                handlePlug(plug, true);
            }
        }
        /// <summary>
        /// The event is chosen from isOn after the cloud call, not from the requested state, so a
        /// change that failed to apply raises the event of the state the outlet kept. Indexes above
        /// 5 switch the plug but raise no event.
        /// </summary>
        private void handlePlug(int plug, bool state)
        {
            onConsole($"SOLNOTECKasa Outlet handlePlug P:{plug} S:{state}");
            // The outlet object itself goes to the cloud client; the index only selects it and
            // picks which event pair to raise.
            _cloud.setPlug(_device.Outlets[plug], state);
            if (_device.Outlets[plug].isOn)
            {
                switch (plug)
                {
                    case 0: Plug01IsOn?.Invoke(); break;
                    case 1: Plug02IsOn?.Invoke(); break;
                    case 2: Plug03IsOn?.Invoke(); break;
                    case 3: Plug04IsOn?.Invoke(); break;
                    case 4: Plug05IsOn?.Invoke(); break;
                    case 5: Plug06IsOn?.Invoke(); break;
                }
            }
            else
            {
                switch (plug)
                {
                    case 0: Plug01IsOff?.Invoke(); break;
                    case 1: Plug02IsOff?.Invoke(); break;
                    case 2: Plug03IsOff?.Invoke(); break;
                    case 3: Plug04IsOff?.Invoke(); break;
                    case 4: Plug05IsOff?.Invoke(); break;
                    case 5: Plug06IsOff?.Invoke(); break;
                }
            }

        }
        #endregion
        #region [Event Availability]
        /// <summary>
        /// Event availability by outlet count: isActive3 is true only with at least four outlets,
        /// so the Plug 4 events are hidden on a two-outlet strip.
        /// </summary>
        private bool isActive0() => _device.Outlets.Count > 0;
        private bool isActive1() => _device.Outlets.Count > 1;
        private bool isActive2() => _device.Outlets.Count > 2;
        private bool isActive3() => _device.Outlets.Count > 3;
        private bool isActive4() => _device.Outlets.Count > 4;
        private bool isActive5() => _device.Outlets.Count > 5;

        #endregion
        #region [Events]
        /// <summary>
        /// Each on/off pair matches one list index, the same index handlePlug switches on when
        /// raising events.
        /// </summary>
        [ProgrammableEvent("Plug 1 Is On"), IsSupported(nameof(KasaOutletExtension), nameof(isActive0))]
        public event Action Plug01IsOn;
        [ProgrammableEvent("Plug 1 Is Off"), IsSupported(nameof(KasaOutletExtension), nameof(isActive0))]
        public event Action Plug01IsOff;
        [ProgrammableEvent("Plug 2 Is On"), IsSupported(nameof(KasaOutletExtension), nameof(isActive1))]
        public event Action Plug02IsOn;
        [ProgrammableEvent("Plug 2 Is Off"), IsSupported(nameof(KasaOutletExtension), nameof(isActive1))]
        public event Action Plug02IsOff;
        [ProgrammableEvent("Plug 3 Is On"), IsSupported(nameof(KasaOutletExtension), nameof(isActive2))]
        public event Action Plug03IsOn;
        [ProgrammableEvent("Plug 3 Is Off"), IsSupported(nameof(KasaOutletExtension), nameof(isActive2))]
        public event Action Plug03IsOff;
        [ProgrammableEvent("Plug 4 Is On"), IsSupported(nameof(KasaOutletExtension), nameof(isActive3))]
        public event Action Plug04IsOn;
        [ProgrammableEvent("Plug 4 Is Off"), IsSupported(nameof(KasaOutletExtension), nameof(isActive3))]
        public event Action Plug04IsOff;
        [ProgrammableEvent("Plug 5 Is On"), IsSupported(nameof(KasaOutletExtension), nameof(isActive4))]
        public event Action Plug05IsOn;
        [ProgrammableEvent("Plug 5 Is Off"), IsSupported(nameof(KasaOutletExtension), nameof(isActive4))]
        public event Action Plug05IsOff;
        [ProgrammableEvent("Plug 6 Is On"), IsSupported(nameof(KasaOutletExtension), nameof(isActive5))]
        public event Action Plug06IsOn;
        [ProgrammableEvent("Plug 6 Is Off"), IsSupported(nameof(KasaOutletExtension), nameof(isActive5))]
        public event Action Plug06IsOff;

        #endregion
        #region [Public Overrides]
        /// <summary>
        /// No connection is opened here; the tile is marked connected at once and onEnd is called,
        /// with any exception only logged.
        /// </summary>
        public override void Connect()
        {
            onConsole("SOLNOTECKasa Outlet Connect");
            try
            {

                this.Connected = true;
               onEnd();
            }
            catch (Exception e)
            {
                onException("SOLNOTECKasa Outlet Connect", e);
            }
        }
        #endregion
        #region [Pravate Overrides]
        /// <summary>
        /// Hides every outlet row and clears the multi and refv flags, leaving the T and N values
        /// as they were.
        /// </summary>
        protected override void onClear(string message)
        {
            (_properties["multi"] as PropertyValue<bool>).Value = false;
            (_properties["refv"] as PropertyValue<bool>).Value = false;
            for (int ll = 0; ll < 6; ll++)
            {
                (_properties[$"V{ll:00}"] as PropertyValue<bool>).Value = false;
            }
        }

        protected override void onUpdate()
        {
            try
            {
                onConsole($"SOLNOTECKasa Outlet onUpdate {_initializing}:{_hasError}");
                // Nothing is published while the base class reports an error or is still
                // initializing.
                if (_hasError || _initializing) return;
                // The main icon turns green when at least one outlet is on, otherwise it shows the
                // power icon.
                var on = _device.Outlets.Any(x => x.isOn);
                var count = _device.Outlets.Count;
                onConsole($"{count}:{on}");
                (_properties["mainIcon"] as PropertyValue<string>).Value = on ? "icRemoteButtonGreen" : "icPower";
                (_properties["mainStatus"] as PropertyValue<string>).Value = _device.Name;
                (_properties["mainTitle"] as PropertyValue<string>).Value = _device.Name;
                // plug counts positions in Outlets so slot 02 always describes Outlets[2], the
                // same index handlePlug uses.
                int plug = 0;
                // Only existing outlets are written; V slots of higher indexes keep their previous
                // value, which only onClear resets.
                foreach (SOLNOTECKasaOutlet p in _device.Outlets)
                {
                    (_properties[$"T{plug:00}"] as PropertyValue<bool>).Value = p.isOn;
                    (_properties[$"N{plug:00}"] as PropertyValue<string>).Value = p.Name;
                    (_properties[$"V{plug:00}"] as PropertyValue<bool>).Value = true;
                    plug++;
                }

                (_properties["multi"] as PropertyValue<bool>).Value = count > 1;

                (_properties["refv"] as PropertyValue<bool>).Value = false;
                // A single Commit publishes all property changes made above together.
                this.Commit();
            }
            catch (Exception e) { onException("SOLNOTECKasa Outlet onUpdate", e); }
        }
        #endregion
    }
}
