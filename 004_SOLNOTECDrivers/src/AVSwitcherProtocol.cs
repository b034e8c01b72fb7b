/*
 * Protocol for the switcher. Output zones and inputs are extenders addressed by their
 * ApiIdentifier. Most operations update the extender's cached power, mute, volume, bass or treble,
 * then build a short ASCII command such as "Z<id>VOL<nn>;" and send it straight through
 * serialTransport. PrepareStringThenSend sends nothing while Licensed is false. When licensed, it
 * fills and sends volume commands that carry a {volume} placeholder, and passes everything else to
 * the base send. User attributes are not interpreted here: each SetUserAttribute overload hands
 * the id and value to the matching callback, which AVSwitcher sets.
 */
using System;
using System.Linq;
using Crestron.RAD.Common.Transports;
using Crestron.RAD.DeviceTypes.AudioVideoSwitcher;
using Crestron.RAD.Common.Enums;
using Crestron.RAD.Common.BasicDriver;
using Crestron.SimplSharp;
using Crestron.SimplSharp.Reflection;
using Crestron.RAD.DeviceTypes.AudioVideoSwitcher.Connection;

using Global = Crestron.RAD.Common;
using Extender = Crestron.RAD.DeviceTypes.AudioVideoSwitcher.Extender;

namespace SOLNOTEC.Drivers
{
    public class AVSwitcherProtocol : AAudioVideoSwitcherProtocol
    {
        /// <summary>
        /// Callbacks for user attributes, keyed by attribute id. A callback that is null is
        /// skipped.
        /// </summary>
        public Action<string, string> onStringChanged;
        public Action<string, ushort> onUShortChanged;
        public Action<string, bool> onBoolChanged;

        public bool Licensed { get; set; } = true;

        public bool isDebugging { get; set; } = false;

        public AVSwitcherProtocol(ISerialTransport transport, byte id) : base(transport, id) 
        {
            try
            {
            }
            catch (Exception ex) 
            {
                CrestronConsole.PrintLine("AVS Protocol Exception " + ex.Message);
            }
        }

        /// <summary>
        /// Transport used for every direct send in this class. It must be set before any routing or
        /// extender call.
        /// </summary>
        public SimplTransport serialTransport { get; set; }

        /// <summary>
        /// Exceptions thrown by the callback are caught and printed, so they never reach the
        /// caller. The other two overloads follow the same pattern.
        /// </summary>
        public override void SetUserAttribute(string attributeId, bool attributeValue)
        {
            try
            {
                onBoolChanged?.Invoke(attributeId, attributeValue);
            }
            catch (Exception ex)
            {
                CrestronConsole.PrintLine("SetUserAttributeBOOL Exception " + ex.Message);
            }
        }

        public override void SetUserAttribute(string attributeId, ushort attributeValue)
        {
            try
            {
                onUShortChanged?.Invoke(attributeId, attributeValue);
            }
            catch (Exception ex)
            {
                CrestronConsole.PrintLine("SetUserAttributeUSHORT Exception " + ex.Message);
            }
        }

        public override void SetUserAttribute(string attributeId, string attributeValue)
        {
            try
            {
                onStringChanged?.Invoke(attributeId, attributeValue);
            }
            catch (Exception ex)
            {
                CrestronConsole.PrintLine("SetUserAttributeSTRING Exception " + ex.Message);
            }
        }

        protected override bool PrepareStringThenSend(CommandSet commandSet)
        {
            if (isDebugging) CrestronConsole.PrintLine(string.Format("***********PSTSL:{0}:{1}", commandSet.Command, commandSet.CommandGroup));

            // While unlicensed, nothing is sent and false is returned.
            if (!Licensed) return false;

            try
            {
                switch (commandSet.CommandGroup)
                {
                    case CommonCommandGroupType.VolumeCtrl:
                        {
                            if (commandSet.Command.Contains("{volume}"))
                            {
                                // The extender is picked by the character at index 1 of the
                                // template. The zone id must therefore be one character placed
                                // right after the leading letter; for "Z3VOL{volume};" that
                                // character is "3".
                                var extender = GetExtenderByApiIdentifier(commandSet.Command[1].ToString());

                                CrestronConsole.PrintLine(String.Format("Inside of Volume {0}", extender.PowerIsOn));
                                
                                // Volume is written with at least two digits: 7 becomes "07",
                                // giving "Z3VOL07;", while 100 stays "100".
                                var command = commandSet.Command.Replace("{volume}", String.Format("{0:00}", extender.VolumePercent));

                                CrestronConsole.PrintLine(command ?? "");

                                commandSet.Command = command;
                                // Setting a volume also unmutes the zone, which sends the mute-off
                                // command before this one.
                                extender.MuteOff();
                                serialTransport.Send(command, null);
                                // Sent here, so the base send below is skipped.
                                return true;
                            }
                        }

                        break;
                }
            }
            catch (Exception ex)
            {
                // After an exception, the command still falls through to the base send below.
                CrestronConsole.PrintLine("PSTS Exception: " + ex.Message);
            }


            // Every command the group handling did not send goes out through the base send.
            return base.PrepareStringThenSend(commandSet);
        }

        public override void RouteAudioInput(string inputId, string outputId)
        {
            if (isDebugging) CrestronConsole.PrintLine("AUDIO I:" + inputId + " O:" + outputId);
            var outExtender = GetExtenderById(outputId);

            // An empty input id unroutes the output: input 00 is selected and the output is
            // powered off.
            if (String.IsNullOrEmpty(inputId))
            {
                serialTransport.Send("Z" + outExtender.ApiIdentifier + "INP00;", null);
                outExtender.PowerOff();
            }
            else
            {
                // The output is turned on before a source is routed to it.
                if(!outExtender.PowerIsOn)
                {
                    outExtender.PowerOn();
                }

                var inExtender = GetExtenderById(inputId);
                serialTransport.Send("Z" + outExtender.ApiIdentifier + "INP" + inExtender.ApiIdentifier + ";", null);
            }

        }

        public override void ExtenderPowerOn(Crestron.RAD.DeviceTypes.AudioVideoSwitcher.Extender.AudioVideoExtender extender)
        {
            if (isDebugging) CrestronConsole.PrintLine("***** Power On");
            extender.PowerIsOn = true;
            // Power and mute commands come from the extender's standard command table. A null
            // command is sent as an empty string.
            serialTransport.Send(extender.StandardCommands[Crestron.RAD.Common.Enums.StandardCommandsEnum.PowerOn].Command ?? "", null);
        }

        public override void ExtenderPowerOff(Crestron.RAD.DeviceTypes.AudioVideoSwitcher.Extender.AudioVideoExtender extender)
        {
            if (isDebugging) CrestronConsole.PrintLine("***** Power Off");
            extender.PowerIsOn = false;
            serialTransport.Send(extender.StandardCommands[Crestron.RAD.Common.Enums.StandardCommandsEnum.PowerOff].Command ?? "", null);
        }

        public override void ExtenderMuteOn(Crestron.RAD.DeviceTypes.AudioVideoSwitcher.Extender.AudioVideoExtender extender)
        {
            if (isDebugging) CrestronConsole.PrintLine("***** Mute On");
            extender.Muted = true;
            serialTransport.Send(extender.StandardCommands[Crestron.RAD.Common.Enums.StandardCommandsEnum.MuteOn].Command ?? "", null);
        }

        public override void ExtenderMuteOff(Crestron.RAD.DeviceTypes.AudioVideoSwitcher.Extender.AudioVideoExtender extender)
        {
            if (isDebugging) CrestronConsole.PrintLine("***** Mute Off");
            extender.Muted = false;
            serialTransport.Send(extender.StandardCommands[Crestron.RAD.Common.Enums.StandardCommandsEnum.MuteOff].Command ?? "", null);
        }

        public override void ExtenderSetVolume(Crestron.RAD.DeviceTypes.AudioVideoSwitcher.Extender.AudioVideoExtender extender, uint volume)
        {
            if (isDebugging) CrestronConsole.PrintLine("***** Set Volume");
            extender.VolumePercent = volume;
            // Example: zone "2" at volume 45 gives "Z2VOL45;", and volume 5 is padded to "05".
            serialTransport.Send(String.Format("Z{0}VOL{1:00};", extender.ApiIdentifier, volume), null);
        }

        public override void ExtenderResetBassToDefaultValue(Extender.AudioVideoExtender extender)
        {
            // 50 percent is the level that ExtenderSetBass maps to +00.0, so a reset matches
            // setting 50.
            extender.BassPercent = 50;

            var command = "Z" + extender.ApiIdentifier + "TON0+00.0;";
            serialTransport.Send(command, null);
        }

        public override void ExtenderPressBassUp(Extender.AudioVideoExtender extender)
        {
            if (isDebugging) CrestronConsole.PrintLine(string.Format("BAS UP   {0}:{1}", extender.Id, extender.BassPercent));

            // Stops at 100. Each press moves one percent and sends the new level through
            // ExtenderSetBass.
            if (extender.BassPercent==100) return;

            ExtenderSetBass(extender, extender.BassPercent+1);
        }

        public override void ExtenderPressBassDown(Extender.AudioVideoExtender extender)
        {
            if (isDebugging) CrestronConsole.PrintLine(string.Format("BAS DOWN {0}:{1}", extender.Id, extender.BassPercent));

            // Stops at 0.
            if (extender.BassPercent == 0) return;

            ExtenderSetBass(extender, extender.BassPercent-1);
        }

        public override void ExtenderSetBass(Extender.AudioVideoExtender extender, int percentLevel)
        {
            if (isDebugging) CrestronConsole.PrintLine(string.Format("BAS {0}:{1}:{2}", extender.Id, percentLevel, extender.BassPercent));

            extender.BassPercent = percentLevel;

            // Maps 0..100 percent linearly onto -10.0..+10.0: 75 gives 5.0, 0 gives -10.0, and 50
            // gives 0.0.
            var value = 20.0 * (percentLevel / 100.0) + -10.0;

            // The sign is written separately, and the magnitude is padded to two integer digits
            // with one decimal. For zone "2", 75 gives "Z2TON0+05.0;" and 0 gives "Z2TON0-10.0;".
            // TON0 is used by the bass methods; the treble methods use TON1.
            var command = String.Format("Z{0}TON0{1}{2:00.0};", extender.ApiIdentifier, value >= 0 ? "+" : "-", Math.Abs(value));

            serialTransport.Send(command, null);
        }

        public override void ExtenderResetTrebleToDefaultValue(Extender.AudioVideoExtender extender)
        {
            // Same midpoint reset as bass, with TON1 in place of TON0.
            extender.TreblePrecent = 50;

            var command = "Z" + extender.ApiIdentifier + "TON1+00.0;";
            serialTransport.Send(command, null);
        }

        public override void ExtenderPressTrebleUp(Extender.AudioVideoExtender extender)
        {
            if (isDebugging) CrestronConsole.PrintLine(string.Format("TRE UP   {0}:{1}", extender.Id, extender.TreblePrecent));

            // Treble steps and bounds mirror bass: one percent per press, stopping at 0 and 100.
            if (extender.TreblePrecent == 100) return;

            ExtenderSetTreble(extender, extender.TreblePrecent + 1);
        }

        public override void ExtenderPressTrebleDown(Extender.AudioVideoExtender extender)
        {
            if (isDebugging) CrestronConsole.PrintLine(string.Format("TRE DOWN {0}:{1}", extender.Id, extender.TreblePrecent));

            if (extender.TreblePrecent == 0) return;

            ExtenderSetTreble(extender, extender.TreblePrecent - 1);
        }

        public override void ExtenderSetTreble(Extender.AudioVideoExtender extender, int percentLevel)
        {
            if (isDebugging) CrestronConsole.PrintLine(string.Format("TRE {0}:{1}:{2}", extender.Id, percentLevel, extender.TreblePrecent));

            extender.TreblePrecent = percentLevel;

            // Same linear mapping as bass: 25 percent gives -5.0, which is sent as "-05.0".
            var value = 20.0 * (percentLevel / 100.0) + -10.0;

            var command = String.Format("Z{0}TON1{1}{2:00.0};", extender.ApiIdentifier, value >= 0 ? "+" : "-", Math.Abs(value));

            serialTransport.Send(command, null);
        }
    }
}
