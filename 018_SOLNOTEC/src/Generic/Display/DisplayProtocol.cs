/*
 * Protocol layer for the display that installs AbsoluteValidator for replies, exposes user
 * attribute changes through three callback fields, and gates and terminates outgoing commands.
 * Each SetUserAttribute overload invokes its matching callback only if one is set. Any exception
 * the handler throws is printed rather than rethrown. Sending depends on Licensed, which begins
 * true and is cleared by the owning driver when its license expires.
 */
using Crestron.RAD.Common.BasicDriver;
using Crestron.RAD.Common.Enums;
using Crestron.RAD.Common.Transports;
using Crestron.RAD.DeviceTypes.Display;
using Crestron.SimplSharp;
using System;

namespace SOLNOTEC.Generic.Display
{
    public class DisplayProtocol : ADisplayProtocol
    {
        public Action<string, string> onStringChanged;
        public Action<string, bool> onBoolChanged;
        public Action<string, ushort> onUshortChanged;

        /// <summary>
        /// Checked on every send; once it is false, no command is sent until it is set true again.
        /// </summary>
        public bool Licensed { get; set; } = true;
        public DisplayProtocol(ISerialTransport transport, byte id)
            : base(transport, id)
        {
            try
            {
                this.ResponseValidation = new AbsoluteValidator(this.ValidatedData);
                this.ValidatedData.PowerOnPollingSequence = new[] { StandardCommandsEnum.PollDeviceType }; // use this command as polling to keep the connection active
            }
            catch(Exception e)
            {
                CrestronConsole.PrintLine("Display Protocol Exception " + e.Message);
            }
        }

        public override void SetUserAttribute(string attributeId, bool attributeValue)
        {
            try
            {
                onBoolChanged?.Invoke(attributeId, attributeValue);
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
                onUshortChanged?.Invoke(attributeId, attributeValue);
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
                onStringChanged?.Invoke(attributeId, attributeValue);
            }
            catch (Exception e)
            {
                CrestronConsole.PrintLine("SetUserAttributeSTRING Exception " + e.Message);
            }
        }

        protected override bool PrepareStringThenSend(CommandSet commandSet)
        {
            if (!Licensed)
                return false;
            // Every outgoing command gets a trailing newline, the same terminator
            // AbsoluteValidator requires on replies; a command "X" goes out as "X\n".
            commandSet.Command += constants.TXEOL;
            return base.PrepareStringThenSend(commandSet);
        }
    }
}
