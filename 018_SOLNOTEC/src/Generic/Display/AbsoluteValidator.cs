/*
 * Turns raw display replies into validated data. A reply counts only once it ends with a newline.
 * Its first space-separated word picks the command group, and the whole trimmed reply is then
 * handed on as ready.
 */
using Crestron.RAD.Common.BasicDriver;
using Crestron.RAD.Common.Enums;
using Crestron.RAD.DeviceTypes.Display;
using Crestron.SimplSharp;
using System;

namespace SOLNOTEC.Generic.Display
{
    public class AbsoluteValidator : ResponseValidation
    {
        public AbsoluteValidator(DataValidation dataValidation)
            : base(dataValidation)
        {
            _dataValidation = dataValidation;
        }

        private DataValidation _dataValidation { get; set; }

        public override ValidatedRxData ValidateResponse(string response, CommonCommandGroupType commandGroup)
        {
            // Starts out not ready. This object is returned unchanged for a reply that does not
            // yet end with the newline.
            ValidatedRxData rxData = new ValidatedRxData(false, null);

            if (!response.EndsWith(constants.RXEOL))
                return rxData;

            string sResp = response.TrimEnd(constants.RXCEOL);

            string[] sParts = sResp.Split(' ');

            // The keyword match ignores case. For example, "power on\n" is trimmed to "power on"
            // and maps to Power. An unrecognised first word leaves CommandGroup as constructed,
            // but the reply is still returned as ready.
            switch (sParts[0].ToUpper()) // pull the first part off to parse
            {
                case "POWER":
                    rxData.CommandGroup = CommonCommandGroupType.Power;
                    break;
                case "MUTE":
                    rxData.CommandGroup = CommonCommandGroupType.Mute;
                    break;
                case "VOLUME":
                    rxData.CommandGroup = CommonCommandGroupType.Volume;
                    break;
                case "INPUT":
                    rxData.CommandGroup = CommonCommandGroupType.Input;
                    break;
            }

            rxData.Ready = true;
            rxData.Data = sResp;

            return rxData;
        }
    }
}
