/*
 * Turns two SQ actions into on and off feedback: executing one calls onFeedbackReceived with true,
 * the other with false. The action descriptions carry the on and off buttons' text, so those
 * descriptors need their text before establishActions runs. The class registers no properties,
 * attributes or events; those methods only log or do nothing.
 */
using System;
using System.Collections.Generic;
using Crestron.DeviceDrivers.EntityModel.Data;
using SOLNOTEC.BaseClass;
namespace SOLNOTEC.SDK.Extension
{
    public class CPLLCSDKExtensionUIFeedback : CPLLCSDKExtensionUIBase
    {
        public const int totalIDs = 0;
        public Action<bool> onFeedbackReceived;
        private CPLLCSDKUIXButton _btnOn;
        private CPLLCSDKUIXButton _btnOff;

        public CPLLCSDKExtensionUIFeedback(ICPLLCOwner owner, SOLNOTECBaseDevice device, CPLLCSDKUIXButton on, CPLLCSDKUIXButton off, int id)
        {
            SOLNOTECOwner = owner;
            SOLNOTECDevice = device;
            SOLNOTECType = SOLNOTECDevice.coverType;
            _btnOn = on;
            _btnOff = off;
            ceID = id;
        }

        public override void establishProperties()
        {
            onConsole?.Invoke(@"CPLLCSDKExtensionUIFeedback [" + SOLNOTECType + @"::establishProperties");
        }
        public void establishAttributes(string value = @"off")
        {
            onConsole?.Invoke(@"CPLLCSDKExtensionUIFeedback [" + SOLNOTECType + @"] establishAttributes , value [" + value);
        }
        public override void retrieveAttributes()
        {

        }
        public override void establishActions()
        {
            onConsole?.Invoke(@"CPLLCSDKExtensionUIFeedback [" + SOLNOTECType + @"::establishActions");
            CPLLCSDKUIX.uiRemoveSpaces(SOLNOTECType);
            // For ceDeviceType input, the ids are extension_on_input and extension_off_input. Each
            // is removed before it is registered again.
            string onActionId = string.Format(@"extension_on_{0}", ceDeviceType);
            string offActionId = string.Format(@"extension_off_{0}", ceDeviceType);

            SOLNOTECAction.Remove(SOLNOTECOwner.Entity, SOLNOTECOwner.Actions, onActionId);
            // The description joins the device type and the button text, for example
            // Lights::send::text::On.
            SOLNOTECAction.SQ(SOLNOTECOwner.Entity, SOLNOTECOwner.Actions, onActionId, SOLNOTECDevice.coverType + @"::send::text::" + _btnOn.text).onExecuted += onFeedbackOnExecuted;

            SOLNOTECAction.Remove(SOLNOTECOwner.Entity, SOLNOTECOwner.Actions, offActionId);
            SOLNOTECAction.SQ(SOLNOTECOwner.Entity, SOLNOTECOwner.Actions, offActionId, SOLNOTECDevice.coverType + @"::send::text::" + _btnOff.text).onExecuted += onFeedbackOffExecuted;
        }

        /// <summary>
        /// These handlers check neither licence nor enabled state. They only report the state when
        /// a listener is attached to onFeedbackReceived.
        /// </summary>
        private void onFeedbackOnExecuted(string t, IDictionary<string, DriverEntityValue> u)
        {
            onConsole?.Invoke(@"CPLLCSDKExtensionUIFeedback [" + SOLNOTECType + @"] Source : SOLNOTEC.SDK.UIX.Extension::feedback::establishActions::cr " + _btnOn.text);
            if (onFeedbackReceived != null)
                onFeedbackReceived(true);
        }
        private void onFeedbackOffExecuted(string t, IDictionary<string, DriverEntityValue> u)
        {
            onConsole?.Invoke(@"CPLLCSDKExtensionUIFeedback [" + SOLNOTECType + @"] Source : SOLNOTEC.SDK.UIX.Extension::feedback::establishActions::cr " + _btnOff.text);
            if (onFeedbackReceived != null)
                onFeedbackReceived(false);
        }
    }
}
