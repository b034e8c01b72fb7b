using System;

namespace SOLNOTEC.Device.TalviVex {
    /// <summary>
    /// The set commands CsLight and CsMotor send, in the same form as setElement and the motor
    /// commands: "#address|function=value,fade;" to the device's zone.group.node address.
    /// </summary>
    public partial class SOLNOTECCs {
        /// <summary>
        /// A level, colour part, preset or motor preset with its fade: "#3.2.1|setI=120,1000;".
        /// </summary>
        public void SendIntensity(ICsDevice device, long value, string function, long fade) {
            onConsole?.Invoke(String.Format("CS {0}: {1} : {2}", function, value, device.Name));
            establish_Send(String.Format("#{0}|{1}={2},{3};", device.Address, function, value, fade));
        }

        /// <summary>
        /// A function without a value (on, off, circadian on or off): "#3.2.1|setOn=1000;".
        /// </summary>
        public void SendIntensity(ICsDevice device, string function, long fade) {
            onConsole?.Invoke(String.Format("CS {0}: {1}", function, device.Name));
            establish_Send(String.Format("#{0}|{1}={2};", device.Address, function, fade));
        }

        /// <summary>
        /// Dissolve 1 or 2 with its fade, the setting "?Dis2" reads back: "#3.2.1|Dis2=1000;".
        /// </summary>
        public void SendIntensity(ICsDevice device, int dissolve, long fade) {
            SendIntensity(device, "Dis" + dissolve, fade);
        }

        /// <summary>
        /// A motor position: "#3.2.1|Move=40;".
        /// </summary>
        public void SendIntensity(ICsDevice device, int position, string function) {
            onConsole?.Invoke(String.Format("CS {0}: {1} : {2}", function, position, device.Name));
            establish_Send(String.Format("#{0}|{1}={2};", device.Address, function, position));
        }

        /// <summary>
        /// A motor transition (retract, extend, cancel): "#3.2.1|setRetract;".
        /// </summary>
        public void SendTransition(ICsDevice device, string function) {
            setElement(device, function);
        }

        /// <summary>
        /// A single line that already holds its command and address: "SRGBW,3.2.1,R,G,B,W,fade;".
        /// </summary>
        public void SendSing(string command) {
            onConsole?.Invoke("CS Sing: " + command);
            establish_Send(command + ";");
        }
    }
}
