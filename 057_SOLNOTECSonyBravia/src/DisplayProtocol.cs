/*
 * Serial display protocol that passes replies to AbsoluteValidator, blocks outgoing commands while
 * Licensed is false, and forwards user attributes of each type to optional callbacks. The owning
 * driver sets those callbacks and clears Licensed, which is how license state reaches sending.
 * Powering on also schedules a delayed send on the transport.
 */
using System;
using Crestron.SimplSharp;
using Crestron.RAD.Common.Transports;
using Crestron.RAD.Common.BasicDriver;
using Crestron.RAD.DeviceTypes.Display;
using Crestron.RAD.Common.Interfaces;
using Crestron.RAD.Common.Enums;

namespace SOLNOTEC.Sony.Bravia
{
    public class DisplayProtocol : ADisplayProtocol
    {
        public bool Licensed { get; set; } = true;

        public Action<String, String> onStringChanged;
        public Action<String, Boolean> onBoolChanged;
        public Action<String, ushort> onUShortChanged;

        public DisplayProtocol(ISerialTransport transport, byte id) : base(transport, id)

        {
            // Setup failures are printed rather than thrown, which leaves the protocol without the
            // custom validator or polling sequence.
            try
            {
                this.ResponseValidation = new AbsoluteValidator(ValidatedData, this);
                this.ValidatedData.PowerOnPollingSequence = new StandardCommandsEnum[] { (StandardCommandsEnum)9600 };
            }
            catch(Exception e) { CrestronConsole.PrintLine("Display Protocol Exception " + e.Message); }

        }

        public IBasicVideoDisplay Owner { get; set; }

        private bool _volumeUp { get; set; }
        CTimer _timer { get; set; }
        public override void SetUserAttribute(String attributeId, Boolean attributeValue)
        {
            try 
            {            
                // Exceptions from subscribed handlers are caught and printed here, so a failing
                // handler does not propagate to whoever set the attribute.
                onBoolChanged?.Invoke(attributeId, attributeValue);
            }
            catch(Exception e) { CrestronConsole.PrintLine("SetUserAttributeBOOL Exception " + e.Message); }
        }

        public override void SetUserAttribute(String attributeId, ushort attributeValue)
        {
            try
            {
                onUShortChanged?.Invoke(attributeId, attributeValue);
            }
            catch ( Exception e) { CrestronConsole.PrintLine("SetUserAttributeUSHORT Exception " + e.Message); }
        }
        
        public override void SetUserAttribute(String attributeId, String attributeValue)
        {
            try
            {
                onStringChanged?.Invoke(attributeId, attributeValue);
            }
            catch(Exception e) { CrestronConsole.PrintLine("SetUserAttributeSTRING Exception " + e.Message); }
        }
        
        protected override Boolean PrepareStringThenSend(CommandSet commandSet)
        {
            // When unlicensed, the && stops evaluation before the base method runs, so nothing is
            // prepared or sent and false is returned.
            return Licensed && base.PrepareStringThenSend(commandSet);
            
        }

       
        public override void PowerOn()
        {
            // A one-shot timer calls handleStandbyEnabled 5000 ms later. Each PowerOn call
            // replaces the timer stored in _timer.
            _timer = new CTimer(handleStandbyEnabled, 5000);
            base.PowerOn();
        }

        void handleStandbyEnabled(Object sender)
        {
            Transport.Send("", null);
        }

    }
}
