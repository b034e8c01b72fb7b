/*
 * Newline terminators for sent and received serial text, given as strings and as a character array
 * ready for splitting.
 */
namespace SOLNOTEC.Generic.Display
{
    public static class constants
    {
        public const string TXEOL = "\n";
        public const string RXEOL = "\n";
        public static readonly char[] RXCEOL = {'\n'};
    }
}
