/*
 * Framing strings for serial traffic; the validator requires RXEOL at the end of each reply and
 * strips RXBOL from it.
 */
using Crestron.RAD.Common.Enums;



namespace SOLNOTEC.Sony.Bravia
{
    public static class constants
    {
        public const string TXEOL = "\n";
        public const char TXCEOL = '\n';
        public const string RXBOL = "ACK--> ";
        public const string RXEOL = "\r\n";
        public readonly static char[] RXCEOL = new char[] { '\n', '\r', };


    }
}
