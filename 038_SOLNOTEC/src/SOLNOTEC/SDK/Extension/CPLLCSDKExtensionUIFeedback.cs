/*
 * Registers two query actions per id that report cover feedback as on or off through
 * onFeedbackReceived, labelled with the device's cover type and the on and off button texts. The
 * class keeps no feedback state itself, and the other establish methods only log or do nothing.
 */
namespace SOLNOTEC.SDK.Extension
{
    using System;
    using System.Collections.Generic;
    using Crestron.DeviceDrivers.SDK.EntityModel;
    using Crestron.DeviceDrivers.EntityModel.Data;

    public class CPLLCSDKExtensionUIFeedback : CPLLCSDKExtensionUIBase
    {
        private const string UIX = "CPLLCSDKXUIFeedback";
        public System.Action<bool> onFeedbackReceived;
        private CPLLCSDKUIXButton _on { get; set; }
        private CPLLCSDKUIXButton _off { get; set; }
        public const int totalIDs = 0;

        //
        //  Constructor
        //

        public CPLLCSDKExtensionUIFeedback(ICPLLCOwner owner, SOLNOTEC.BaseClass.SOLNOTECBaseDevice device, CPLLCSDKUIXButton on, CPLLCSDKUIXButton off, int id)
        {
            _owner = owner;
            _device = device;
            // The type used in log lines is fixed here, while the action labels read
            // _device.coverType at the time establishActions runs.
            _type = _device.coverType;
            _on = on;
            _off = off;
            _id = id;
        }

        //
        //  Establish Properties
        //

        public override void establishProperties()
        {
            onConsole?.Invoke("CPLLCSDKXUIFeedback[" + _type + "] establishProperties");
        }

        //
        // Establish Attributes
        //

        public void establishAttributes(string value = "off")
        {
            onConsole?.Invoke("CPLLCSDKXUIFeedback[" + _type + "] establishAttributes " + value);
        }

        public override void retrieveAttributes()
        {
        }

        //
        //  Establish Actions
        //

        public override void establishActions()
        {
            onConsole?.Invoke("CPLLCSDKXUIFeedback[" + _type + "] establishActions");
            CPLLCSDKUIX.uiRemoveSpaces(_type);
            // Action names use the three-digit id; for example, id 3 gives "fb003on" and
            // "fb003off".
            string fbon = String.Format("fb{0:000}on", _id);
            string fboff = String.Format("fb{0:000}off", _id);
            // Removing each action before adding it lets establishActions run again with the same
            // id.
            SOLNOTECAction.Remove(_owner.Entity, _owner.Actions, fbon);
            SOLNOTECAction.SQ(_owner.Entity, _owner.Actions, fbon, _device.coverType + " Feedback " + _on.text).onExecuted += (a, v) =>
            {
                onConsole?.Invoke("CPLLCSDKXUIFeedback[" + _type + "] Feedback " + _on.text);
                // The on action reports true and the off action reports false; neither reads its
                // arguments.
                onFeedbackReceived?.Invoke(true);
            };
            SOLNOTECAction.Remove(_owner.Entity, _owner.Actions, fboff);
            SOLNOTECAction.SQ(_owner.Entity, _owner.Actions, fboff, _device.coverType + " Feedback " + _off.text).onExecuted += (a, v) =>
            {
                onConsole?.Invoke("CPLLCSDKXUIFeedback[" + _type + "] Feedback " + _off.text);
                onFeedbackReceived?.Invoke(false);
            };
        }
    }
}
