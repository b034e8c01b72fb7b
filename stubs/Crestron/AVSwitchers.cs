// Stand-in for Crestron's SDK (Crestron.RAD.DeviceTypes.AudioVideoSwitcher): the AV switcher driver base
// AAudioVideoSwitcher, its protocol AAudioVideoSwitcherProtocol and the extenders (AudioVideoExtender: the inputs and
// the outputs, e.g. an audio matrix's sources and zones), on the serial machinery of Serial.cs and AVDevices.cs. The
// driver's JSON lists the extenders (Id, Name, ApiIdentifier, StandardCommands); the host routes inputs to outputs and
// works an extender through the driver's actions (by the extender's Id), which hand it to the protocol.
using System;
using System.Collections.Generic;
using System.Linq;
using Crestron.RAD.Common.BasicDriver;
using Crestron.RAD.Common.Enums;
using Crestron.RAD.Common.Transports;
using Crestron.RAD.DeviceTypes.AudioVideoSwitcher.Extender;
using Newtonsoft.Json;

namespace Crestron.RAD.DeviceTypes.AudioVideoSwitcher.Extender
{
    /// <summary>An input or output of the switcher, as its JSON declares it, with the state the driver keeps of it.</summary>
    public class AudioVideoExtender
    {
        public string Id { get; set; }
        public string Name { get; set; }
        /// <summary>How the device names it on the wire.</summary>
        public string ApiIdentifier { get; set; }
        public Dictionary<StandardCommandsEnum, StandardCommand> StandardCommands { get; set; } = new Dictionary<StandardCommandsEnum, StandardCommand>();

        [JsonIgnore] public bool PowerIsOn { get; set; }
        [JsonIgnore] public bool Muted { get; set; }
        [JsonIgnore] public uint VolumePercent { get; set; }
        [JsonIgnore] public int BassPercent { get; set; } = 50;
        [JsonIgnore] public int TreblePrecent { get; set; } = 50;

        [JsonIgnore] internal AAudioVideoSwitcherProtocol Protocol { get; set; }

        public void PowerOn() { Protocol.ExtenderPowerOn(this); }
        public void PowerOff() { Protocol.ExtenderPowerOff(this); }
        public void MuteOn() { Protocol.ExtenderMuteOn(this); }
        public void MuteOff() { Protocol.ExtenderMuteOff(this); }
    }
}

namespace Crestron.RAD.DeviceTypes.AudioVideoSwitcher.Connection { internal class NamespaceMarker { } }

namespace Crestron.RAD.DeviceTypes.AudioVideoSwitcher
{
    /// <summary>The switcher's JSON: the common driver JSON and its extenders.</summary>
    public class AudioVideoSwitcherDefinition : DriverDefinition
    {
        public List<AudioVideoExtender> Extenders { get; set; } = new List<AudioVideoExtender>();
    }

    public abstract class AAudioVideoSwitcherProtocol : ADeviceProtocol
    {
        protected AAudioVideoSwitcherProtocol(ISerialTransport transport, byte id) : base(transport, id) { }

        public IList<AudioVideoExtender> Extenders { get; private set; } = new List<AudioVideoExtender>();

        public override void Initialize(object driverData)
        {
            base.Initialize(driverData);
            Extenders = (driverData as AudioVideoSwitcherDefinition)?.Extenders ?? new List<AudioVideoExtender>();
            foreach (var extender in Extenders) extender.Protocol = this;
        }

        public AudioVideoExtender GetExtenderById(string id) { return Extenders.FirstOrDefault(e => e.Id == id); }
        public AudioVideoExtender GetExtenderByApiIdentifier(string apiIdentifier) { return Extenders.FirstOrDefault(e => e.ApiIdentifier == apiIdentifier); }

        /// <summary>Routes the input's audio to the output; an empty input leaves the output with no source.</summary>
        public abstract void RouteAudioInput(string inputId, string outputId);
        public abstract void ExtenderPowerOn(AudioVideoExtender extender);
        public abstract void ExtenderPowerOff(AudioVideoExtender extender);
        public abstract void ExtenderMuteOn(AudioVideoExtender extender);
        public abstract void ExtenderMuteOff(AudioVideoExtender extender);
        public abstract void ExtenderSetVolume(AudioVideoExtender extender, uint volume);
        public abstract void ExtenderSetBass(AudioVideoExtender extender, int percentLevel);
        public abstract void ExtenderPressBassUp(AudioVideoExtender extender);
        public abstract void ExtenderPressBassDown(AudioVideoExtender extender);
        public abstract void ExtenderResetBassToDefaultValue(AudioVideoExtender extender);
        public abstract void ExtenderSetTreble(AudioVideoExtender extender, int percentLevel);
        public abstract void ExtenderPressTrebleUp(AudioVideoExtender extender);
        public abstract void ExtenderPressTrebleDown(AudioVideoExtender extender);
        public abstract void ExtenderResetTrebleToDefaultValue(AudioVideoExtender extender);

        /// <summary>One volume step: the extender's volume moves by 1 % and its VolPlus/VolMinus command (a VolumeCtrl
        /// command whose text holds {volume}) goes through PrepareStringThenSend.</summary>
        public virtual void ExtenderVolumeUp(AudioVideoExtender extender)
        {
            extender.VolumePercent = Math.Min(100, extender.VolumePercent + 1);
            sendExtenderCommand(extender, StandardCommandsEnum.VolPlus);
        }

        public virtual void ExtenderVolumeDown(AudioVideoExtender extender)
        {
            if (extender.VolumePercent > 0) extender.VolumePercent--;
            sendExtenderCommand(extender, StandardCommandsEnum.VolMinus);
        }

        bool sendExtenderCommand(AudioVideoExtender extender, StandardCommandsEnum command)
        {
            StandardCommand c;
            if (!extender.StandardCommands.TryGetValue(command, out c)) return false;
            return PrepareStringThenSend(new CommandSet(c.CommandName ?? command.ToString(), c.Command, c.CommandGroup, command));
        }
    }

    public abstract class AAudioVideoSwitcher : AAVDeviceDriver
    {
        protected override DriverDefinition LoadDefinition() { return DriverDefinition.Load<AudioVideoSwitcherDefinition>(GetType()); }

        public AAudioVideoSwitcherProtocol AudioVideoSwitcherProtocol { get; set; }
        public override ADeviceProtocol Protocol => AudioVideoSwitcherProtocol;

        AudioVideoExtender extender(string id)
        {
            var e = AudioVideoSwitcherProtocol.GetExtenderById(id);
            if (e == null) throw new ArgumentException("No extender " + id);
            return e;
        }

        // The host's actions, by extender Id.
        public void RouteAudioInput(string inputId, string outputId) { AudioVideoSwitcherProtocol.RouteAudioInput(inputId, outputId); }
        /// <summary>The output with no source (an empty input).</summary>
        public void RouteAudioInput(string outputId) { AudioVideoSwitcherProtocol.RouteAudioInput("", outputId); }
        public void ExtenderPowerOn(string id) { AudioVideoSwitcherProtocol.ExtenderPowerOn(extender(id)); }
        public void ExtenderPowerOff(string id) { AudioVideoSwitcherProtocol.ExtenderPowerOff(extender(id)); }
        public void ExtenderMuteOn(string id) { AudioVideoSwitcherProtocol.ExtenderMuteOn(extender(id)); }
        public void ExtenderMuteOff(string id) { AudioVideoSwitcherProtocol.ExtenderMuteOff(extender(id)); }
        public void ExtenderSetVolume(string id, uint volume) { AudioVideoSwitcherProtocol.ExtenderSetVolume(extender(id), volume); }
        public void ExtenderVolumeUp(string id) { AudioVideoSwitcherProtocol.ExtenderVolumeUp(extender(id)); }
        public void ExtenderVolumeDown(string id) { AudioVideoSwitcherProtocol.ExtenderVolumeDown(extender(id)); }
        public void ExtenderSetBass(string id, int percent) { AudioVideoSwitcherProtocol.ExtenderSetBass(extender(id), percent); }
        public void ExtenderPressBassUp(string id) { AudioVideoSwitcherProtocol.ExtenderPressBassUp(extender(id)); }
        public void ExtenderPressBassDown(string id) { AudioVideoSwitcherProtocol.ExtenderPressBassDown(extender(id)); }
        public void ExtenderResetBassToDefaultValue(string id) { AudioVideoSwitcherProtocol.ExtenderResetBassToDefaultValue(extender(id)); }
        public void ExtenderSetTreble(string id, int percent) { AudioVideoSwitcherProtocol.ExtenderSetTreble(extender(id), percent); }
        public void ExtenderPressTrebleUp(string id) { AudioVideoSwitcherProtocol.ExtenderPressTrebleUp(extender(id)); }
        public void ExtenderPressTrebleDown(string id) { AudioVideoSwitcherProtocol.ExtenderPressTrebleDown(extender(id)); }
        public void ExtenderResetTrebleToDefaultValue(string id) { AudioVideoSwitcherProtocol.ExtenderResetTrebleToDefaultValue(extender(id)); }

        /// <summary>Each extender that has commands of its own (an output), as the driver keeps it.</summary>
        public override IDictionary<string, object> State
        {
            get
            {
                var state = new Dictionary<string, object> { ["connected"] = Connected };
                foreach (var e in AudioVideoSwitcherProtocol?.Extenders.Where(x => x.StandardCommands.Count > 0) ?? new AudioVideoExtender[0])
                    state[e.Id] = string.Format("power {0}, mute {1}, volume {2}, bass {3}, treble {4}",
                        e.PowerIsOn ? "on" : "off", e.Muted ? "on" : "off", e.VolumePercent, e.BassPercent, e.TreblePrecent);
                return state;
            }
        }
    }
}
