/*
 * Registers two feedback actions for one relay, each named from the numeric id. When run, each
 * action logs and raises onFeedbackReceived with true for on and false for off. The other
 * establish and retrieve methods only log or return.
 */
using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.SDK;
using System;
using System.Collections.Generic;

namespace SOLNOTEC.SDK.Extension
{
    public class CPLLCSDKExtensionUIFeedback : CPLLCSDKExtensionUIBase
    {
        private const string UIX = "CPLLCSDKXUIFeedback";

        string _relayType { get; set; }
        CPLLCSDKUIXButton _on { get; set; }
        CPLLCSDKUIXButton _off { get; set; }
        public string Name { get => _relayType; set => _relayType = value; }

        private int _id { get; set; }
        public int totalIDs { get; set; }

        public System.Action<bool> onFeedbackReceived;
        /// <summary>
        /// The on and off buttons supply the action labels and log text, so both must be non-null
        /// before establishActions.
        /// </summary>
        public CPLLCSDKExtensionUIFeedback(ICPLLCOwner owner, string relayType, CPLLCSDKUIXButton on, CPLLCSDKUIXButton off, int id)
        {
            _owner = owner;
            _relayType = relayType;
            _on = on;
            _off = off;
            _id = id;
        }

        public override void establishProperties()
        {
            onConsole?.Invoke("CPLLCSDKXUIFeedback[" + _relayType + "] establishProperties");
            return;
        }

        public void establishAttributes(string value = "off")
        {

            onConsole?.Invoke("CPLLCSDKXUIFeedback[" + _relayType + "] establishAttributes " + value );
           return ;
        }


        public override void retrieveAttributes()
        {
            return ;
        }

        public override void establishActions()
        {
            onConsole?.Invoke("CPLLCSDKXUIFeedback[" + _relayType + "] establishActions");
            
            string name = CPLLCSDKUIX.uiRemoveSpaces(_relayType);
            // The id is padded to three digits: id 7 gives "fb007on" and "fb007off".
            string commandOn = $"fb{_id:000}on";
            string commandOff = $"fb{_id:000}off";


            


            // set actions
            SOLNOTECAction.Remove(_owner.Entity, _owner.Actions, commandOn);

            // The label combines the relay type with the button text. For example, relay "Gate"
            // with on-text "Open" gives "Gate Feedback Open".
            var onAction = SOLNOTECAction.SQ(_owner.Entity,
                     _owner.Actions,
                     commandOn, 
                     _relayType + " Feedback " + _on.text
                     );

            onAction.onExecuted += (a, v) =>

            {
                
                onConsole?.Invoke("CPLLCSDKXUIFeedback[" + _relayType + "] Feedback " + _on.text);
                onFeedbackReceived?.Invoke(true);
            };


            SOLNOTECAction.Remove(_owner.Entity, _owner.Actions,  commandOff);

            var offAction = SOLNOTECAction.SQ(_owner.Entity,
                     _owner.Actions,
                     commandOff,
                     _relayType + " Feedback " + _off.text
                     );

            offAction.onExecuted += (a, v) =>
            {

                onConsole?.Invoke("CPLLCSDKXUIFeedback[" + _relayType + "] Feedback " + _off.text);
                onFeedbackReceived?.Invoke(false);
            };


        }
            

    }
}
