using System;
using System.Collections.Generic;
using System.Linq;
using Crestron.SimplSharp;
using SOLNOTEC.Support;

namespace SOLNOTEC.Devices
{
    /// <summary>
    /// The Tekmar 482 gateway's home-automation protocol (tHA) over RS-232. Each packet is
    /// 0xCA, a length (the bytes from type to the end of data), type (6, tRPC), service (tkmService),
    /// method (tkmMethods, low byte first), data, a checksum (the low byte of the sum from the
    /// length to the end of data) and 0x35. Data starts with the zone's address (two bytes, low
    /// first); temperatures go as degE (one byte, half degrees Celsius) or degH (two bytes, tenths
    /// of a degree Fahrenheit); 0xFF and 0xFFFF mean not available.
    /// Link asks for the inventory; each address reported becomes a TekmarDevice (onAdd) whose type,
    /// attributes and state are then asked for; onAttributes follows once both type and attributes
    /// are known, and every later report raises onChanged, onTemperature or onDemand.
    /// </summary>
    public class TekmartHA482 : IDisposable
    {
        const byte Start = 0xCA;
        const byte End = 0x35;

        public Action<string> onSend;
        public Action<string> onConsole;
        public Action<string, Exception> onException;
        public Action onBegin;
        public Action onEnd;
        public Action<TekmarDevice> onAdd;
        public Action<TekmarDevice> onAttributes;
        public Action<TekmarDevice> onChanged;
        public Action<TekmarDevice> onTemperature;
        public Action<TekmarDevice> onDemand;

        public bool doRxDump { get; set; }
        public bool doTxDump { get; set; }

        readonly Dictionary<short, TekmarDevice> _devices = new Dictionary<short, TekmarDevice>();
        readonly HashSet<short> _typed = new HashSet<short>();
        readonly HashSet<short> _attributed = new HashSet<short>();
        readonly List<byte> _rx = new List<byte>();
        bool _fahrenheit;

        #region Conversions
        /// <summary>
        /// Example: degE(21.5) = 43 and degC(43) = 21.5. Math.Round rounds halves to even, so 20.25
        /// °C gives 40.5, stored as 40 (20.0 °C).
        /// </summary>
        public static byte degE(double celsius) { return (byte)Math.Round(celsius * 2); }
        public static double degC(byte degE) { return degE / 2.0; }
        /// <summary>
        /// Example: degH(72.34) = 723 and degF(723) = 72.3.
        /// </summary>
        public static short degH(double fahrenheit) { return (short)Math.Round(fahrenheit * 10); }
        public static double degF(short degH) { return degH / 10.0; }
        /// <summary>
        /// Example: FtoC(68) = 20 and CtoF(20) = 68.
        /// </summary>
        public static double FtoC(double fahrenheit) { return (fahrenheit - 32) * 5 / 9; }
        public static double CtoF(double celsius) { return celsius * 9 / 5 + 32; }
        #endregion

        /// <summary>Starts reporting and asks the gateway for its zones.</summary>
        public void Link(bool fahrenheit)
        {
            onConsole?.Invoke($"TekmartHA482 Link F:{fahrenheit}");
            // Set before the inventory is requested, because each zone inventory() creates takes
            // this scale.
            _fahrenheit = fahrenheit;
            onBegin?.Invoke();
            send(tkmService.Update, tkmMethods.ReportingEnabled, 1);
            send(tkmService.Request, tkmMethods.DeviceInventory, 0, 0);
        }

        public void changeMode(TekmarDevice device, string mode)
        {
            tkmMode value;
            // Null counts as no mode. melt, idle and storm are other names for Heat, Auto and
            // Emergency. Any other text is logged and nothing is sent.
            switch ((mode ?? "").ToLower())
            {
                case "off": value = tkmMode.Off; break;
                case "heat": case "melt": value = tkmMode.Heat; break;
                case "cool": value = tkmMode.Cool; break;
                case "auto": case "idle": value = tkmMode.Auto; break;
                case "vent": value = tkmMode.Vent; break;
                case "storm": value = tkmMode.Emergency; break;
                default: onConsole?.Invoke($"TekmartHA482 unknown mode {mode}"); return;
            }
            send(tkmService.Update, tkmMethods.ModeSetting, address(device).Concat(new[] { (byte)value }).ToArray());
        }

        public void changeFanMode(TekmarDevice device, string mode)
        {
            // Anything but "on" (in any case), null included, sends 0 %.
            var on = string.Equals(mode, "on", StringComparison.OrdinalIgnoreCase);
            send(tkmService.Update, tkmMethods.FanPercent, address(device).Concat(new[] { (byte)(on ? 100 : 0) }).ToArray());
        }

        /// <summary>The temperature is in the device's scale (°F when its Scale is set).</summary>
        public void changeSetpoint(TekmarDevice device, tkmMode mode, double temp)
        {
            // Only Cool and Slab have their own setpoint. Every other mode, Off and Auto included,
            // sets the heat setpoint.
            var method = mode == tkmMode.Cool ? tkmMethods.CoolSetPoint : mode == tkmMode.Slab ? tkmMethods.SlabSetPoint : tkmMethods.HeatSetPoint;
            // The wire value is always Celsius in half degrees: 70 °F is 21.11 °C, sent as 42.
            var value = degE(device.Scale ? FtoC(temp) : temp);
            send(tkmService.Update, method, address(device).Concat(new[] { value }).ToArray());
        }

        public void getActiveDemand(TekmarDevice device) { send(tkmService.Request, tkmMethods.ActiveDemand, address(device)); }

        public void getDeviceAttributes(TekmarDevice device) { send(tkmService.Request, tkmMethods.DeviceAttributes, address(device)); }

        /// <summary>
        /// Low byte first: ID 0x0102 goes as 02 01.
        /// </summary>
        static byte[] address(TekmarDevice device) { return new[] { (byte)(device.ID & 0xFF), (byte)((device.ID >> 8) & 0xFF) }; }

        void send(tkmService service, tkmMethods method, params byte[] data)
        {
            // The length counts the type, the service and the two method bytes as well as the
            // data. Two address bytes and one value give 7.
            var packet = new List<byte> { (byte)(data.Length + 4), (byte)tkmType.tRPC, (byte)service, (byte)((ushort)method & 0xFF), (byte)((ushort)method >> 8) };
            packet.AddRange(data);
            // The sum is taken before Start is inserted, so the checksum covers the length through
            // the data. The byte cast keeps the low eight bits of the sum.
            packet.Add((byte)packet.Sum(b => b));
            packet.Insert(0, Start);
            packet.Add(End);
            if (doTxDump) CrestronConsole.PrintLine(Dump.Hex("Tekmar Tx: ", packet.ToArray()));
            onSend?.Invoke(Copy.BytesToString(packet.ToArray()));
        }

        /// <summary>Takes what the COM port received; each whole packet is handled, anything before a start byte dropped.</summary>
        public void Received(string data)
        {
            lock (_rx)
            {
                _rx.AddRange(Copy.StringToBytes(data));
                while (true)
                {
                    // With no start byte nothing can be a packet, so the whole buffer is dropped.
                    // Bytes before the first start byte are discarded.
                    var start = _rx.IndexOf(Start);
                    if (start < 0) { _rx.Clear(); return; }
                    if (start > 0) _rx.RemoveRange(0, start);
                    // The length byte is needed to know the packet's size.
                    if (_rx.Count < 2) return;
                    // The length plus start, length, checksum and end: a length of 7 means 11
                    // bytes.
                    var total = _rx[1] + 4;
                    if (_rx.Count < total) return;
                    var packet = _rx.Take(total).ToArray();
                    // Skip(1).Take(total - 3) covers the length byte through the data. On a bad
                    // end or checksum only the start byte is dropped, so a packet that begins
                    // inside this one is still found.
                    if (packet[total - 1] != End || packet[total - 2] != (byte)packet.Skip(1).Take(total - 3).Sum(b => b))
                    {
                        onConsole?.Invoke(Dump.Hex("TekmartHA482 bad packet: ", packet));
                        _rx.RemoveAt(0);
                        continue;
                    }
                    _rx.RemoveRange(0, total);
                    if (doRxDump) CrestronConsole.PrintLine(Dump.Hex("Tekmar Rx: ", packet));
                    // The service is at 3, the method at 4 and 5 (low first), and the data starts
                    // at 6. total - 8 leaves out start, length, type, service, the two method
                    // bytes, checksum and end. The type byte is not checked. An exception from one
                    // packet is reported, and the loop goes on with the next.
                    try { handle((tkmService)packet[3], (tkmMethods)(packet[4] | packet[5] << 8), packet.Skip(6).Take(total - 8).ToArray()); }
                    catch (Exception e) { onException?.Invoke("TekmartHA482 Received", e); }
                }
            }
        }

        void handle(tkmService service, tkmMethods method, byte[] data)
        {
            // Packets carrying the Request or Update service are not handled, and data without a
            // full address is ignored.
            if (service == tkmService.Request || service == tkmService.Update || data.Length < 2) return;
            var id = (short)(data[0] | data[1] << 8);
            // Inventory replies are the only ones accepted for an address not yet known.
            if (method == tkmMethods.DeviceInventory) { inventory(id); return; }

            TekmarDevice device;
            if (!_devices.TryGetValue(id, out device)) return;
            // Missing bytes read as not available. h takes the same first byte as b, as its low
            // byte.
            var b = data.Length > 2 ? data[2] : (byte)tkmNA.THA_NA_8;
            var h = data.Length > 3 ? (ushort)(data[2] | data[3] << 8) : (ushort)tkmNA.THA_NA_16;
            switch (method)
            {
                case tkmMethods.DeviceType:
                    // Four bytes, low first. A code that tkmDevice does not define becomes
                    // unknown.
                    var code = data.Length > 5 ? (uint)(data[2] | data[3] << 8 | data[4] << 16 | data[5] << 24) : (uint)tkmNA.THA_NA_32;
                    device.UpdateDevice(Enum.IsDefined(typeof(tkmDevice), code) ? (tkmDevice)code : tkmDevice.unknown);
                    // Type and attributes may come back in either order; attributes() goes on only
                    // once both are recorded. A later reply of either kind raises onAttributes and
                    // asks for the state again.
                    _typed.Add(id);
                    attributes(device);
                    break;
                case tkmMethods.DeviceAttributes:
                    device.hasHeat = (b & (byte)tkmAttributes.Heat) != 0;
                    device.hasCool = (b & (byte)tkmAttributes.Cool) != 0;
                    device.hasSlab = (b & (byte)tkmAttributes.Slab) != 0;
                    device.hasFanP = (b & (byte)tkmAttributes.FanPct) != 0;
                    // Slab only gives Floor, slab with heat or cool gives Combo, and no slab gives
                    // HVAC.
                    device.Display = device.hasSlab ? (device.hasHeat || device.hasCool ? tkmDisplay.Combo : tkmDisplay.Floor) : tkmDisplay.HVAC;
                    _attributed.Add(id);
                    attributes(device);
                    break;
                case tkmMethods.ModeSetting:
                    // A not-available value leaves the state as it was and raises nothing.
                    if (b == (byte)tkmNA.THA_NA_8) return;
                    device.Mode = (tkmMode)b;
                    onChanged?.Invoke(device);
                    break;
                case tkmMethods.HeatSetPoint:
                    if (b == (byte)tkmNA.THA_NA_8) return;
                    device.HeatE = b;
                    onChanged?.Invoke(device);
                    break;
                case tkmMethods.CoolSetPoint:
                    if (b == (byte)tkmNA.THA_NA_8) return;
                    device.CoolE = b;
                    onChanged?.Invoke(device);
                    break;
                case tkmMethods.SlabSetPoint:
                    if (b == (byte)tkmNA.THA_NA_8) return;
                    device.SlabE = b;
                    onChanged?.Invoke(device);
                    break;
                case tkmMethods.FanPercent:
                    if (b == (byte)tkmNA.THA_NA_8) return;
                    device.Fan = b;
                    onChanged?.Invoke(device);
                    break;
                case tkmMethods.RelativeHumidity:
                    if (b == (byte)tkmNA.THA_NA_8) return;
                    device.HumRel = b;
                    onChanged?.Invoke(device);
                    break;
                case tkmMethods.CurrentTemp:
                    if (h == (ushort)tkmNA.THA_NA_16) return;
                    // Kept as received, in tenths of °F, whatever scale Link was given.
                    device.TempH = (short)h;
                    onTemperature?.Invoke(device);
                    onChanged?.Invoke(device);
                    break;
                case tkmMethods.CurrentFloorTemp:
                    if (h == (ushort)tkmNA.THA_NA_16) return;
                    device.FloorH = (short)h;
                    onTemperature?.Invoke(device);
                    onChanged?.Invoke(device);
                    break;
                case tkmMethods.ActiveDemand:
                    if (b == (byte)tkmNA.THA_NA_8) return;
                    device.Demand = (tkmDemand)b;
                    onDemand?.Invoke(device);
                    onChanged?.Invoke(device);
                    break;
            }
        }

        /// <summary>A zone the inventory lists (address 0 ends the inventory): it is added, then its type, attributes and state asked for.</summary>
        void inventory(short id)
        {
            if (id == 0) { onEnd?.Invoke(); return; }
            // A zone already known is neither added nor asked for again, so a repeated Link raises
            // onAdd only for new zones.
            if (_devices.ContainsKey(id)) return;
            var device = new TekmarDevice(id, _fahrenheit) { onConsole = onConsole, onException = onException };
            device.EstablishDisplay();
            _devices[id] = device;
            onAdd?.Invoke(device);
            var a = address(device);
            send(tkmService.Request, tkmMethods.DeviceType, a);
            send(tkmService.Request, tkmMethods.DeviceAttributes, a);
        }

        /// <summary>Once type and attributes are both known the zone is reported, and its state asked for.</summary>
        void attributes(TekmarDevice device)
        {
            if (!_typed.Contains(device.ID) || !_attributed.Contains(device.ID)) return;
            onAttributes?.Invoke(device);
            var a = address(device);
            foreach (var method in new[] { tkmMethods.HeatSetPoint, tkmMethods.CoolSetPoint, tkmMethods.SlabSetPoint, tkmMethods.FanPercent,
                tkmMethods.RelativeHumidity, tkmMethods.CurrentTemp, tkmMethods.CurrentFloorTemp, tkmMethods.ModeSetting, tkmMethods.ActiveDemand })
                send(tkmService.Request, method, a);
        }

        public void Dispose()
        {
            // Cleared under the same lock Received holds, so a packet being parsed is not cut
            // short.
            lock (_rx) _rx.Clear();
            foreach (var device in _devices.Values) device.Dispose();
        }
    }
}
