using System;
using System.Text;

namespace SOLNOTEC.Device
{
    /// <summary>
    /// The Kasa LAN protocol's autokey XOR: the key starts at 171 and each cipher byte is the key of the next. Over TCP
    /// a message is prefixed with its length (4 bytes, big-endian); a UDP datagram is not.
    /// </summary>
    public static class KasaEncryption
    {
        const byte InitialKey = 171;

        public static byte[] Encrypt(byte[] data)
        {
            var result = new byte[data.Length];
            byte key = InitialKey;
            for (int i = 0; i < data.Length; i++)
            {
                key = (byte)(key ^ data[i]);
                result[i] = key;
            }
            return result;
        }

        public static byte[] Encrypt(string json)
        {
            var payload = Encrypt(Encoding.UTF8.GetBytes(json));
            var result = new byte[payload.Length + 4];
            result[0] = (byte)(payload.Length >> 24);
            result[1] = (byte)(payload.Length >> 16);
            result[2] = (byte)(payload.Length >> 8);
            result[3] = (byte)payload.Length;
            Array.Copy(payload, 0, result, 4, payload.Length);
            return result;
        }

        public static byte[] Decrypt(byte[] data, int offset, int count)
        {
            var result = new byte[count];
            byte key = InitialKey;
            for (int i = 0; i < count; i++)
            {
                result[i] = (byte)(key ^ data[offset + i]);
                key = data[offset + i];
            }
            return result;
        }

        public static byte[] Decrypt(byte[] data)
        {
            return Decrypt(data, 0, data.Length);
        }
    }
}
