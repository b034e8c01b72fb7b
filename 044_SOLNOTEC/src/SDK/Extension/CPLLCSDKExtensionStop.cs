using System;
using System.Collections.Generic;

namespace SOLNOTEC.SDK.Extension
{
    /// <summary>
    /// Represents the <see cref="CPLLCSDKExtensionStop"/>
    /// </summary>
    public class CPLLCSDKExtensionStop
    {
        /// <summary>
        /// Gets or sets the on console action
        /// </summary>
        public Action<string> onConsole;

        /// <summary>
        /// Gets or sets the on exception action
        /// </summary>
        public Action<string, Exception> onException;

        /// <summary>
        /// Represents the <see cref="_owner"/>
        /// </summary>
        private ICPLLCOwner _owner;

        /// <summary>
        /// Represents the <see cref="_device"/>
        /// </summary>
        private SOLNOTEC.BaseClass.SOLNOTECTriStateDevice _device;

        /// <summary>
        /// Represents the <see cref="_func"/>
        /// </summary>
        private handleStop _func;

        /// <summary>
        /// Represents the <see cref="_needsStop"/>
        /// </summary>
        private bool _needsStop;

        /// <summary>
        /// Represents the <see cref="_prIconStop"/>
        /// </summary>
        private string _prIconStop;

        /// <summary>
        /// Represents the <see cref="prLabelStop"/>
        /// </summary>
        private string _prLabelStop;

        /// <summary>
        /// Represents the <see cref="_prVisibleStop"/>
        /// </summary>
        private string _prVisibleStop;

        /// <summary>
        /// Represents the <see cref="_prEnableStop"/>
        /// </summary>
        private string _prEnableStop;

        /// <summary>
        /// Represents the <see cref="_acStop"/>
        /// </summary>
        private string _acStop;

        /// <summary>
        /// Represents the <see cref="_acUiStop"/>
        /// </summary>
        private string _acUiStop;

        /// <summary>
        /// Represents the <see cref="_evStop"/>
        /// </summary>
        private string _evStop;

        /// <summary>
        /// Represents the <see cref="_evOpened"/>
        /// </summary>
        private string _evOpened;

        /// <summary>
        /// Represents the <see cref="_evOpening"/>
        /// </summary>
        private string _evOpening;

        /// <summary>
        /// Represents the <see cref="_evClosing"/>
        /// </summary>
        private string _evClosing;

        /// <summary>
        /// Represents the <see cref="_evClosed"/>
        /// </summary>
        private string _evClosed;

        /// <summary>
        /// Initializes a new instance of the <see cref="CPLLCSDKExtensionStop"/> class.
        /// </summary>
        /// <param name="owner"> The owner <see cref="ICPLLCOwner"/> </param>
        /// <param name="device"> The device <see cref="SOLNOTEC.BaseClass.SOLNOTECTriStateDevice"/> </param>
        /// <param name="needsStop"> The needsStop <see cref="bool"/> </param>
        /// <param name="isDefault"> The isDefault <see cref="bool"/> </param>
        /// <param name="func"> The func <see cref="handleStop"/> </param>
        public CPLLCSDKExtensionStop(ICPLLCOwner owner, SOLNOTEC.BaseClass.SOLNOTECTriStateDevice device, bool needsStop, bool isDefault, Extension.handleStop func)
        {
            // The owner supplies the Properties, Actions and Events dictionaries and the Entity;
            // every establish method writes into them under the keys built below.
            this._owner = owner;
            this._device = device;
            this._func = func;
            this._needsStop = needsStop;
            // The "stop:" prefix is stripped before lower-casing, so a coverType of "stop:Garage"
            // gives "garage" and non-default keys read "stop:garage:acStop".
            string output = this._device.coverType.Replace("stop:", string.Empty).ToLower();

            // Properties
            this.prIconStop = isDefault ? "prIconStop" : "stop:" + output + ":prIconStop";
            // With isDefault true the plain names are used, so only one default instance can
            // register without overwriting another instance's entries in the owner dictionaries.
            this.prLabelStop = isDefault ? "prLabelStop" : "stop:" + output + ":prLabelStop";
            this.prVisibleStop = isDefault ? "prVisibleStop" : "stop:" + output + ":prVisibleStop";
            this.prEnableStop = isDefault ? "prEnableStop" : "stop:" + output + ":prEnableStop";

            // Actions
            this.acStop = isDefault ? "acStop" : "stop:" + output + ":acStop";
            // establishStopActions registers the hidden UI action under this key.
            this.acuiStop = isDefault ? "acLblStop" : "stop:" + output + ":acLblStop";

            // Events
            this.evStop = isDefault ? "evStop" : "stop:" + output + ":evStop";
            // The opened, opening, closing and closed event keys are registered in
            // establishStopEvents, and the stateEvent methods look them up by these same keys.
            this.evOpened = isDefault ? "evOpened" : "stop:" + output + ":evOpened";
            this.evOpening = isDefault ? "evOpening" : "stop:" + output + ":evOpening";
            this.evClosing = isDefault ? "evClosing" : "stop:" + output + ":evClosing";
            this.evClosed = isDefault ? "evClosed" : "stop:" + output + ":evClosed";
        }

        /// <summary>
        /// Gets or sets the prIconStop <see cref="string"/>
        /// </summary>
        public string prIconStop
        {
            get { return this._prIconStop; }
            set { this._prIconStop = value; }
        }

        /// <summary>
        /// Gets or sets the prLabelStop<see cref="string"/>
        /// </summary>
        public string prLabelStop
        {
            get { return this._prLabelStop; }
            set { this._prLabelStop = value; }
        }

        /// <summary>
        /// Gets or sets the prVisibleStop <see cref="string"/>
        /// </summary>
        public string prVisibleStop
        {
            get { return this._prVisibleStop; }
            set { this._prVisibleStop = value; }
        }

        /// <summary>
        /// Gets or sets the prEnableStop <see cref="string"/>
        /// </summary>
        public string prEnableStop
        {
            get { return this._prEnableStop; }
            set { this._prEnableStop = value; }
        }

        /// <summary>
        /// Gets or sets the acStop <see cref="string"/>
        /// </summary>
        public string acStop
        {
            get { return this._acStop; }
            set { this._acStop = value; }
        }

        /// <summary>
        /// Gets or sets the acuiStop <see cref="string"/>
        /// </summary>
        public string acuiStop
        {
            get { return this._acUiStop; }
            set { this._acUiStop = value; }
        }

        /// <summary>
        /// Gets or sets the evStop <see cref="string"/>
        /// </summary>
        public string evStop
        {
            get { return this._evStop; }
            set { this._evStop = value; }
        }

        /// <summary>
        /// Gets or sets the evOpened <see cref="string"/>
        /// </summary>
        public string evOpened
        {
            get { return this._evOpened; }
            set { this._evOpened = value; }
        }

        /// <summary>
        /// Gets or sets the evOpening <see cref="string"/>
        /// </summary>
        public string evOpening
        {
            get { return this._evOpening; }
            set { this._evOpening = value; }
        }

        /// <summary>
        /// Gets or sets the evClosing <see cref="string"/>
        /// </summary>
        public string evClosing
        {
            get { return this._evClosing; }
            set { this._evClosing = value; }
        }

        /// <summary>
        /// Gets or sets the evClosed <see cref="string"/>
        /// </summary>
        public string evClosed
        {
            get { return this._evClosed; }
            set { this._evClosed = value; }
        }

        /// <summary>
        /// Establish the stop properties
        /// </summary>
        public void establishStopProperties()
        {
            // #1 Create property - Get Properties
            if (this._needsStop == true)
            {
                // Icon, label and enable exist only when a stop is needed; initializeUI casts the
                // icon and label entries, so it needs this method to have run first with the same
                // flag.
                this._owner.Properties[this.prIconStop] = new SOLNOTEC.BaseClass.SOLNOTECProperty<string>(_owner.Entity, this.prIconStop, null, null, null, null, false, true, false);
                this._owner.Properties[this.prLabelStop] = new SOLNOTEC.BaseClass.SOLNOTECProperty<string>(_owner.Entity, this.prLabelStop, null, null, null, null, false, true, false);
                this._owner.Properties[this.prEnableStop] = new SOLNOTEC.BaseClass.SOLNOTECProperty<bool>(_owner.Entity, this.prEnableStop, null, null, null, null, false, true, false);
            }

            // The visibility property is always created, even when no stop is needed.
            this._owner.Properties[this.prVisibleStop] = new SOLNOTEC.BaseClass.SOLNOTECProperty<bool>(_owner.Entity, this.prVisibleStop, null, null, null, null, false, true, false);
        }

        /// <summary>
        /// Establish the stop actions
        /// </summary>
        public void establishStopActions()
        {
            // onConsole is invoked directly here, so this method throws if no console action has
            // been assigned.
            this.onConsole(string.Format("Establishing StopActions - Device HasActions: ({0})", _device.hasActions));

            if (this._needsStop != true)
            {
                return;
            }

            // #2 Register Actions ----> TouchPanel
            SOLNOTEC.BaseClass.SOLNOTECAction.Remove(_owner.Entity, _owner.Actions, this.acStop);
            // The action is registered only when the device reports both a stop and action
            // support; otherwise it stays removed.
            if (this._device.hasStop == true && this._device.hasActions == true)
            {
                SOLNOTEC.BaseClass.SOLNOTECAction.SQ(_owner.Entity, _owner.Actions, acStop, this._device.coverType + "stop:" +
                    this._device.textStop)
                    .onExecuted += this.handleAcStop;
            }

            // #2 Register Actions - Hidden
            SOLNOTEC.BaseClass.SOLNOTECAction.Remove(_owner.Entity, _owner.Actions, this.acuiStop);
            if (this._device.hasStop == true && this._device.hasActions == true)
            {
                SOLNOTEC.BaseClass.SOLNOTECAction.UI(_owner.Entity, _owner.Actions, this.acuiStop)
                  .onExecuted += this.handleUIStop;
            }
        }

        /// <summary>
        /// Establish the stop events
        /// </summary>
        public void establishStopEvents()
        {
            // #3 Event Action Registration ---->
            this.onConsole(string.Format("Establishing StopEvents - Device HasEvents: ({0})", _device.hasEvents));
            // onConsole is invoked directly here as well, so it must be set before this method
            // runs.
            this.onConsole(string.Format("Events Dictionary Contains Key: ({0})", _owner.Events.ContainsKey(this.evStop)));
            // Open Events are not removed as they should have already been established.
            if (!_owner.Events.ContainsKey(this.evStop) && this._device.hasEvents == true)
            {
                // Each event is created with coverType plus a suffix that matches its own state.
                _owner.Events[this.evOpened] = new SOLNOTEC.BaseClass.SOLNOTECEvent(_owner.Entity,
                        this.evOpened, this._device.coverType + "Opened",
                        true);
                _owner.Events[this.evOpening] = new SOLNOTEC.BaseClass.SOLNOTECEvent(_owner.Entity,
                        this.evOpening, this._device.coverType + "Opening",
                        true);
                _owner.Events[this.evClosing] = new SOLNOTEC.BaseClass.SOLNOTECEvent(_owner.Entity,
                       this.evClosing, this._device.coverType + "Closing",
                       true);
                _owner.Events[this.evClosed] = new SOLNOTEC.BaseClass.SOLNOTECEvent(_owner.Entity,
                       this.evClosed, this._device.coverType + "Closed",
                       true);

            }

            // Stop Events
            SOLNOTEC.BaseClass.SOLNOTECEvent.Remove(_owner.Entity, _owner.Events, this.evStop);
            if (this._device.hasStop == true)
            {
                // evStop is created only when the device has a stop, so code that reads
                // _owner.Events[evStop] needs hasStop to be true.
                this._owner.Events[this.evStop] = new SOLNOTEC.BaseClass.SOLNOTECEvent(_owner.Entity,
                    this.evStop, this._device.coverType + "On",
                    true);
            }

        }

        /// <summary>
        /// Gets or sets the stopState <see cref="int"/>
        /// </summary>
        private int stopState { get; set; }

        /// <summary>
        /// Handle the desired states based on the state of the controller.
        /// </summary>
        public void stateEventClosed()
        {
            this.onConsole("Device: " + this._device.Name + " Is Closed");
            // A repeated report of the same state does not fire the event again. The indexer
            // lookup throws if establishStopEvents did not create the event.
            if (this.stopState != 1)
            {
                _owner.Events[this.evClosed].Trigger();
            }
            this.stopState = 1;
        }

        /// <summary>
        /// Handle the desired states based on the state of the controller.
        /// </summary>
        public void stateEventClosing()
        {
            this.onConsole("Device: " + this._device.Name + " Is Closing");
            if (this.stopState != 2)
            {
                _owner.Events[this.evClosing].Trigger();
            }
            this.stopState = 2;
        }

        /// <summary>
        /// Handle the desired states based on the state of the controller.
        /// </summary>
        public void stateEventOpening()
        {
            this.onConsole("Device: " + this._device.Name + " Is Opening");
            if (this.stopState != 3)
            {
                _owner.Events[this.evOpening].Trigger();
            }
            this.stopState = 3;
        }

        /// <summary>
        /// Handle the desired states based on the state of the controller.
        /// </summary>
        public void stateEventOpened()
        {
            this.onConsole("Device: " + this._device.Name + " Is Opened");
            if (this.stopState != 4)
            {
                _owner.Events[this.evOpened].Trigger();
            }
            this.stopState = 4;
        }

        /// <summary>
        /// Initiliaze the Stop.
        /// </summary>
        public void initializeUI()
        {
            // Taking a copy of the delegate and calling it with ?. means a missing console action
            // is skipped instead of throwing.
            var activity = this.onConsole != null ? this.onConsole : null;
            activity?.Invoke("---- COVER SDK EXTENSION | " + this._device.Name + " initializeUI ---- ");
            if (this._needsStop == true)
            {
                ((SOLNOTEC.BaseClass.SOLNOTECProperty<string>) this._owner.Properties[this.prIconStop]).Value =
                    this._device.iconStop;
                ((SOLNOTEC.BaseClass.SOLNOTECProperty<string>) this._owner.Properties[this.prLabelStop]).Value =
                    this._device.uiStop;
            }
        }

        /// <summary>
        /// Update the UI
        /// </summary>
        public void updateUI()
        {
            var activity = this.onConsole != null ? this.onConsole : null;
            activity?.Invoke("---- COVER SDK EXTENSION | " + this._device.Name + " updateUI ---- ");
            // Visibility is written only when a stop is needed, and is shown only when the device
            // has a stop and the owner's Base allows controls.
            if (this._needsStop == true)
            {
                ((SOLNOTEC.BaseClass.SOLNOTECProperty<bool>) this._owner.Properties[this.prVisibleStop]).Value =
                    this._device.hasStop && this._owner.Base.showControls;
            }
        }

        /// <summary>
        /// Handle the Stop Action
        /// </summary>
        /// <param name="value"> The value in a <see cref="string"/> </param>
        /// <param name="e"> The e in a <see cref="IDictionary{string, DriverEntityValue}"/> </param>
        private void handleAcStop(string value, IDictionary<string, Crestron.DeviceDrivers.EntityModel.Data.DriverEntityValue> e)
        {
            // Both the panel action and the hidden UI action end up in the same stop callback.
            this._func();
        }

        /// <summary>
        /// Handle the Stop Action
        /// </summary>
        /// <param name="value"> The value in a <see cref="string"/> </param>
        /// <param name="e"> The e in a <see cref="IDictionary{string, DriverEntityValue}"/> </param>
        private void handleUIStop(string value, IDictionary<string, Crestron.DeviceDrivers.EntityModel.Data.DriverEntityValue> e)
        {
            this._func();
        }
    }
}
