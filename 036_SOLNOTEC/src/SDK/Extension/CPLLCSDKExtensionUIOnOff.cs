/*
 * Drives a two-button on/off selector for one device. A press on either child button sets Value,
 * notifies onStateChanged, saves "on" or "off" to configuration, fires that button's event and
 * redraws both buttons as checkboxes. A sequence toggle action flips the same state. The save key
 * and action name come from the device's coverType, so instances that share a coverType also share
 * them. initializeUI reads the saved state back before drawing, and presses reach
 * handleButtonPress only after Link wires the buttons.
 */
using System;
using Crestron.DeviceDrivers.EntityModel.Data;
using SOLNOTEC.Support;

namespace SOLNOTEC.SDK.Extension
{
    public class CPLLCSDKExtensionUIOnOff : CPLLCSDKExtensionUIBase
    {
        const string UIX= "CPLLCSDKXUIOnOff";
        public Action<bool> onStateChanged;
        bool _useEnabled { get; set; }
        string _onoffType { get; set; }

        CPLLCSDKUIXButton _on { get; set; }
        CPLLCSDKUIXButton _off { get; set; }
        public string ioOnOffSave { get; set; }
        public bool Value { get; set; }
        CPLLCSDKExtensionUIButton _onButton { get; set; }
        CPLLCSDKExtensionUIButton _offButton { get; set; }

        public CPLLCSDKExtensionUIOnOff(ICPLLCOwner owner, SOLNOTEC.BaseClass.SOLNOTECBaseDevice device, CPLLCSDKUIXButton on, CPLLCSDKUIXButton off, int id, bool useEnabled = true)
        {
            _owner = owner;
            _device = device;
            _onoffType = _device.coverType;
            _on = on;
            _off = off;
            _useEnabled = useEnabled;

            // The key depends only on coverType, not on the id.
            ioOnOffSave = "oo" + CPLLCSDKUIX.uiRemoveSpaces(_onoffType) + "Save";
            _onButton = new CPLLCSDKExtensionUIButton(_owner, _device, _on, id);
            // The off button takes id + 1; the reassignment only changes the local parameter.
            _offButton = new CPLLCSDKExtensionUIButton(_owner, _device, _off, (id = id + 1));
        }

        public override void Link(bool isTesting = true)
        {
            onConsole?.Invoke(string.Format("{0}[{1}] Link {2}", UIX, _onoffType, isTesting));
            if (isTesting) _onButton.onConsole += onConsole;
            _onButton.onException += onException;
            _onButton.onButtonPressed += () =>
            {
                handleButtonPress(true);
            };

            if (isTesting) _offButton.onConsole += onConsole;
            _offButton.onException += onException;
            _offButton.onButtonPressed += () =>
            {
                handleButtonPress(false);
            };
        }

        void handleButtonPress(bool state)
        {
            try
            {
                onConsole?.Invoke(string.Format("{0}[{1}] handleButtonPress {2}", UIX, _onoffType, state));
                // Presses while unlicensed or disabled change nothing, not even Value.
                if (!_owner.isLicensed || !_owner.isEnabled) return;

                Value = state;
                onStateChanged?.Invoke(Value);

                // The state is saved before the event fires and the buttons redraw.
                CPLLCIO.SaveValue(_owner.Base.ConfigurationController, ioOnOffSave, Value ? "on" : "off");

                if(Value) _onButton.triggerEvent();
                else _offButton.triggerEvent();

                using (_owner.Base.PropertyChangeTracker.StartBatchedUpdate())
                {
                    updateUI();
                }
            }
            catch (Exception e)
            {
                onException?.Invoke("CPLLCSDKXUIOnOff[" + _onoffType + "] handleButtonPress", e);
            }
        }

        public override void establishProperties()
        {
            onConsole?.Invoke("CPLLCSDKXUIOnOff[" + _onoffType + "] establishProperties");
            _onButton.establishProperties();
            _offButton.establishProperties();
        }

        /// <summary>
        /// Not an override, since it takes the default state; the saved key must exist before
        /// retrieveAttributes reads it.
        /// </summary>
        public void establishAttributes(string value= "off")
        {
            onConsole?.Invoke("CPLLCSDKXUIOnOff[" + _onoffType + "] establishAttributes " + value);
            _owner.nd.addData(ioOnOffSave, value);
        }

        public override void retrieveAttributes()
        {
            // Any stored text other than "on" reads as off.
            Value = _owner.nd.getString(ioOnOffSave) == "on";
            onConsole?.Invoke(string.Format("{0}[{1}] retrieveAttributes {2}", UIX, _onoffType,  Value));
        }

        public override void establishActions()
        {
            onConsole?.Invoke("CPLLCSDKXUIOnOff[" + _onoffType + "] establishActions");
            _onButton.establishActions(false, true, false);
            _offButton.establishActions(false, true, false);

            string titleCommand = CPLLCSDKUIX.uiRemoveSpaces(_onoffType);

            string actionCommand = "oo" + titleCommand + "Tog";
            // The toggle inverts the current Value through the same path as a button press.
            SOLNOTECAction.SQ(_owner, actionCommand, _onoffType + " Toggle").onExecuted += (a, v) => handleButtonPress(!Value);
        }

        public override void establishEvents()
        {
            onConsole?.Invoke(UIX + _onoffType + "] establishEvents");
            _onButton.establishEvents(true, true, true);
            _offButton.establishEvents(true, true, true);
        }

        public string createUi(int indent)
        {
            return CPLLCSDKUIX.uiButtonGroupBegin(indent) +
                _onButton.createUI(indent + 3) +
                _offButton.createUI(indent + 3) +
                CPLLCSDKUIX.uiButtonGroupEnd(indent);
        }

        public override void initializeUI()
        {
            onConsole?.Invoke("CPLLCSDKXUIOnOff[" + _onoffType + "] initializeUI");
            // Reloads the saved state on every init so the checkboxes match configuration.
            retrieveAttributes();

            _onButton.initializeUI(_on.text, Value ? "icCheckboxOn" : "icCheckboxOff");
            _offButton.initializeUI(_off.text, Value ? "icCheckboxOff" : "icCheckboxOn");
        }

        public override void updateUI(bool visible=true, bool enabled =true)
        {
            onConsole?.Invoke(string.Format("{0}[{1}] updateUI {2}", UIX, _onoffType, Value));
            // The checked icon marks the active side. Each button's last argument is true only
            // when a press would change the state: the on button while off, and the off button
            // while on.
            _onButton.updateUI(_on.text, Value ? "icCheckboxOn" : "icCheckboxOff", visible, !Value);
            _offButton.updateUI(_off.text, Value ? "icCheckboxOff" : "icCheckboxOn", visible, Value);
        }
    }
}
