using System;
using Crestron.RAD.Common.BasicDriver;
using Crestron.RAD.Common.Enums;
using Crestron.RAD.DeviceTypes.Display;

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
        /// <summary>
        /// Replies are sorted by their first word, matched case-insensitively; anything else stays
        /// in the default group but is still passed on as ready.
        /// </summary>
        public override ValidatedRxData ValidateResponse(string response, CommonCommandGroupType commandGroup)
        {
            ValidatedRxData info = new ValidatedRxData(false, null);


            // Partial replies without the line terminator are returned as not ready.
            if (!response.EndsWith(constants.RXEOL))
                return info;

            // Only the trailing newline is removed; the rest of the reply is kept as data.
            string rxData = response.TrimEnd(constants.RXCEOL);

            string[] words = rxData.Split(' ');
            switch (words[0].ToUpper())
            {
                case "POWER":
                    info.CommandGroup = CommonCommandGroupType.Power;
                    break;
                case "MUTE":
                    info.CommandGroup = CommonCommandGroupType.AudioMute;
                    break;
                case "VOLUME":
                    info.CommandGroup = CommonCommandGroupType.Volume;
                    break;
                case "INPUT":
                    info.CommandGroup = CommonCommandGroupType.Input;
                    break;
                    
            }
            

            info.Ready = true;
            info.Data = rxData;



            return info;
        }
    }
}
