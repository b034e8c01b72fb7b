/*
 * Wraps one light node as a generic light device: it turns the base class's set requests into set
 * commands and folds node reports back into device state. The owner passed in as Keeper (cast to
 * CPLLCYLPro) builds it. initializeDevice is called with the discovered node to fix identity and
 * capabilities, and updateDevice is called with later node reports. Outgoing changes go from the
 * overridden setX methods through one of the private builders into SendSet, which wraps the
 * parameters in a YLPSet and hands it to the keeper's sendTx. The _last* fields keep the most
 * recently reported brightness, hue, saturation, temperature and colour mode, so a power-state
 * report can restore them.
 */
using SOLNOTEC.BaseClass;
using System.Collections.Generic;
using System.Linq;

namespace SOLNOTEC.Device.YeeLightPro
    {
    public class YLPLight : SOLNOTECLightDevice, IYLPro
        {
        private int _id;

        /// <summary>
        /// Node id copied from the node in initializeDevice and echoed back as the node id of every
        /// set command built in SendSet.
        /// </summary>
        public int id
            {
            get
                {
                return _id;
                }

            set
                {
                _id = value;
                }
            }

        private int _pid;

        /// <summary>
        /// Product id from the node; initializeDevice uses it as the default Model text and to pick
        /// a named model.
        /// </summary>
        public int pid
            {
            get
                {
                return _pid;
                }

            set
                {
                _pid = value;
                }
            }

        private int _nt;

        /// <summary>
        /// Node type number copied from the node and echoed back as nt in each outgoing YLPNodeSet.
        /// </summary>
        public int nt
            {
            get
                {
                return _nt;
                }

            set
                {
                _nt = value;
                }
            }

        private short __lastI;

        public short _lastI
            {
            get
                {
                return __lastI;
                }

            set
                {
                __lastI = value;
                }
            }

        private short __lastH;

        /// <summary>
        /// Hue derived from the last reported RGB value; it is put back into H on a power report
        /// only when the last mode was colour.
        /// </summary>
        public short _lastH
            {
            get
                {
                return __lastH;
                }

            set
                {
                __lastH = value;
                }
            }

        private short __lastS;

        /// <summary>
        /// Saturation derived from the last reported RGB value; restored together with the hue
        /// under the same colour-mode condition.
        /// </summary>
        public short _lastS
            {
            get
                {
                return __lastS;
                }

            set
                {
                __lastS = value;
                }
            }

        private short __lastT;

        /// <summary>
        /// Last reported temperature; it is restored into T on a power report only when the last
        /// mode was not colour.
        /// </summary>
        public short _lastT
            {
            get
                {
                return __lastT;
                }

            set
                {
                __lastT = value;
                }
            }

        private bool __lastM;

        /// <summary>
        /// Last reported colour-mode flag (true when COLOR_MODE was 1); it decides whether H and S
        /// or T are restored on a power report.
        /// </summary>
        public bool _lastM
            {
            get
                {
                return __lastM;
                }

            set
                {
                __lastM = value;
                }
            }

        /// <summary>
        /// Sets the adjustment values before any node is known: brightness and saturation 100, hue
        /// 360, transition 1000, the RGB channels 255, W and C 1. initializeDevice later resets
        /// Radj, Gadj and Badj to 1 and writes the same hue, brightness and saturation values
        /// again.
        /// </summary>
        public YLPLight(CPLLCYLPro keeper)
            {
            Keeper = keeper;
            Iadj = 100;
            Sadj = 100;
            Hadj = 360;
            TTadj = 1000;
            Radj = 255;
            Gadj = 255;
            Badj = 255;
            Wadj = 1;
            Cadj = 1;
            }

        /// <summary>
        /// The node's id, which notices name the node by.
        /// </summary>
        public string Key
            {
            get
                {
                return ID;
                }
            }

        public override string ToString()
            {
            return string.Format("Device: {0}-{1}-{2}", ID, Name, id);
            }

        public override void setOn()
            {
            setON(true);
            }

        public override void setOff()
            {
            setON(false);
            }

        public override void setI()
            {
            setON();
            }

        /// <summary>
        /// Hue, saturation and all the RGB, RGBW and W setters share sendHSV, which rebuilds RGB
        /// from the current HSV values before sending.
        /// </summary>
        public override void setH()
            {
            sendHSV();
            }

        public override void setS()
            {
            sendHSV();
            }

        public override void setR()
            {
            sendHSV();
            }

        public override void setG()
            {
            sendHSV();
            }

        public override void setB()
            {
            sendHSV();
            }

        public override void setW()
            {
            sendHSV();
            }

        public override void setRGB()
            {
            sendHSV();
            }

        public override void setRGBW()
            {
            sendHSV();
            }

        public override void setHSV()
            {
            sendHSV();
            }

        /// <summary>
        /// setT sends the temperature with the current power state as it is; setTV first derives
        /// power from I.
        /// </summary>
        public override void setT()
            {
            setTemp();
            }

        public override void setTV()
            {
            setTempVirt();
            }

        public void initializeDevice(YLPNode node)
            {
            id = node.id;
            pid = node.pid;
            nt = node.nt;
            // ID is the node id as decimal text, the same form as YLPNode.key, so Key and key
            // compare equal for the same node.
            ID = string.Format("{0}", node.id);
            Name = node.n;
            Manufacturer = "Yeelight";
            Model = node.pid.ToString();
            Radj = 1;
            Gadj = 1;
            Badj = 1;
            Hadj = 360;
            Iadj = 100;
            Sadj = 100;
            // node.type sets the capabilities in steps: 1 is on/off only, 2 adds dimming, 3 adds
            // colour temperature, 4 adds colour. Any other type leaves the three flags unchanged.
            switch (node.type)
                {
                case 1:
                    isDimmable = false;
                    isCCT = false;
                    isColor = false;
                    break;

                case 2:
                    isDimmable = true;
                    isCCT = false;
                    isColor = false;
                    break;

                case 3:
                    isDimmable = true;
                    isCCT = true;
                    isColor = false;
                    break;

                case 4:
                    isDimmable = true;
                    isCCT = true;
                    isColor = true;
                    break;
                }

            establishCategory();
            // Warm and Cool bounds by type: type 3 spans 2700 to 6500 and type 4 spans 1700 to
            // 6500; other types keep their current values.
            switch (node.type)
                {
                case 3:
                    Warm = 2700;
                    Cool = 6500;
                    break;

                case 4:
                    Warm = 1700;
                    Cool = 6500;
                    break;
                }

            // Two specific product ids replace the numeric Model text with a name, and every other
            // pid keeps pid.ToString(). The returns only end the method, since nothing follows the
            // switch.
            switch (pid)
                {
                case 198662:
                    Model = "Luna Plus";
                    return;

                case 264193:
                    Model = "4in Smart HK";
                    return;
                }
            }

        /// <summary>
        /// Applies only the parameters present in node.p, and a missing key leaves the current
        /// value alone. Each brightness, temperature, colour or mode value received is also copied
        /// into its _last* field.
        /// </summary>
        public void updateDevice(YLPNode node)
            {
            onConsole?.Invoke("YLP Update Device");
            if (SOLNOTECBaseDevice.hasParameter(node.p, CPLLCYLProP.BRIGHTNESS))
                {
                I = SOLNOTECBaseDevice.getValue<short>(node.p, CPLLCYLProP.BRIGHTNESS);
                _lastI = I;
                }

            if (SOLNOTECBaseDevice.hasParameter(node.p, CPLLCYLProP.TEMP))
                {
                T = SOLNOTECBaseDevice.getValue<short>(node.p, CPLLCYLProP.TEMP);
                _lastT = T;
                }

            if (SOLNOTECBaseDevice.hasParameter(node.p, CPLLCYLProP.RGB))
                {
                // RGB arrives as one packed long. extractRGB splits it into channels and RGBtoHSV
                // derives H and S from them, which are then remembered.
                long data = SOLNOTECBaseDevice.getValue<long>(node.p, CPLLCYLProP.RGB);
                extractRGB(this, data);
                RGBtoHSV(this);
                _lastH = H;
                _lastS = S;
                }

            if (SOLNOTECBaseDevice.hasParameter(node.p, CPLLCYLProP.COLOR_MODE))
                {
                // A COLOR_MODE of 1 gives Mode true; any other number gives false.
                Mode = (SOLNOTECBaseDevice.getValue<int>(node.p, CPLLCYLProP.COLOR_MODE) == 1);
                _lastM = Mode;
                }

            if (SOLNOTECBaseDevice.hasParameter(node.p, CPLLCYLProP.CONNECTED))
                {
                isAvailable = SOLNOTECBaseDevice.getValue<bool>(node.p, CPLLCYLProP.CONNECTED);
                }

            if (SOLNOTECBaseDevice.hasParameter(node.p, CPLLCYLProP.POWER_STATE))
                {
                bool wasOn = isOn;
                isOn = SOLNOTECBaseDevice.getValue<bool>(node.p, CPLLCYLProP.POWER_STATE);
                hasChanged = (wasOn != isOn);
                I = _lastI;
                Mode = _lastM;
                if (_lastM)
                    {
                    H = _lastH;
                    S = _lastS;
                    }
                else
                    {
                    T = _lastT;
                    }
                }

            onConsole?.Invoke(string.Format("_lastI:{0} _lastH:{1} _lastS:{2} _lastT:{3} ", _lastI, _lastH, _lastS, _lastT));
            }

        #region Private

        /// <summary>
        /// Forces the power state, always marks hasChanged and sends POWER_STATE alone, with no
        /// brightness or colour.
        /// </summary>
        private void setON(bool on)
            {
            isOn = on;
            hasChanged = true;
            List<KeyValuePair<string, object>> pars = new List<KeyValuePair<string, object>>() { new KeyValuePair<string, object>(CPLLCYLProP.POWER_STATE, isOn) };
            SendSet(pars);
            }

        private void setON()
            {
            bool wasOn = isOn;
            isOn = (I != 0);
            hasChanged = (wasOn != isOn);
            List<KeyValuePair<string, object>> pars = new List<KeyValuePair<string, object>>() { new KeyValuePair<string, object>(CPLLCYLProP.POWER_STATE, isOn) };
            if (isOn)
                {
                pars.Add(new KeyValuePair<string, object>(CPLLCYLProP.BRIGHTNESS, I));
                }

            SendSet(pars);
            }

        /// <summary>
        /// Converts the current HSV to RGB, packs it with createRGB and always sends the power
        /// state. Brightness and RGB are added only while isOn, so a colour change on an off light
        /// sends just POWER_STATE false. Unlike setON(), it does not derive isOn from I.
        /// </summary>
        private void sendHSV()
            {
            HSVtoRGB(this);
            long rgb = createRGB(this);
            List<KeyValuePair<string, object>> pars = new List<KeyValuePair<string, object>>() { new KeyValuePair<string, object>(CPLLCYLProP.POWER_STATE, isOn) };
            if (isOn)
                {
                pars.Add(new KeyValuePair<string, object>(CPLLCYLProP.BRIGHTNESS, I));
                pars.Add(new KeyValuePair<string, object>(CPLLCYLProP.RGB, rgb));
                }

            SendSet(pars);
            }

        /// <summary>
        /// Uses isOn as it stands; the parameters are the same as in setTempVirt, but power is not
        /// recomputed from I.
        /// </summary>
        private void setTemp()
            {
            List<KeyValuePair<string, object>> pars = new List<KeyValuePair<string, object>>() { new KeyValuePair<string, object>(CPLLCYLProP.POWER_STATE, isOn) };
            if (isOn)
                {
                pars.Add(new KeyValuePair<string, object>(CPLLCYLProP.BRIGHTNESS, I));
                pars.Add(new KeyValuePair<string, object>(CPLLCYLProP.TEMP, T));
                }

            SendSet(pars);
            }

        private void setTempVirt()
            {
            bool wasOn = isOn;
            isOn = (I != 0);
            hasChanged = (wasOn != isOn);
            List<KeyValuePair<string, object>> pars = new List<KeyValuePair<string, object>>() { new KeyValuePair<string, object>(CPLLCYLProP.POWER_STATE, isOn) };
            if (isOn)
                {
                pars.Add(new KeyValuePair<string, object>(CPLLCYLProP.BRIGHTNESS, I));
                pars.Add(new KeyValuePair<string, object>(CPLLCYLProP.TEMP, T));
                }

            SendSet(pars);
            }

        /// <summary>
        /// Turns the pairs into a dictionary, where ToDictionary throws on a repeated key, so each
        /// builder adds each key once. TT goes out as the transition duration, with a delay of 0.
        /// </summary>
        private void SendSet(IEnumerable<KeyValuePair<string, object>> pars)
            {
            Dictionary<string, object> paramters = pars.ToDictionary(x => x.Key, x => x.Value);
            YLPNodeSet node = new YLPNodeSet()
                {
                id = id,
                nt = nt,
                delay = 0,
                duration = TT,
                set = paramters,
                };
            // Pre-increments the keeper's shared Request counter, so each command sent through
            // that keeper gets the next id, one past the previous value.
            YLPSet payload = new YLPSet()
                {
                id = ++((CPLLCYLPro)Keeper).Request,
                method = CPLLCYLProP.SET,
                nodes = new List<YLPNodeSet>() { node }
                };

            ((CPLLCYLPro)Keeper).sendTx(payload);
            }

        #endregion Private
        }
    }
