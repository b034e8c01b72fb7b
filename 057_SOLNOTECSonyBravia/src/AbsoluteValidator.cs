/*
 * Parses serial replies from the display: a reply that does not end in CRLF comes back not ready,
 * otherwise its line ending and acknowledgement prefix are removed and its first word picks the
 * command group that is returned with the text.
 */
using Crestron.RAD.Common.BasicDriver;
using Crestron.RAD.Common.Enums;
using Crestron.RAD.DeviceTypes.Display;
using System;


namespace SOLNOTEC.Sony.Bravia
{
    public class AbsoluteValidator : ResponseValidation
    {
        public AbsoluteValidator(DataValidation dataValidation, DisplayProtocol protocol) : base(dataValidation)
        {
            _dataValidation = dataValidation;
            _protocol = protocol;
        }
        DataValidation _dataValidation { get; set; }
        DisplayProtocol _protocol { get; set; }
        public override ValidatedRxData ValidateResponse(string response, CommonCommandGroupType commandGroup)
        {
            
            ValidatedRxData vrx = new ValidatedRxData(false, null);
            // Partial replies are rejected here, so Ready stays false and Data stays null until
            // the full CRLF terminator has arrived.
            if ( !response.EndsWith(constants.RXEOL) ) return vrx;
            else
            {

                string trimmed = response.TrimEnd(constants.RXCEOL);
                string data = trimmed.Replace(constants.RXBOL, "");
                string[] parts = data.Split(new char[]  { ' ' } );
                // Example: "ACK--> VOLUME 20\r\n" gives data "VOLUME 20" and first word VOLUME. A
                // word that matches no case leaves CommandGroup as constructed, but the reply is
                // still marked ready.
                switch (parts[0])
                {
                    case "POWER":
                        vrx.CommandGroup = (CommonCommandGroupType)51;
                        break;
                    case "MUTE":
                        vrx.CommandGroup = (CommonCommandGroupType)2;
                        break;
                    case "VOLUME":
                        vrx.CommandGroup = (CommonCommandGroupType)1;
                        break;
                    case "INPUT":
                        vrx.CommandGroup = (CommonCommandGroupType)13;
                        break;

                }
                vrx.Ready = true;
                vrx.Data = data;
                return vrx;
            }
        }
    }
}
