/*
 * Packs a command, a 16-bit remote and a 16-bit channel (high byte first) and a one-byte checksum
 * into a six-byte frame.
 */
namespace SOLNOTEC.Device.Bromic
{
    public static class SOLNOTECBromic
    {
        public static byte[] send(byte command, int remote, int channel)
        {
            byte[] msg = new byte[6]
            {
                command,
                (byte)((remote & 0xff00) >> 8),
                (byte)( remote & 0xff),
                (byte)((channel & 0xff00) >> 8),
                (byte)( channel & 0xff),
                0x00
            };
            // The checksum is the low byte of the sum of the first five bytes: 01 00 02 00 03
            // gives 06.
            msg[5] = (byte)((msg[0] + msg[1] + msg[2] + msg[3] + msg[4]) & 0xff);

            return msg;
        }
    }
}
