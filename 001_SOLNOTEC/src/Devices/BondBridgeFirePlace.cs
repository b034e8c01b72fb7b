/*
 * Controls a fireplace through its flame, its blower fan and its light. Link records which actions
 * the fireplace supports from Actions. It then converts the reported flame and fan values into
 * levels 1 to 3 and sets fixed bounds for both. The level methods turn a level back into an
 * argument: 1 is sent as 1, 2 as 50, and 3 as 100. The step methods move the cached level by one
 * within the bounds and then call the matching set method, which sends the action through
 * setDevice.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json;

namespace SOLNOTEC.Devices
{

    public class BondBridgeFirePlace : BondBridge
    {
        public BondBridgeFirePlace() { }
        //  User Interface Sets

        //Boolean set's indicate when Device supports these features
        // set by looking for a match in the commands array.

        // Commands

        // Flame Commands
        public Boolean SetFlame { get; set; }
        public Boolean IncreaseFlame { get; set; }
        public Boolean DecreaseFlame { get; set; }

        // FirePlace Fan Commands
        public Boolean TurnFpFanOn { get; set; }
        public Boolean TurnFpFanOff { get; set; }
        public Boolean SetFpFan { get; set; }

        // Light Commands
        public Boolean TurnLightOn { get; set; }
        public Boolean TurnLightOff { get; set; }

        public Boolean FirePlaceState { get; set; }
        public Boolean LightState{ get; set; }

        /// <summary>
        /// Flame and FirePlaceSpeed hold levels 1 to 3, not the raw values reported by the device
        /// or sent to it.
        /// </summary>
        public int Flame {get; set; }
        public Boolean FirePlaceFan { get; set; }
        public int FirePlaceSpeed { get; set; }

        //  Property Sets
        public int FlameMax { get; set; }
        public int FlameMin { get; set; }
        public int FanMax { get; set; }
        public int FanMin { get; set; }

        public override Boolean Link(String httpAddress, String token, String device)
        {
            try
            {
                onConsole?.Invoke("BondBridge Link Fireplace " + httpAddress + ":" + device);

                if (!base.Link(httpAddress, token, device)) return false;

                // get the device info
                if (!getDevice(httpAddress, token, device)) return false;
                
                // get the device commands
                if (!getDeviceCommands(httpAddress, token, device)) return false;

                // get the device properties
                JSONBondBridgeProperties properties = getDeviceProperties(httpAddress, token, device);

                TurnOn = Actions.Contains("TurnOn");
                TurnOff = Actions.Contains("TurnOff");

                SetFlame = Actions.Contains("SetFlame");
                IncreaseFlame = Actions.Contains("IncreaseFlame");
                DecreaseFlame = Actions.Contains("DecreaseFlame");

                TurnLightOn = Actions.Contains("TurnLightOn");
                TurnLightOff = Actions.Contains("TurnLightOff");

                TurnFpFanOn = Actions.Contains("TurnFpFanOn");
                TurnFpFanOff = Actions.Contains("TurnFpFanOff");
                SetFpFan = Actions.Contains("SetFpFan");

                JSONBondBridgeFirePlaceState state = getDeviceState<JSONBondBridgeFirePlaceState>();
                if (state == null) return false;

                FirePlaceState = state.power == 1;
                // Only 50 and 100 are recognised. For example, a reported flame of 75 or 0 becomes
                // level 1, and 50 becomes level 2.
                switch(state.flame)
                {
                    case 50: Flame = 2; break;
                    case 100: Flame = 3;break;
                    default: Flame = 1;break;
                }
                LightState = state.light == 1;
                FirePlaceFan = state.fpfan_power == 1;
                switch(state.fpfan_speed)
                {
                    case 50: FirePlaceSpeed = 2;break;
                    case 100: FirePlaceSpeed = 3;break;
                    default: FirePlaceSpeed = 1;break;
                }

                FanMax = 3;
                FanMin = 1;
                FlameMax = 3;
                FlameMin = 1;

                onEnd?.Invoke();

                return true;
            }
            catch (Exception e)
            {
                onException?.Invoke("Link Fireplace", e);
            }
            return false;
        }

        //  Fireplace Controls
        public void turnFireplaceOn()
        {
            FirePlaceState = true;
            setDevice("TurnOn", new JSONBondBridgeNull());
        }

        public void turnFireplaceOff()
        {
            FirePlaceState = false;
            setDevice("TurnOff", new JSONBondBridgeNull());
        }

        /// <summary>
        /// Unlike turnFireplaceOn and turnFireplaceOff, this method and stopFireplace send their
        /// action without changing FirePlaceState.
        /// </summary>
        public void toggleFireplace()
        {
            setDevice("TogglePower", new JSONBondBridgeNull());
        }
        

        public void stopFireplace()
        {
            setDevice("Stop", new JSONBondBridgeNull());
        }

        public void setLowFlame()
        {
            Flame = 1;
            setDevice("SetFlame", new JSONBondBridgeArgument() { argument = 1 });
        }

        public void setMedFlame()
        {
            Flame = 2;
            setDevice("SetFlame", new JSONBondBridgeArgument() { argument = 50 });
        }

        public void setHighFlame()
        {
            Flame = 3;
            setDevice("SetFlame", new JSONBondBridgeArgument() { argument = 100 });
        }

        /// <summary>
        /// Sends the raw step as the argument and leaves Flame unchanged; increaseFireplaceFlame is
        /// the version that tracks the level.
        /// </summary>
        public void increaseFlame(int flame=1)
        {
            setDevice("IncreaseFlame", new JSONBondBridgeArgument() { argument = flame });
        }

        public void decreaseFlame(int flame=1)
        {
            setDevice("DecreaseFlame", new JSONBondBridgeArgument() { argument = flame });
        }

        public void setFlame(int flame)
        {
            // The raw value goes out as given and Flame is not updated. For example, setFlame(50)
            // leaves Flame at its previous level.
            setDevice("SetFlame", new JSONBondBridgeArgument() { argument = flame });
        }

        public void increaseFireplaceFlame()
        {
            // For example, Flame 2 becomes 3, and setHighFlame sends SetFlame with argument 100
            // and writes Flame 3 again.
            if (Flame == FlameMax) return;

            Flame++;

            switch(Flame)
            {
                case 3: setHighFlame(); break;
                case 2: setMedFlame();break;
                case 1: setLowFlame();break;
            }
        }

        public void decreaseFireplaceFlame()
        {
            // For example, Flame 3 becomes 2, and setMedFlame sends argument 50. At FlameMin 1 the
            // method returns without sending anything.
            if (Flame == FlameMin) return;
            Flame--;

            switch (Flame)
            {
                case 3: setHighFlame(); break;
                case 2: setMedFlame();break;
                case 1: setLowFlame();break;
            }
        }

        public void turnFireplaceFanOn()
        {
            FirePlaceFan = true;
            setDevice("TurnFpFanOn",new JSONBondBridgeNull());
        }

        public void turnFireplaceFanOff()
        {
            FirePlaceFan = false;
            setDevice("TurnFpFanOff",new JSONBondBridgeNull());
        }

        public void setFanLow()
        {
            FirePlaceSpeed = 1;
            setDevice("SetFpFan", new JSONBondBridgeArgument() { argument = 1 });
        }

        public void setFanMed()
        {
            FirePlaceSpeed = 2;
            setDevice("SetFpFan", new JSONBondBridgeArgument() { argument = 50 });
        }

        public void setFanHigh()
        {
            FirePlaceSpeed = 3;
            setDevice("SetFpFan", new JSONBondBridgeArgument() { argument = 100 });
        }

        public void increaseFireplaceFan()
        {
            // When the speed is in range the loop runs once, because each case returns. For
            // example, speed 2 becomes 3, and setFanHigh sends SetFpFan with argument 100. At
            // FanMax nothing is sent.
            while (FirePlaceSpeed != FanMax)
            {
                FirePlaceSpeed++;
                switch (FirePlaceSpeed)
                {
                    case 3: setFanHigh();return;
                    case 2: setFanMed();return;
                    case 1: setFanLow();return;
                } 
            }
        }

        public void decreaseFireplaceFan()
        {
            // This mirrors increaseFireplaceFan. For example, speed 2 becomes 1 and setFanLow
            // sends argument 1, while speed 1 returns at once.
            while (FirePlaceSpeed != FanMin)
            {
                FirePlaceSpeed--;

                switch (FirePlaceSpeed)
                {
                    case 3: setFanHigh(); return;
                    case 2: setFanMed(); return;
                    case 1: setFanLow(); return;
                }
            }
        }

        public void turnFireplaceLightOn()
        {
            LightState = true;
            setDevice("TurnLightOn",new JSONBondBridgeNull());
        }

        public void turnFireplaceLightOff()
        {
            LightState = false;
            setDevice("TurnLightOff",new JSONBondBridgeNull());
        }

    }


}
