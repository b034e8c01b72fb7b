/*
 * Provides a two-button on/off control whose On and Off children both drive one Value. Presses and
 * the remote Toggle action all go through Enable_Changed. That method stores the new Value,
 * notifies onStateChanged, saves "on" or "off" under ioOnOffSave, triggers the matching child's
 * event and refreshes both buttons in one batched update. initializeUI reloads Value from the
 * stored entry before drawing the buttons.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;

using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.EntityModel.Interfaces;
using Newtonsoft.Json;
using SOLNOTEC.BaseClass;
using SOLNOTEC.Support;

namespace SOLNOTEC.SDK.Extension
{
    public class CPLLCSDKExtensionUIOnOff : CPLLCSDKExtensionUIBase
    {
        /// <summary>
        /// Receives the new Value after each change, before it is saved and before the child event
        /// fires.
        /// </summary>
        public Action<bool> onStateChanged;

        private bool m_hasEnabled;
        private string m_hasOnOff;
        private string m_ioOnOffSave;
        private CPLLCSDKUIXButton m_On;
        private CPLLCSDKUIXButton m_Off;
        private bool m_Value;
        private CPLLCSDKExtensionUIButton m_Enable;
        private CPLLCSDKExtensionUIButton m_Disable;

        public CPLLCSDKExtensionUIOnOff(
            ICPLLCOwner owner,
            SOLNOTECBaseDevice device,
            CPLLCSDKUIXButton on,
            CPLLCSDKUIXButton off,
            int id, bool useEnabled = true)
        {
            this.owner(owner);
            this.device(device);

            // The device's coverType names this control in logs, in the save key and in the toggle
            // action.
            hasOnOff(device.coverType);

            On(on);
            Off(off);

            hasEnabled(useEnabled);

            // Key of the stored state: coverType passed through CPLLCSDKUIX.uiRemoveSpaces,
            // between "cpl_" and "Save".
            this.ioOnOffSave = "cpl_" +
                CPLLCSDKUIX.uiRemoveSpaces(this.hasOnOff()) +
                "Save";

            Enable(new CPLLCSDKExtensionUIButton(
                this.owner(),
                this.device(),
                this.On(),
                id));

            // The Off child gets id+1; the assignment only changes the local parameter.
            Disable(new CPLLCSDKExtensionUIButton(
                this.owner(),
                this.device(),
                this.Off(),
                id = id + 1));
        }

        #region Parameters

        private bool hasEnabled()
        {
            return m_hasEnabled;
        }

        private void hasEnabled(bool b)
        {
            m_hasEnabled = b;
        }

        private string hasOnOff()
        {
            return m_hasOnOff;
        }

        private void hasOnOff(string b)
        {
            m_hasOnOff = b;
        }


        private CPLLCSDKUIXButton On()
        {
            return m_On;
        }

        private void On(CPLLCSDKUIXButton b)
        {
            m_On = b;
        }

        private CPLLCSDKUIXButton Off()
        {
            return m_Off;
        }

        private void Off(CPLLCSDKUIXButton b)
        {
            m_Off = b;
        }

        public string ioOnOffSave
        {
            get { return m_ioOnOffSave; }
            set { m_ioOnOffSave = value; }
        }

        public bool Value
        {
            get { return m_Value; }
            set { m_Value = value; }
        }

        private CPLLCSDKExtensionUIButton Enable()
        {
            return m_Enable;
        }

        private void Enable(CPLLCSDKExtensionUIButton b)
        {
            m_Enable = b;
        }

        private CPLLCSDKExtensionUIButton Disable()
        {
            return m_Disable;
        }

        private void Disable(CPLLCSDKExtensionUIButton b)
        {
            m_Disable = b;
        }

        #endregion Parameters

        /// <summary>
        /// Testing mode is the default here, so console forwarding to the children is on unless
        /// false is passed. Handlers are added with +=, so a second call doubles them.
        /// </summary>
        public override void Link(bool isTesting = true)
        {
            onConsole?.Invoke(string.Format(
                "SDK.Extension.UI.OnOff[{0}].Link(isTesting:{1})",
                hasOnOff(), isTesting));

            if (isTesting)
            {
                this.Enable().onConsole += onConsole;
            }

            this.Enable().onException += onException;

            this.Enable().onButtonPressed += this.Enable_Pressed;

            if (isTesting)
            {
                this.Disable().onConsole += onConsole;
            }

            this.Disable().onException += onException;

            this.Disable().onButtonPressed += this.Disable_Pressed;
        }

        /// <summary>
        /// Applies b without checking the current Value or the owner's state, so pressing the side
        /// that is already active saves again and triggers its event again.
        /// </summary>
        private void Enable_Changed(bool b)
        {
            try
            {
                onConsole?.Invoke(string.Format(
                    "SDK.Extension.UI.OnOff[{0}].Enable_Changed({1})",
                    hasOnOff(), b));

                Value = b;

                onStateChanged?.Invoke(Value);

                CPLLCIO.SaveValue(
                    owner().Base.ConfigurationController,
                    ioOnOffSave,
                    Value ? "on" : "off");

                if (Value)
                {
                    // On raises the On child's event; off raises the Off child's event.
                    Enable().triggerEvent();
                }
                else
                {
                    Disable().triggerEvent();
                }

                using (this.owner().Base.PropertyChangeTracker.StartBatchedUpdate())
                {
                    updateUI(true, true);
                }
            }
            catch (Exception e)
            {
                onException?.Invoke(
                    "SDK.Extension.UI.OnOff[" + hasOnOff() + "].Enable_Changed()",
                    e);
            }
        }

        public override void establishProperties()
        {
            onConsole?.Invoke(
                "SDK.Extension.UI.OnOff[" + hasOnOff() + "].establishProperties()");

            this.Enable().establishProperties();
            this.Disable().establishProperties();
        }

        /// <summary>
        /// Not an override because it takes the initial stored text; any value other than "on"
        /// later loads as off.
        /// </summary>
        public void establishAttributes(string value = "off")
        {
            onConsole?.Invoke(
                "SDK.Extension.UI.OnOff[" + hasOnOff() + "].establishAttributes() - value:" + value);

            owner().nd.addData<string>(
                ioOnOffSave,
                value);
        }

        public override void retrieveAttributes()
        {
            Value = owner().nd.getString(ioOnOffSave) == "on";

            onConsole?.Invoke(string.Format(
                "SDK.Extension.UI.OnOff[{0}].retrieveAttributes() - Value:{1}",
                hasOnOff(), Value));
        }

        public override void establishActions()
        {
            onConsole?.Invoke(
                "SDK.Extension.UI.OnOff[" + hasOnOff() + "].establishActions()");

            this.Enable().establishActions(false, true, false);
            this.Disable().establishActions(false, true, false);

            // The Toggle action ignores its data and flips Value.
            string actionName = "cpl_" + CPLLCSDKUIX.uiRemoveSpaces(hasOnOff()) + "Toggle";

            SOLNOTECAction.SQ(
                owner().Entity,
                owner().Actions,
                actionName,
                hasOnOff() + " Toggle")
                .onExecuted += ToggleWithData;
        }

        public override void establishEvents()
        {
            onConsole?.Invoke(
                "SDK.Extension.UI.OnOff[" + hasOnOff() + "].establishEvents()");

            this.Enable().establishEvents(true, true, true);
            this.Disable().establishEvents(true, true, true);
        }

        /// <summary>
        /// Lowercase and not an override, so callers reach it only through this type.
        /// </summary>
        public string createUi(
            int indent)
        {
            return CPLLCSDKUIX.uiButtonGroupBegin(indent) +
                this.Enable().createUI(indent + 3, true, true) +
                this.Disable().createUI(indent + 3, true, true) +
                CPLLCSDKUIX.uiButtonGroupEnd(indent);
        }

        public override void initializeUI()
        {
            onConsole?.Invoke(
                "SDK.Extension.UI.OnOff[" + hasOnOff() + "].initializeUI()");

            // Value is reloaded first so the initial look matches the saved state: On shows
            // "active" when Value is true and Off shows "active" when it is false.
            retrieveAttributes();

            this.Enable()?.initializeUI(
                this.On().text,
                Value ? "active" : "inactive");

            this.Disable()?.initializeUI(
                this.Off().text,
                Value ? "inactive" : "active");
        }

        /// <summary>
        /// The enabled argument is replaced by the state. On is enabled only while Value is false
        /// and Off only while it is true, so only the button that would change the state can be
        /// pressed. visible is passed through to both children.
        /// </summary>
        public override void updateUI(bool visible = true, bool enabled = true)
        {
            onConsole?.Invoke(string.Format(
                "SDK.Extension.UI.OnOff[{0}].updateUI() - CurState:{1}",
                hasOnOff(), Value));

            this.Enable()?.updateUI(
                this.On().text,
                Value ? "active" : "inactive",
                visible, !Value);

            this.Disable()?.updateUI(
                this.Off().text,
                Value ? "inactive" : "active",
                visible, Value);
        }

        private void Enable_Pressed()
        {
            Enable_Changed(true);
        }

        private void Disable_Pressed()
        {
            Enable_Changed(false);
        }

        private void ToggleWithData(
            string t,
            IDictionary<string, DriverEntityValue> _in)
        {
            Enable_Changed(!Value);
        }
    }
}
