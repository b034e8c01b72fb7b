/*
 * Turns the framework's standard command names into command text taken from the owning Display's
 * Values, adds the line terminator, and passes the result to the base class to send. User
 * attributes from the framework are forwarded to optional callbacks, and the Display uses the
 * string callback to fill Values. The Licensed flag gates every send, and Owner must be set before
 * any command is prepared, because the lookups go through it.
 */
using System;
using Crestron.RAD.Common.BasicDriver;
using Crestron.RAD.Common.Attributes.Programming;
using Crestron.RAD.Common.Enums;
using Crestron.RAD.Common.Interfaces;
using Crestron.RAD.Common.Transports;
using Crestron.SimplSharp;
using Crestron.RAD.DeviceTypes.Display;
using Crestron.RAD.Common.ModuleProcessor;
using SOLNOTEC.Extensions.Helper;

namespace SOLNOTEC.Generic.Display
{
    public class DisplayProtocol : ADisplayProtocol
    {
        /// <summary>
        /// Each callback may be left unset, in which case that kind of attribute is dropped.
        /// Display assigns only onStringChanged.
        /// </summary>
        public Action<string, string> onStringChanged;
        public Action<string, bool> onBoolChanged;
        public Action<string, UInt16> onUshortChanged;

        /// <summary>
        /// Starts true. Display sets it to false when the license expires, and nothing here sets it
        /// back.
        /// </summary>
        public bool Licensed { get; set; } = true;

        public DisplayProtocol(ISerialTransport transport, byte id)
			:base(transport, id)
		{
            try
            {
                // Responses are checked with an AbsoluteValidator over ValidatedData, and only
                // PollingCommand1 is polled after power on.
                ResponseValidation = new AbsoluteValidator(ValidatedData);
                ValidatedData.PowerOnPollingSequence = new StandardCommandsEnum[] { StandardCommandsEnum.PollingCommand1};
            }
            catch (Exception e)
            {
                CrestronConsole.PrintLine("Display Protocol Exception " + e.Message);
            }
		}




        /// <summary>
        /// Set by Display.Initialize; PrepareStringThenSend reads command text through
        /// Owner.Values.
        /// </summary>
        public Display Owner { get; set; }
        //attributes
        public override void SetUserAttribute(string attributeId, bool attributeValue)
        {
            try
            {
                if (onBoolChanged != null)
                    onBoolChanged(attributeId, attributeValue);
            }
            catch (Exception e)
            {
                CrestronConsole.PrintLine("SetUserAttributeBOOL Exception " + e.Message);
            }
        }

        public override void SetUserAttribute(string attributeId, ushort attributeValue)
        {
            try
            {
                if (onUshortChanged != null)
                    onUshortChanged(attributeId, attributeValue);
            }
            catch (Exception e)
            {
                CrestronConsole.PrintLine("SetUserAttributeUSHORT Exception " + e.Message);
            }
        }

        public override void SetUserAttribute(string attributeId, string attributeValue)
        {
            try
            {
                if (onStringChanged != null)
                    onStringChanged(attributeId, attributeValue);
            }
            catch (Exception e)
            {
                CrestronConsole.PrintLine("SetUserAttributeSTRING Exception " + e.Message);
            }
        }

        #region sendMethod

        /// <summary>
        /// Returns false without sending when unlicensed or when the command name is not listed.
        /// For example, "Hdmi2" takes the text stored under "input02", adds the terminator, and
        /// hands the result to the base send.
        /// </summary>
        protected override bool PrepareStringThenSend(CommandSet commandSet)
        {
            if (!Licensed)
                return false;
            try { 
            // Names must match exactly, including case and spaces; any other name falls to
            // default.
            switch (commandSet.CommandName)
            {
                case "Power On":
                        commandSet.Command = Owner.Values.Value<string>("powerON");
                    break;
                case "Power Off":
                        commandSet.Command = Owner.Values.Value<string>("powerOFF");
                        break;
                case "Hdmi1":
                        commandSet.Command = Owner.Values.Value<string>("input01");
                        break;
                case "Hdmi2":
                        commandSet.Command = Owner.Values.Value<string>("input02");
                        break;
                case "Hdmi3":
                        commandSet.Command = Owner.Values.Value<string>("input03");
                        break;
                case "Hdmi4":
                        commandSet.Command = Owner.Values.Value<string>("input04");
                        break;
                case "Vol Minus":
                        commandSet.Command = Owner.Values.Value<string>("volumeMINUS");
                        break;
                case "Vol Plus":
                        commandSet.Command = Owner.Values.Value<string>("volumePLUS");
                        break;
                case "Mute":
                        commandSet.Command = Owner.Values.Value<string>("muteTOGGLE");
                        break;
                case "Mute On":
                        commandSet.Command = Owner.Values.Value<string>("muteON");
                        break;
                case "Mute Off":
                        commandSet.Command = Owner.Values.Value<string>("muteOFF");
                        break;
                default:
                    return false;
            }
            }
            catch(Exception e)
            {
                CrestronConsole.PrintLine("PSTS Exception : " + e.Message);
            }

            // Sent through the base class once the command text is substituted, ended as constants.TXEOL says.
            commandSet.Command += constants.TXEOL;
            return base.PrepareStringThenSend(commandSet);
        }
        #endregion


    }
}
