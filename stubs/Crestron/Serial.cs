// Stand-in for Crestron's SDK, the serial side shared by every driver that talks RS-232: ISerialComport (a driver the
// host hands a COM port), IComPort, ComPortSpec and its enums, CommonSerialComport (the transport over a COM port),
// SimplTransport, and the driver's JSON (StandardCommands, feedback, user attributes, ComSpec), embedded in its
// assembly. The processor's COM port (ComPort) is plain and real: its wire is a TCP connection to a device stand-in
// on 127.0.0.1, which carries the bytes both ways (one char a byte).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using Crestron.RAD.Common.Enums;
using Crestron.RAD.Common.Transports;
using Crestron.SimplSharp;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Crestron.RAD.Common.Transports
{
    public enum eComProtocolType { RS232, RS422, RS485 }
    public enum eComBaudRates { ComspecBaudRate1200 = 1200, ComspecBaudRate2400 = 2400, ComspecBaudRate4800 = 4800, ComspecBaudRate9600 = 9600, ComspecBaudRate19200 = 19200, ComspecBaudRate38400 = 38400, ComspecBaudRate57600 = 57600, ComspecBaudRate115200 = 115200 }
    public enum eComDataBits { ComspecDataBits7 = 7, ComspecDataBits8 = 8 }
    public enum eComParityType { None, Even, Odd }
    public enum eComStopBits { ComspecStopBits1 = 1, ComspecStopBits2 = 2 }
    public enum eComHardwareHandshakeType { None, Rts, Cts, RtsCts }
    public enum eComSoftwareHandshakeType { None, XOn, XOnTransmit, XOnReceive }

    /// <summary>How the COM port is set up for the device, from the driver's JSON.</summary>
    public class ComPortSpec
    {
        [JsonConverter(typeof(StringEnumConverter))] public eComProtocolType Protocol { get; set; }
        public eComBaudRates BaudRate { get; set; } = eComBaudRates.ComspecBaudRate9600;
        public eComDataBits DataBits { get; set; } = eComDataBits.ComspecDataBits8;
        [JsonConverter(typeof(StringEnumConverter))] public eComParityType Parity { get; set; }
        public eComStopBits StopBits { get; set; } = eComStopBits.ComspecStopBits1;
        [JsonConverter(typeof(StringEnumConverter))] public eComHardwareHandshakeType HardwareHandShake { get; set; }
        [JsonConverter(typeof(StringEnumConverter))] public eComSoftwareHandshakeType SoftwareHandshake { get; set; }

        public override string ToString()
        {
            return Protocol + " " + (int)BaudRate + " " + (int)DataBits + Parity.ToString()[0] + (int)StopBits;
        }
    }

    /// <summary>A transport for a SIMPL program: what the driver sends goes to SendTxToSimpl; no SIMPL program runs here.</summary>
    public class SimplTransport : ATransportDriver
    {
        public Action<string> SendTxToSimpl { get; set; }
        public override void SendMethod(string message, object[] paramaters) { SendTxToSimpl?.Invoke(message); }
        public override void Start() { IsConnected = true; }
        public override void Stop() { IsConnected = false; }
    }

    /// <summary>One command of the driver's JSON: its name, its text and the group its feedback falls in.</summary>
    public class StandardCommand
    {
        public string CommandName { get; set; }
        public string Command { get; set; }
        [JsonConverter(typeof(StringEnumConverter))] public CommonCommandGroupType CommandGroup { get; set; }
    }

    /// <summary>A user attribute the driver's JSON declares; the host sets it through the driver's protocol.</summary>
    public class DriverUserAttribute
    {
        public string Id { get; set; }
        public string Label { get; set; }
        public string Description { get; set; }
        [JsonConverter(typeof(StringEnumConverter))] public UserAttributeDataType DataType { get; set; } = UserAttributeDataType.String;
        public string DefaultValue { get; set; }
    }

    /// <summary>The driver's JSON, embedded in its assembly as &lt;driver class&gt;.json.</summary>
    public class DriverDefinition
    {
        public ComPortSpec ComSpec { get; set; } = new ComPortSpec();
        public List<DriverUserAttribute> UserAttributes { get; set; } = new List<DriverUserAttribute>();
        public Dictionary<StandardCommandsEnum, StandardCommand> StandardCommands { get; set; } = new Dictionary<StandardCommandsEnum, StandardCommand>();
        /// <summary>Per feedback group, each value's text as the device sends it ("On": "POWER ON"); Volume holds "Prefix".</summary>
        public Dictionary<CommonCommandGroupType, Dictionary<string, string>> Feedback { get; set; } = new Dictionary<CommonCommandGroupType, Dictionary<string, string>>();
        /// <summary>How often the power-on polling sequence is sent while the device is on.</summary>
        public int PollingIntervalMs { get; set; } = 3000;
        /// <summary>A TCP driver's port on its device (ITcp.Port).</summary>
        public int Port { get; set; }

        public static DriverDefinition Load(Type driver) { return Load<DriverDefinition>(driver); }

        /// <summary>The JSON read into a kind's own definition, which adds what that kind's JSON holds.</summary>
        public static T Load<T>(Type driver) where T : DriverDefinition, new()
        {
            var asm = driver.Assembly;
            var name = asm.GetManifestResourceNames().FirstOrDefault(n => n.EndsWith(driver.Name + ".json"));
            if (name == null) return new T();
            using (var reader = new StreamReader(asm.GetManifestResourceStream(name)))
                return JsonConvert.DeserializeObject<T>(reader.ReadToEnd(), new StringEnumConverter());
        }
    }
}

namespace Crestron.RAD.Common.Interfaces
{
    /// <summary>The processor's COM port as a driver sees it.</summary>
    public interface IComPort
    {
        event Action<string> SerialDataReceived;
        void Send(string data);
        void SetComPortSpec(ComPortSpec spec);
    }

    /// <summary>A driver that talks to its device through a COM port: the host calls Initialize with the port.</summary>
    public interface ISerialComport
    {
        void Initialize(IComPort comPort);
        ComPortSpec ComSpec { get; }
    }
}

namespace Crestron.RAD.ProTransports
{
    using Crestron.RAD.Common.Interfaces;

    /// <summary>The transport over a COM port: Send writes to the port, what the port receives goes to DataReceived.</summary>
    public class CommonSerialComport : ATransportDriver
    {
        readonly IComPort _comPort;

        public CommonSerialComport(IComPort comPort)
        {
            _comPort = comPort;
            _comPort.SerialDataReceived += received;
            IsConnected = true;
        }

        void received(string data)
        {
            if (EnableRxDebug) log("RX: " + ComPort.Show(data));
            DataReceived?.Invoke(data);
        }

        public override void SendMethod(string message, object[] paramaters)
        {
            if (EnableTxDebug) log("TX: " + ComPort.Show(message));
            _comPort.Send(message);
        }

        public override void Start() { IsConnected = true; }
        public override void Stop() { IsConnected = false; }

        void log(string text)
        {
            if (CustomLogger != null) CustomLogger(text);
            else CrestronConsole.PrintLine(text);
        }
    }

    /// <summary>Host side: the processor's COM port. Its wire is a TCP connection to a device stand-in on 127.0.0.1
    /// (opened when the port is set up, and again on a send after the device went away); with no port number nothing
    /// is attached and what is sent is lost, as on an empty port.</summary>
    public class ComPort : IComPort, IDisposable
    {
        static readonly Encoding bytes = Encoding.GetEncoding(28591);
        readonly string _host;
        readonly int _port;
        TcpClient _client;

        public event Action<string> SerialDataReceived;
        public ComPortSpec Spec { get; private set; }

        public ComPort(string host, int port)
        {
            _host = host;
            _port = port;
        }

        /// <summary>"port" or "host:port" (a setting such as comPort=9100); empty: nothing attached.</summary>
        public static ComPort Parse(string address)
        {
            if (string.IsNullOrEmpty(address)) return new ComPort(null, 0);
            var colon = address.LastIndexOf(':');
            return colon < 0 ? new ComPort("127.0.0.1", int.Parse(address)) : new ComPort(address.Substring(0, colon), int.Parse(address.Substring(colon + 1)));
        }

        /// <summary>Control characters as \r, \n or \xNN, for the debug lines.</summary>
        public static string Show(string data)
        {
            var text = new StringBuilder();
            foreach (var c in data)
                text.Append(c == '\r' ? "\\r" : c == '\n' ? "\\n" : c < ' ' || c > '~' ? "\\x" + ((int)c).ToString("X2") : c.ToString());
            return text.ToString();
        }

        public void SetComPortSpec(ComPortSpec spec)
        {
            Spec = spec;
            lock (this) open();
        }

        public void Send(string data)
        {
            lock (this)
            {
                if (!open()) return;
                var b = bytes.GetBytes(data);
                try { _client.GetStream().Write(b, 0, b.Length); }
                catch (Exception) { _client.Close(); _client = null; }
            }
        }

        bool open()
        {
            if (_client != null) return true;
            if (_port == 0) return false;
            try
            {
                var client = new TcpClient();
                client.Connect(_host, _port);
                _client = client;
                new Thread(() => read(client)) { IsBackground = true }.Start();
                return true;
            }
            catch (SocketException e)
            {
                CrestronConsole.PrintLine("COM port: no device at " + _host + ":" + _port + " (" + e.Message + ")");
                return false;
            }
        }

        void read(TcpClient client)
        {
            var buffer = new byte[1024];
            try
            {
                int n;
                while ((n = client.GetStream().Read(buffer, 0, buffer.Length)) > 0)
                    SerialDataReceived?.Invoke(bytes.GetString(buffer, 0, n));
            }
            catch (Exception) { }
            lock (this) if (_client == client) _client = null;
        }

        public void Dispose()
        {
            lock (this) { _client?.Close(); _client = null; }
        }
    }
}

namespace Crestron.RAD.Common.Enums
{
    /// <summary>The standard commands a driver's JSON gives text to. 057 names the power-on poll by its number (9600),
    /// 056 as PollingCommand1: one member here.</summary>
    public enum StandardCommandsEnum
    {
        PowerOn, PowerOff, PowerToggle, MuteOn, MuteOff, Mute, VolPlus, VolMinus, Hdmi1, Hdmi2, Hdmi3, Hdmi4,
        PollDeviceType, PollingCommand1 = 9600,
        ZoneStatus, VolumeStatus
    }

    /// <summary>The group a reply belongs to. 056 spells Mute AudioMute, 020 Input InputSource; 057 casts the numbers.
    /// VolumeCtrl: a command whose text holds a {volume} to fill in (004).</summary>
    public enum CommonCommandGroupType
    {
        Unknown = 0, Volume = 1, Mute = 2, AudioMute = 2, Input = 13, Power = 51,
        VolumeCtrl = 3, InputSource = 13
    }
}

namespace Crestron.RAD.Common.BasicDriver
{
    using System.Threading;

    public class CommandSet
    {
        public CommandSet(string commandName, string command, CommonCommandGroupType commandGroup, StandardCommandsEnum standardCommand)
        {
            CommandName = commandName;
            Command = command;
            CommandGroup = commandGroup;
            StandardCommand = standardCommand;
        }
        public string CommandName { get; set; }
        public string Command { get; set; }
        public CommonCommandGroupType CommandGroup { get; set; }
        public StandardCommandsEnum StandardCommand { get; set; }
    }

    public class DataValidation
    {
        /// <summary>Sent every PollingIntervalMs while the device reports power on.</summary>
        public StandardCommandsEnum[] PowerOnPollingSequence { get; set; } = new StandardCommandsEnum[0];
    }

    /// <summary>Decides when the bytes received make a whole reply, and its group. By default a line is one reply.</summary>
    public class ResponseValidation
    {
        public ResponseValidation(DataValidation dataValidation) { }

        public virtual ValidatedRxData ValidateResponse(string response, CommonCommandGroupType commandGroup)
        {
            return response.EndsWith("\n") ? new ValidatedRxData(true, response.TrimEnd('\r', '\n')) : new ValidatedRxData(false, null);
        }
    }

    /// <summary>The protocol of a RAD device driver (display, AV receiver, switcher) on a transport: it sends the
    /// standard commands the driver's JSON gives text to, cuts what arrives into replies with its ResponseValidation,
    /// keeps the power, mute, volume and input the device reports (matched against the JSON's feedback texts), and
    /// polls with the power-on polling sequence while the device is on.</summary>
    public abstract class ADeviceProtocol : ABaseDriverProtocol, IDisposable
    {
        string _rx = "";
        Timer _polling;

        protected ADeviceProtocol(ISerialTransport transport, byte id) : base(transport, id)
        {
            ValidatedData = new DataValidation();
            ResponseValidation = new ResponseValidation(ValidatedData);
        }

        public DataValidation ValidatedData { get; }
        public ResponseValidation ResponseValidation { get; set; }
        protected DriverDefinition Definition => DriverData as DriverDefinition ?? new DriverDefinition();

        public bool PowerIsOn { get; protected set; }
        public bool MuteIsOn { get; protected set; }
        public int Volume { get; protected set; }
        public string InputSource { get; protected set; }

        public virtual void PowerOn() { SendCommand(StandardCommandsEnum.PowerOn); }
        public virtual void PowerOff() { SendCommand(StandardCommandsEnum.PowerOff); }
        public virtual void MuteOn() { SendCommand(StandardCommandsEnum.MuteOn); }
        public virtual void MuteOff() { SendCommand(StandardCommandsEnum.MuteOff); }
        public virtual void MuteToggle() { SendCommand(StandardCommandsEnum.Mute); }
        public virtual void VolumeUp() { SendCommand(StandardCommandsEnum.VolPlus); }
        public virtual void VolumeDown() { SendCommand(StandardCommandsEnum.VolMinus); }
        public virtual void SetInputSource(StandardCommandsEnum input) { SendCommand(input); }

        /// <summary>Sends the JSON's text for the command through PrepareStringThenSend; false when the JSON has none.</summary>
        protected bool SendCommand(StandardCommandsEnum command)
        {
            StandardCommand c;
            if (!Definition.StandardCommands.TryGetValue(command, out c))
            {
                CrestronConsole.PrintLine("command " + command + " is not in the driver's JSON");
                return false;
            }
            return PrepareStringThenSend(new CommandSet(c.CommandName ?? command.ToString(), c.Command, c.CommandGroup, command));
        }

        protected virtual bool PrepareStringThenSend(CommandSet commandSet)
        {
            Transport.Send(commandSet.Command, null);
            return true;
        }

        /// <summary>Each shortest run of received text the validation takes as ready is one reply.</summary>
        public override void DataHandler(string rx)
        {
            lock (this)
            {
                _rx += rx;
                for (var i = 1; i <= _rx.Length; i++)
                {
                    var validated = ResponseValidation.ValidateResponse(_rx.Substring(0, i), CommonCommandGroupType.Unknown);
                    if (validated == null || !validated.Ready) continue;
                    _rx = _rx.Substring(i);
                    i = 0;
                    ChooseDeconstructMethod(validated);
                }
            }
        }

        protected override void ConnectionChangedEvent(bool connection) { IsConnected = connection; }

        protected override void ChooseDeconstructMethod(ValidatedRxData validatedData)
        {
            switch (validatedData.CommandGroup)
            {
                case CommonCommandGroupType.Power: DeConstructPower(validatedData.Data); break;
                case CommonCommandGroupType.Mute: DeConstructMute(validatedData.Data); break;
                case CommonCommandGroupType.Volume: DeConstructVolume(validatedData.Data); break;
                case CommonCommandGroupType.Input: DeConstructInput(validatedData.Data); break;
            }
        }

        /// <summary>The JSON's name for a feedback text of that group ("On" for "POWER ON"), or null.</summary>
        protected string FeedbackValue(CommonCommandGroupType group, string response)
        {
            Dictionary<string, string> texts;
            if (!Definition.Feedback.TryGetValue(group, out texts)) return null;
            return texts.Where(t => t.Value == response).Select(t => t.Key).FirstOrDefault();
        }

        protected virtual void DeConstructPower(string response)
        {
            var value = FeedbackValue(CommonCommandGroupType.Power, response);
            if (value == null) return;
            var on = value == "On";
            if (on == PowerIsOn) return;
            PowerIsOn = on;
            lock (this)
            {
                _polling?.Dispose();
                _polling = on && ValidatedData.PowerOnPollingSequence.Length > 0
                    ? new Timer(_ => { foreach (var command in ValidatedData.PowerOnPollingSequence) SendCommand(command); }, null, 0, Definition.PollingIntervalMs)
                    : null;
            }
        }

        protected virtual void DeConstructMute(string response)
        {
            var value = FeedbackValue(CommonCommandGroupType.Mute, response);
            if (value != null) MuteIsOn = value == "On";
        }

        protected virtual void DeConstructVolume(string response)
        {
            Dictionary<string, string> texts;
            string prefix;
            int volume;
            if (Definition.Feedback.TryGetValue(CommonCommandGroupType.Volume, out texts) && texts.TryGetValue("Prefix", out prefix)
                && response.StartsWith(prefix) && int.TryParse(response.Substring(prefix.Length), out volume))
                Volume = volume;
        }

        protected virtual void DeConstructInput(string response)
        {
            var value = FeedbackValue(CommonCommandGroupType.Input, response);
            if (value != null) InputSource = value;
        }

        public virtual void Dispose()
        {
            lock (this) { _polling?.Dispose(); _polling = null; }
        }
    }
}
