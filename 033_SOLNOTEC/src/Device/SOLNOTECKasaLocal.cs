/*
 * Finds and talks to Kasa devices on the local network. Link runs discovery rounds until enough
 * devices are found or the attempts run out. Each round broadcasts an encrypted get_sysinfo over
 * UDP, collects replies for five seconds, and passes each decrypted reply to GetInfo with the
 * sender's address. Link can then start a poll timer that runs updateDevice for every device.
 * Query sends one encrypted command to a device over TCP and decodes its length-prefixed,
 * encrypted JSON reply into the requested type.
 */
using System;
using System.Net;
using System.Collections.Generic;
using System.Linq;
using Crestron.SimplSharp;
using System.Net.Sockets;
using System.Text;
using Newtonsoft;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Threading;
using SOLNOTEC.BaseClass;
using SOLNOTEC.Support;
using Device.Kasa;

namespace SOLNOTEC.Device
{
    public partial class SOLNOTECKasaLocal : SOLNOTECKasa
    {
        #region Privates
        private int _maxDevices;
        private int _maxAttempts;
        private int _waitSeconds;

        private int port = 9999;
        private SOLNOTECTimer updateTimer;
        private SOLNOTECUdp solnotecUDP;
        #endregion




        #region constructor
        public SOLNOTECKasaLocal()
        {
        }

        #endregion
        public int Port { get => port; set => port = value; }
        private SOLNOTECUdp Udp { get => solnotecUDP; set => solnotecUDP = value; }



        #region public methods

        public override bool Link(int maxDevices, int maxAttempts, int waitSeconds, int pollseconds)

        {
            try
            {
                _maxDevices = maxDevices;
                _maxAttempts = maxAttempts;
                PollTime = pollseconds;
                _waitSeconds = waitSeconds;

                onConsole?.Invoke($"Link: {_maxDevices} -{_maxAttempts} - {PollTime} - {_waitSeconds}");

                onBegin?.Invoke();



                int attempts = 0;

                // attempts is incremented after the comparison, so a maxAttempts of 3 allows three
                // rounds. The loop stops early once Devices.Count reaches maxDevices, for example
                // after the first round if that round finds 2 of 2. A maxAttempts or maxDevices of
                // 0 skips discovery entirely.
                while (attempts++ < _maxAttempts && Devices.Count < _maxDevices)
                {

                    onConsole?.Invoke($"getDevices: Polled {attempts} of {_maxAttempts} - Found : {Devices.Count} of {_maxDevices} ");
                    Discover(waitSeconds, 5);

                }


                // A PollTime of 0 leaves polling off. Link returns true even when no device was
                // found.
                if (PollTime != 0)
                {
                    onConsole?.Invoke($"Link: Polling timer active : {PollTime}");
                    updateTimer = new SOLNOTECTimer(PollTime, true);
                    updateTimer.onTimedout += updatePolltimerFeedback;
                }

                onEnd?.Invoke();



                return true;
            }
            catch (Exception ex)
            {
                onException?.Invoke("Link", ex);
            }




            return false;
        }

        public override void Dispose()
        {
            onConsole?.Invoke("kasaLocal: dispose");
            Udp?.Dispose();
            base.Dispose();
        }


        #endregion


        #region protected methods

        private void Discover(int wait, int delay)
        {
            onConsole?.Invoke("Discover: ");
            Dictionary<IPEndPoint, byte[]> devices = new Dictionary<IPEndPoint, byte[]>();


            using (SOLNOTECUdp udp = new SOLNOTECUdp("255.255.255.255", 9999, true, false, true))
            {
                udp.onDataBytes += (e, d) =>
               {
                   onConsole?.Invoke($"DS: {e.Address.ToString()} - {e.Port.ToString()}");
                   onConsole?.Invoke($"DS: {e.Address.ToString()} - {Encoding.ASCII.GetString(d)}");
                   devices.Add(e, d);
               };
                udp.Start();

                byte[] message = KasaEncryption.Encrypt(Encoding.ASCII.GetBytes("{\"system\":{\"get_sysinfo\":{}}}"));

                udp.SendAsync(message);
                // This sleep fixes the reply window at 5000 ms. Decoding happens only afterwards,
                // still inside the using block.
                Thread.Sleep(5000);

                Decode(devices);

            }


        }


        private void Decode(Dictionary<IPEndPoint, byte[]> devices)
        {
            foreach (KeyValuePair<IPEndPoint, byte[]> device in devices)
            {
                byte[] d = device.Value;
                IPEndPoint e = device.Key;


                // UDP replies are decrypted whole. Query's TCP replies carry a four-byte size
                // header that is stripped first.
                byte[] decrypted = KasaEncryption.Decrypt(d, 0, d.Length);

                KasaJSONGetInfo info;
                info = Newtonsoft.Json.JsonConvert.DeserializeObject<KasaJSONGetInfo>(Encoding.UTF8.GetString(decrypted, 0, decrypted.Length));

                GetInfo(info, e.Address.ToString());
            }

        }


        /// <summary>
        /// A public manual refresh that does the same pass over Devices as the poll timer.
        /// </summary>
        public void update()
        {
            foreach (SOLNOTECKasaDevice device in Devices)
                updateDevice(device);
        }


        /// <summary>
        /// Returns the deserialized reply, or the fallback at the end when the connect times out or
        /// an exception occurs. A connect that takes longer than 5000 ms raises isOffline.
        /// </summary>
        private T Query<T>(string command, string ipAddress)
        {
            onConsole?.Invoke($"query: Asking {ipAddress} - {command}");

            try
            {
                // Encrypt command
                var encrypted = KasaEncryption.Encrypt(command);
                using (var tcpClient = new TcpClient())

                if (!tcpClient.ConnectAsync(ipAddress, 9999).Wait(5000))
                {
                    onConsole?.Invoke($"Query: Device not online : {ipAddress}");
                    isOffline?.Invoke();

                }
                else
                {



                    var bytes = new byte[] { };
                    using (NetworkStream networkStream = tcpClient.GetStream())
                    {
                        networkStream.Write(encrypted, 0, encrypted.Length);

                        var messageSize = 0;
                        var data = new List<byte>();

                        do
                        {
                            var recvBytes = new byte[4024];

                            var read = networkStream.Read(recvBytes, 0, recvBytes.Length);
                            if (read <= 0)
                                break;

                            // The first chunk starts with a four-byte big-endian length, which is
                            // reversed on little-endian hosts before conversion. Header bytes 00
                            // 00 01 2C give a messageSize of 300, so reading continues until 304
                            // bytes are collected.
                            if (!data.safeAny())
                            {
                                var sizeBytes = recvBytes.Take(4).ToArray();
                                if (BitConverter.IsLittleEndian)
                                {
                                    sizeBytes = sizeBytes.Reverse().ToArray();
                                }
                                messageSize = (int)BitConverter.ToUInt32(sizeBytes, 0);
                            }
                            data.AddRange(recvBytes.Take(read));

                        }
                        while (data.Count < (long)messageSize + 4);

                        // Drops the header and any bytes past messageSize before decryption.
                        bytes = data.Skip(4).Take(messageSize).ToArray();
                    }
                    tcpClient.Close();

                    var decrypted = KasaEncryption.Decrypt(bytes);

                    var resultJson = Encoding.UTF8.GetString(decrypted, 0, decrypted.Length);

                    onConsole?.Invoke($"query: json");
                    onConsole?.Invoke(resultJson);
                    onConsole?.Invoke($"query: json");

                    return JsonConvert.DeserializeObject<T>(resultJson);
                }
            }
            catch (SocketException se)
            {
                // Socket errors are only logged and do not raise isOffline; other exceptions raise
                // both onException and isOffline.
                onConsole?.Invoke("Query:Error : " + se.Message);
            }
            catch (Exception ex)
            {
                onException?.Invoke("query", ex);
                isOffline?.Invoke();
            }


            return (T)Convert.ChangeType(null, typeof(T));
        }


        private void updatePolltimerFeedback()
        {
            foreach (SOLNOTECKasaDevice device in Devices)
                updateDevice(device);
        }
        #endregion


    }
}
