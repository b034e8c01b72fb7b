/*
 * Keeps a text command session with a networked controller over a reconnecting TCP client and
 * mirrors the devices it reports into Devices. Outgoing commands are queued on the TX queue, and
 * its dequeue handler writes each one with a carriage return. Incoming text is split into single
 * replies, queued on the RX queue, and handed one by one to onRx. onRx answers the login prompts,
 * registers discovered UIDs, and parses '!' replies into device state through handleUID or
 * handleZGN. Link must be called first, because it attaches the handlers and opens the session;
 * callers then read results through onAdd, onUpdate and onEnd.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using Newtonsoft.Json;
using System.Threading;

using SOLNOTEC.Support;

namespace SOLNOTEC.Device.TalviVex
{
    public class SOLNOTECCs : IDisposable
    {
        #region Variables
        /// <summary>
        /// Receives a trace line for each command, reply and parsing step.
        /// </summary>
        public Action<string> onConsole;
        /// <summary>
        /// Receives a label naming the failing method, plus the exception that was caught there.
        /// </summary>
        public Action<string, Exception> onException;

        /// <summary>
        /// onBegin fires at the start of Link. onEnd fires after a "!DONE" reply, once the
        /// follow-up queries for every known device are queued.
        /// </summary>
        public Action onBegin;
        public Action onEnd;
        /// <summary>
        /// onAdd receives a device or its owner once a BUS ADDRESS reply gives it a zone, group and
        /// node. onUpdate receives a device after an LED or MOTOR reply has been parsed into it.
        /// </summary>
        public Action<CsDevice> onAdd;
        public Action<CsDevice> onUpdate;
        public Action<string> onSend;

        /// <summary>
        /// The client raises onRxTrim with received text, which sendRx splits. With autoReconnect
        /// set, the client is asked to restore the link itself.
        /// </summary>
        SOLNOTECTcp _client { get; set; } = new SOLNOTECTcp() { autoReconnect=true};
        /// <summary>
        /// The RX queue feeds onRx and the TX queue feeds onTx; both handlers are attached in Link.
        /// </summary>
        PCQueue<string> _rx { get; set; } = new PCQueue<string>("RX");
        PCQueue<string> _tx { get; set; } = new PCQueue<string>("TX");
        
        /// <summary>
        /// Filled from '+' discovery replies and from the channels that FORM replies create.
        /// Entries are looked up by UID, Leading or Address, and the first match wins.
        /// </summary>
        public List<CsDevice> Devices { get; set; } = new List<CsDevice>();

        /// <summary>
        /// Replies end in ";\r\n" or ";\n". Splitting on both drops the terminator and any empty
        /// pieces between replies.
        /// </summary>
        string[] _seperators = { ";\r\n", ";\n" };

        #endregion Variables
        #region Constructor
        public SOLNOTECCs()
        {
        }
        #endregion Constructor
        #region Methods
        string _ip { get; set; }
        int _port { get; set; }
        string _username { get; set; }
        string _password { get; set; }

        bool _loggedIn { get; set; }

        /// <summary>
        /// When set, a 'C' reply does not trigger the automatic discovery request.
        /// </summary>
        bool _isTesting { get; set; }
        //------------------------------------------------------------------------------
        public void Link(string ip, string username,  string password, int port = 23, bool testing = false)
        {
            onConsole?.Invoke(string.Format("CPLLCs Link {0}:{1}  {2}:{3}", ip, port,username, "********"));
            onBegin?.Invoke();
            // The credentials are kept so onRx can answer the 'U' and 'P' prompts later.
            _ip = ip;
            _port = port;
            _username = username;
            _password = password;
            _isTesting = testing;

            try
            {
                _client.Link(_ip, _port);
                // The handlers are attached after _client.Link returns; if Link throws, the catch
                // reports the error and nothing is attached.
                _client.onException += onException;
                _client.onRxTrim += sendRx;
                _rx.onDequeued += onRx;
                _tx.onDequeued += onTx;


                // Without a full username and password, discovery is requested at once. Otherwise
                // an empty command is queued, so only the "\r" terminator is written.
                if (string.IsNullOrEmpty(_username) || string.IsNullOrEmpty(_password))
                    sendTx(">DISCOVER;");
                else
                    sendTx("");


            }
            catch (Exception e){
                onException?.Invoke("SOLNOTECCs Link", e);
            }
        }

        //------------------------------------------------------------------------------
        public void Dispose()
        {
            onConsole?.Invoke("SOLNOTECCs Dispose");
            // The queues are disposed before the client is unlinked.
            _rx.Dispose();
            _tx.Dispose();
            _client.UnLink();
        }

        //------------------------------------------------------------------------------
        public void getDevice(CsDevice device)
        {
            try
            {
                onConsole?.Invoke("SOLNOTECCs getDevice " + device.Name);

                // Queues four queries in this order: STATUS, VALUE, COLOR, DISSOLVE.2. Their
                // replies come back through onRx and handleUID. An exception from any step stops
                // the rest and goes to onException.
                getStatus(device);
                getValue(device);
                getColor(device);
                getDissolve2(device);
            }
            catch (Exception e)
            {
                onException?.Invoke("SOLNOTECCs getDevice", e);
            }


        }

        //------------------------------------------------------------------------------
        public void getIntensity(CsDevice device)
        {
            // The SET value is read with the same query form as the other LED settings.
            getCommand(device, "SET");
        }
        public void getColor(CsDevice device)
        {
            getCommand(device, "COLOR");
        }
        public void getValue(CsDevice device)
        {
            getCommand(device, "VALUE");
        }
        public void getStatus(CsDevice device)
        {
            getCommand(device, "STATUS");
        }
        public void getDissolve2(CsDevice device)
        {
            getCommand(device, "DISSOLVE.2");
        }
        /// <summary>
        /// Queries are addressed by Leading, while set commands are addressed by Address. For
        /// example, command "DISSOLVE.2" becomes "#" + Leading + ".LED.DISSOLVE.2=?;".
        /// </summary>
        void getCommand(CsDevice device, string command)
        {
            onConsole?.Invoke("SOLNOTECCs get" + command + ":" + device.Name);
            sendTx("#" + device.Leading + ".LED." + command + "=?;");
        }
        //------------------------------------------------------------------------------
        public void getPosition(CsDevice device)
        {
            onConsole?.Invoke("SOLNOTECCs getPosition:" + device.Name);
            // The reply comes back as a MOTOR POSITION reply, which extractPosition parses.
            sendTx("#" + device.Leading + ".MOTOR.POSITION=?;");
        }
        //------------------------------------------------------------------------------
        public void setIntensity(CsDevice device, short value, ushort ramp = 0)
        {
            // The cached intensity is written before the command is queued, and isOn is set to
            // true for any value other than zero, negatives included.
            device.I = value;
            setCommandValue(device, value, "SET", ramp);
            device.isOn = (value != 0);
        }
        public void setRecall(CsDevice device, short value, ushort ramp = 0)
        {
            // Recall and store only send the command and change no cached field.
            setCommandValue(device, value, "RECALL", ramp);
        }

        public void setStore(CsDevice device, short value, ushort ramp = 0)
        {
            setCommandValue(device, value, "STORE", ramp);
        }
        public void setRed(CsDevice device, short value, ushort ramp = 0)
        {
            device.R = value;
            setCommandValue(device, value, "RED", ramp);
            // The cached on state is true while any of R, G, B or W is nonzero, so setting one
            // colour to 0 leaves the light on if another colour is still lit.
            device.isOn = (device.R != 0 || device.G != 0 || device.B != 0 || device.W != 0);
        }
        public void setGreen(CsDevice device, short value, ushort ramp = 0)
        {
            device.G = value;
            setCommandValue(device, value, "GREEN", ramp);
            device.isOn = (device.R != 0 || device.G != 0 || device.B != 0 || device.W != 0);
        }
        public void setBlue(CsDevice device, short value, ushort ramp = 0)
        {
            device.B = value;
            setCommandValue(device, value, "BLUE", ramp);
            device.isOn = (device.R != 0 || device.G != 0 || device.B != 0 || device.W != 0);
        }
        public void setWhite(CsDevice device, short value, ushort ramp = 0)
        {
            device.W = value;
            setCommandValue(device, value, "WHITE", ramp);
            device.isOn = (device.R != 0 || device.G != 0 || device.B != 0 || device.W != 0);
        }
        public void setHue(CsDevice device, short value, ushort ramp = 0)
        {
            device.H = value;
            setCommandValue(device, value, "HUE", ramp);
        }
        public void setSaturation(CsDevice device, short value, ushort ramp = 0)
        {
            device.S = value;
            setCommandValue(device, value, "SAT", ramp);
        }
        public void setCCT(CsDevice device, short value, ushort ramp = 0)
        {
            device.CCT = value;
            setCommandValue(device, value, "CCT", ramp);
        }

        /// <summary>
        /// For example, Address "3.1.2", command "SET", value 50 and ramp 2 give
        /// "#3.1.2.LED=SET,50:2;".
        /// </summary>
        void setCommandValue(CsDevice device, int value, string command, int ramp = 0)
        {
            onConsole?.Invoke(string.Format("SOLNOTECCs set{0}Value {1}:{2}", command, value, device.Name));

            sendTx(string.Format("#{0}.LED={1},{2}:{3};",
                 device.Address, command, value, ramp));
        }
        public void setOn(CsDevice device, ushort ramp = 0)
        {
            device.isOn = true;
            // The cached isOn is changed before sending, with no wait for a reply; a later ON or
            // OFF reply overwrites it.
            setCommand(device, "ON",ramp);
        }
        public void setOff(CsDevice device, ushort ramp = 0)
        {
            device.isOn = false;
            setCommand(device, "OFF",ramp);
        }
        public void setCircOn(CsDevice device)
        {
            device.isCirc = true;
            // The command text carries its own argument and the ramp stays 0, so the line sent is
            // "#" + Address + ".LED=SOLAR,240:0;".
            setCommand(device, "SOLAR,240");
        }
        public void setCircOff(CsDevice device)
        {
            device.isCirc = false;
            setCommand(device, "SOLAR,0");
        }
        void setCommand(CsDevice device, string command, ushort ramp = 0)
        {
            onConsole?.Invoke("SOLNOTECCs set" + command + ":" + device.Name);

            // Same frame as setCommandValue but with no value field, e.g. "#3.1.2.LED=OFF:5;".
            sendTx(string.Format("#{0}.LED={1}:{2};",
                 device.Address, command, ramp));
        }
        public void setRGB(CsDevice device, int r, int g, int b)
        {
            // White and time are both sent as 0, and the cached R, G, B and W fields are not
            // changed.
            setRGBW(device, r, g, b, 0, 0);
        }

        public void setRGBW(CsDevice device, int r, int g, int b, int w, int seconds)
        {
            onConsole?.Invoke(string.Format("SOLNOTECCs setRGBW:{0}:{1}:{2}:{3}:{4}:{5}", device.Name,r,g,b,w,seconds));
            sendTx(string.Format("#{0}.LED=RGBW,{1}.{2}.{3}.{4}:{5};",
             device.Address, r, g, b, w, seconds));
        }

        public void setHSV(CsDevice device,int h, int s, int v,int seconds)
        {
            onConsole?.Invoke(string.Format("SOLNOTECCs setHSV:{0}:{1}:{2}:{3}:{4}", device.Name,h,s,v,seconds));
            sendTx(string.Format("#{0}.LED=HSV,{1}.{2}.{3}:{4};", device.Address, h, s, v,seconds));
        }

        public void setDissolve1(CsDevice device, int seconds)
        {
            device.D1 = seconds;
            // Index 1 or 2 selects which dissolve time is set, and the matching D1 or D2 field is
            // cached.
            setCommandDissolve(device,1, seconds);
        }

        public void setDissolve2(CsDevice device, int seconds)
        {
            device.D2 = seconds;
            setCommandDissolve(device,2, seconds);
        }
        void setCommandDissolve(CsDevice device,int index, int seconds)
        {
            onConsole?.Invoke(string.Format("SOLNOTECCs setDissolve.{0} Value {1}:{2}", index, seconds, device.Name));

            // For example, index 2 and 5 seconds give "#" + Address + ".LED.DISSOLVE.2=5;".
            sendTx(string.Format("#{0}.LED.DISSOLVE.{1}={2};",
                 device.Address, index, seconds));
        }

        //------------------------------------------------------------------------------
        public void setRetract(CsDevice device)
        {
            // Retract and open both send UP, and extend and close both send DOWN.
            setCommandMotor(device, "UP");
        }
        public void setExtend(CsDevice device)
        {
            setCommandMotor(device, "DOWN");
        }
        
        public void setOpen(CsDevice device)
        {
            setCommandMotor(device, "UP");
        }
        public void setClose(CsDevice device)
        {
            setCommandMotor(device, "DOWN");
        }
        public void setStop(CsDevice device)
        {
            setCommandMotor(device, "STOP");
        }
        void setCommandMotor(CsDevice device, string command)
        {
            onConsole?.Invoke("SOLNOTECCs setCommandMotor " + command + ":" + device.Name);

            // For example, STOP becomes "#" + Address + ".MOTOR=STOP;".
            sendTx("#" + device.Address + ".MOTOR=" + command + ";");
        }

        public void setPosition(CsDevice device, int position)
        {
            setCommandMotorPosition(device, position,"GOTO");
        }
        void setCommandMotorPosition(CsDevice device, int position,string command="GOTO")
        {
            onConsole?.Invoke(string.Format("SOLNOTECCs setCommandMotorPosition {0}:{1}", position, device.Name));
            // The line sent always uses GOTO, e.g. position 40 gives "#" + Address +
            // ".MOTOR=GOTO,40;".
            sendTx(string.Format("#{0}.MOTOR=GOTO,{1};", device.Address, position));
        }

        //------------------------------------------------------------------------------
        void sendTx(string command)
        {
            // Only queues the command; the write happens later, when the TX queue dequeues it into
            // onTx.
            _tx.Enqueue(command);
        }

        //------------------------------------------------------------------------------
        void onTx(string data)
        {
            onConsole?.Invoke("SOLNOTECCs onTx " + data);

            try
            {
                // "\r" is appended as the line terminator.
                _client.TxAppend(data, "\r");
                // Holds the caller for 100 ms after each write, so this pause follows every
                // command written here.
                Thread.Sleep(100);
            }
            catch (Exception e)
            {
                onException?.Invoke("SOLNOTECCx onTx", e);

            }
        }
        //---------------------------------------------------
        public void sendRx(string command)
        {
            // For example, "+A;\r\n!DONE;" splits into "+A" and "!DONE;". Trim and TrimEnd then
            // remove surrounding whitespace and the trailing ';' left by the last reply when no
            // newline follows it.
            string[] commandlist = command.Split(_seperators, StringSplitOptions.RemoveEmptyEntries);
            foreach (var entry in commandlist)
            {
                var rx = entry.Trim();
                _rx.Enqueue(rx.TrimEnd(new char[] { ';' }));
            }
        }
        //------------------------------------------------------------------------------
        void onRx(string data)
        {
            onConsole?.Invoke("SOLNOTECCs onRx " + data);

            // Empty replies are ignored, so the first-character test below always has a character
            // to read.
            if (string.IsNullOrEmpty(data))
                return;

            try
            {
                // The first character picks the reply kind. Replies starting with any other
                // character fall through the switch with no effect.
                switch (data[0])
                {
                    // Login answers call onTx directly rather than sendTx, so they are written at
                    // once from the RX handler without passing through the TX queue.
                    case 'U':
                        onTx(_username);
                        break;

                    case 'P':
                        onTx(_password);
                        break;

                    // A 'C' reply triggers discovery, which is written directly as well.
                    case 'C': //READY
                        if (!_isTesting)
                            onTx(">DISCOVER;");
                        break;

                    // Replies starting with '#' or '*' are accepted and deliberately ignored.
                    case '#':
                    case '*':
                        break;

                    case '+':
                        {
                            // The rest of the reply after '+' is the UID. A UID already in Devices
                            // is not added twice.
                            var uid = data.Substring(1, data.Length - 1);
                            var device = Devices.Find(x => x.UID == uid);
                            if (device == null)
                            {
                                var d = new CsDevice { UID = uid };
                                Devices.Add(d);
                            }
                            break;
                        }

                    case '!':
                        // "!DONE" makes the code queue follow-up queries for every known device,
                        // then raise onEnd.
                        if (data.StartsWith("!DONE"))
                        {
                            foreach (var device in Devices)
                            {
                                // Devices whose FORM reply named LIGHT get colour or status
                                // queries. The continue skips the position query for them, so only
                                // non-light channels are asked for position.
                                if (device.Device)
                                {
                                    if (device.isCCT)
                                    {
                                        getStatus(device);
                                    }
                                    if (device.isColor)
                                    {
                                        getColor(device);
                                        getValue(device);
                                    }
                                    continue;
                                }
                                if (device.isChannel)
                                {
                                    getPosition(device);
                                }
                            }
                            onEnd?.Invoke();
                        }
                        else
                        {
                            // Other '!' replies are split on '.'. The first token without its '!'
                            // is matched against Leading, e.g. "!X.LED.ON" looks up Leading "X".
                            var x = data.Split('.');
                            var uid = x[0].Substring(1, x[0].Length - 1);
                            var device = Devices.Find(z => z.Leading == uid);

                            // For a device that has channels, the second token is treated as a
                            // port letter. An entry with that UID and Port is preferred over the
                            // owner, and if none matches the owner is used.
                            if (device != null && device.numChannels!=0)
                            {
                                var d = Devices.Find(s => (s.UID == uid && s.Port == x[1]));
                                if (d != null)
                                    device = d;
                            }

                            // Replies that match no Leading are tried as zone.group.node addressed
                            // replies.
                            if (device != null)
                                handleUID(device, x);
                            else
                                handleZGN(x);
                        }
                        break;
                }
            }
            catch (Exception e)
            {
                onException?.Invoke("SOLNOTECCs", e);
            }

        }
        //------------------------------------------------------------------------------
        void handleUID(CsDevice device, string[] data)
        {
            try
            {
                onConsole?.Invoke("SOLNOTECCs handleUID");

                // For a channel, token 1 is the port letter, so the keyword sits one token later.
                var offset = device.isChannel ? 2 : 1;

                if (data[offset].StartsWith("TYPE"))
                {
                    // With remove 0, extractString returns the whole text after '=', e.g.
                    // "TYPE=DIMMER" yields "DIMMER".
                    device.Type = extractString(data[offset], 0);
                    onConsole?.Invoke("SOLNOTECCs TYPE " + device.Type);
                    return;
                }
                if (data[offset].StartsWith("ALIAS"))
                {
                    device.Name = extractString(data[offset], 0);
                    onConsole?.Invoke("SOLNOTECCs ALIAS " + device.Name);
                    return;
                }
                if (data[offset].StartsWith("BUS"))
                {
                    onConsole?.Invoke(string.Format("SOLNOTECCs BUS {0} {1} {2}", data[offset + 1], device.isAddressed, device.Name));
                    // Only the first BUS ADDRESS reply for a device is used; once isAddressed is
                    // set, later ones are ignored.
                    if (!data[offset + 1].StartsWith("ADDRESS") || device.isAddressed)
                        return;
                    // Light devices read the zone from the token right after BUS. Other devices
                    // take the first token from there on that contains '='.
                    int i = 1;
                    if (!device.Device)
                    {
                        for (; i + offset < data.Length; i++)
                            if (data[offset + i].Contains("="))
                                break;
                    }
                    // For example, "!U.BUS.ADDRESS=3.1.2" splits into "!U", "BUS", "ADDRESS=3",
                    // "1", "2", which gives zone 3, group 1 and node 2.
                    device.Zone = Convert.ToInt16(extractString(data[offset + i], 0));
                    device.Group = Convert.ToInt16(data[offset + i + 1]);
                    device.Node= Convert.ToInt16(data[offset + i+2]);
                    device.isAddressed = true;
                    onConsole?.Invoke(string.Format("SOLNOTECCs ADDRESS {0}:{1}:{2}", device.Zone, device.Group, device.Node));
                    // The first addressed channel sets its owner's zone and group, gives the owner
                    // node 0, and marks the owner added so this runs once per owner.
                    if (device.Owner != null && !device.Owner.isAdded)
                    {
                        device.Owner.Zone = device.Zone;
                        device.Owner.Group = device.Group;
                        device.Owner.Node = 0;
                        device.Owner.isAdded = true;
                        onConsole?.Invoke("******* Updating " + device.Owner.Address + " " + device.Owner.Leading + " " + device.Owner.Name);

                        // A non-light owner is reported through onAdd unless it has exactly one
                        // channel; in that case only the channel itself is reported.
                        if (!device.Device && device.Owner.numChannels!=1)
                        {
                            onConsole?.Invoke("******* ADDING " + device.Owner.Address + " " + device.Owner.Leading + " " + device.Owner.Name);
                            onAdd?.Invoke(device.Owner);
                        }
                    }
                    // When a non-light owner has several channels, the channels themselves are not
                    // reported through onAdd.
                    if (device.isChannel && !device.Device) 
                    {
                        onConsole?.Invoke(string.Format("%%%%%%%%{0}", device.Owner.numChannels));
                        if (device.Owner.numChannels > 1)
                            return;
                    }
                    onConsole?.Invoke("******* ADDING " + device.Address + " " + device.Leading + " " + device.Name);
                    onAdd?.Invoke(device);
                    
                    return;
                }

                if (data[offset].StartsWith("FORM"))
                {

                    // For example, "FORM=2,I,LIGHT,HSV,TRUE" gives 2 channels, Bus true, Device
                    // true, isColor true and isCCT true.
                    var y = data[offset].Split('=');
                    var a = y[1].Split(',');
                    device.numChannels = Convert.ToInt16(a[0]);
                    device.Bus = (a[1] == "I");
                    device.Device = (a[2] == "LIGHT");
                    device.isColor = (a[3] == "HSV");
                    device.isCCT = (a[4] == "TRUE");
                    // A device with zero channels is described by the FORM reply alone, and no
                    // entries are created for it.
                    if (device.numChannels == 0)
                        return;

                    for (int i = 0;i< device.numChannels; i++)
                    {
                        // Ports are lettered from 'A' (code 65), so channel 0 is "A" and channel 1
                        // is "B".
                        char c = (char)(65 + i);
                        var channel = new CsDevice
                        {
                            UID = device.UID,
                            Port = string.Format("{0}", c),
                            numChannels=0,
                            Bus = device.Bus,
                            Device = device.Device,
                            isColor = device.isColor,
                            isCCT = device.isCCT,
                            Owner = device,
                        };
                        // A channel is added to its owner and to Devices only if no entry with
                        // its Leading exists, so a repeated FORM reply adds no duplicate.
                        var d = Devices.Find(dv => (dv.Leading == channel.Leading));
                        if (d != null)
                        {
                            continue;
                        }

                        device.Channels.Add(channel);
                        Devices.Add(channel);
                    }
                    return;
                }

                if (data[offset].StartsWith("LED"))
                {
                    // Each reply updates the device, then the extension is told so the tile shows it.
                    if (data[offset+1].StartsWith("VALUE"))
                        extractRGBW(device, data, offset + 1);
                    else if (data[offset + 1].StartsWith("COLOR"))
                        extractHSV(device, data, offset + 1);
                    else if (data[offset+1].StartsWith("STATUS"))
                        extractStatus(device, data, offset + 1);
                    else if (data[offset + 1].StartsWith("ON"))
                        device.isOn = true;
                    else if (data[offset + 1].StartsWith("OFF"))
                        device.isOn = false;
                    else if (data[offset + 1].StartsWith("RECALL") || data[offset + 1].StartsWith("STORE"))
                        extractPreset(device, data, offset + 1);
                    else if (data[offset+1].StartsWith("DISSOLVE"))
                        device.D2 = Convert.ToInt16(extractString(data[offset + 2], 0));
                    else if (data[offset + 1].StartsWith("CMS"))
                    {
                        // Here extractString uses its default remove of 1, so one trailing
                        // character of the value is dropped before conversion.
                        if (data[offset + 2].StartsWith("WARM"))
                            device.Warm = Convert.ToInt16(extractString(data[offset + 2]));
                        if (data[offset + 2].StartsWith("COOL"))
                            device.Cool = Convert.ToInt16(extractString(data[offset + 2]));
                    }
                    // Raised after any LED reply, even one whose second token matched none of the
                    // branches above.
                    onUpdate?.Invoke(device);
                }
                // Motor replies update state only for POSITION; any other motor reply is ignored
                // here.
                if (data[offset].StartsWith("MOTOR"))
                {
                    if (data[offset+1].StartsWith("POSITION"))
                    {
                        extractPosition(device, data, offset+1);
                        onUpdate?.Invoke(device);
                    }
                }

            }
            catch (Exception e)
            {
                onException?.Invoke("SOLNOTECCs handleUID", e);
            }
        }
        /// <summary>
        /// Returns the part after the index-th '=' with remove trailing characters cut off. For
        /// example, "ALIAS=Hall" with remove 0 gives "Hall", and with remove 1 gives "Hal".
        /// </summary>
        string extractString(string data, int remove = 1, int index = 1)
        {
            var s = data.Split('=');
            return s[index].Substring(0, s[index].Length - remove);
        }
        //------------------------------------------------------------------------------
        void handleZGN(string[] data)
        {
            onConsole?.Invoke("SOLNOTECCs handleZGN");
            // Only replies whose first character after '!' is a digit are treated as addressed
            // replies; any other reply is dropped here.
            if (data[0][1] > '9' || data[0][1] < '0')
                return;
            // For example, "!3.1.2.LED.STATUS=4.2700" gives zone 3, group 1 and node 2, with the
            // LED keyword at token 3 and its value at token 4.
            short zone = Convert.ToInt16(data[0].Substring(1, data[0].Length - 1));
            short group = Convert.ToInt16(data[1]);
            short node = Convert.ToInt16(data[2]);
            // The lookup string is built as zone.group.node, the order Address uses, e.g. tokens
            // 3, 1, 2 give "3.1.2".
            var address = string.Format("{0}.{1}.{2}", zone, group, node);
            var device = Devices.Find(b => b.Address == address);
            if (device == null)
                return;


            // Only COLOR, VALUE and STATUS are parsed for LED replies; other LED replies leave the
            // device unchanged but still reach onUpdate.
            if (data[3].StartsWith("LED"))
            {
                if (data[4].StartsWith("COLOR"))
                {
                    extractHSV(device, data, 4);
                }
                if (data[4].StartsWith("VALUE"))
                {
                    extractRGBW(device, data, 4);
                }
                if (data[4].StartsWith("STATUS"))
                {

                    extractStatus(device, data, 4);
                }
            }

            if (data[3].StartsWith("MOTOR"))
            {
                var y = data[4].Split('=');
                if (data[4].StartsWith("STATUS"))
                {
                    // Opening and retracting count as moving toward open. Closing and extending
                    // count as moving toward closed. END, CLOSED and STOP clear all three motion
                    // flags, and any other status leaves them as they are.
                    switch (y[1])
                    {
                        case "OPENING":
                        case "RETRACTING":
                            device.isMoving = true;
                            device.isClosing = false;
                            device.isOpening = true;
                            break;
                        case "CLOSING":
                        case "EXTENDING":
                            device.isMoving = true;
                            device.isOpening = false;
                            device.isClosing = true;
                            break;
                        case "END":
                        case "CLOSED":
                        case "STOP":
                            device.isMoving = false;
                            device.isClosing = false;
                            device.isOpening = false;
                            break;
                        default:
                            break;

                    }
                }
                // SENSE OPEN sets isOpened and SENSE HOME clears it; other values change nothing.
                if (data[4].StartsWith("SENSE"))
                {
                    switch (y[1])
                    {
                        case "OPEN":
                            device.isOpened = true;
                            break;
                        case "HOME":
                            device.isOpened = false;
                            break;
                    }
                }
                if (data[4].StartsWith("POSITION"))
                {
                    extractPosition(device, data, 4);
                }
            }
            // Raised for every reply that matches a known Address, whether or not a field changed.
            onUpdate?.Invoke(device);
        }
        void extractRGBW(CsDevice device, string[] data, int index)
        {
            onConsole?.Invoke(string.Format("SOLNOTECCs RGBW {0}  {1}", device.isRGBW, data[index]));
            // VALUE replies are parsed only for devices flagged isRGBW; COLOR replies are parsed
            // only for the others.
            if (!device.isRGBW)
                return;
            var x = data[index].Split('=');
            // The values arrive as dot-separated tokens, e.g. "VALUE=100", "50", "0" gives R 100,
            // G 50, and B and W 0 because those tokens are missing; isOn becomes true.
            device.R = (short)(string.IsNullOrEmpty(x[1]) ? 0 : Convert.ToInt16(x[1]));
            device.G = (short)(data.Length <= index + 1 ? 0 : Convert.ToInt16(data[index + 1]));
            device.B = (short)(data.Length <= index + 2 ? 0 : Convert.ToInt16(data[index + 2]));
            device.W = (short)(data.Length <= index + 3 ? 0 : Convert.ToInt16(data[index + 3]));
            device.isOn = (device.R != 0 || device.G != 0 || device.B != 0 || device.W != 0);
            onConsole?.Invoke(string.Format("SOLNOTECCs RGBW {0}:{1}:{2}:{3}:{4}", device.R, device.G, device.B, device.W,device.Name));
        }

        void extractHSV(CsDevice device, string[] data, int index)
        {
            onConsole?.Invoke(string.Format("SOLNOTECCs HSV {0}  {1}", device.isRGBW, data[index]));
            if (device.isRGBW)
                return;
            var x = data[index].Split('=');
            device.H = (short)(string.IsNullOrEmpty(x[1]) ? 0 : Convert.ToInt16(x[1]));
            device.S = (short)(data.Length <= index + 1 ? 0 : Convert.ToInt16(data[index + 1]));
            device.I = (short)(data.Length <= index + 2 ? 0 : Convert.ToInt16(data[index + 2]));
            // For HSV devices, the on state follows the third value alone.
            device.isOn = (device.I != 0);
            onConsole?.Invoke(string.Format("SOLNOTECCs HSV {0}:{1}:{2}:{3}", device.H, device.S, device.I, device.Name));
        }
        void extractStatus(CsDevice device, string[] data, int index)
        {
            var x = data[index].Split('=');
            // The first value follows '=', and the second is the next dot-separated token, e.g.
            // "STATUS=4", "2700" gives Sun 4 and CCT 2700.
            device.Sun = Convert.ToInt16(x[1]);
            device.CCT = Convert.ToInt16(data[index + 1]);
            if (data.Length > index + 2)
            {
                device.I = Convert.ToInt16(data[index + 2]);
            }
            onConsole?.Invoke(string.Format("SOLNOTECCs STATUS {0}:{1}:{2}:{3}", device.Sun, device.CCT, device.I, device.Name));
        }
        void extractPreset(CsDevice device, string[] data, int index)
        {

        }
        void extractPosition(CsDevice device, string[] data, int index)
        {
            var x = data[index].Split('=');
            // The reply was already split on '.', so x[1] holds only the digits before any decimal
            // point. The value is parsed as a double and then truncated to short.
            device.Position = (short)Convert.ToDouble(x[1]);
            onConsole?.Invoke(string.Format("Position {0}:{1}", device.Position, device.Name));
        }
        #endregion Methods
    }
}
