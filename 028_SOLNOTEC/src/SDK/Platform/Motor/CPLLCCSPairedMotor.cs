/*
 * Exposes one motor from the connection as a platform extension with actions, properties and
 * stored configuration. The constructor casts the device to CsMotor, then builds the configuration
 * screen, the properties and the actions, and only then raises a definition change. Action
 * handlers end in methodPosition for per-channel moves or in methodPresetPosition for preset
 * recalls. Each of these updates a property, saves the value through CPLLCIO.SaveValue and then
 * drives _cscMot. ApplyConfigurationItems loads stored values back into _optOne and _presetTo and
 * rebuilds the preset list, and onInitialize publishes them, so _optOne is the position cache
 * shared by all three paths.
 */
using System;
using System.Collections.Generic;

using SOLNOTEC.SDK.Platform.Attribute;

using SOLNOTEC.Device.TalviVex;

using SOLNOTEC.BaseClass;

using Crestron.SimplSharp;
using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.EntityModel.Implementations;
using Crestron.DeviceDrivers.SDK.EntityModel;

namespace SOLNOTEC.SDK.Platform.Motor
{
    /// <summary>
    /// Each instance wraps one CsMotor. Its channel-dependent actions and properties follow
    /// _cscMot.numChannels as read during construction.
    /// </summary>
    public class CPLLCCSPairedMotor : CPLLCSDKPlatformExtension
    {
        #region Variables

        /// <summary>
        /// Refers to the same object as Device, cast once to CsMotor. The constructor's cast throws
        /// InvalidCastException if the device passed in is not a CsMotor.
        /// </summary>
        CsMotor _cscMot;

        /// <summary>
        /// ApplyConfigurationItems sets this true when at least one non-empty preset item exists.
        /// It is published through a flag property.
        /// </summary>
        bool _isPreset = false;
        /// <summary>
        /// Holds the full preset string last chosen by methodPresetPosition or loaded from
        /// configuration. It is shown through the selected-preset property.
        /// </summary>
        string _presetTo;
        /// <summary>
        /// Position cache indexed by channel number 1 to 4; slot 0 is never read or written here.
        /// Every slot starts at 60 until ApplyConfigurationItems copies in the stored positions.
        /// </summary>
        long[] _optOne = new long[5] { 60, 60, 60, 60, 60 };

        #endregion

        #region Constructor

        public CPLLCCSPairedMotor(CPLLCSDKPlatform owner, SOLNOTECMotorDevice device, bool testing = false) : base(owner, device.ID)
        {
            _cscMot = (CsMotor)device;
            Device = device;

            Base = this;
            Entity = this;
            isTesting = testing;

            Device.ui = HardCodedStrings.Get(1787273736);

            Device.isExtension = true;
            Device.isSerial = false;

            // The order matters. drawConfigurationSetup registers the items that
            // ApplyConfigurationItems reads. establishProperties creates the properties that the
            // handlers and onInitialize cast and assign. establishMethods then binds handlers that
            // write into those properties.
            drawConfigurationSetup();
            establishProperties();
            establishMethods();

            // One definition change is raised after all three setup steps, so listeners see the
            // full set of properties and actions at once.
            RaiseDefinitionChangedEvent();
        }

        #endregion

        #region Methods

        public override string ToString()
        {
            return HardCodedStrings.Get(1787273852) + _cscMot.Name;
        }

        /// <summary>
        /// Link only writes to the console. The connection the motor talks through is created by
        /// the platform's establishLink and set as the device's Keeper when the device is added.
        /// </summary>
        public override void Link()
        {
            try
            {
                onConsole(HardCodedStrings.Get(1787273815));

            }
            catch (Exception e)
            {
                onException(HardCodedStrings.Get(1787273815), e);

            }
        }

        /// <summary>
        /// Everything added between beginExtension and endExtension forms this motor's
        /// configuration. endExtension is handed ApplyConfigurationItems, the method that reads
        /// these items back.
        /// </summary>
        private void drawConfigurationSetup()
        {
            onConsole(HardCodedStrings.Get(1787273807));

            beginExtension(_cscMot);
            {
                _config.addStep(HardCodedStrings.Get(1787283745));
                {
                    insertAttributes();

                    _config.addScreen();
                    _config.addMissingUI();

                    //Positions
                    for (int i = 1; i < 25; i++)
                    {
                        // Adds 24 string items numbered 1 to 24. ApplyConfigurationItems reads the
                        // same 24 keys and turns each non-empty one into a preset choice, so both
                        // loop bounds must stay equal.
                        _config.addString(string.Format(HardCodedStrings.Get(1787273878), i), string.Format(HardCodedStrings.Get(1787273857), i), HardCodedStrings.Get(1787273978), string.Empty);
                    }

                    // Only a motor with more than one channel gets these six definition items
                    // forced to fixed values; a single-channel motor skips this block.
                    if (_cscMot.numChannels > 1)
                    {
                        CPLLCIO.ForceValue(_config.Args.Definition.Items, HardCodedStrings.Get(1787274026), HardCodedStrings.Get(1787274009));
                        CPLLCIO.ForceValue(_config.Args.Definition.Items, HardCodedStrings.Get(1787273996), HardCodedStrings.Get(1787274099));

                        CPLLCIO.ForceValue(_config.Args.Definition.Items, HardCodedStrings.Get(1787274085), HardCodedStrings.Get(1787274068));
                        CPLLCIO.ForceValue(_config.Args.Definition.Items, HardCodedStrings.Get(1787274079), HardCodedStrings.Get(1787274062));

                        CPLLCIO.ForceValue(_config.Args.Definition.Items, HardCodedStrings.Get(1787274161), HardCodedStrings.Get(1787274144));
                        CPLLCIO.ForceValue(_config.Args.Definition.Items, HardCodedStrings.Get(1787274133), HardCodedStrings.Get(1787274116));
                    }

                    //Data
                    _config.addData<string>(HardCodedStrings.Get(1787274121), HardCodedStrings.Get(1787274234));
                    // These four long items hold the positions of channels 1 to 4 and are read, in
                    // this order, into optOne[1] to optOne[4] by ApplyConfigurationItems. Channel
                    // 1 defaults to 50 and the others to 60.
                    _config.addData<long>(HardCodedStrings.Get(1787274220), 50);
                    _config.addData<long>(HardCodedStrings.Get(1787274204), 60);
                    _config.addData<long>(HardCodedStrings.Get(1787274188), 60);
                    _config.addData<long>(HardCodedStrings.Get(1787276348), 60);
                }
            }
            endExtension(_cscMot, ApplyConfigurationItems);
        }

        /// <summary>
        /// Creates a shared range property of 0 to 100 in steps of 1. It also creates three
        /// properties for each of channels 1 to 4, whatever numChannels is, and three motor-wide
        /// flags. Each channel's long property passes the range property's name as its third
        /// argument.
        /// </summary>
        private void establishProperties()
        {
            onConsole(HardCodedStrings.Get(1787276332));

            establishPropertiesMain();

            //Property Main
            Properties[HardCodedStrings.Get(1787276299)] = new SOLNOTECProperty<DriverEntityValueRange>(this, HardCodedStrings.Get(1787276299), null, null, null, null, false, true);
            ((SOLNOTECProperty<DriverEntityValueRange>)Properties[HardCodedStrings.Get(1787276299)]).Value = new DriverEntityValueRange(0, 100, 1);

            //Properties by Channel
            for (int i = 1; i < 5; i++)
            {
                // In onInitialize, channels 1 to numChannels get the long set from optOne, the
                // string set to text formatted with the channel number, and the bool set to true.
                Properties[string.Format(HardCodedStrings.Get(1787276388), i)] = new SOLNOTECProperty<long>(this, string.Format(HardCodedStrings.Get(1787276388), i), HardCodedStrings.Get(1787276299), null, null, null, false, true);
                Properties[string.Format(HardCodedStrings.Get(1787276395), i)] = new SOLNOTECProperty<string>(this, string.Format(HardCodedStrings.Get(1787276395), i), null, null, null, null, false, true);
                Properties[string.Format(HardCodedStrings.Get(1787276379), i)] = new SOLNOTECProperty<bool>(this, string.Format(HardCodedStrings.Get(1787276379), i), null, null, null, null, false, true);
            }

            //Properties
            Properties[HardCodedStrings.Get(1787276363)] = new SOLNOTECProperty<bool>(this, HardCodedStrings.Get(1787276363), null, null, null, null, false, true);
            Properties[HardCodedStrings.Get(1787276473)] = new SOLNOTECProperty<bool>(this, HardCodedStrings.Get(1787276473), null, null, null, null, false, true);
            // This flag mirrors isPreset in both ApplyConfigurationItems and onInitialize.
            // onInitialize sets the two flags above as well: one always true, the other true only
            // for a three-channel motor.
            Properties[HardCodedStrings.Get(1787276456)] = new SOLNOTECProperty<bool>(this, HardCodedStrings.Get(1787276456), null, null, null, null, false, true);
        }

        private bool isPreset
        {
            get
            {
                return _isPreset;
            }

            set
            {
                _isPreset = value;
            }
        }

        private string presetTo
        {
            get
            {
                return _presetTo;
            }

            set
            {
                _presetTo = value;
            }
        }

        /// <summary>
        /// Returns the array itself, so a write such as optOne[ch] = value changes _optOne in
        /// place.
        /// </summary>
        private long[] optOne
        {
            get
            {
                return _optOne;
            }

            set
            {
                _optOne = value;
            }
        }

        /// <summary>
        /// Registers the motor's actions by key, calling Create on each before any handler is
        /// attached. The two front actions exist only for exactly three channels. Per-channel
        /// actions exist only for channels 1 to numChannels.
        /// </summary>
        private void establishMethods()
        {
            onConsole(HardCodedStrings.Get(1787276447));

            Actions[HardCodedStrings.Get(1787276539)] = new SOLNOTECAction(this, HardCodedStrings.Get(1787276539), HardCodedStrings.Get(1787276520));
            // The string parameter passes, as its fourth argument, the name of the preset-list
            // property that ApplyConfigurationItems rebuilds on every apply.
            Actions[HardCodedStrings.Get(1787276539)].AddParameter<string>(HardCodedStrings.Get(1787276539), null, null, HardCodedStrings.Get(1787276484), false, false);
            Actions[HardCodedStrings.Get(1787276539)].Create();
            Actions[HardCodedStrings.Get(1787276539)].onExecuted += (o, p) => methodPresetPosition(o, p);

            Actions[HardCodedStrings.Get(1787276599)] = new SOLNOTECAction(this, HardCodedStrings.Get(1787276599), HardCodedStrings.Get(1787276581));
            Actions[HardCodedStrings.Get(1787276599)].Create();
            Actions[HardCodedStrings.Get(1787276599)].onExecuted += (o, p) => methodRetractMain(o, p);

            Actions[HardCodedStrings.Get(1787284019)] = new SOLNOTECAction(this, HardCodedStrings.Get(1787284019), HardCodedStrings.Get(1787290904));
            Actions[HardCodedStrings.Get(1787284019)].Create();
            Actions[HardCodedStrings.Get(1787284019)].onExecuted += (o, p) => methodStopMain(o, p);

            Actions[HardCodedStrings.Get(1787276587)] = new SOLNOTECAction(this, HardCodedStrings.Get(1787276587), HardCodedStrings.Get(1787276568));
            Actions[HardCodedStrings.Get(1787276587)].Create();
            Actions[HardCodedStrings.Get(1787276587)].onExecuted += (o, p) => methodExtendMain(o, p);

            // Only a motor with exactly three channels gets the two actions that move Channels[2],
            // the third channel, through methodRetractFront and methodExtendFront.
            if (_cscMot.numChannels == 3)
            {
                Actions[HardCodedStrings.Get(1787276557)] = new SOLNOTECAction(this, HardCodedStrings.Get(1787276557), HardCodedStrings.Get(1787276668));
                Actions[HardCodedStrings.Get(1787276557)].Create();
                Actions[HardCodedStrings.Get(1787276557)].onExecuted += (o, p) => methodRetractFront(o, p);

                Actions[HardCodedStrings.Get(1787276650)] = new SOLNOTECAction(this, HardCodedStrings.Get(1787276650), HardCodedStrings.Get(1787276632));
                Actions[HardCodedStrings.Get(1787276650)].Create();
                Actions[HardCodedStrings.Get(1787276650)].onExecuted += (o, p) => methodExtendFront(o, p);
            }

            Actions[HardCodedStrings.Get(1787276725)] = new SOLNOTECAction(this, HardCodedStrings.Get(1787276725), HardCodedStrings.Get(1787276730));
            Actions[HardCodedStrings.Get(1787276725)].Create();
            Actions[HardCodedStrings.Get(1787276725)].onExecuted += (o, p) => methodRecallMain(o, p);

            Actions[HardCodedStrings.Get(1787276694)] = new SOLNOTECAction(this, HardCodedStrings.Get(1787276694), HardCodedStrings.Get(1787276698));
            Actions[HardCodedStrings.Get(1787276694)].Create();
            Actions[HardCodedStrings.Get(1787276694)].onExecuted += (o, p) => methodStoreMain(o, p);

            // For each channel from 1 to numChannels, two actions are made. One is created with
            // Create(false) and a plain long parameter. The other has a long parameter tied by
            // name to the shared 0 to 100 range.
            for (int i = 1; i < _cscMot.numChannels + 1; i++)
            {
                Actions[string.Format(HardCodedStrings.Get(1787276789), i)] = new SOLNOTECAction(this, string.Format(HardCodedStrings.Get(1787276775), i), null);
                Actions[string.Format(HardCodedStrings.Get(1787276789), i)].AddParameter<long>(HardCodedStrings.Get(1787295537));
                Actions[string.Format(HardCodedStrings.Get(1787276789), i)].Create(false);

                Actions[string.Format(HardCodedStrings.Get(1787276388), i)] = new SOLNOTECAction(this, string.Format(HardCodedStrings.Get(1787276388), i), string.Format(HardCodedStrings.Get(1787276753), i));
                Actions[string.Format(HardCodedStrings.Get(1787276388), i)].AddParameter<long>(HardCodedStrings.Get(1787295537), HardCodedStrings.Get(1787276299), null, null, false, false);
                Actions[string.Format(HardCodedStrings.Get(1787276388), i)].Create();

                // Each case attaches two handlers under fixed keys, and both call methodPosition
                // with the case's channel number. With i = 2, either handler writes optOne[2] and
                // moves Channels[1]. Cases above numChannels are never reached, because the loop
                // stops there.
                switch (i)
                {
                    case 1:
                        Actions[HardCodedStrings.Get(1787276751)].onExecuted += (o, p) => methodOrbitMain(o, p);
                        Actions[HardCodedStrings.Get(1787276863)].onExecuted += (o, p) => methodPositionMain(o, p);

                        break;
                    case 2:
                        Actions[HardCodedStrings.Get(1787276844)].onExecuted += (o, p) => methodOrbitFront(o, p);
                        Actions[HardCodedStrings.Get(1787276828)].onExecuted += (o, p) => methodStoreFront(o, p);

                        break;
                    case 3:
                        Actions[HardCodedStrings.Get(1787276801)].onExecuted += (o, p) => methodOrbitRear(o, p);
                        Actions[HardCodedStrings.Get(1787276913)].onExecuted += (o, p) => methodStoreRear(o, p);

                        break;
                    case 4:
                        Actions[HardCodedStrings.Get(1787276902)].onExecuted += (o, p) => methodRecallFourth(o, p);
                        Actions[HardCodedStrings.Get(1787276886)].onExecuted += (o, p) => methodStoreFourth(o, p);

                        break;
                }
            }

            // A last action, created with Create(false) and a string parameter, goes through
            // methodRachetPosition to methodPresetPosition.
            Actions[HardCodedStrings.Get(1787276891)] = new SOLNOTECAction(this, HardCodedStrings.Get(1787276875), null);
            Actions[HardCodedStrings.Get(1787276891)].AddParameter<string>(HardCodedStrings.Get(1787295537));
            Actions[HardCodedStrings.Get(1787276891)].Create(false);
            Actions[HardCodedStrings.Get(1787276891)].onExecuted += (o, p) => methodRachetPosition(o, p);
        }

        /// <summary>
        /// Narrows the long parameter to int. Then, in order, it sets the channel's position
        /// property, saves the value, caches it in optOne[ch] and moves the motor. ch must be 1 to
        /// 4, the only slots and properties that exist. A single-channel motor uses the
        /// channel-less setPosition. Otherwise ch maps to Channels[ch - 1], so ch 3 drives
        /// Channels[2].
        /// </summary>
        private void methodPosition(int ch, string name, IDictionary<string, DriverEntityValue> t)
        {
            var value = (int)t[HardCodedStrings.Get(1787295537)].GetValue<long>();
            onConsole(string.Format(HardCodedStrings.Get(1787276964), ch, name, value));

            ((SOLNOTECProperty<long>)Properties[string.Format(HardCodedStrings.Get(1787276388), ch)]).Value = value;
            CPLLCIO.SaveValue(ConfigurationController, string.Format(HardCodedStrings.Get(1787276944), ch), string.Format(HardCodedStrings.Get(1787289862), value));

            optOne[ch] = value;

            if (_cscMot.numChannels == 1)
            {
                _cscMot.setPosition(value);
            }
            else
            {
                _cscMot.setPosition(_cscMot.Channels[ch - 1], value);
            }
        }

        /// <summary>
        /// Drops the first character of value and parses the rest as a 16-bit integer, so "A12"
        /// gives preset 12. A null value, a one-character value, non-digits or a number outside the
        /// 16-bit range throw before any state changes. On success, the property, the saved
        /// configuration and presetTo all get the full string, and the motor gets the number.
        /// </summary>
        private void methodPresetPosition(string name, string value)
        {
            var preset = Convert.ToInt16(value.Substring(1));
            onConsole(string.Format(HardCodedStrings.Get(1787276930), name, value, preset));

            ((SOLNOTECProperty<string>)Properties[HardCodedStrings.Get(1787277052)]).Value = value;
            CPLLCIO.SaveValue(ConfigurationController, HardCodedStrings.Get(1787274121), value);

            presetTo = value;

            _cscMot.setPreset(preset);
        }

        /// <summary>
        /// Lets the base class store the changed items, then rebuilds this motor's state from
        /// configuration. It reloads presetTo and optOne[1..4], builds a fresh preset list and sets
        /// isPreset and the channel position properties. Any exception is only printed to the
        /// console. The definition change is still raised, and null is returned in every case.
        /// </summary>
        protected override Crestron.DeviceDrivers.SDK.EntityModel.ConfigurationItemErrors ApplyConfigurationItems(DataDrivenConfigurationController.ApplyConfigurationAction action, string stepId, System.Collections.Generic.IDictionary<string, DriverEntityValue?> values)
        {
            try
            {
                base.ApplyConfigurationItems(action, stepId, values);

                // The same key that methodPresetPosition saves to, so the last chosen preset is
                // restored here.
                presetTo = _config.getString(HardCodedStrings.Get(1787274121));

                optOne[1] = _config.getLong(HardCodedStrings.Get(1787274220));
                optOne[2] = _config.getLong(HardCodedStrings.Get(1787274204));
                optOne[3] = _config.getLong(HardCodedStrings.Get(1787274188));
                optOne[4] = _config.getLong(HardCodedStrings.Get(1787276348));

                // Both preset properties are removed and recreated, so each apply starts from a
                // new list. The selected-preset property is rebuilt after the list and passes the
                // list's name as its third argument.
                if (Properties.ContainsKey(HardCodedStrings.Get(1787276484))) Properties[HardCodedStrings.Get(1787276484)].Remove();
                if (Properties.ContainsKey(HardCodedStrings.Get(1787277052))) Properties[HardCodedStrings.Get(1787277052)].Remove();

                Properties[HardCodedStrings.Get(1787276484)] = new SOLNOTECProperty<System.Collections.Generic.IEnumerable<DriverEntityAvailableValue>>(this, HardCodedStrings.Get(1787276484), null, null, null, null, false, true);
                var p = ((SOLNOTECProperty<System.Collections.Generic.IEnumerable<DriverEntityAvailableValue>>)Properties[HardCodedStrings.Get(1787276484)]);

                var rch = new System.Collections.Generic.List<DriverEntityAvailableValue>();
                // Only non-empty items become choices, each built from its item number and
                // configured text. With items 1 and 3 set and item 2 empty, the list holds two
                // entries, numbered 1 and 3.
                for (int i = 1; i < 25; i++)
                {
                    var rvalue = _config.getString(string.Format(HardCodedStrings.Get(1787273878), i));
                    if (!string.IsNullOrEmpty(rvalue))
                    {
                        rch.Add(CPLLCIO.CreateAvailableValue(string.Format(HardCodedStrings.Get(1787277026), i), rvalue));
                    }
                }

                p.Value = rch;

                // True when at least one preset entry exists. The flag property below and
                // onInitialize both publish it.
                isPreset = rch.Count > 0;

                ((SOLNOTECProperty<bool>)Properties[HardCodedStrings.Get(1787276456)]).Value = isPreset;

                Properties[HardCodedStrings.Get(1787277052)] = new SOLNOTECProperty<string>(this, HardCodedStrings.Get(1787277052), null, HardCodedStrings.Get(1787276484), null, null, false, true);
                ((SOLNOTECProperty<string>)Properties[HardCodedStrings.Get(1787277052)]).Value = presetTo;

                // Pushes the loaded positions into the position properties of channels 1 to
                // numChannels.
                for (int i = 1; i < _cscMot.numChannels + 1; i++)
                {
                    ((SOLNOTECProperty<long>)Properties[string.Format(HardCodedStrings.Get(1787276388), i)]).Value = optOne[i];
                }

                onInitialize();
            }
            catch (Exception e)
            {
                CrestronConsole.PrintLine(HardCodedStrings.Get(1787277008) + e.Message);
            }

            // Raised outside the try block, so listeners hear of the rebuilt properties even when
            // loading failed partway through.
            RaiseDefinitionChangedEvent();

            return null;
        }

        /// <summary>
        /// Sets the display properties inside a batched update that PropertyChangeTracker opens and
        /// the using block closes.
        /// </summary>
        public override void onInitialize()
        {
            onConsole(string.Format(HardCodedStrings.Get(1787277092), _cscMot.Name, isPreset));

            using (PropertyChangeTracker.StartBatchedUpdate())
            {
                ((SOLNOTECProperty<string>)Properties[HardCodedStrings.Get(1787286958)]).Value = HardCodedStrings.Get(1787277068);
                ((SOLNOTECProperty<string>)Properties[HardCodedStrings.Get(1787286941)]).Value = string.Empty;
                ((SOLNOTECProperty<string>)Properties[HardCodedStrings.Get(1787286720)]).Value = _cscMot.Name;
                ((SOLNOTECProperty<string>)Properties[HardCodedStrings.Get(1787286634)]).Value = _cscMot.Name;

                ((SOLNOTECProperty<bool>)Properties[HardCodedStrings.Get(1787276363)]).Value = true;
                ((SOLNOTECProperty<bool>)Properties[HardCodedStrings.Get(1787276473)]).Value = _cscMot.numChannels == 3;

                ((SOLNOTECProperty<bool>)Properties[HardCodedStrings.Get(1787276456)]).Value = isPreset;

                // Only channels 1 to numChannels are filled. For a two-channel motor, the
                // properties of channels 3 and 4 keep whatever they held before.
                for (int i = 1; i < _cscMot.numChannels + 1; i++)
                {
                    ((SOLNOTECProperty<bool>)Properties[string.Format(HardCodedStrings.Get(1787276379), i)]).Value = true;
                    ((SOLNOTECProperty<string>)Properties[string.Format(HardCodedStrings.Get(1787276395), i)]).Value = string.Format(HardCodedStrings.Get(1787277169), i);
                    ((SOLNOTECProperty<long>)Properties[string.Format(HardCodedStrings.Get(1787276388), i)]).Value = optOne[i];
                }

                // Set last, after every value above, and still inside the batch.
                isInitialized = true;
            }
        }

        /// <summary>
        /// Reads the string parameter stored under the action's own key and passes it on with a
        /// fixed name used only in the log line.
        /// </summary>
        private void methodPresetPosition(string uniqueName, IDictionary<string, DriverEntityValue> values)
        {
            methodPresetPosition(HardCodedStrings.Get(1787276520), values[HardCodedStrings.Get(1787276539)].GetValue<string>());
        }

        private void methodRetractMain(string uniqueName, IDictionary<string, DriverEntityValue> values)
        {
            onConsole(HardCodedStrings.Get(1787276581));
            // The main actions use the channel-less overloads, while the front actions pass
            // Channels[2].
            _cscMot.setRetract();
        }

        private void methodStopMain(string uniqueName, IDictionary<string, DriverEntityValue> values)
        {
            onConsole(HardCodedStrings.Get(1787290904));
            _cscMot.setStop();
        }

        private void methodExtendMain(string uniqueName, IDictionary<string, DriverEntityValue> values)
        {
            onConsole(HardCodedStrings.Get(1787276568));
            _cscMot.setExtend();
        }

        private void methodRetractFront(string uniqueName, IDictionary<string, DriverEntityValue> values)
        {
            onConsole(HardCodedStrings.Get(1787276668));
            // Index 2 is the third channel. This handler is only registered when numChannels is 3.
            _cscMot.setRetract(_cscMot.Channels[2]);
        }

        private void methodExtendFront(string uniqueName, IDictionary<string, DriverEntityValue> values)
        {
            onConsole(HardCodedStrings.Get(1787276632));
            _cscMot.setExtend(_cscMot.Channels[2]);
        }

        private void methodRecallMain(string uniqueName, IDictionary<string, DriverEntityValue> values)
        {
            onConsole(HardCodedStrings.Get(1787277153));
            _cscMot.setRecall();
        }

        private void methodStoreMain(string uniqueName, IDictionary<string, DriverEntityValue> values)
        {
            onConsole(HardCodedStrings.Get(1787277142));
            _cscMot.setStore();
        }

        /// <summary>
        /// Each wrapper from here down passes a fixed channel and a log name to methodPosition. The
        /// two wrappers for one channel differ only in that name.
        /// </summary>
        private void methodOrbitMain(string uniqueName, IDictionary<string, DriverEntityValue> values)
        {
            methodPosition(1, HardCodedStrings.Get(1787277146), values);
        }

        private void methodPositionMain(string uniqueName, IDictionary<string, DriverEntityValue> values)
        {
            methodPosition(1, HardCodedStrings.Get(1787277130), values);
        }

        private void methodOrbitFront(string uniqueName, IDictionary<string, DriverEntityValue> values)
        {
            methodPosition(2, HardCodedStrings.Get(1787277222), values);
        }

        private void methodStoreFront(string uniqueName, IDictionary<string, DriverEntityValue> values)
        {
            methodPosition(2, HardCodedStrings.Get(1787277206), values);
        }

        private void methodOrbitRear(string uniqueName, IDictionary<string, DriverEntityValue> values)
        {
            methodPosition(3, HardCodedStrings.Get(1787277186), values);
        }

        private void methodStoreRear(string uniqueName, IDictionary<string, DriverEntityValue> values)
        {
            methodPosition(3, HardCodedStrings.Get(1787277298), values);
        }

        /// <summary>
        /// Channel 4 reaches optOne[4], the last slot of the five-element array.
        /// </summary>
        private void methodRecallFourth(string uniqueName, IDictionary<string, DriverEntityValue> values)
        {
            methodPosition(4, HardCodedStrings.Get(1787277294), values);
        }

        private void methodStoreFourth(string uniqueName, IDictionary<string, DriverEntityValue> values)
        {
            methodPosition(4, HardCodedStrings.Get(1787277278), values);
        }

        /// <summary>
        /// Handles the last action's string parameter as a preset, exactly as the preset action
        /// does, but logged under a different name.
        /// </summary>
        private void methodRachetPosition(string uniqueName, IDictionary<string, DriverEntityValue> values)
        {
            methodPresetPosition(HardCodedStrings.Get(1787277258), values[HardCodedStrings.Get(1787295537)].GetValue<string>());
        }
        #endregion
    }
}
