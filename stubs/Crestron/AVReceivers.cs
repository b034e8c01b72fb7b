// Stand-in for Crestron's SDK (Crestron.RAD.DeviceTypes.RADAVReceiver): the AV receiver driver base ABasicAVReceiver
// and its protocol AAVReceiverProtocol, on the serial machinery of Serial.cs and AVDevices.cs. The protocol fires each
// state the receiver reports (power, mute, volume, input) as an AvrStateObjects event, and keeps the last of each for the
// host; the host calls the receiver's actions (PowerOn, SetInputSource, SetVolume, PressVolumeUp, ...).
using System.Collections.Generic;
using Crestron.RAD.Common.BasicDriver;
using Crestron.RAD.Common.Enums;
using Crestron.RAD.Common.Transports;

namespace Crestron.RAD.DeviceTypes.RADAVReceiver
{
    public enum AvrStateObjects { Power, Mute, Volume, InputSource }

    /// <summary>The receiver's volume as fired with AvrStateObjects.Volume: 0..100 %, and whether it is muted.</summary>
    public class Volume
    {
        public bool MuteIsOn { get; set; }
        public uint VolumeIs { get; set; }
    }

    /// <summary>The receiver's zones, added to a zone command (ZoneStatus + Zones.All).</summary>
    public static class Zones
    {
        public const int All = 0;
    }

    public interface IBasicAvr { }

    public abstract class AAVReceiverProtocol : ADeviceProtocol
    {
        readonly Dictionary<AvrStateObjects, object> _states = new Dictionary<AvrStateObjects, object>();

        protected AAVReceiverProtocol(ISerialTransport transport, byte id) : base(transport, id) { }

        protected uint MaxVolume => 100;
        protected uint MinVolume => 0;
        /// <summary>The volume in 0..100 %, as last set or reported.</summary>
        public uint UnscaledVolumeIs { get; protected set; }

        public abstract void SetVolume(uint volume);
        public abstract void PressVolumeUp();
        public abstract void PressVolumeDown();
        public abstract void ReleaseVolume();

        /// <summary>Host side: the last value fired of each state.</summary>
        public IDictionary<AvrStateObjects, object> States { get { lock (_states) return new Dictionary<AvrStateObjects, object>(_states); } }

        protected void FireEvent(AvrStateObjects state, object value)
        {
            lock (_states) _states[state] = value;
        }

        protected override void DeConstructPower(string response)
        {
            base.DeConstructPower(response);
            FireEvent(AvrStateObjects.Power, PowerIsOn);
        }

        protected override void DeConstructMute(string response)
        {
            base.DeConstructMute(response);
            FireEvent(AvrStateObjects.Mute, MuteIsOn);
        }

        protected override void DeConstructInput(string response)
        {
            base.DeConstructInput(response);
            FireEvent(AvrStateObjects.InputSource, InputSource);
        }
    }

    public abstract class ABasicAVReceiver : AAVDeviceDriver, IBasicAvr
    {
        public AAVReceiverProtocol ReceiverProtocol { get; set; }
        public override ADeviceProtocol Protocol => ReceiverProtocol;

        // The host's actions.
        public void PowerOn() { ReceiverProtocol.PowerOn(); }
        public void PowerOff() { ReceiverProtocol.PowerOff(); }
        public void MuteOn() { ReceiverProtocol.MuteOn(); }
        public void MuteOff() { ReceiverProtocol.MuteOff(); }
        public void SetInputSource(StandardCommandsEnum input) { ReceiverProtocol.SetInputSource(input); }
        public void SetVolume(uint volume) { ReceiverProtocol.SetVolume(volume); }
        public void PressVolumeUp() { ReceiverProtocol.PressVolumeUp(); }
        public void PressVolumeDown() { ReceiverProtocol.PressVolumeDown(); }
        public void ReleaseVolume() { ReceiverProtocol.ReleaseVolume(); }

        /// <summary>The states the protocol fired last.</summary>
        public override IDictionary<string, object> State
        {
            get
            {
                var states = ReceiverProtocol?.States ?? new Dictionary<AvrStateObjects, object>();
                object power, mute, volume, input;
                states.TryGetValue(AvrStateObjects.Power, out power);
                states.TryGetValue(AvrStateObjects.Mute, out mute);
                states.TryGetValue(AvrStateObjects.Volume, out volume);
                states.TryGetValue(AvrStateObjects.InputSource, out input);
                return new Dictionary<string, object>
                {
                    ["connected"] = Connected, ["power"] = power, ["mute"] = mute, ["volume"] = (volume as Volume)?.VolumeIs, ["input"] = input
                };
            }
        }
    }
}
