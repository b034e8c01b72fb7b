/*
 * Gateway driver that bridges a telnet-linked lighting and motor controller to per-device
 * extensions. Initialize builds the HTTP transport and gateway protocol and routes their setting
 * callbacks into fields. Connect then links the licence, wires the device client's add, end and
 * update events, and opens the link. Each discovered device, and after the end event each
 * configured wildcard, becomes a lighting or motor extension registered in a dictionary and with
 * the protocol. The extensions' commands come back through the pass-through driver methods.
 * Disconnect tears down the protocol and device client and replaces the client, so a later Connect
 * starts fresh.
 */
using SOLNOTEC.Device.TalviVex;
using SOLNOTEC.Gateway;
using SOLNOTEC.License;
using SOLNOTEC.Support;
using Crestron.RAD.Common;
using Crestron.RAD.Common.BasicDriver;
using Crestron.RAD.Common.Enums;
using Crestron.RAD.Common.Interfaces;
using Crestron.RAD.Common.Transports;
using Crestron.RAD.DeviceTypes.Gateway;
using Crestron.SimplSharp;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace SOLNOTEC.TalviVex.Platform
{
    public class PlatformGateway : AGateway, ICloudConnected, ISerial, IDisposable, IPlatform
    {
        #region Attributes
        /// <summary>
        /// Used only as the default value of the developedBy attribute in establishAttributes.
        /// </summary>
        const string cPower = "https://solnotec.example";
        /// <summary>
        /// Help text shown with the Telnet Username setting; cPassword below plays the same role
        /// for the password setting.
        /// </summary>
        const string cUsername = "Telnet user name for logging into the E-Node.  Leave blank if telnet authentication has been disabled.";
        const string cPassword = "Telnet user password for logging into the E-Node.  Leave blank if telnet authentication has been disabled.";
        #endregion

        #region Event Handlers
        public event sendBool onPlatformLicense;
        public event sendBool onPlatformDebug;
        public event sendNothing onPlatformDisconnect;

        public Action<bool> onDebugging { get; set; }

        /// <summary>
        /// Invoked from handleLicenseExpired after onPlatformLicense, each time the licence client
        /// raises onLicensed.
        /// </summary>
        public Action onLicenseExpired { get; set; }

        public Action onDisconnect { get; set; }

        /// <summary>
        /// The gateway contract's error message to every extension; this gateway raises none (its own onError logs).
        /// </summary>
        Action<string> IPlatform.onError { get; set; }
        #endregion

        #region Properties

        /// <summary>
        /// The licence client; establishLicensing wires its onDebugging, onCommand and onLicensed
        /// events, and Connect links it with the key from the licenseKey setting.
        /// </summary>
        private LicenseKey _license { get; set; } = new LicenseKey(Assembly.GetExecutingAssembly(), 15);

        /// <summary>
        /// Source of the setting defaults that establishAttributes reads through getParameter.
        /// </summary>
        private FillIns _fillIns { get; set; } = new FillIns(Assembly.GetExecutingAssembly(), "");

        /// <summary>
        /// Client for the controller link; Disconnect swaps in a new instance, so the handlers
        /// Connect adds do not accumulate across a disconnect and reconnect.
        /// </summary>
        private SOLNOTECCs _device { get; set; } = new SOLNOTECCs();

        /// <summary>
        /// Reads through to whichever client is current, so after Disconnect it reflects the fresh,
        /// unlinked instance.
        /// </summary>
        public List<CsDevice> Devices { get { return _device.Devices; } }

        /// <summary>
        /// Extensions keyed by their ID and filled by onLink; the onAdd guard and the onUpdate
        /// lookup test the device's Leading or UID against these keys, and Disconnect empties it.
        /// </summary>
        private Dictionary<string, ICSExtension> _extensions { get; set; } = new Dictionary<string, ICSExtension>();

        public bool isDebugging { get; set; } = false;

        /// <summary>
        /// Read only in handleLicenseDebug, so a change takes effect the next time that method
        /// runs.
        /// </summary>
        public bool isTesting { get; set; } = false;

        #endregion

        #region Constructor

        /// <summary>
        /// Latched true by onError; no code in this class resets it.
        /// </summary>
        private bool _onError { get; set; } = false;

        /// <summary>
        /// The debug flag is computed before the first console line, so that line prints only when
        /// debugging is on; it is computed again once the licence events are wired.
        /// </summary>
        public PlatformGateway()
        {
            handleLicenseDebug();

            onConsole("TalviVex Platform Created");

            _license.setID("cvgs");

            establishLicensing();

            establishAttributes();
        }

        private void establishLicensing()
        {
            _license.onDebugging += handleLicenseDebug;
            _license.onCommand += handleLicenseCommand;
            _license.onLicensed += handleLicenseExpired;

            // Reports the licence state as it stands now; later changes arrive through
            // handleLicenseExpired.
            onPlatformLicense?.Invoke(_license.isLicensed);

            handleLicenseDebug();
        }

        private void handleLicenseDebug()
        {
            // Because || binds tighter than ?:, this reads (isTesting || licence debugging) ? true
            // : licence testing, which is true when any of the three flags is true; for example,
            // only licence testing true gives true, and all false gives false.
            isDebugging = isTesting || _license.isDebugging ? true : _license.isTesting;

            onPlatformDebug?.Invoke(isDebugging);

            onConsole(String.Format("TalviVex Platform handleLicenseDebug {0}", isDebugging));
        }

        /// <summary>
        /// Console commands relayed by the licence client: test1 and test2 pass scripted controller
        /// lines to the device client's sendRx, and any other command is only logged.
        /// </summary>
        private void handleLicenseCommand(string command)
        {
            onConsole("command:[" + command + "]");

            // Trimmed so that trailing whitespace or a newline on the command still matches a
            // case.
            switch (command.Trim())
            {
                // Describes unit UID99 with four motor channels, A to D, on bus addresses 9.1.1 to
                // 9.1.4 at positions 20, 40, 60 and 80.
                case "test1":
                    _device.sendRx("+UID99;");
                    _device.sendRx("!UID99.FORM=4,I,MOTOR,0,0");
                    _device.sendRx("!UID99.ALIAS=4 CHANNEL MOTOR;"); 
                    _device.sendRx("!UID99.A.ALIAS=MOTOR1;");
                    _device.sendRx("!UID99.A.BUS.ADDRESS=9.1.1;");
                    _device.sendRx("!UID99.A.MOTOR.POSITION=20.00;");
                    _device.sendRx("!UID99.B.ALIAS=MOTOR2;"); 
                    _device.sendRx("!UID99.B.BUS.ADDRESS=9.1.2;");
                    _device.sendRx("!UID99.B.MOTOR.POSITION=40.00;");
                    _device.sendRx("!UID99.C.ALIAS=MOTOR3;"); 
                    _device.sendRx("!UID99.C.BUS.ADDRESS=9.1.3;");
                    _device.sendRx("!UID99.C.MOTOR.POSITION=60.00;");
                    _device.sendRx("!UID99.D.ALIAS=MOTOR4;");
                    _device.sendRx("!UID99.D.BUS.ADDRESS=9.1.4;");
                    _device.sendRx("!UID99.D.MOTOR.POSITION=80.00;");

                    break;

                // Same pattern for unit UID88, with three channels A to C at positions 33, 66 and
                // 100.
                case "test2":
                    _device.sendRx("+UID88;");
                    _device.sendRx("!UID88.FORM=3,I,MOTOR,0,0");
                    _device.sendRx("!UID88.ALIAS=3 CHANNEL MOTOR;"); 
                    _device.sendRx("!UID88.A.ALIAS=MOTOR1;"); 
                    _device.sendRx("!UID88.A.BUS.ADDRESS=8.1.1;");
                    _device.sendRx("!UID88.A.MOTOR.POSITION=33.00;");
                    _device.sendRx("!UID88.B.ALIAS=MOTOR2;"); 
                    _device.sendRx("!UID88.B.BUS.ADDRESS=8.1.2;");
                    _device.sendRx("!UID88.B.MOTOR.POSITION=66.00;");
                    _device.sendRx("!UID88.C.ALIAS=MOTOR3;"); 
                    _device.sendRx("!UID88.C.BUS.ADDRESS=8.1.3;");
                    _device.sendRx("!UID88.C.MOTOR.POSITION=100.00;");

                    break;
            }
        }

        /// <summary>
        /// The licence client's verdict reaches every extension, so an expired licence shows on each tile.
        /// </summary>
        private void handleLicenseExpired()
        {
            onPlatformLicense?.Invoke(_license.isLicensed);
            onLicenseExpired?.Invoke();
        }

        #endregion

        #region Establish Attributes
        /// <summary>
        /// Declares the installer settings; the keys are the ones handleStrings and handleUShorts
        /// switch on, and each default comes from _fillIns with the fallback shown.
        /// </summary>
        private void establishAttributes()
        {
            AddUserAttribute(UserAttributeType.InputMaskedTextBox, "licenseKey", "License Key", "License Key", true, UserAttributeRequiredForConnectionType.Serial, UserAttributeDataType.String, "");
            // The value may carry a port after a colon, which Connect splits off.
            AddUserAttribute(UserAttributeType.InputMaskedTextBox, "ipAddress", "IP Address", "IP Address", true, UserAttributeRequiredForConnectionType.Serial, UserAttributeDataType.String, _fillIns.getParameter("ip", ""));
            AddUserAttribute(UserAttributeType.InputMaskedTextBox, "ipUsername", "Telnet Username", cUsername, true, UserAttributeRequiredForConnectionType.Serial, UserAttributeDataType.String,_fillIns.getParameter("user",""));
            AddUserAttribute(UserAttributeType.InputMaskedTextBox, "ipPassword", "Telnet Password", cPassword, true, UserAttributeRequiredForConnectionType.Serial, UserAttributeDataType.String, _fillIns.getParameter("pass", ""));
            AddUserAttribute(UserAttributeType.InputMaskedTextBox, "numLights", "Number of Wildcard Lights", "Number of Wildcard Lights", true, UserAttributeRequiredForConnectionType.Serial, UserAttributeDataType.Int, _fillIns.getParameter("lights", "0"));
            AddUserAttribute(UserAttributeType.InputMaskedTextBox, "numMotors", "Number of Wildcard Motors", "Number of Wildcard Motors", true, UserAttributeRequiredForConnectionType.Serial, UserAttributeDataType.Int, _fillIns.getParameter("motors", "0"));

            AddUserAttribute(UserAttributeType.TransparentTextBox, "developedBy", "Developed By", "Example Integrations Co, click to discover more Crestron Home extensions.", true, UserAttributeRequiredForConnectionType.Serial, UserAttributeDataType.String, cPower, "SOLNOTEC.example");
        }
        #endregion

        #region Initialization

        /// <summary>
        /// Must run before Connect, Disconnect or Dispose, because onLink, Disconnect and Dispose
        /// cast Protocol to GatewayProtocol. A failure here is logged by onException and not
        /// rethrown, which can leave Protocol unassigned.
        /// </summary>
        public void Initialize()
        {
            onConsole("TalviVex Platform Initialize");

            try
            {
                ConnectionTransport = new HttpTransport
                {
                    EnableLogging = this.InternalEnableLogging,
                    CustomLogger = this.InternalCustomLogger,
                    EnableRxDebug = InternalEnableRxDebug,
                    EnableTxDebug = InternalEnableTxDebug
                };

                // Built with the transport and this driver's Id; its string, bool and ushort
                // callbacks go to the handlers below, which switch on the setting keys.
                Protocol = new GatewayProtocol(ConnectionTransport, this.Id)
                {
                    EnableLogging = this.InternalEnableLogging,
                    CustomLogger = this.InternalCustomLogger
                };

                ((GatewayProtocol)Protocol).onString += handleStrings;
                ((GatewayProtocol)Protocol).onBool += handleBools;
                ((GatewayProtocol)Protocol).onUShort += handleUShorts;
                ((GatewayProtocol)Protocol).onConsole += onConsole;
                ((GatewayProtocol)Protocol).onException += onException;
            }
            catch (Exception ex)
            {
                onException("TalviVex Platform Initialize", ex);
            }
        }


        /// <summary>
        /// Last values stored by handleStrings and read by Connect; a value that arrives after
        /// Connect is only used on the next Connect.
        /// </summary>
        string _licenseKey { get; set; }
        string _ipAddress { get; set; }
        string _ipUsername { get; set; }
        string _ipPassword { get; set; }

        private void handleStrings(string key, string value)
        {
            // The password and licence key are masked as **** in the log; unlisted keys are only
            // logged.
            onConsole("TalviVex Platform STRING: " + key + ":" + (key == "ipPassword" || key == "licenseKey" ? "****" : value));

            switch (key)
            {
                case "licenseKey":
                    _licenseKey = value;
                    break;

                case "ipAddress":
                    _ipAddress = value;
                    break;

                case "ipUsername":
                    _ipUsername = value;
                    break;

                case "ipPassword":
                    _ipPassword = value;
                    break;
            }
            
        }

        /// <summary>
        /// Boolean settings are only logged; none is stored.
        /// </summary>
        private void handleBools(string key, bool value)
        {
            onConsole(String.Format("TalviVex Platform BOOL:   {0}:{1}", key, value));
        }

        /// <summary>
        /// Counts of wildcard lights and motors that Connect's onEnd handler creates; a count of
        /// zero creates none.
        /// </summary>
        ushort _numLights { get; set; }
        ushort _numMotors { get; set; }

        private void handleUShorts(string key, ushort value)
        {
            onConsole(String.Format("TalviVex Platform USHORT: {0}:{1}", key, value));

            switch (key)
            {
                case "numLights":
                    _numLights = value;
                    break;

                case "numMotors":
                    _numMotors = value;
                    break;
            }

        }


        #endregion

        #region Connect
        /// <summary>
        /// Opens the link using settings stored earlier. An exception, including one from a
        /// non-numeric port, is logged and leaves Connected unchanged, since Connected is set only
        /// after Link returns.
        /// </summary>
        public override void Connect()
        {
            try
            {
                onConsole("TalviVex Platform Connect");

                // Linked with the stored key, which is null if no licenseKey setting has arrived.
                _license.Link(_licenseKey);

                // Handlers are added on every call, so calling Connect twice without a Disconnect
                // attaches them twice to the same client.
                _device.onConsole += onConsole;
                _device.onException += onException;

                // Runs for each device the client reports. A device whose Leading is already a key
                // is skipped; otherwise a true Device flag gives a lighting extension and false
                // gives a motor extension.
                _device.onAdd += (d) =>
                {
                    onConsole("TalviVex Platform Add New Device " + d.Leading);

                    if (_extensions.ContainsKey(d.Leading)) return;

                    ICSExtension ext = null;

                    if (d.Device) { ext = new TalviVexLightingExtension(this, d); }
                    else { ext = new TalviVexMotorExtension(this, d); }

                    onLink(ext, d);
                };

                // After discovery ends, wildcard extensions are added: with _numLights 2 and
                // _numMotors 1, the loops create UIDWL1, UIDWL2 and UIDWM1, named Wildcard Light
                // 1, Wildcard Light 2 and Wildcard Motor 1.
                _device.onEnd += () =>
                {
                    onConsole(String.Format("TalviVex Platform onEnd add Wildcards L:{0} M:{1}",_numLights,_numMotors));

                    for (int i = 1; i < _numLights + 1; i++)
                    {
                        var w = new CsDevice {            
                            isWildCard = true,
                            UID = String.Format("UIDWL{0}",i),
                            Name = String.Format("Wildcard Light {0}",i)
                        };
                        var e = new TalviVexLightingExtension(this, w);
                        onLink(e, w);
                    }

                    for (int i = 1; i < _numMotors + 1; i++)
                    {
                        var w = new CsDevice
                        {
                            isWildCard = true,
                            UID = String.Format("UIDWM{0}", i),
                            Name = String.Format("Wildcard Motor {0}", i)
                        };
                        var e = new TalviVexMotorExtension(this, w);
                        onLink(e, w);
                    }

                };



                _device.onUpdate += (d) =>
                {
                    // Extensions are keyed by Leading (UID.port for a channel); a channel of a motor unit
                    // paired as a whole reaches its unit's extension under the UID. Other updates are dropped.
                    var key = _extensions.ContainsKey(d.Leading) ? d.Leading : d.UID;
                    if (!_extensions.ContainsKey(key)) return;
                    _extensions[key]?.onCSUpdate();
                };

                // Port 23 is the telnet port, unless the address names another (host:port).
                var address = (_ipAddress ?? "").Split(':');
                // For example, 'ctrl:2323' splits into host 'ctrl' and port 2323; a null address
                // becomes an empty host, and a non-numeric port makes int.Parse throw into the
                // catch below.
                _device.Link(address[0], _ipUsername, _ipPassword, address.Length > 1 ? int.Parse(address[1]) : 23, false);

                Connected = true;
            }
            catch(Exception ex)
            {
                onException("TalviVex Platform Connect", ex);
            }
        }

        /// <summary>
        /// Registers an extension under its ID, with a null ID stored as the empty string.
        /// Dictionary.Add throws on an ID already present; from the device event handlers, that
        /// exception goes to whoever raised the event, not to Connect's catch.
        /// </summary>
        private void onLink(ICSExtension ext, CsDevice device)
        {
            onConsole("TalviVex Platform onLink " + ext.ID + ":" + ext.Name);

            _extensions.Add(ext.ID ?? "", ext);

            ((GatewayProtocol)Protocol).Add(ext);

            // The gateway receives each extension's console lines, exceptions and disconnect
            // through these three subscriptions, which onDeLink removes.
            ext.onExtensionConsole += onConsole;
            ext.onExtensionException += onException;
            ext.onExtensionDisconnect += onDeLink;
        }

        /// <summary>
        /// Only detaches the three handlers; the extension stays in _extensions until Disconnect
        /// clears it.
        /// </summary>
        public void onDeLink(IPlatformExtension ext)
        {
            onConsole("TalviVex Platform onDeLink " + ext.ID + ":" + ext.Name);

            ext.onExtensionException -= onException;
            ext.onExtensionConsole -= onConsole;
            ext.onExtensionDisconnect -= onDeLink;
        }
        #endregion

        #region Disconnect
        /// <summary>
        /// Raises onPlatformDisconnect before anything is torn down, then disposes the protocol and
        /// device client, replaces the client for the next Connect, and forgets all extensions.
        /// </summary>
        public override void Disconnect()
        {
            onConsole("TalviVex Platform Disconnect");

            onPlatformDisconnect?.Invoke();

            base.Disconnect();

            ((GatewayProtocol)Protocol).Dispose();

            _device.Dispose();
            _device = new SOLNOTECCs();
            _extensions.Clear();
        }

        /// <summary>
        /// Unlike Disconnect, it does not raise onPlatformDisconnect, replace the device client or
        /// clear _extensions.
        /// </summary>
        public override void Dispose()
        {
            onConsole("TalviVex Platform Dispose");

            base.Dispose();

            ((GatewayProtocol)Protocol).Dispose();

            // The telnet link and its queues end with the driver, as on Disconnect.
            _device.Dispose();
        }
        #endregion

        #region Driver Functions

        /// <summary>
        /// Per-device commands, each forwarded unchanged to the current device client; ramp is 0
        /// when omitted.
        /// </summary>
        public void setOn(CsDevice device, ushort ramp = 0)
        {
            _device.setOn(device, ramp);
        }

        public void setOff(CsDevice device, ushort ramp = 0)
        {
            _device.setOff(device, ramp);
        }

        public void setCircOn(CsDevice device)
        {
            _device.setCircOn(device);
        }

        public void setCircOff(CsDevice device)
        {
            _device.setCircOff(device);
        }

        public void setRecall(CsDevice device, short preset, ushort ramp = 0)
        {
            _device.setRecall(device, preset, ramp);
        }

        public void setStore(CsDevice device, short preset, ushort ramp = 0)
        {
            _device.setStore(device, preset, ramp);
        }

        public void setHue(CsDevice device, short value, ushort ramp = 0)
        {
            _device.setHue(device, value, ramp);
        }

        /// <summary>
        /// setSat and setInt forward to the client's setSaturation and setIntensity.
        /// </summary>
        public void setSat(CsDevice device, short value, ushort ramp = 0)
        {
            _device.setSaturation(device, value, ramp);
        }

        public void setInt(CsDevice device, short value, ushort ramp = 0)
        {
            _device.setIntensity(device, value, ramp);
        }

        public void setRed(CsDevice device, short value, ushort ramp = 0)
        {
            _device.setRed(device, value, ramp);
        }

        public void setGreen(CsDevice device, short value, ushort ramp = 0)
        {
            _device.setGreen(device, value, ramp);
        }

        public void setBlue(CsDevice device, short value, ushort ramp = 0)
        {
            _device.setBlue(device, value, ramp);
        }

        public void setWhite(CsDevice device, short value, ushort ramp = 0)
        {
            _device.setWhite(device, value, ramp);
        }

        public void setCCT(CsDevice device, short value, ushort ramp = 0)
        {
            _device.setCCT(device, value, ramp);
        }

        /// <summary>
        /// Unlike the single-channel setters, setHSV and setRGBW take an int duration in seconds
        /// instead of a ramp.
        /// </summary>
        public void setHSV(CsDevice device, short hue, short sat, short intensity, int seconds)
        {
            _device.setHSV(device, hue, sat, intensity, seconds);
        }

        public void setRGBW(CsDevice device, short red, short green, short blue, short white, int seconds)
        {
            _device.setRGBW(device, red, green, blue, white, seconds);
        }

        public void setDissolve2(CsDevice device, short seconds)
        {
            _device.setDissolve2(device, seconds);
        }

        public void setPosition(CsDevice device, short position)
        { 
            _device.setPosition(device, position);
        }
        public void setRetract(CsDevice device)
        {
            _device.setRetract(device);   
        }
        public void setExtend(CsDevice device)
        {
            _device.setExtend(device);
        }
        public void setOpen(CsDevice device)
        {
            _device.setOpen(device);
        }
        public void setClose(CsDevice device)
        {
            _device.setClose(device);
        }
        public void setStop(CsDevice device)
        {
            _device.setStop(device);
        }
        #endregion

        #region diagnostics
        /// <summary>
        /// Prints the line whatever the debug flag, writes it to the error log and latches
        /// _onError; a null line is written as empty.
        /// </summary>
        private void onError(string line)
        {
            _onError = true;

            CrestronConsole.PrintLine(line ?? "");
            ErrorLog.Error(line ?? "");
        }

        /// <summary>
        /// While isDebugging is false, every diagnostic line passed here is dropped.
        /// </summary>
        private void onConsole(string line)
        {
            if(isDebugging) CrestronConsole.PrintLine(line ?? "");
        }

        /// <summary>
        /// Prints the message and stack trace regardless of debugging, then logs the exception
        /// under a fixed source name.
        /// </summary>
        private void onException(string line, Exception ex)
        {

            CrestronConsole.PrintLine(line + " : Exception : " + ex.Message);
            CrestronConsole.PrintLine(line + " : Exception : " + ex.StackTrace);
            ErrorLog.Exception("SOLNOTEC TalviVex", ex);
        }
        #endregion
    }
}
