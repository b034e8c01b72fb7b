/*
 * Exposes a cloud-connected shower as an extension device. User attributes collect the
 * credentials, the serial and two server addresses. A fixed property table mirrors up to 13
 * presets plus status and temperature for the user interface. Connect starts a background thread
 * that builds a UbyBelratia device from the stored attribute values, wires its callbacks to
 * handlers here and links it with the credentials. Device callbacks then come back through
 * _modeChanged, _tempChanged and the other handlers, which raise the programmable events and
 * rewrite properties before committing them. Commands and programmable operations go the other
 * way, acting on the device held in _ubymoen, which exists only once _connectEx has run.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Crestron.RAD.Common.Attributes.Programming;
using Crestron.RAD.Common.Enums;
using Crestron.RAD.Common.Interfaces.ExtensionDevice;
using Crestron.RAD.DeviceTypes.ExtensionDevice;
using SOLNOTEC.Device.UbyBelratia;
using static SOLNOTEC.Extensions.t;
using static SOLNOTEC.Extensions.x;

namespace SOLNOTEC.Extensions {
#region Shower Extension

    public class ShowerExtension : SOLNOTECExtensionCloud {
        #region Attributes

        /// <summary>
        /// Current device. _connectEx replaces it with a new instance on every connection, and
        /// Disconnect and Dispose dispose whichever instance it holds.
        /// </summary>
        private UbyBelratia _ubymoen;
        /// <summary>
        /// Backing delegates for the six programmable events. The lock-free accessors below combine
        /// and remove them, and only _modeChanged invokes them.
        /// </summary>
        private Action _onOff;
        private Action _onAdjusting;
        private Action _onPaused;
        private Action _onReady;
        private Action _onAlmostReady;
        private Action _onOffline;
        /// <summary>
        /// Captured by onStrings and read only when _connectEx calls Link, so a change takes effect
        /// on the next connection.
        /// </summary>
        private String _username;
        private String _password;
        private String _serial;
        /// <summary>
        /// Last mode reported by the device, set in _modeChanged.
        /// </summary>
        private eModes _mode;
        /// <summary>
        /// Serves as the attribute's initial value. onStrings overwrites it, and _connectEx hands
        /// the current value to each new device.
        /// </summary>
        private String _cloudUrl = "https://api.iot.tylrsc.com";
        /// <summary>
        /// Keeps its {0} placeholder, because this class passes it to the device without formatting
        /// it.
        /// </summary>
        private String _socketUrl = "wss://{0}.pusher.com";

        #endregion

        #region Constructor

        /// <summary>
        /// Registers attributes before properties. A failure in either is logged rather than
        /// thrown, so the object is still constructed, possibly with part of its attributes or
        /// properties missing.
        /// </summary>
        public ShowerExtension() : base(cj(-979993969), cj(-979993931), false) {
            try {
                onConsole(cj(-979993945));
                attributes();
                properties();
            } catch (Exception e) {
                onException(cj(-979993945), e);
            }
        }

        #endregion

        #region Private

        private UbyBelratia shower()
        {
            return _ubymoen;
        }

        private void setShower(UbyBelratia value)
        {
            _ubymoen = value;
        }

        /// <summary>
        /// Declares five string attributes, each required after connection. The first three take
        /// their defaults from _fillIns, and onStrings matches their keys to username, password and
        /// serial. The two address attributes are seeded from the field defaults.
        /// </summary>
        private void attributes() {
            establishAttributesLicense(cj(-979993899));
            establishAttributesScreen(false, true);
            AddUserAttribute(UserAttributeType.Custom, cj(-979993880), cj(-979994340), cj(-979994305), true,
                UserAttributeRequiredForConnectionType.After, UserAttributeDataType.String,
                _fillIns.getParameter(cj(-979994241), string.Empty));
            AddUserAttribute(UserAttributeType.Custom, cj(-979994258), cj(-979994223), cj(-979994185), true,
                UserAttributeRequiredForConnectionType.After, UserAttributeDataType.String,
                _fillIns.getParameter(cj(-979994258), string.Empty));
            AddUserAttribute(UserAttributeType.Custom, cj(-979994163), cj(-979994114), cj(-979994134), true,
                UserAttributeRequiredForConnectionType.After, UserAttributeDataType.String,
                _fillIns.getParameter(cj(-979994163), string.Empty));
            AddUserAttribute(UserAttributeType.Custom, "cloudUrl", "Cloud URL", "The shower cloud's address.", true,
                UserAttributeRequiredForConnectionType.After, UserAttributeDataType.String, _cloudUrl);
            AddUserAttribute(UserAttributeType.Custom, "socketUrl", "Push Socket URL", "The push socket's address; {0} is the cluster the cloud names.", true,
                UserAttributeRequiredForConnectionType.After, UserAttributeDataType.String, _socketUrl);
            _onClick = false;
            _onlyTile = false;
        }

        /// <summary>
        /// Builds the fixed property table: the main set from the base, then per-preset entries for
        /// slots 0 to 12, then status flags and temperature fields.
        /// </summary>
        private void properties()
        {
            establishPropertiesMain();
            _properties[cj(-979994580)] = CreateProperty<string>(new PropertyDefinition(cj(-979994580), string.Empty, DevicePropertyType.String));
            _properties[cj(-979994532)] = CreateProperty<string>(new PropertyDefinition(cj(-979994532), string.Empty, DevicePropertyType.String));
            _properties[cj(-979994545)] = CreateProperty<bool>(new PropertyDefinition(cj(-979994545), string.Empty, DevicePropertyType.Boolean));
            _properties[cj(-979994498)] = CreateProperty<string>(new PropertyDefinition(cj(-979994498), string.Empty, DevicePropertyType.String));
            // Each slot gets four keys, formed by formatting the slot number into a pattern: a
            // name, two flags and a state string. The count of 13 must match the loops in onClear
            // and onUpdate, which look these keys up directly.
            for (int i = 0; i < 13; i++)
            {
                _properties[string.Format(cj(-979994513), i)] = CreateProperty<string>(new PropertyDefinition(string.Format(cj(-979994513), i), string.Empty, DevicePropertyType.String));
                _properties[string.Format(cj(-979994470), i)] = CreateProperty<bool>(new PropertyDefinition(string.Format(cj(-979994470), i), string.Empty, DevicePropertyType.Boolean));
                _properties[string.Format(cj(-979994484), i)] = CreateProperty<bool>(new PropertyDefinition(string.Format(cj(-979994484), i), string.Empty, DevicePropertyType.Boolean));
                _properties[string.Format(cj(-979994434), i)] = CreateProperty<string>(new PropertyDefinition(string.Format(cj(-979994434), i), string.Empty, DevicePropertyType.String));
            }
            _properties[cj(-979994449)] = CreateProperty<bool>(new PropertyDefinition(cj(-979994449), string.Empty, DevicePropertyType.Boolean));
            _properties[cj(-979994411)] = CreateProperty<bool>(new PropertyDefinition(cj(-979994411), string.Empty, DevicePropertyType.Boolean));
            _properties[cj(-979994405)] = CreateProperty<bool>(new PropertyDefinition(cj(-979994405), string.Empty, DevicePropertyType.Boolean));
            _properties[cj(-979994431)] = CreateProperty<bool>(new PropertyDefinition(cj(-979994431), string.Empty, DevicePropertyType.Boolean));
            // Percentage property bounded 0 to 100 in steps of 1, written by _tempChanged.
            _properties[cj(-979994377)] = CreateProperty<double>(new PropertyDefinition(cj(-979994377), string.Empty, DevicePropertyType.Double, 0d, 100d, 1d));
            _properties[cj(-979994393)] = CreateProperty<string>(new PropertyDefinition(cj(-979994393), string.Empty, DevicePropertyType.String));
            _properties[cj(-979994859)] = CreateProperty<string>(new PropertyDefinition(cj(-979994859), string.Empty, DevicePropertyType.String));
        }

        /// <summary>
        /// Tears down and rebuilds in order. Disconnect unsubscribes and disposes the current
        /// device, then _connectEx creates a fresh one from the current attribute values. Here
        /// _connectEx runs on the caller's thread, unlike Connect, which starts a thread for it.
        /// </summary>
        private void disconnect()
        {
            onConsole(cj(-979994878));
            Disconnect();
            _connectEx();
        }

        #endregion

        #region Overrides

        /// <summary>
        /// Runs a named command against the device. The first parameter, or an empty string when
        /// there is none, is only logged.
        /// </summary>
        protected override IOperationResult DoCommand(string command, string[] parameters)
        {
            onConsole(cj(-979993279) + command + cj(-979998437) + (parameters.Length > 0 ? parameters[0] : string.Empty));
            // Without a license nothing runs and an Error result is returned.
            if (!_license.isLicensed)
            {
                return new OperationResult(OperationResultCode.Error, cj(-979993220));
            }
            try
            {
                // Thirteen commands select preset indices 0 to 12 in order. The rest raise or
                // lower the temperature, turn off, reconnect, or refresh the device and republish
                // properties. A command matching none of them does nothing and still returns
                // Success.
                if (command == cj(-979994848)) shower().turnOn(0);
                else if (command == cj(-979994797)) shower().turnOn(1);
                else if (command == cj(-979994814)) shower().turnOn(2);
                else if (command == cj(-979994763)) shower().turnOn(3);
                else if (command == cj(-979994780)) shower().turnOn(4);
                else if (command == cj(-979994729)) shower().turnOn(5);
                else if (command == cj(-979994746)) shower().turnOn(6);
                else if (command == cj(-979994743)) shower().turnOn(7);
                else if (command == cj(-979994696)) shower().turnOn(8);
                else if (command == cj(-979994709)) shower().turnOn(9);
                else if (command == cj(-979994662)) shower().turnOn(10);
                else if (command == cj(-979994675)) shower().turnOn(11);
                else if (command == cj(-979994628)) shower().turnOn(12);
                else if (command == cj(-979994641)) shower().raiseTemp();
                else if (command == cj(-979995117)) shower().lowerTemp();
                else if (command == cj(-979995129)) shower().turnOff();
                else if (command == cj(-979995123)) disconnect();
                else if (command == cj(-979995073)) { shower().getShower(); onUpdate(); }
            }
            catch (Exception e)
            {
                // An exception from the chosen action is only logged, so the method still returns
                // Success below.
                onException(cj(-979995103), e);
            }
            return new OperationResult(OperationResultCode.Success);
        }

        #endregion

        #region Programmable Operations

        /// <summary>
        /// Supplies the list that the DynamicAvailableValues attribute on ShowerTurnOn refers to by
        /// name. Its order is the index order that turnOn expects.
        /// </summary>
        public List<string> Names()
        {
            return shower().Names;
        }

        [ProgrammableOperation("Shower On")]
        public void ShowerTurnOn([DynamicAvailableValues("ShowerExtension", "Names", OperationType.Operation)] string preset)
        {
            // Maps the chosen name to its position. With duplicate names the first match is used,
            // and an unknown name gives -1 and leaves the shower untouched.
            var i = shower().Names.FindIndex(x => x == preset);
            if (i < 0) return;
            shower().turnOn(i);
        }

        [ProgrammableOperation("Shower Off")]
        public void ShowerTurnOff()
        {
            shower().turnOff();
        }

        #endregion

        #region Programmable Events 

        /// <summary>
        /// Each event accessor updates its backing field without a lock. It builds a new combined
        /// delegate from the value it last read and stores it only if the field still holds that
        /// value. If another add lands between the read and the exchange, CompareExchange returns
        /// that newer delegate, the loop repeats with it, and both handlers end up in the list.
        /// </summary>
        [ProgrammableEvent("Off")]
        public event Action ShowerOff
        {
            add
            {
                Action prevHandler;
                Action currentHandler = _onOff;
                do
                {
                    prevHandler = currentHandler;
                    Action newHandler = (Action)Delegate.Combine(prevHandler, value);
                    currentHandler = System.Threading.Interlocked.CompareExchange(ref _onOff, newHandler, prevHandler);
                } while (currentHandler != prevHandler);
            }
            // Delegate.Remove drops the last occurrence of value, or returns the same list when
            // value is absent, so removing an unknown handler leaves the field unchanged.
            remove
            {
                Action prevHandler;
                Action currentHandler = _onOff;
                do
                {
                    prevHandler = currentHandler;
                    Action newHandler = (Action)Delegate.Remove(prevHandler, value);
                    currentHandler = System.Threading.Interlocked.CompareExchange(ref _onOff, newHandler, prevHandler);
                } while (currentHandler != prevHandler);
            }
        }

        /// <summary>
        /// Same compare-and-swap pattern as ShowerOff, applied to _onAdjusting.
        /// </summary>
        [ProgrammableEvent("Adjusting")]
        public event Action ShowerAdjusting
        {
            add
            {
                Action prevHandler;
                Action currentHandler = _onAdjusting;
                do
                {
                    prevHandler = currentHandler;
                    Action newHandler = (Action)Delegate.Combine(prevHandler, value);
                    currentHandler = System.Threading.Interlocked.CompareExchange(ref _onAdjusting, newHandler, prevHandler);
                } while (currentHandler != prevHandler);
            }
            remove
            {
                Action prevHandler;
                Action currentHandler = _onAdjusting;
                do
                {
                    prevHandler = currentHandler;
                    Action newHandler = (Action)Delegate.Remove(prevHandler, value);
                    currentHandler = System.Threading.Interlocked.CompareExchange(ref _onAdjusting, newHandler, prevHandler);
                } while (currentHandler != prevHandler);
            }
        }

        [ProgrammableEvent("Paused")]
        public event Action ShowerPaused
        {
            add
            {
                Action prevHandler;
                Action currentHandler = _onPaused;
                do
                {
                    prevHandler = currentHandler;
                    Action newHandler = (Action)Delegate.Combine(prevHandler, value);
                    currentHandler = System.Threading.Interlocked.CompareExchange(ref _onPaused, newHandler, prevHandler);
                } while (currentHandler != prevHandler);
            }
            remove
            {
                Action prevHandler;
                Action currentHandler = _onPaused;
                do
                {
                    prevHandler = currentHandler;
                    Action newHandler = (Action)Delegate.Remove(prevHandler, value);
                    currentHandler = System.Threading.Interlocked.CompareExchange(ref _onPaused, newHandler, prevHandler);
                } while (currentHandler != prevHandler);
            }
        }

        /// <summary>
        /// Same compare-and-swap pattern, applied to _onReady.
        /// </summary>
        [ProgrammableEvent("Ready")]
        public event Action ShowerReady
        {
            add
            {
                Action prevHandler;
                Action currentHandler = _onReady;
                do
                {
                    prevHandler = currentHandler;
                    Action newHandler = (Action)Delegate.Combine(prevHandler, value);
                    currentHandler = System.Threading.Interlocked.CompareExchange(ref _onReady, newHandler, prevHandler);
                } while (currentHandler != prevHandler);
            }
            remove
            {
                Action prevHandler;
                Action currentHandler = _onReady;
                do
                {
                    prevHandler = currentHandler;
                    Action newHandler = (Action)Delegate.Remove(prevHandler, value);
                    currentHandler = System.Threading.Interlocked.CompareExchange(ref _onReady, newHandler, prevHandler);
                } while (currentHandler != prevHandler);
            }
        }

        [ProgrammableEvent("Almost Ready")]
        public event Action ShowerAlmostReady
        {
            add
            {
                Action prevHandler;
                Action currentHandler = _onAlmostReady;
                do
                {
                    prevHandler = currentHandler;
                    Action newHandler = (Action)Delegate.Combine(prevHandler, value);
                    currentHandler = System.Threading.Interlocked.CompareExchange(ref _onAlmostReady, newHandler, prevHandler);
                } while (currentHandler != prevHandler);
            }
            remove
            {
                Action prevHandler;
                Action currentHandler = _onAlmostReady;
                do
                {
                    prevHandler = currentHandler;
                    Action newHandler = (Action)Delegate.Remove(prevHandler, value);
                    currentHandler = System.Threading.Interlocked.CompareExchange(ref _onAlmostReady, newHandler, prevHandler);
                } while (currentHandler != prevHandler);
            }
        }

        /// <summary>
        /// Same compare-and-swap pattern, applied to _onOffline.
        /// </summary>
        [ProgrammableEvent("Offline")]
        public event Action ShowerOffline
        {
            add
            {
                Action prevHandler;
                Action currentHandler = _onOffline;
                do
                {
                    prevHandler = currentHandler;
                    Action newHandler = (Action)Delegate.Combine(prevHandler, value);
                    currentHandler = System.Threading.Interlocked.CompareExchange(ref _onOffline, newHandler, prevHandler);
                } while (currentHandler != prevHandler);
            }
            remove
            {
                Action prevHandler;
                Action currentHandler = _onOffline;
                do
                {
                    prevHandler = currentHandler;
                    Action newHandler = (Action)Delegate.Remove(prevHandler, value);
                    currentHandler = System.Threading.Interlocked.CompareExchange(ref _onOffline, newHandler, prevHandler);
                } while (currentHandler != prevHandler);
            }
        }

        /// <summary>
        /// Getter and setter method pairs over the credential fields. onStrings writes through the
        /// setters and _connectEx reads through the getters when calling Link.
        /// </summary>
        private String _username_()
        {
            return _username;
        }

        private void _username_(String value)
        {
            _username = value;
        }

        private String _password_()
        {
            return _password;
        }

        private void _password_(String value)
        {
            _password = value;
        }

        private String _serial_()
        {
            return _serial;
        }

        private void _serial_(String value)
        {
            _serial = value;
        }

        #endregion

        #region User Attributes

        /// <summary>
        /// Lets the base handle the key first, then stores the value when the key is one of this
        /// class's five attributes; other keys are ignored here. Stored values reach the device
        /// only on the next _connectEx.
        /// </summary>
        protected override void onStrings(string key, string value) {
            base.onStrings(key, value);
            if (key == cj(-979993880)) {
                _username_(value);
            } else if (key == cj(-979994258)) {
                _password_(value);
            } else if (key == cj(-979994163)) {
                _serial_(value);
            } else if (key == "cloudUrl") {
                _cloudUrl = value;
            } else if (key == "socketUrl") {
                _socketUrl = value;
            }
        }


        #endregion

        #region Connection

        /// <summary>
        /// Marks the driver connected before any device exists and moves device creation and login
        /// to a new thread, so Connect returns without waiting for Link.
        /// </summary>
        public override void Connect()
        {
            onConsole(cj(-979995055));
            try
            {
                Connected = true;
                // The license is linked here and again inside _connectEx, which also runs on its
                // own when called from disconnect.
                _license.Link(_licenseKey);
                Thread monitor = new Thread(_connectEx);
                monitor.Start();
            }
            catch (Exception e)
            {
                onException(cj(-979995055), e);
            }
        }
        
        /// <summary>
        /// Builds a new device from the current URL fields and subscribes each handler before
        /// calling Link, so callbacks raised during linking already reach this class. Any failure
        /// along the way is logged, not thrown.
        /// </summary>
        private void _connectEx()
        {
            try {
                _license.Link(_licenseKey);
                setShower(new SOLNOTEC.Device.UbyBelratia.UbyBelratia { CloudUrl = _cloudUrl, SocketUrl = _socketUrl });
                shower().onBegin += onBegin;
                shower().onConsole += onConsole;
                shower().onConnected += _connected;
                shower().onDisconnected += _disconnected;
                shower().onModeChanged += _modeChanged;
                shower().onNameChanged += _nameChanged;
                shower().onTempChanged += _tempChanged;
                // Current and target changes share one handler, because _tempChanged reads both
                // values from the device anyway.
                shower().onTargetChanged += _tempChanged;
                shower().onPresetsChanged += _presetsChanged;
                shower().onInvalidLogin += _invalidLogin;
                shower().onInvalidSerialNumber += _invalidSerial;
                shower().onEnd += onEnd;
                shower().Link(_username_(), _password_(), _serial_());
            }
            catch (Exception e) {
                onException(cj(-979995069), e);
            }
        }
        
        /// <summary>
        /// Unsubscribes the listed handlers before disposing, so those callbacks from the old
        /// device no longer reach this class. The null checks cover a call made before _connectEx
        /// has ever run.
        /// </summary>
        public override void Disconnect() {
            onConsole(cj(-979995020));
            if (shower() != null) {
                shower().onBegin -= onBegin;
                shower().onConsole -= onConsole;
                shower().onDisconnected -= _disconnected;
                shower().onModeChanged -= _modeChanged;
                shower().onNameChanged -= _nameChanged;
                shower().onTempChanged -= _tempChanged;
                shower().onTargetChanged -= _tempChanged;
                shower().onPresetsChanged -= _presetsChanged;
                shower().onInvalidLogin -= _invalidLogin;
                shower().onInvalidSerialNumber -= _invalidSerial;
                shower().onEnd -= onEnd;
            }
            shower()?.Dispose();
            base.Disconnect();
        }

        /// <summary>
        /// Disposes the device before the base. An exception from either is logged rather than
        /// propagated.
        /// </summary>
        public override void Dispose()
        {
            onConsole(cj(-979998339));
            try {
                shower()?.Dispose();
                base.Dispose();
            }
            catch (Exception e) {
                onException(cj(-979998339), e);
            }
        }

        /// <summary>
        /// Login and serial failures both call onError with true as the last argument, while
        /// _disconnected passes false.
        /// </summary>
        private void _invalidLogin()
        {
            onError(cj(-979995027), cj(-979998786), true);
        }

        private void _invalidSerial()
        {
            onError(cj(-979994983), cj(-979998786), true);
        }

        /// <summary>
        /// Calls onEnd only when _initializing is false; while initializing, this callback does
        /// nothing.
        /// </summary>
        private void _connected()
        {
            if (!_initializing)
            {
                onEnd();
            }
        }

        private void _disconnected()
        {
            onError(cj(-979994958), cj(-979994962), false);
        }

        /// <summary>
        /// Ignores message. It resets both per-slot flags to false for all 13 slots and sets the
        /// cj(-979994545) flag to true, the same value onUpdate leaves it at.
        /// </summary>
        protected override void onClear(string message) {
            for (int i = 0; i < 13; i++) {
                ((PropertyValue<bool>)_properties[string.Format(cj(-979994470), i)]).Value = false;
                ((PropertyValue<bool>)_properties[string.Format(cj(-979994484), i)]).Value = false;
            }
            ((PropertyValue<bool>)_properties[cj(-979994545)]).Value = true;
        }

        /// <summary>
        /// Republishes the preset table and status from the device, then commits. It returns
        /// without writing anything while the base reports an error, while initializing, or while
        /// the device reports errors.
        /// </summary>
        protected override void onUpdate()
        {
            try
            {
                onConsole(string.Format(cj(-979994938), _initializing, _hasError, shower().Errors));
                if (_hasError || _initializing || shower().hasErrors) { return; }
                int size = shower().Names.Count;
                // Slots at or beyond the device's preset count are disabled. With 3 presets and
                // Active 1 while running, this loop clears slots 3 to 12. The next loop enables
                // slots 0 to 2, makes only slot 1 selectable and gives it the active state string.
                // When idle, all three are selectable.
                for (int i = size; i < 13; i++)
                {
                    ((PropertyValue<bool>)_properties[string.Format(cj(-979994470), i)]).Value = false;
                }
                // Loops over the device's preset count, up to the 13 slots. A slot is enabled when
                // the shower is idle or when it is the active preset.
                for (int i = 0; i < size && i < 13; i++)
                {
                    ((PropertyValue<bool>)_properties[string.Format(cj(-979994470), i)]).Value = true;
                    ((PropertyValue<bool>)_properties[string.Format(cj(-979994484), i)]).Value = !shower().isActive || i == shower().Active;
                    ((PropertyValue<string>)_properties[string.Format(cj(-979994513), i)]).Value = shower().Names[i];
                    ((PropertyValue<string>)_properties[string.Format(cj(-979994434), i)]).Value = (i == shower().Active) ? cj(-979995374) : cj(-979994883);
                }
                ((PropertyValue<string>)_properties[cj(-979994498)]).Value = shower().Name;
                ((PropertyValue<bool>)_properties[cj(-979994449)]).Value = shower().isActive;
                ((PropertyValue<bool>)_properties[cj(-979994411)]).Value = shower().isActive;
                ((PropertyValue<bool>)_properties[cj(-979994405)]).Value = shower().isActive;
                ((PropertyValue<bool>)_properties[cj(-979994431)]).Value = shower().isActive;
                ((PropertyValue<string>)_properties[cj(-979993327)]).Value = (shower().Active < 0) ? cj(-979995333) : cj(-979995384);
                ((PropertyValue<string>)_properties[cj(-979992884)]).Value = (shower().Active < 0) ? cj(-979994883) : cj(-979995374);
                ((PropertyValue<string>)_properties[cj(-979994580)]).Value = cj(-979995350);
                ((PropertyValue<string>)_properties[cj(-979994532)]).Value = cj(-979995302);
                ((PropertyValue<bool>)_properties[cj(-979994545)]).Value = true;
                // Commit is called once, after every property write above.
                Commit();
            }
            catch (Exception e)
            {
                onException(cj(-979993956), e);
            }
        }

        private eModes currentMode()
        {
            return _mode;
        }

        private void setMode(eModes value)
        {
            _mode = value;
        }

        /// <summary>
        /// Stores the mode, fires the one event matching it, then refreshes properties. A mode
        /// outside the six cases fires no event but still triggers onUpdate.
        /// </summary>
        private void _modeChanged(eModes mode)
        {
            onConsole(string.Format(cj(-979995320), mode));
            setMode(mode);
            switch (mode)
            {
                case eModes.off: _onOff?.Invoke(); break;
                case eModes.adjusting: _onAdjusting?.Invoke(); break;
                case eModes.paused: _onPaused?.Invoke(); break;
                case eModes.almost_ready: _onAlmostReady?.Invoke(); break;
                case eModes.ready: _onReady?.Invoke(); break;
                case eModes.offline: _onOffline?.Invoke(); break;
            }
            onUpdate();
        }

        /// <summary>
        /// The new name is not used directly, because onUpdate reads shower().Name itself.
        /// </summary>
        private void _nameChanged(string name)
        {
            onUpdate();
        }

        /// <summary>
        /// Shared by current and target changes. The argument is ignored and both values are read
        /// from the device. The progress is current divided by target, times 100, truncated: 30
        /// over 40 gives 75. A target of zero gives 0.
        /// </summary>
        private void _tempChanged(int target)
        {
            double p = shower().targetTemp == 0 ? 0 : (int) (shower().currentTemp / (double) shower().targetTemp * 100.0);
            ((PropertyValue<double>) _properties[cj(-979994377)]).Value = p;
            ((PropertyValue<string>) _properties[cj(-979994393)]).Value = string.Format(cj(-979995284), shower().currentTemp, '°');
            ((PropertyValue<string>) _properties[cj(-979994859)]).Value = string.Format(cj(-979995284), shower().targetTemp, '°');
            // Commits directly instead of going through onUpdate. Temperature fields are therefore
            // published even when onUpdate's error or initializing checks would return early.
            Commit();
        }

        /// <summary>
        /// The preset list argument is not used, because onUpdate rereads names and the active
        /// index from the device.
        /// </summary>
        private void _presetsChanged(List<Preset> presets)
        {
            onUpdate();
        }

        #endregion

    }
#endregion
}
