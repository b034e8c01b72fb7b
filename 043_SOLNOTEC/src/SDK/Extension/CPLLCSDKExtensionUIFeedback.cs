/*
 * Registers a pair of on and off actions for one feedback id. Each action is named from the cover
 * type, the base name without spaces and the matching button's text. Either action only reports
 * true or false through onFeedbackReceived. Its properties, attributes and events register
 * nothing; the properties and attributes methods only log.
 */
using System;
using System.Collections.Generic;

namespace SOLNOTEC.SDK.Extension
{
    public class CPLLCSDKExtensionUIFeedback : CPLLCSDKExtensionUIBase
    {
        /// <summary>
        /// Takes no ids of its own in the id numbering.
        /// </summary>
        public const int totalIDs = 0;
        public Action<Boolean> onFeedbackReceived = null;

        /// <summary>
        /// Only the text of each button is used, to name the matching action.
        /// </summary>
        CPLLCSDKUIXButton onEnableButton = null;
        CPLLCSDKUIXButton offEnableButton = null;

        public CPLLCSDKExtensionUIFeedback(ICPLLCOwner owner, SOLNOTEC.BaseClass.SOLNOTECBaseDevice device, CPLLCSDKUIXButton on, CPLLCSDKUIXButton off, int id)
        {
            parent(owner);
            parent(device);
            parent(owner.coverType);

            onButton(on);
            offButton(off);

            parent(id);
        }

        CPLLCSDKUIXButton onButton()
        {
            return onEnableButton;
        }

        void onButton(CPLLCSDKUIXButton b)
        {
            this.onEnableButton = b;
        }

        CPLLCSDKUIXButton offButton()
        {
            return offEnableButton;
        }

        void offButton(CPLLCSDKUIXButton b)
        {
            this.offEnableButton = b;
        }

        public override void establishProperties()
        {
            onConsole?.Invoke("[" + baseName() + "] " + typeName() + " .. enable / disable feedback properties created");
        }

        public void establishAttributes(string value = "off")
        {
            onConsole?.Invoke("[" + baseName() + "] " + typeName() + " .. enable / disable descriptions created (value: " + value + ")");
        }

        public override void retrieveAttributes()
        {
         }

        /// <summary>
        /// The button texts must be set before this runs, because both action names are built from
        /// them.
        /// </summary>
        public override void establishActions()
        {
            onConsole?.Invoke("[" + baseName() + "] " + typeName() + " .. enable / disable actions created");
            string uiOn = CPLLCSDKUIX.uiRemoveSpaces(baseName());
            string uiOff = uiOn;

            // For id 4 the keys are "onFeedback04Action" and "offFeedback04Action". Any earlier
            // action under the same key is removed before it is registered again.
            string uiOnId = string.Format("onFeedback{0:00}Action", id());
            string uiOffId = string.Format("offFeedback{0:00}Action", id());

            SOLNOTECAction.Remove(parent(), uiOnId);
            // For example, cover type "A", base name "My Room" and on text "On" give the command
            // "AMyRoomOn".
            SOLNOTECAction.SQ(parent(), uiOnId, owner().coverType + uiOn + onButton().text).onExecuted += on;

            SOLNOTECAction.Remove(parent(), uiOffId);
            SOLNOTECAction.SQ(parent(), uiOffId, owner().coverType + uiOff + offButton().text).onExecuted += off;
        }

        /// <summary>
        /// Unlike the button handler, this applies no licence or enabled check; the call is always
        /// forwarded.
        /// </summary>
        void on(string action, IDictionary<string, Crestron.DeviceDrivers.EntityModel.Data.DriverEntityValue> driverValue)
        {
            onConsole?.Invoke("[" + baseName() + "] " + typeName() + " .. action called for feddback (text: " + onButton().text + ")");
            onFeedbackReceived?.Invoke(true);
        }

        void off(string action, IDictionary<string, Crestron.DeviceDrivers.EntityModel.Data.DriverEntityValue> driverValue)
        {
            onConsole?.Invoke("[" + baseName() + "] " + typeName() + " .. action called for feddback (text: " + offButton().text + ")");
            onFeedbackReceived?.Invoke(false);
        }
    }
}
