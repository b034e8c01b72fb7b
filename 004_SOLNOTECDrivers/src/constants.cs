/*
 * Line-ending characters for transmit and receive, each a newline.
 */
namespace SOLNOTEC.Drivers 
{
	public static class constants
    {
        public const string TXEOL = "\n";
        public const string RXEOL = "\n";
        public static readonly char[] RXCEOL = new char[] { '\n' };
    }
}
