/*
 * Controls a ceiling fan and the lights fitted to it. Link first records which features the fan
 * supports, setting each capability flag by whether Actions contains the matching action name. It
 * then copies the reported state into local properties. The control methods update those
 * properties first and then call setDevice with an action name and either JSONBondBridgeNull or a
 * JSONBondBridgeArgument. Later calls depend on the cached values: the direction methods and the
 * speed steps decide what to send from FanDirection, FanSpeed and the min/max bounds that Link
 * set.
 */
using System;
using System.Net.Http;
using Newtonsoft.Json;
using System.Net.Http.Headers;

namespace SOLNOTEC.Devices
{
    public class BondBridgeFan : BondBridge
    {
        public BondBridgeFan() { }


        //  User Interface Sets

        //Boolean set's indicate when Device supports these features
        // set by looking for a match in the commands array.

        // Commands
        public Boolean Stop { get; set; }

        // Direction Commands
        public Boolean Direction { get; set; }
        /// <summary>
        /// Direction is set by "SetDirection" support and ToggleDirection by "ToggleDirection"; the
        /// two flags are independent of each other.
        /// </summary>
        public Boolean ToggleDirection { get; set; }

        // Breeze Commands
        public Boolean Breeze { get; set; }
        public Boolean BreezeOn { get; set; }
        public Boolean BreezeOff { get; set; }
        public Boolean SetBreeze { get; set; }

        // Light Commands
        public Boolean TurnLightOn { get; set; }
        public Boolean TurnLightOff { get; set; }
        public Boolean TurnUpLightOn { get; set; }
        public Boolean TurnUpLightOff { get; set; }
        public Boolean TurnDownLightOn { get; set; }
        public Boolean TurnDownLightOff { get; set; }
        public Boolean IncreaseBrightness { get; set; }
        public Boolean DecreaseBrightness { get; set; }
        public Boolean SetBrightness { get; set; }

        /// <summary>
        /// SetSpeed only reports that the device supports the action; fanSpeed does not check it
        /// before sending.
        /// </summary>
        public Boolean SetSpeed { get; set; }

        
        //  Propertiy Sets
        public Boolean BreezeState { get; set; }

        /// <summary>
        /// The values from here down are cached state that Link fills from the state reply; the
        /// control methods change them locally before each command.
        /// </summary>
        public Boolean FanState { get; set; }
        /// <summary>
        /// True stands for direction 1; Link treats any other reported value, including the -1 that
        /// reverseFanDirection sends, as false.
        /// </summary>
        public Boolean FanDirection { get; set; }
        public int FanSpeed { get; set; }
        /// <summary>
        /// FanMaxSpeed comes from properties.max_speed and FanMinSpeed is fixed at 1; together they
        /// bound increaseFanSpeed and decreaseFanSpeed.
        /// </summary>
        public int FanMaxSpeed { get; set; }
        public int FanMinSpeed { get; set; }

        public Boolean IncreaseSpeed { get; set; }
        public Boolean DecreaseSpeed { get; set; }

        public Boolean LightState { get; set; }
        public Boolean LightUpState { get; set; }
        public Boolean LightDownState { get; set; }
        public int LightBrightness { get; set; }
        public int LightUpBrightness { get; set; }
        public int LightDownBrightness { get; set; }

        /// <summary>
        /// Minutes and AutoOff are only stored: enableAutoOff, disableAutoOff and setMinutes send
        /// no command.
        /// </summary>
        public ushort Minutes { get; set; }
        public Boolean AutoOff { get; set; }

        public override Boolean Link(String httpAddress, String token, String device)
        {
            try
            {
                onConsole?.Invoke("BondBridge Link Fan " + httpAddress + ":" + device);

                // Each step returns false at the first failure, so the capability flags and state
                // below are written only after base.Link, getDevice and getDeviceCommands all
                // succeed.
                if (!base.Link(httpAddress, token, device)) return false;

                // get the device info
                if (!getDevice(httpAddress, token, device)) return false;

                // get the device commands
                if (!getDeviceCommands(httpAddress, token, device)) return false;

                // get the device properties
                JSONBondBridgeProperties properties = getDeviceProperties(httpAddress, token, device);
                // max_speed sets the upper bound used by increaseFanSpeed; the lower bound is set
                // to 1 here rather than read from the properties.
                FanMaxSpeed = properties.max_speed;
                FanMinSpeed = 1;


                TurnOn = Actions.Contains("TurnOn");
                TurnOff = Actions.Contains("TurnOff");


                Direction = Actions.Contains("SetDirection");
                ToggleDirection = Actions.Contains("ToggleDirection");

                SetSpeed = Actions.Contains("SetSpeed");
                IncreaseSpeed = Actions.Contains("IncreaseSpeed");
                DecreaseSpeed = Actions.Contains("DecreaseSpeed");


                BreezeOn = Actions.Contains("BreezeOn");
                BreezeOff = Actions.Contains("BreezeOff");
                SetBreeze = Actions.Contains("SetBreeze");
                // Breeze counts as supported when either BreezeOn or BreezeOff exists; SetBreeze
                // alone does not set it.
                Breeze = BreezeOn || BreezeOff;


                TurnLightOn = Actions.Contains("TurnLightOn");
                TurnLightOff = Actions.Contains("TurnLightOff");
                TurnUpLightOn = Actions.Contains("TurnUpLightOn");
                TurnUpLightOff = Actions.Contains("TurnUpLightOff");
                TurnDownLightOn = Actions.Contains("TurnDownLightOn");
                TurnDownLightOff = Actions.Contains("TurnDownLightOff");

                SetBrightness = Actions.Contains("SetBrightness");
                IncreaseBrightness = Actions.Contains("IncreaseBrightness");
                DecreaseBrightness = Actions.Contains("DecreaseBrightness");

                JSONBondBridgeFanState state = getDeviceState<JSONBondBridgeFanState>();
                if (state == null) return false;

                FanState = state.power == 1;
                FanDirection = state.direction == 1;
                FanSpeed = state.speed;

                LightState = state.light == 1;
                LightUpState = state.up_light == 1;
                LightDownState = state.down_light == 1;

                LightBrightness = state.brightness;

                // Without SetBrightness, the reported level is replaced by 100 or 0 from the on
                // flag. For example, light 1 with brightness 40 gives LightBrightness 100.
                if (!SetBrightness)
                    LightBrightness = LightState ? 100 : 0;

                LightUpBrightness = state.up_light_brightness;

                // The up and down lights are gated by the same SetBrightness flag as the main
                // light, not by separate up/down brightness actions.
                if(!SetBrightness)
                    LightUpBrightness = LightUpState ? 100 : 0;

                LightDownBrightness = state.down_light_brightness;

                if(!SetBrightness)
                    LightDownBrightness = LightDownState ? 100 : 0;


                // Only the first element of breeze is read. A null or empty array leaves
                // BreezeState as it was, which is false on a new object.
                if (state.breeze != null && state.breeze.Length > 0)
                    BreezeState = state.breeze[0] == 1;

                onEnd?.Invoke();

                return true;
            }
            catch (Exception e)
            {
                onException?.Invoke("Link Fan", e);
            }
            return false;
        }

        // User Interface functions

        //  Fan Controls
        public void turnFanOn()
        {
            FanState = true;
            setDevice("TurnOn", new JSONBondBridgeNull());
        }

        public void turnFanOff()
        {
            FanState = false;
            setDevice("TurnOff", new JSONBondBridgeNull());
        }

        public void toggleFan()
        {
            FanState = !FanState;
            setDevice("TogglePower", new JSONBondBridgeNull());
        }

        public void turnBreezeOn()
        {
            // Starting a breeze also marks the fan as on; turnBreezeOff does not change FanState.
            FanState = true;
            BreezeState = true;
            setDevice("BreezeOn", new JSONBondBridgeNull());
        }
        public void turnBreezeOff()
        {
            BreezeState = false;
            setDevice("BreezeOff", new JSONBondBridgeNull());
        }

        public void enableAutoOff()
        {
            FanState = true;
            AutoOff = true;
        }
        public void disableAutoOff()
        {
            AutoOff = false;
        }
        public void setMinutes(int minutes)
        {
            // The int is cast to ushort without a range check. In an unchecked context, -1 becomes
            // 65535 and 70000 becomes 4464.
            Minutes = (ushort)minutes;
        }

        public void summerFanDirection()
        {
            forwardFanDirection();
        }

        public void winterFanDirection()
        {
            reverseFanDirection();
        }

        public void forwardFanDirection()
        {
            // The early return uses the cached FanDirection, so a repeated call sends nothing
            // while the cache says the fan is already forward.
            if (FanDirection) return;

            FanDirection = true;
            setDevice("SetDirection", new JSONBondBridgeArgument() { argument = 1 });
        }

        public void reverseFanDirection()
        {
            if (!FanDirection) return;

            FanDirection = false;
            // Reverse is sent as argument -1, which Link later reads back as FanDirection false.
            setDevice("SetDirection", new JSONBondBridgeArgument() { argument = -1});

        }

        public void toggleFanDirection()
        {
            FanDirection = !FanDirection;
            setDevice("ToggleDirection", new JSONBondBridgeNull());
        }

        public void fanSpeed(int speed)
        {
            // The speed is sent as given, with no check against FanMinSpeed or FanMaxSpeed, and
            // setting a speed also marks the fan as on.
            FanSpeed = speed;
            FanState = true;
            setDevice("SetSpeed", new JSONBondBridgeArgument() { argument = speed });

        }

        public void increaseFanSpeed()
        {
            // Only exact equality stops the step. For example, FanSpeed 2 with FanMaxSpeed 4
            // becomes 3, and fanSpeed(3) sends SetSpeed 3 and sets FanState true.
            if (FanSpeed == FanMaxSpeed) return;

            int value = FanSpeed + 1;
            FanSpeed = value;

            // fanSpeed writes FanSpeed again with the same value, so the assignment above does not
            // change the result.
            fanSpeed(value);
        }

        public void decreaseFanSpeed()
        {
            if (FanSpeed == FanMinSpeed) return;

            int value = FanSpeed - 1;
            FanSpeed = value;
            fanSpeed(value);
        }

        // FAN Light Control Functions
        public void turnLightOn(Boolean resetLevel = true)
        {
            LightState = true;
            if (resetLevel)
                LightBrightness = 100;

            setDevice("TurnLightOn", new JSONBondBridgeNull());
        }

        public void turnLightOff(Boolean resetLevel = true)
        {
            LightState = false;
            if (resetLevel)
                LightBrightness = 0;

            setDevice("TurnLightOff", new JSONBondBridgeNull());
        }

        public void setLightLevel(int level)
        {
            // Without SetBrightness, any level is stored as 100 before the on/off call. For
            // example, level 0 stores 100, sets LightState false, and turnLightOff() then resets
            // LightBrightness to 0.
            LightBrightness = SetBrightness ? level : 100;
            LightState = level == 0 ? false : true;

            if (SetBrightness)
                setDevice("SetBrightness", new JSONBondBridgeArgument() { argument = LightBrightness });
            else
            {
                if (level > 0)
                    turnLightOn();
                else
                    turnLightOff();
            }

        }

        public void turnUpLightOn(Boolean resetLevel = true)
        {
            LightUpState = true;
            if (resetLevel)
                LightUpBrightness = 100;

            setDevice("TurnUpLightOn", new JSONBondBridgeNull());
        }

        public void turnUpLightOff(Boolean resetLevel = true)
        {
            LightUpState = false;
            if (resetLevel)
                LightUpBrightness = 0;

            setDevice("TurnUpLightOff", new JSONBondBridgeNull());

        }

        public void setUpLightLevel(int level)
        {
            LightUpBrightness = SetBrightness ? level : 100;
            LightUpState = level == 0 ? false : true;

            if (SetBrightness)
                setDevice("SetUpBrightness", new JSONBondBridgeArgument() { argument = LightUpBrightness });
            else
            {
                // Here resetLevel is false, so for level 0 without SetBrightness,
                // LightUpBrightness stays at the 100 set above while LightUpState is false.
                if (level > 0)
                    turnUpLightOn(false);
                else
                    turnUpLightOff(false);
            }

        }

        public void turnDownLightOn(Boolean resetLevel = true)
        {
            LightDownState = true;
            if (resetLevel)
                LightDownBrightness = 100;

            setDevice("TurnDownLightOn", new JSONBondBridgeNull());
        }

        public void turnDownLightOff(Boolean resetLevel = true)
        {
            LightDownState = false;
            if (resetLevel)
                LightDownBrightness = 0;


            setDevice("TurnDownLightOff", new JSONBondBridgeNull());

        }

        public void setDownLightLevel(int level)
        {
            LightDownBrightness = SetBrightness ? level : 100;
            LightDownState = level == 0 ? false : true;

            if (SetBrightness)
                setDevice("SetDownBrightness", new JSONBondBridgeArgument() { argument = LightDownBrightness });
            else
            {
                // The same false resetLevel path as the up light: level 0 without SetBrightness
                // leaves LightDownBrightness at 100 while LightDownState is false.
                if (level > 0)
                    turnDownLightOn(false);
                else
                    turnDownLightOff(false);
            }
        }
    }

}
