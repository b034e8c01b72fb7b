/*
 * Talks to a controller of lights and motors over a line-based TCP link. Outgoing commands are
 * queued and written one at a time with a 200 ms pause, and incoming text is split into lines and
 * parsed on a separate queue thread. Link must run first: it wires up the transport and both
 * queues, starts the login, and waits at a barrier that the receive side reaches when the welcome
 * line arrives or the login is abandoned. Lines starting with '!' maintain a device registry. A
 * CommandFailure line defines a device and its lettered channels, later lines sent by ID give it a
 * type, name and zone.group.node address and announce it through onAdd, and lines sent by zone
 * address update its state and raise onUpdate. The get, set and motor methods only build command
 * strings and queue them, and the replies come back through the same parser.
 */
using System;
using System.Collections.Generic;
using SOLNOTEC.BaseClass;
using SOLNOTEC.Support;
using System.Threading;

namespace SOLNOTEC.Device.TalviVex{
    /// <summary>
    /// Client for the controller's line-based TCP protocol. Commands go out through one send queue
    /// and replies come in through one receive queue, each handled on its own worker thread. A
    /// two-party barrier keeps Link blocked until the receive side reaches the end of login, or
    /// for 10 seconds.
    /// </summary>
    public partial class SOLNOTECCs : SOLNOTECBaseActions, IDisposable {
        #region Constants
        #endregion

        #region Delegates
        #endregion

        #region Events
        public Action<string> onSend;
        #endregion

        #region Variables
        /// <summary>
        /// Connection and login settings copied in by Link. The username and password are sent
        /// again each time the controller prompts for them.
        /// </summary>
        private string _device_IP;
        private int _device_port;
        private string _username;
        private string _password;
        private bool _testing = false;

        /// <summary>
        /// Auto-reconnect is on, so the controller may repeat its prompts and welcome line after a
        /// drop. The never-reset retry counters and the barrier phase check both see those repeats.
        /// </summary>
        private SOLNOTECTcp communication = new SOLNOTECTcp { autoReconnect = true };

        private bool isAuthenticated;
        /// <summary>
        /// Recv holds one trimmed line per entry for establish_Recv, and Send holds outgoing
        /// commands for process_Send. Each is drained on its own thread, so queued commands do not
        /// wait on parsing.
        /// </summary>
        private PCQueue<string> Recv = new PCQueue<string>("CsRecv", ThreadPriority.Normal);
        private PCQueue<string> Send = new PCQueue<string>("CsSend", ThreadPriority.Normal);
        /// <summary>
        /// These count 'U' and 'P' prompts since construction and are never reset. The fifth prompt
        /// of either kind therefore ends the login, even if earlier prompts came before a
        /// reconnect.
        /// </summary>
        private int fail_retry_count_u = 0;
        private int fail_retry_count_p = 0;

        /// <summary>
        /// Two participants: the thread inside Link, and the receive thread once it sees the
        /// welcome line or gives up on login. Each SignalAndWait needs the other side to arrive, or
        /// it blocks; Link waits 10 seconds, then leaves so the receive thread passes alone.
        /// </summary>
        private Barrier barrier = new Barrier(2);
        #endregion

        #region Properties
        /// <summary>
        /// One flat list holds owners, channels and wildcards. It is read by the caller's methods
        /// and changed by the receive thread, and entries are looked up by ID or Address with
        /// List.Find, which returns the first match.
        /// </summary>
        private List<ICsDevice> _Devices = new List<ICsDevice>();
        public List<ICsDevice> Devices { get { return _Devices; } set { _Devices = value; } }
        #endregion

        #region Dictionarys
        /// <summary>
        /// Addresses announced by '+' lines, kept as keys only. A repeated announcement is ignored.
        /// </summary>
        private Dictionary<string, string> wildCard = new Dictionary<string, string>();
        #endregion

        #region Arrays
        /// <summary>
        /// CR and LF, used by sendRx to cut incoming text into lines. process_Send ends each
        /// command with the LF entry alone.
        /// </summary>
        private string[] stringSplits = { "\x0D", "\x0A" };
        #endregion

        #region Constructors
        public SOLNOTECCs() {
        }
        #endregion

        /// <summary>
        /// Blocks the caller until login finishes or is rejected, or for 10 seconds, because of the
        /// barrier wait below. It returns false only when the transport itself fails to link. A
        /// rejected or unfinished login, or an exception after linking, still returns true.
        /// </summary>
        public bool Link(string ip, string username, string password, int port = 23, bool testing = false) {
            #region default
            onConsole?.Invoke($"CS Provided :: ip: {ip}\tport: {port}\tuser: {username}\tpass: ****");
            onBegin?.Invoke();

            this._device_IP = ip;
            this._device_port = port;
            this._username = username;
            this._password = password;
            this._testing = testing;

            try {
                // These handlers are attached before linking so that a failing link still reports
                // through onException and onInvalidIP. They stay attached if Link returns false.
                communication.onException += onException;
                communication.onInvalidAddress += establish_onInvalidAddress;
                if (!communication.Link(_device_IP, _device_port)) { return false; }
                // Incoming text is wired up only after the transport links. Each chunk goes
                // through sendRx, which feeds the Recv queue.
                communication.onRxTrim += sendRx;

                Recv.onDequeued += establish_Recv;
                Send.onDequeued += process_Send;

                // With no username or password, 'CE' is sent at once, the same reply
                // establish_Recv gives to a 'C' line. Otherwise an empty command is sent, which
                // process_Send still writes as a bare LF, and the login goes on as the controller
                // sends 'U' and 'P' prompts.
                if (string.IsNullOrEmpty(_username) || string.IsNullOrEmpty(_password)) {
                    establish_Send("CE");
                }
                else { establish_Send(string.Empty); }
                onConsole?.Invoke("Register: Send: Login");
                // The matching SignalAndWait calls are in establish_Recv: the welcome line, or the
                // fifth failed prompt. Without either in 10 seconds, Link leaves the barrier, so a
                // welcome that comes later passes it alone.
                if (!barrier.SignalAndWait(10000)) { barrier.RemoveParticipant(); }
            }
            catch (Exception e) { onException?.Invoke("Link", e); }
            #endregion
            return true;
        }

        public override void Dispose() {
            onConsole?.Invoke("CS: Dispose");

            Recv.Dispose();
            Send.Dispose();

            communication.UnLink();
            base.Dispose();
        }

        #region Get Status
        /// <summary>
        /// Queues four queries in a fixed order: STATUS, VALUE, D and Dis2. Nothing is returned
        /// here; each reply arrives later as a '!' line and is applied by process_Feedback or
        /// process_Zone_Define. An exception, such as one from a null device, is reported through
        /// onException instead of being thrown.
        /// </summary>
        public void getDevice(ICsDevice device) {
            try {
                onConsole?.Invoke("CS get_Device: " + device.Name);
                getStatus(device);
                getValue(device);
                getColor(device);
                getDissolve2(device);
            }
            catch (Exception e) { onException?.Invoke("getDevice", e); }
        }

        /// <summary>
        /// Creates a placeholder device for zone number: a light when dt is true, a motor
        /// otherwise. It is flagged with every capability, marked as added, and announced at once
        /// through onAdd. For number 3 the ID is '00003' and the Address is 'Wildcard3'.
        /// </summary>
        public void establishWildCard(int number, bool dt = true)
        {
            ICsDevice device = dt ? (ICsDevice)new CsLight() : (ICsDevice)new CsMotor();
            device.isWildcard = true;
            device.ID = $"0000{number}";
            device.Name = "WildCard";
            _Devices.Add(device);

            device.numChannels = 0;
            device.Bus = true;
            device.Device = true;
            device.isColor = true;
            device.isDimmable = true;
            device.isCCT = true;
            device.isAdded = true;
            // Wildcard n stands for zone n: feedback for a multi-channel device in that zone is
            // looked up as "Wildcard{zone}".
            device.Address = $"Wildcard{number}";

            // This cast relies on CsLight and CsMotor deriving from SOLNOTECBaseDevice. The same
            // holds for the other casts to SOLNOTECBaseDevice in this class.
            SOLNOTECBaseDevice DeviceInfo = (SOLNOTECBaseDevice)device;
            DeviceInfo.Manufacturer = "Ekarios";
            DeviceInfo.Model = device.Name;
            DeviceInfo.SerialNumber = string.Empty;

            onAdd?.Invoke(DeviceInfo);
        }

        /// <summary>
        /// Queries by ID rather than Address. For ID '12' the command is '#12;'.
        /// </summary>
        public void getAll(ICsDevice device) {
            onConsole?.Invoke("CS get_All: " + device.Name + " : " + device.Address);
            establish_Send("#" + device.ID + ";");
        }

        public void getIntensity(ICsDevice device) {
            getFunctionAndDevice(device, "I");
        }

        /// <summary>
        /// The reply to this query is matched by the 'D=' checks in both parsers.
        /// </summary>
        public void getColor(ICsDevice device) {
            getFunctionAndDevice(device, "D");
        }

        public void getValue(ICsDevice device) {
            getFunctionAndDevice(device, "VALUE");
        }

        public void getStatus(ICsDevice device) {
            getFunctionAndDevice(device, "STATUS");
        }

        public void getDissolve2(ICsDevice device) {
            getFunctionAndDevice(device, "Dis2");
        }

        #region Get Status related
        /// <summary>
        /// Builds '#Address?parameter;', for example '#3.2.7?STATUS;' for zone 3, group 2, node 7.
        /// Before an INFO line addresses the device, its Address equals its ID, so the query then
        /// names it by ID.
        /// </summary>
        private void getFunctionAndDevice(ICsDevice device, string perameter) {
            onConsole?.Invoke("CS get_" + perameter + " : " + device.Name + " : " + device.Address);
            establish_Send("#" + device.Address + "?" + perameter + ";");
        }

        /// <summary>
        /// Sent for each motor channel when the welcome line arrives. The reply's Position field is
        /// read by parmMotor.
        /// </summary>
        public void getPosition(ICsDevice device) {
            onConsole?.Invoke("CS get_Position: " + device.Name + " : " + device.Address);
            establish_Send("#" + device.Address + "?Position;");
        }
        #endregion

        /// <summary>
        /// Unlike the queries, this has no '#' prefix. Address 3.2.7, perameter 'S', head 1 and
        /// value 50 give '3.2.7|S1:50;'.
        /// </summary>
        internal void motorSet(ICsDevice device, int head, string perameter, long value) {
            onConsole?.Invoke(String.Format("CS {0}_{1}: {2}", perameter, head, device.Name));
            establish_Send(String.Format("{0}|{1}{2}:{3};", device.Address, perameter, head, value));
        }

        /// <summary>
        /// Address 3.2.7, function 'Speed' and value 25 give '3.2.7|Speed:25;'.
        /// </summary>
        internal void motorSet(ICsDevice device, string function, long value) {
            onConsole?.Invoke("CS set_" + function + " : " + device.Name);
            establish_Send(String.Format("{0}|{1}:{2};", device.Address, function, value));
        }

        /// <summary>
        /// 'L' is followed by the head number. Head 2 and value 100 on 3.2.7 give '3.2.7|L2:100;'.
        /// </summary>
        internal void limitMotor(ICsDevice device, int head, long value) {
            onConsole?.Invoke(String.Format("CS limit_motor_{0}: value: {1}, object {2} ", head, value, device.Name));
            establish_Send(String.Format("{0}|L{1}:{2};", device.Address, head, value));

        }

        /// <summary>
        /// This overload keeps the '#' prefix: perameter 'On' on 3.2.7 gives '#3.2.7|On;'.
        /// </summary>
        internal void setElement(ICsDevice device, string perameter) {
            onConsole?.Invoke("CS Set_" + perameter + " : " + device.Name);
            establish_Send("#" + device.Address + "|" + perameter + ";");

        }

        internal void setElement(ICsDevice device, int head, string perameter) {
            onConsole?.Invoke(String.Format("CS Set_{0} : {1}", head, device.Name));
            establish_Send(String.Format("{0}|{1};", device.Address, head));
        }
        #endregion

        #region Send Queue
        /// <summary>
        /// Only enqueues, so callers on any thread return at once. The command is written later on
        /// the send thread.
        /// </summary>
        internal void establish_Send(string command) {
            Send.Enqueue(command);
        }

        /// <summary>
        /// Writes one command followed by LF, then holds the calling thread for 200 ms, which
        /// spaces queued commands at least that far apart. establish_Recv also calls this directly
        /// for login replies, so those skip the queue and pause the receive thread instead.
        /// </summary>
        private void process_Send(string s) {
            onConsole?.Invoke("Send_request: " + s);
            try {
                communication.TxAppend(s, stringSplits[1]);
                Thread.Sleep(200);
            }
            catch (Exception e) { onException?.Invoke("establish_Send", e); }
        }
        #endregion

        #region Receive Parser
        /// <summary>
        /// Splits received text on CR or LF, drops empty pieces, trims whitespace and any trailing
        /// ';', and queues each line. '!3.2.7.Tunable.On;\r\n' becomes '!3.2.7.Tunable.On'. A line
        /// of spaces becomes an empty string, which establish_Recv skips.
        /// </summary>
        public void sendRx(string command) {
            foreach (var item in command.Split(stringSplits, StringSplitOptions.RemoveEmptyEntries)) {
                var s = item.Trim();
                Recv.Enqueue(s.TrimEnd(';'));
            }
        }
        /// <summary>
        /// Dispatches on the first character of each line. 'U' and 'P' are login prompts answered
        /// with the stored username or password, and 'C' is answered with 'CE'. '+' records a
        /// wildcard address, and '!' carries the welcome, device definitions and feedback; '#', '*'
        /// and any other character are ignored.
        /// </summary>
        private void establish_Recv(string command) {
            onConsole?.Invoke("Recv: Command: " + command);
            if (string.IsNullOrEmpty(command)) { return; }
            try {
                switch (command[0]) {
                    case 'U':
                        // Because of the pre-increment, the first four prompts are answered. The
                        // fifth raises onInvalidLogin, meets Link at the barrier and stops the
                        // receive queue.
                        if (++fail_retry_count_u > 4) {
                            onInvalidLogin?.Invoke();
                            barrier.SignalAndWait();
                            Recv.Stop();
                        }
                        else {
                            process_Send(_username);
                        }
                        break;
                    case 'P':
                        if (++fail_retry_count_p > 4) {
                            onInvalidLogin?.Invoke();
                            barrier.SignalAndWait();
                            Recv.Stop();
                        }
                        else {
                            process_Send(_password);
                        }
                        break;
                    case 'C':
                        process_Send("CE");
                        break;
                    case '+':
                        // The address is everything after the '+'.
                        var wildCardAddress = command.Substring(1, command.Length - 1);
                        var wild = Devices.Find((ICsDevice ics) => { return ics.Address == wildCardAddress; });
                        if (!wildCard.ContainsKey(wildCardAddress)) {
                            wildCard.Add(wildCardAddress, string.Empty);
                        }
                        break;
                    case '!':
                        #region Command
                        // Marks the end of login. Position is queried for every motor channel
                        // known so far, then Link is released. A welcome sent again after an
                        // auto-reconnect finds Link gone, so only the first one meets it at the
                        // barrier.
                        if (command.StartsWith("!Welcome to distributed controller")) {
                            foreach (var device in Devices) {
                                if (device is CsLight) { continue; }
                                var d = device as CsMotor;
                                if (d != null && d.isChannel) {
                                    getPosition(device);
                                }
                            }
                            onEnd?.Invoke();
                            // After the first meeting or solo pass, the phase is no longer 0. If
                            // both parties had met, a second SignalAndWait would find no partner
                            // and block the receive thread, so later welcomes skip it.
                            if (barrier.CurrentPhaseNumber == 0) { barrier.SignalAndWait(); }
                            return;
                        }
                        else if (command.Contains("CommandFailure")) {
                            // A CommandFailure line is treated as a device definition rather than
                            // as feedback.
                            process_Device_Define(command);
                            return;
                        }


                        // '!12.NAME=Lamp' gives fields '!12' and 'NAME=Lamp', and address '12',
                        // which matches a device whose Address is still its ID.
                        // '!3.2.7.Tunable.On' gives address '3', which normally matches nothing,
                        // so it goes to process_Zone_Define, which rebuilds '3.2.7' from the first
                        // three fields.
                        var fields = command.Split(new char[] { '.' });
                        var address = fields[0].Substring(1, fields[0].Length - 1);

                        var target = Devices.Find((ics) => { return (ics.Address == address); });

                        // Any target with a nonzero channel count hands its feedback to its zone's
                        // wildcard when one exists. That includes motor channels, since they are
                        // given a count of 1.
                        if (target != null && target.numChannels != 0) {
                            var zoneWildcard = Devices.Find((ics) => { return (ics.Address == $"Wildcard{target.Zone}"); });
                            if (zoneWildcard != null) { target = zoneWildcard; }
                        }

                        // Panel lines for unknown addresses are dropped here rather than parsed as
                        // zone feedback.
                        if (fields[0].Contains("Panel") && target == null) { return; }

                        if (target != null) { process_Feedback(target, fields); }
                        else { process_Zone_Define(fields); }
                        #endregion
                        break;
                    case '#':
                        break;
                    case '*':
                        break;
                }
            }
            catch (ThreadAbortException) { }
            catch (Exception e) { onException?.Invoke("establish_Recv", e); }
        }

        /// <summary>
        /// Reads the comma fields after '=': channel count, 'Bus', 'Device' (a light; anything else
        /// makes motors), 'color' and 'Tunable', each compared exactly. For ID 12 with
        /// '2,Bus,Device,color,Tunable', this adds owner 12, a colour tunable bus light, and
        /// channels 12A and 12B. Fewer than five fields throw, and the error is reported through
        /// onException.
        /// </summary>
        private void process_Device_Define(string command) {
            try {
                onConsole?.Invoke($"handled command failure: {command}");
                var split = command.Split(new char[] { '=' });
                var values = split[1].Split(new char[] { ',' });
                var address = split[0].Substring(1).Split(new char[] { '.' });

                ICsDevice device = (values[2] == "Device") ? (ICsDevice)new CsLight() : (ICsDevice)new CsMotor();
                // The owner is added without a duplicate check. Only channels are checked by ID
                // below, so a repeated definition adds another owner entry but no second channel.
                Devices.Add(device);
                device.ID = address[0];
                // Until its INFO line gives it a zone.group.node address, the device is found by
                // its ID.
                device.Address = device.ID;
                // A non-numeric count throws and is caught below. A count of zero stops after the
                // owner, which leaves a single device with no channels.
                device.numChannels = Convert.ToInt16(values[0]);
                device.Bus = values[1] == "Bus";
                device.Device = values[2] == "Device";
                device.isColor = values[3] == "color";
                device.isDimmable = true;
                device.isCCT = values[4] == "Tunable";

                var light = device as CsLight;
                if (light != null) {
                    light.Iadj = 240;
                    light.Hadj = 240;
                    light.Sadj = 240;
                    light.TTadj = 1000L;
                }

                if (device.numChannels == 0) { return; }

                // Channels are lettered from 'A', so index 0 is 'A' and index 2 is 'C'. ID and
                // Address are the owner's ID plus the letter, and Port is the letter alone.
                for (var i = 0; i < device.numChannels; i++) {
                    var letter = (char)('A' + i);
                    ICsDevice channel = device.Device ? (ICsDevice)new CsLight() : (ICsDevice)new CsMotor();
                    channel.ID = string.Format("{0}{1}", device.ID, letter);
                    channel.Address = channel.ID;
                    channel.Port = string.Format("{0}", letter);
                    channel.numChannels = 0;
                    channel.Bus = device.Bus;
                    channel.Device = device.Device;
                    channel.isColor = device.isColor;
                    channel.isCCT = device.isCCT;
                    channel.isDimmable = device.isDimmable;
                    // Channels copy the owner's capability flags. Owner lets process_Feedback
                    // address and announce the owner when the first channel gets a zone.
                    channel.Owner = (SOLNOTECBaseDevice)device;
                    device.Channels.Add(channel);

                    var motor = channel as CsMotor;
                    // A motor channel reports one channel, so one announced on its own is driven
                    // as a single motor.
                    if (motor != null) { motor.numChannels = 1; }

                    // The channel always joins the owner's Channels, but joins the registry only
                    // when no entry has its ID yet.
                    var existing = Devices.Find(x => { return x.ID == channel.ID; });
                    onConsole?.Invoke(string.Format("Channel: {0} : {1}", existing, channel));
                    if (existing == null) {
                        Devices.Add(channel);
                    }
                }
            }
            catch (Exception e) { onException?.Invoke("process_Device_Define", e); }
        }

        /// <summary>
        /// Applies one feedback line to a device found by ID. The parameter is at index 1, or index
        /// 2 for a channel, and most matched prefixes return early; Serial falls through to the
        /// later checks. An index past the end, or a wrong cast such as Tunable feedback for a
        /// motor, throws and is reported through onException.
        /// </summary>
        internal virtual void process_Feedback(ICsDevice device, string[] parms)
        {
            try {
                onConsole?.Invoke(string.Format("process_Feedback: {0} : isChannel({1}) : {2}", device, device.isChannel, parms[0]));
                var PARM = device.isChannel ? 2 : 1;

                if (parms[PARM].StartsWith("t")) {
                    // 't=...' sets Type from the text after the first '='.
                    device.Type = getValue(parms[PARM], 0, 1);
                    onConsole?.Invoke("Type: " + device.Type);
                    return;
                }
                if (parms[PARM].StartsWith("NAME")) {
                    device.Name = getValue(parms[PARM], 0, 1);
                    onConsole?.Invoke("Name: " + device.Name);
                    return;
                }
                if (parms[PARM].StartsWith("INFO")) {
                    onConsole?.Invoke(string.Format("Zone Info: {0} : isAddressed({1}) : {2}", parms[PARM + 1], device.isAddressed, device.Name));
                    // Only the first INFO line with a 'Zone' field addresses a device. After that
                    // isAddressed makes later ones return, so the Address never changes once it is
                    // set.
                    if (!parms[PARM + 1].StartsWith("Zone") || device.isAddressed) { return; }

                    // A light's zone is in the next field. For a motor, the fields are scanned for
                    // the first one containing 'Zone='; if none does, the index runs past the end
                    // and the parse below throws.
                    var offset = 1;
                    if (!device.Device) {
                        for (; offset + PARM < parms.Length; offset++) {
                            if (parms[PARM + offset].Contains("Zone=")) { break; }
                        }
                    }
                    // Fields 'Zone=3', '2', '7' after INFO give Zone 3, Group 2, Node 7 and
                    // Address '3.2.7'. From then on, feedback by that address reaches the device
                    // through process_Zone_Define.
                    device.Zone = Convert.ToInt16(getValue(parms[PARM + offset], 0, 1));
                    device.Group = Convert.ToInt16(parms[PARM + offset + 1]);
                    device.Node = Convert.ToInt16(parms[PARM + offset + 2]);
                    device.Address = $"{device.Zone}.{device.Group}.{device.Node}";
                    device.isAddressed = true;
                    onConsole?.Invoke(string.Format("Addressed: {0}.{1}.{2}", device.Zone, device.Group, device.Node));

                    var light = device as CsLight;
                    if (light != null) {
                        light.Manufacturer = "Ekarios";
                        light.Model = light.Owner != null ? light.Owner.Name + " : " + device.Name : device.Name;
                        light.SerialNumber = string.Empty;
                        // Later checks override earlier ones, so the precedence is: colour with
                        // CCT, then colour, then dimmable with CCT, then dimmable, then switched.
                        if (!light.isDimmable) { light.Category = SOLNOTECLightCat.switched; }
                        if (light.isDimmable) { light.Category = SOLNOTECLightCat.dimmable; }
                        if (light.isDimmable && light.isCCT) { light.Category = SOLNOTECLightCat.dimmableTunable; }
                        if (light.isColor) { light.Category = SOLNOTECLightCat.colorHSV; }
                        if (light.isColor && light.isCCT) { light.Category = SOLNOTECLightCat.colorHSVTunable; }
                    }
                    else {
                        var motor = device as CsMotor;
                        if (motor != null) {
                            motor.Manufacturer = "Ekarios";
                            motor.Model = motor.Owner != null ? motor.Owner.Name + " : " + device.Name : device.Name;
                            motor.SerialNumber = string.Empty;
                        }
                    }

                    // The owner takes the first addressed channel's zone and group, and node 0,
                    // as its Address; isAdded keeps its other channels from doing it again.
                    if (device.Owner != null && !((ICsDevice)device.Owner).isAdded) {
                        var owner = (ICsDevice)device.Owner;
                        owner.Zone = device.Zone;
                        owner.Group = device.Group;
                        owner.Node = 0;
                        owner.Address = $"{owner.Zone}.{owner.Group}.{owner.Node}";
                        owner.isAdded = true;
                        onConsole?.Invoke(string.Format("Adding Wildcard: {0} : {1} : {2} : [Device({3}) : numChn({4})]", device.Owner.Address, owner.ID, device.Owner.Name, device.Device, device.numChannels));

                        // A motor's owner is announced unless it has exactly one channel; that
                        // channel is announced below instead.
                        if ((!device.Device) && (owner.numChannels != 1)) {
                            onConsole?.Invoke(string.Format("adding wildCard owner : {0}", device.Owner));
                            onAdd?.Invoke(device.Owner);
                        }
                    }

                    // A motor channel whose owner has more than one channel is not announced,
                    // because the owner was announced instead. Light channels and devices that are
                    // not channels reach onAdd below.
                    if ((device.isChannel) && (!device.Device)) {
                        onConsole?.Invoke(string.Format("isChannel, Not Device : channels ({0})", ((ICsDevice)device.Owner).numChannels));
                        if (((ICsDevice)device.Owner).numChannels > 1) { return; }
                    }
                    onConsole?.Invoke("Adding : " + device.Address + " : " + device.ID + " : " + device.Name);
                    onAdd?.Invoke((SOLNOTECBaseDevice)device);
                    return;
                }
                // The serial is the text between the first and second '='. 'Serial=' alone gives
                // an empty string.
                if (parms[PARM].StartsWith("Serial=")) {
                    var s = parms[PARM].Split('=');
                    if (s.Length > 1) { device.SerialNumber = s[1]; }
                }

                // The next field names the light value. D2, Warm and Cool take their number from
                // the field after that name, and they and any unmatched name fall through to
                // onUpdate. The earlier matches return before it and raise no update.
                if (parms[PARM].StartsWith("Tunable")) {
                    var lights = (CsLight)device;
                    if (parms[PARM + 1].StartsWith("VALUE")) {
                        parmRGBW(lights, parms, PARM + 1);
                        return;
                    }
                    // Only "D=" is the hue/saturation reply; "D2" and "Dis2" start with 'D' too.
                    if (parms[PARM + 1].StartsWith("D=")) {
                        parmHS(lights, parms, PARM + 1);
                        return;
                    }
                    if (parms[PARM + 1].StartsWith("HSV")) {
                        parmHSV(lights, parms, PARM + 1);
                        return;
                    }
                    if (parms[PARM + 1].StartsWith("STATUS")) {
                        establishSunBrightZoneCount(lights, parms, PARM + 1);
                        return;
                    }
                    if (parms[PARM + 1].StartsWith("On")) {
                        lights.isOn = true;
                        return;
                    }
                    if (parms[PARM + 1].StartsWith("Off")) {
                        lights.isOn = false;
                        return;
                    }
                    if (parms[PARM + 1].StartsWith("Position")) {
                        setZone(lights, parms, PARM + 1);
                        return;
                    }
                    if (parms[PARM + 1].StartsWith("Sunset")) {
                        setZone(lights, parms, PARM + 1);
                        return;
                    }
                    if (parms[PARM + 1].StartsWith("SetScene")) { return; }
                    if (parms[PARM + 1].StartsWith("INFO")) { return; }
                    if (parms[PARM + 1].StartsWith("Arm2")) { return; }
                    if (parms[PARM + 1].StartsWith("D2")) {
                        lights.D2 = Convert.ToInt16(getValue(parms[PARM + 2], 0, 1));
                    }
                    if (parms[PARM + 1].StartsWith("W")) {
                        if (parms[PARM + 1].StartsWith("Warm")) {
                            lights.Warm = Convert.ToInt16(getValue(parms[PARM + 2], 0, 1));
                        }
                        if (parms[PARM + 1].StartsWith("Cool")) {
                            lights.Cool = Convert.ToInt16(getValue(parms[PARM + 2], 0, 1));
                        }
                    }
                    onUpdate?.Invoke(lights);
                }

                // The motor position comes from the next field. No onUpdate is raised on this
                // path.
                if (parms[PARM].StartsWith("Actuator")) {
                    var m = (CsMotor)device;
                    if (parms[PARM + 1].StartsWith("Position")) {
                        parmMotor(m, parms, PARM + 1);
                    }
                }
            }
            catch (Exception e) { onException?.Invoke("process_Feedback", e); }
        }

        /// <summary>
        /// Handles '!zone.group.node.kind.parameter' lines. Fields 0 to 2 rebuild the address,
        /// field 3 is 'Tunable' or 'Actuator', and field 4 is the parameter; unknown addresses are
        /// dropped. There is no catch here, so a bad number or wrong cast is reported by
        /// establish_Recv's catch.
        /// </summary>
        private void process_Zone_Define(string[] parms)
        {
            CsMotor m;
            string s;
            onConsole?.Invoke($"process_Zone_Define");

            // The character after '!' must be a digit, which filters out addresses that are not
            // zone numbers.
            if (parms[0][1] > '9' || parms[0][1] < '0') { return; }

            var zone = Convert.ToInt16(parms[0].Substring(1, parms[0].Length - 1));
            var group = Convert.ToInt16(parms[1]);
            var node = Convert.ToInt16(parms[2]);

            var address = $"{zone}.{group}.{node}";
            var d = Devices.Find(x => { return x.Address == address; });
            if (d == null) { return; }

            #region buisness logic
            if (parms[3].StartsWith("Tunable")) {
                var lights = (CsLight)d;
                // An RGBW light rejects HS data, and a colour light that is not RGBW rejects
                // VALUE data. In that case the update below is skipped.
                if (parms[4].StartsWith("D=") && !parmHS(lights, parms, 4)) {
                    return;
                }
                if (parms[4].StartsWith("VALUE") && !parmRGBW(lights, parms, 4)) {
                    return;
                }
                if (parms[4].StartsWith("HSV")) {
                    parmHSV(lights, parms, 4);
                }
                if (parms[4].StartsWith("STATUS")) {
                    establishSunBrightZoneCount(lights, parms, 4);
                }
            }

            // STATUS and OnOff read the word after '=' in arry. 'STATUS=Closing' sets the moving
            // and closing flags, and an unlisted word leaves all flags as they were.
            if (parms[3].StartsWith("Actuator")) {
                m = (CsMotor)d;
                var arry = parms[4].Split(new char[] { '=' });
                if (parms[4].StartsWith("STATUS")) {
                    s = arry[1];
                    switch (s) {
                        case "Up":
                        case "Opening":
                            m.isMoving = true;
                            m.isClosing = false;
                            m.isOpening = true;
                            break;
                        case "Down":
                        case "Closing":
                            m.isMoving = true;
                            m.isOpening = false;
                            m.isClosing = true;
                            break;
                        case "Stop":
                        case "Stopped":
                        case "Halt":
                            m.isMoving = false;
                            m.isClosing = false;
                            m.isOpening = false;
                            break;
                    }
                }
                // 'OnOff=On' marks the motor as opened and 'OnOff=Off' as not opened. Any other
                // value leaves isOpened unchanged.
                if (parms[4].StartsWith("OnOff")) {
                    s = arry[1];
                    if (s == "On") {
                        m.isOpened = true;
                    }
                    else if (s == "Off") {
                        m.isOpened = false;
                    }
                }

                if (parms[4].StartsWith("Position")) { parmMotor(m, parms, 4); }

            }
            #endregion

            // Raised for every known address that gets this far, even when the parameter changed
            // nothing.
            onUpdate?.Invoke((SOLNOTECBaseDevice)d);
        }
        #endregion parser routine

        #region Parser Support
        /// <summary>
        /// Returns the piece at index after splitting on '=', minus subract trailing characters,
        /// then trimmed. getValue("Zone=3 ", 0, 1) gives "3". A string with no '=' throws, because
        /// index 1 is past the end.
        /// </summary>
        private string getValue(string s, int subract, int index) {
            var arry = s.Split(new char[] { '=' });
            return arry[index].Substring(0, arry[index].Length - subract).Trim();
        }

        /// <summary>
        /// Non-colour lights read one intensity, and RGBW lights read R after '=' and G, B and W
        /// from the next three fields, using 0 where a field is missing. Colour lights that are not
        /// RGBW return false unchanged. 'VALUE=255', '0', '128' gives R 255, G 0, B 128, W 0 and
        /// isOn true.
        /// </summary>
        private bool parmRGBW(CsLight lb, string[] p, int index) {
            onConsole?.Invoke($"parm_RGBW: {lb.isRGBW} : {p[index]} : {lb.isColor}");
            var command = p[index].Split(new char[] { '=' });
            if (!lb.isColor) {
                lb.I = (string.IsNullOrEmpty(command[1])) ? (short)0 : Convert.ToInt16(command[1]);
                lb.isOn = lb.I != 0;
            }
            else {
                if (!lb.isRGBW) { return false; }
                lb.R = (string.IsNullOrEmpty(command[1])) ? (short)0 : Convert.ToInt16(command[1]);
                lb.G = (p.Length <= index + 1) ? (short)0 : Convert.ToInt16(p[index + 1]);
                lb.B = (p.Length <= index + 2) ? (short)0 : Convert.ToInt16(p[index + 2]);
                lb.W = (p.Length <= index + 3) ? (short)0 : Convert.ToInt16(p[index + 3]);
                lb.isOn = lb.R != 0 || lb.G != 0 || lb.B != 0 || lb.W != 0;
            }
            onConsole?.Invoke($"Setting Color to: [{lb.I}]/[ {lb.R},{lb.G},{lb.B},{lb.W} ]" + " for: " + lb.Name);
            return true;
        }

        /// <summary>
        /// 'D=120', '50', '80' gives H 120, S 50, I 80 and isOn true. RGBW lights return false
        /// unchanged.
        /// </summary>
        private bool parmHS(CsLight lb, string[] p, int index) {
            onConsole?.Invoke($"parm_HS: {lb.isRGBW} : {p[index]}");
            if (lb.isRGBW) { return false; }
            var command = p[index].Split(new char[] { '=' });
            lb.H = (string.IsNullOrEmpty(command[1])) ? (short)0 : Convert.ToInt16(command[1]);
            lb.S = (p.Length <= index + 1) ? (short)0 : Convert.ToInt16(p[index + 1]);
            lb.I = (p.Length <= index + 2) ? (short)0 : Convert.ToInt16(p[index + 2]);
            lb.isOn = lb.I != 0;
            onConsole?.Invoke($"Setting Color to: [{lb.H}),({lb.S}]/[{lb.I} ]" + " for: " + lb.Name);
            return true;
        }

        private bool parmHSV(CsLight lb, string[] p, int index) {
            onConsole?.Invoke("parmHSV: " + p[index]);
            var command = p[index].Split(new char[] { '=' });
            lb.T = (string.IsNullOrEmpty(command[1])) ? (short)0 : Convert.ToInt16(command[1]);
            lb.I = (p.Length <= index + 2) ? (short)0 : Convert.ToInt16(p[index + 2]);
            lb.isOn = lb.I != 0;
            onConsole?.Invoke($"Setting Color to: [{lb.T}]/[{lb.I} ]" + " for: " + lb.Name);
            return true;
        }

        private void establishSunBrightZoneCount(CsLight lb, string[] p, int index) {
            var command = p[index].Split(new char[] { '=' });
            lb.Sun = Convert.ToInt16(command[1]);
            lb.T = Convert.ToInt16(p[index + 1]);
            if (p.Length > index + 2) { lb.I = Convert.ToInt16(p[index + 2]); }
            onConsole?.Invoke($"Setting Sun to: [{lb.Sun}], [{lb.T}]/[{lb.I} ]" + " for: " + lb.Name);
        }

        private void setZone(CsLight lb, string[] p, int index) {
        }

        private void parmMotor(CsMotor m, string[] p, int index) {
            var command = p[index].Split(new char[] { '=' });
            m.Position = (short)Convert.ToDouble(command[1]);
            onConsole?.Invoke($"Setting Position to: [{m.Position}]" + " for: " + m.Name);
        }
        #endregion

        #region Event Parser
        /// <summary>
        /// The transport's invalid-address event is raised as onInvalidIP. The exception itself is
        /// not passed on.
        /// </summary>
        private void establish_onInvalidAddress(Exception exception) {
            onConsole?.Invoke("onInvalidAddress");
            onInvalidIP?.Invoke();
        }
        #endregion
    }
}
