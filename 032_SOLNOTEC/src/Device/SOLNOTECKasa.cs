/*
 * Keeps a list of Kasa devices and turns their status reports into outlet, switch and light
 * objects, then turns changes on those objects into JSON fragments for sending. Discovery handlers
 * build children under a parent that must already be in Devices and raise onAdd; update handlers
 * copy fresh state onto those children and raise onUpdate. Setter methods change the local object
 * first, build a comma-joined "key":value payload from the static get* helpers, and hand it to a
 * protected virtual sender that is empty here, so sending only happens through an override. The
 * linking and fetching methods also only return false in this class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using SOLNOTEC.BaseClass;
using SOLNOTEC.Support;

namespace SOLNOTEC.Device
{
    public class SOLNOTECKasa : SOLNOTECBaseActions
    {
        #region Implementation
        private int _polling;
        private bool _testing;
        /// <summary>
        /// A Barrier with two participants: each SignalAndWait call blocks until both participants
        /// have signalled.
        /// </summary>
        private Barrier barrier = new Barrier(2);
        private SOLNOTECTimer timer;
        private Thread thread;
        private SOLNOTECUdp discover { get; set; }
        #endregion Implementation
        #region Declaration
        /// <summary>
        /// Callback with no arguments, invoked only by code outside this file.
        /// </summary>
        public Action isOffline;
        private List<SOLNOTECKasaDevice> _Devices = new List<SOLNOTECKasaDevice>();
        public SOLNOTECKasa() : base() { }
        internal int _Polling { get => _polling; set => _polling = value; }
        public bool isTesting { get => _testing; set => _testing = value; }
        internal Barrier _barrier { get => barrier; set => barrier = value; }
        internal SOLNOTECTimer _timer { get => timer; set => timer = value; }
        internal Thread _thread { get => thread; set => thread = value; }
        public List<SOLNOTECKasaDevice> Devices { get => _Devices; set => _Devices = value; }
        /// <summary>
        /// Tears down in a fixed order: timer, worker thread, discovery UDP object, then the base
        /// class. Each step uses a null check, so a partly set up instance can still be disposed.
        /// </summary>
        public override void Dispose()
        {
            onConsole?.Invoke($"SOLNOTECKasaV2.Dispose - Deconstructing supporting classes");
            _timer?.Dispose();
            try
            {
                onConsole?.Invoke($"SOLNOTECKasaV2.Dispose - Aborting thread");
                _thread?.Abort();
            }
            catch (Exception e) { }
            discover?.Dispose();
            base.Dispose();
        }
        /// <summary>
        /// Each Link overload returns false here; being virtual, each can be overridden.
        /// </summary>
        public virtual bool Link()
        {
            return false;
        }
        public virtual bool Link(string username, string password)
        {
            return false;
        }
        public virtual bool Link(int maxDevices, int maxAttempts, int seconds)
        {
            return false;
        }
        /// <summary>
        /// List.Find returns null when no device has a matching ID, so callers must handle a
        /// missing device.
        /// </summary>
        public virtual SOLNOTECKasaDevice getDevice(string id)
        {
            return Devices.Find(Device => Device.ID == id);
        }
        /// <summary>
        /// Token and device fetching return false in this class.
        /// </summary>
        protected virtual bool getToken()
        {
            return false;
        }
        protected virtual bool getDevices()
        {
            return false;
        }
        protected virtual bool getDevice(SOLNOTECKasaDevice device)
        {
            return false;
        }
        public virtual bool updateDevice(SOLNOTECKasaDevice device)
        {
            return false;
        }

        /// <summary>
        /// These three protected senders take the ready payload; the public-facing overloads below
        /// build it and then call them.
        /// </summary>
        protected virtual void setOutlet(SOLNOTECKasaOutlet plug, bool state)
        {
        }

        protected virtual void setSwitch(SOLNOTECKasaSwitch sw, string parameters)
        {
        }

        protected virtual void setLight(SOLNOTECKasaLight light, string parameters)
        {
        }

        /// <summary>
        /// Expects Devices to already hold a parent whose ID equals the report's deviceId. A report
        /// with child_num 0 produces one outlet that reuses the parent ID; any other count produces
        /// one outlet per child entry.
        /// </summary>
        internal void onDiscoverPlug(KasaJSgOutlet info)
        {
            SOLNOTECKasaDevice Parent;
            Parent = Devices.Find(Device => Device.ID == info.system.get_sysinfo.deviceId);
            SOLNOTECKasaOutlet Plug;
            if (info.system.get_sysinfo.child_num == 0)
            {
                Parent.hasMultiplePlugs = false;
                Plug = new SOLNOTECKasaOutlet()
                {
                    ID = info.system.get_sysinfo.deviceId,
                    Name = info.system.get_sysinfo.alias,
                    Model = info.system.get_sysinfo.model,
                    Manufacturer = Parent.Manufacturer,
                    isOn = info.system.get_sysinfo.relay_state == 1,
                    Parent = Parent,
                    Keeper = this,
                    URL = Parent.URL,
                    IPAddress = Parent.IPAddress
                };
                Parent.Outlets.Add(Plug);
                onAdd?.Invoke(Plug);
            }
            else
            {
                // For a power strip, each child outlet's ID is the parent ID plus the last two
                // characters of the child id. For example, parent "P" and a child id ending "03"
                // give "P03". onUpdatePlug rebuilds the same ID to find the outlet again, so both
                // places must derive it the same way.
                Parent.hasMultiplePlugs = true;
                SOLNOTECKasaOutlet outlet;
                string pos;
                foreach (KasaJSgCh plug in info.system.get_sysinfo.children)
                {
                    pos = plug.id.Substring(plug.id.Length - 2);
                    outlet = new SOLNOTECKasaOutlet()
                    {
                        ID = Parent.ID + pos,
                        Name = plug.alias,
                        Model = info.system.get_sysinfo.model,
                        Manufacturer = Parent.Manufacturer,
                        isOn = plug.state == 1,
                        Parent = Parent,
                        Keeper = this,
                        URL = Parent.URL,
                        IPAddress = Parent.IPAddress
                    };
                    Parent.Outlets.Add(outlet);
                    onAdd?.Invoke(outlet);
                }
            }
        }

        /// <summary>
        /// The report's MAC is stored without dashes, so "AA-BB-CC" becomes "AABBCC". Brightness is
        /// copied only for the smartdimmer model; every other switch starts at I = 0, is not
        /// dimmable, and is categorised as switched.
        /// </summary>
        internal void onDiscoverSwitch(KasaJSgSwitch info, KasaModelType model)
        {
            SOLNOTECKasaDevice Parent;
            Parent = Devices.Find(Device => Device.ID == info.system.get_sysinfo.deviceId);
            Parent.MAC = info.system.get_sysinfo.mac.Replace("-", string.Empty);
            SOLNOTECKasaSwitch Switch = new SOLNOTECKasaSwitch
            {
                ID = info.system.get_sysinfo.deviceId,
                Name = info.system.get_sysinfo.alias,
                Model = info.system.get_sysinfo.model,
                Manufacturer = Parent.Manufacturer,
                isOn = info.system.get_sysinfo.relay_state == 1,
                I = (short)(model == KasaModelType.smartdimmer ? info.system.get_sysinfo.brightness : 0),
                isDimmable = model == KasaModelType.smartdimmer,
                Parent = Parent,
                Keeper = this,
                URL = Parent.URL,
                IPAddress = Parent.IPAddress,
                isAvailable = true
            };
            Switch.Category = Switch.isDimmable ? SOLNOTECLightCat.dimmable : SOLNOTECLightCat.switched;
            Parent.Switches.Add(Switch);
            onAdd?.Invoke(Switch);
        }

        /// <summary>
        /// Light reports carry the MAC under mic_mac rather than mac. The on, dimmable, color and
        /// CCT flags are each true only when the report's value is exactly 1.
        /// </summary>
        internal void onDiscoverLight(KasaJSgLight info)
        {
            SOLNOTECKasaDevice Parent;
            Parent = Devices.Find(Device => Device.ID == info.system.get_sysinfo.deviceId);
            Parent.MAC = info.system.get_sysinfo.mic_mac.Replace("-", string.Empty);
            SOLNOTECKasaLight Light = new SOLNOTECKasaLight
            {
                ID = info.system.get_sysinfo.deviceId,
                Name = info.system.get_sysinfo.alias,
                Model = info.system.get_sysinfo.model,
                Manufacturer = Parent.Manufacturer,
                isOn = info.system.get_sysinfo.light_state.on_off == 1,
                isDimmable = info.system.get_sysinfo.is_dimmable == 1,
                isColor = info.system.get_sysinfo.is_color == 1,
                isCCT = info.system.get_sysinfo.is_variable_color_temp == 1,
                H = (short)info.system.get_sysinfo.light_state.hue,
                S = (short)info.system.get_sysinfo.light_state.saturation,
                I = (short)info.system.get_sysinfo.light_state.brightness,
                T = (short)info.system.get_sysinfo.light_state.color_temp,
                Parent = Parent,
                Keeper = this,
                URL = Parent.URL,
                IPAddress = Parent.IPAddress,
                isAvailable = true

            };
            // Mode is true when the reported color temperature is 0.
            Light.Mode = Light.T == 0;
            
            // Warm and Cool stay at their defaults when the model is not known.
            KasaModel model = KasaModels.getModel(Light.Model);

            if (model != null)
            {
                Light.Warm = model.KLow;
                Light.Cool = model.KHigh;
            }
            onConsole?.Invoke($"SOLNOTEC.Kasa.onDiscoverLight - Creating Light: {Light.isOn},{Light.I},{Light.H},{Light.S},{Light.T},{Light.Model},{Light.Warm},{Light.Cool}");

            // The category follows two flags: color with CCT gives colorHSVTunable, color alone
            // gives colorHSV, CCT alone gives dimmableTunable, and neither gives dimmable.
            if (!Light.isColor)
            {
                Light.Category = Light.isCCT ? SOLNOTECLightCat.dimmableTunable: SOLNOTECLightCat.dimmable;    
            }
            else
            {
                Light.Category = Light.isCCT ? SOLNOTECLightCat.colorHSVTunable : SOLNOTECLightCat.colorHSV;                    
            }

            Parent.Lights.Add(Light);
            onAdd?.Invoke(Light);
        }

        /// <summary>
        /// Sets hasChanged on each outlet it touches by comparing the old and new on state, and
        /// raises onUpdate only if at least one outlet changed. A single-outlet report reads
        /// Outlets[0], so discovery must have added that outlet first.
        /// </summary>
        internal void onUpdatePlug(KasaJSgOutlet info)
        {
            SOLNOTECKasaDevice Parent;
            Parent = Devices.Find(Device => Device.ID == info.system.get_sysinfo.deviceId);
            int pos;
            bool last;
            if (info.system.get_sysinfo.child_num == 0)
            {
                last = Parent.Outlets[0].isOn;
                Parent.Outlets[0].isOn = (info.system.get_sysinfo.relay_state == 1);
                Parent.Outlets[0].hasChanged = last != Parent.Outlets[0].isOn;
            }
            else
            {
                foreach (KasaJSgCh plug in info.system.get_sysinfo.children)
                {
                    // Rebuilds the child ID exactly as onDiscoverPlug did, then looks up that
                    // outlet's index in the list.
                    pos = Parent.Outlets.FindIndex(Outlet => Outlet.ID == Parent.ID + plug.id.Substring(plug.id.Length - 2));
                    last = Parent.Outlets[pos].isOn;
                    Parent.Outlets[pos].isOn = (plug.state == 1);
                    Parent.Outlets[pos].hasChanged = last != Parent.Outlets[pos].isOn;
                }
            }

            if (Parent.Outlets.Any(Outlet => Outlet.hasChanged == true))
            {
                onUpdate?.Invoke(Parent);
            }
        }

        /// <summary>
        /// Unlike the plug update, this raises onUpdate on every call, whether or not the state
        /// changed, and it only ever updates the first switch.
        /// </summary>
        internal SOLNOTECKasaSwitch onUpdateSwitch(KasaJSgSwitch info)
        {
            SOLNOTECKasaDevice Parent;
            Parent = Devices.Find(Device => Device.ID == info.system.get_sysinfo.deviceId);
            Parent.Switches[0].isOn = info.system.get_sysinfo.relay_state == 1;
            onUpdate?.Invoke(Parent);
            return Parent.Switches[0];
        }

        internal SOLNOTECKasaSwitch onUpdateDimmer(KasaJSgSwitch info)
        {
            SOLNOTECKasaDevice Parent;
            Parent = Devices.Find(Device => Device.ID == info.system.get_sysinfo.deviceId);
            Parent.Switches[0].isOn = info.system.get_sysinfo.relay_state == 1;
            // Brightness reads as 0 while the switch is off. For example, relay_state 0 with a
            // reported brightness of 70 gives I = 0.
            Parent.Switches[0].I = (short)(Parent.Switches[0].isOn ? info.system.get_sysinfo.brightness : 0);
            onUpdate?.Invoke(Parent);
            return Parent.Switches[0];
        }

        internal SOLNOTECKasaLight onUpdateLight(KasaJSgLight info)
        {
            SOLNOTECKasaDevice Parent;
            Parent = Devices.Find(Device => Device.ID == info.system.get_sysinfo.deviceId);
            Parent.Lights[0].isOn = info.system.get_sysinfo.light_state.on_off == 1;
            Parent.Lights[0].H = (short)info.system.get_sysinfo.light_state.hue;
            Parent.Lights[0].S = (short)info.system.get_sysinfo.light_state.saturation;
            Parent.Lights[0].I = (short)(Parent.Lights[0].isOn ? info.system.get_sysinfo.light_state.brightness : 0);
            Parent.Lights[0].T = (short)info.system.get_sysinfo.light_state.color_temp;
            onUpdate?.Invoke(Parent);
            return Parent.Lights[0];
        }

        /// <summary>
        /// Sets the local state before handing the change to the overridable setOutlet sender.
        /// </summary>
        internal void setOutletState(SOLNOTECKasaOutlet plug, bool state)
        {
            onConsole?.Invoke($"SOLNOTEC.Kasa.setOutlet - Setting Outlet: {plug.Parent.Name}, State:{state}");
            plug.isOn = state;
            this.setOutlet(plug, state);                     
        }

        /// <summary>
        /// A nonzero TT sends the change through setDimmer at level 100 or 0, so the duration is
        /// included. With TT = 0 only the state is sent: true gives "state":1. The call to
        /// setSwitch in the else branch resolves to the protected string overload, not back to this
        /// method.
        /// </summary>
        internal void setSwitch(SOLNOTECKasaSwitch sw, bool state)
        {
            onConsole?.Invoke($"SOLNOTEC.Kasa.setSwitch - Setting Light Switch | Name: {sw.Parent.Name}| State: {state} | Hold: {sw.TT}");
            if (sw.TT != 0)
            {
                sw.I = (short)(state? 100:0);
                this.setDimmer(sw);
            }
            else
            {
                sw.isOn = state;
                this.setSwitch(sw, getOnOff(state));
            }            
        }

        internal void setDimmer(SOLNOTECKasaSwitch sw)
        {
            onConsole?.Invoke($"SOLNOTEC.Kasa.setDimmer - Setting Light: {sw.Parent.Name}, Level: {sw.I}");
            sw.isOn = sw.I != 0;
            this.setSwitch(sw, getBrightness(sw.I) + "," + getDuration(sw.TT));
        }

        internal static string getOnOff(bool state) { return "\"state\":" + (state ? "1" : "0"); }
        internal static string getLightOnOff(bool state) { return "\"on_off\":" + (state ? "1" : "0"); }
        internal static string getBrightness(int brightness) { return "\"brightness\":" + brightness.ToString(); }
        internal static string getColorHue(int hue) { return "\"hue\":" + hue.ToString(); }
        internal static string getColorSaturation(int saturation) { return "\"saturation\":" + saturation.ToString(); }
        internal static string getColorVibrance(int vibrance) { return "\"vibrance\":" + vibrance.ToString(); }
        /// <summary>
        /// A duration of 0 is sent as 1 and any other value is sent unchanged, so TT = 0 gives
        /// "transition_period":1 and TT = 500 gives 500.
        /// </summary>
        internal static string getTransition(long transition) { return "\"transition_period\":" + (transition == 0L ? 1L : transition).ToString(); }
        internal static string getDuration(long transition) { return "\"duration\":" + (transition == 0L ? 1L : transition).ToString(); }
        /// <summary>
        /// Sends color_temp 0, which puts a bulb in hue and saturation mode.
        /// </summary>
        internal static string getColorMode(bool mode) { return "\"color_temp\":" + (mode ? 1 : 0).ToString(); }
        /// <summary>
        /// Writes the kelvin value as given, with no range check against the model's Warm and Cool
        /// limits.
        /// </summary>
        internal static string getColorTemperature(int kelvin) { return "\"color_temp\":" + kelvin.ToString(); }

        /// <summary>
        /// Marks the light as changed and sends only on_off and transition. This bool overload and
        /// the protected string overload share the name setLight, and the compiler picks one by the
        /// second argument's type.
        /// </summary>
        internal void setLight(SOLNOTECKasaLight light, bool state)
        {
            onConsole?.Invoke($"SOLNOTEC.Kasa.setLight - Setting Light: {light.Parent.Name}, State: {state}, Hold: {light.TT}");
            light.isOn = state;
            light.hasChanged = true;
            this.setLight(light, getLightOnOff(state) + "," + getTransition(light.TT));                                               
        }

        /// <summary>
        /// isOnHasChanged runs before the payload is built, and the payload then reads light.isOn,
        /// so that call comes first.
        /// </summary>
        internal void setLight(SOLNOTECKasaLight light)
        {
            onConsole?.Invoke($"SOLNOTEC.Kasa.setLight - Setting Level: {light.Parent.Name}, Level: {light.I}, Hold: {light.TT}");
            light.isOnHasChanged();
            this.setLight(light, getLightOnOff(light.isOn) + "," + getBrightness(light.I) + "," + getTransition(light.TT));
        }

        /// <summary>
        /// Sends brightness, hue, saturation and a vibrance of 0 in one payload, then appends the
        /// color-mode term with false.
        /// </summary>
        internal void setColor(SOLNOTECKasaLight light)
        {
            onConsole?.Invoke($"SOLNOTEC.Kasa.setColor - Setting Color: {light.Parent.Name}, Hue: {light.H}, Saturation: {light.S}, Brightness: {light.I}, Hold: {light.TT}");
            light.isOnHasChanged();
            this.setLight(light, getLightOnOff(light.isOn) + "," + getBrightness(light.I) + "," + getColorHue(light.H) + "," + getColorSaturation(light.S) + "," + getColorVibrance(0) + "," + getTransition(light.TT) + "," + getColorMode(false));
        }

        /// <summary>
        /// Sends the on state, brightness, kelvin and transition together. Unlike setColor, it adds
        /// no color-mode term, because the kelvin value itself fills color_temp.
        /// </summary>
        internal void setColorTemperature(SOLNOTECKasaLight light)
        {
            onConsole?.Invoke($"SOLNOTEC.Kasa.setColorTemperature - Setting Color: {light.Parent.Name}, Kelvin: {light.T}, Brightness: {light.I}, Hold: {light.TT}");
            light.isOnHasChanged();
            setLight(light, getLightOnOff(light.isOn) + "," + getBrightness(light.I) + "," + getColorTemperature(light.T) + "," + getTransition(light.TT));
        }
        #endregion Declaration
    }
}
