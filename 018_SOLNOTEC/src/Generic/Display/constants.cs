using Crestron.SimplSharp;

namespace SOLNOTEC.Generic.Display {


    public static class constants {
        #region constants

        /// <summary>
        /// Appended to every outgoing command in PrepareStringThenSend.
        /// </summary>
        public const string TXEOL = "\n"; // tx end of line
        /// <summary>
        /// Keep RXEOL and RXCEOL the same character; the validator checks one and trims with the
        /// other.
        /// </summary>
        public const string RXEOL = "\n"; // rx end of line
        public static readonly char[] RXCEOL = new char[] { '\n' }; // rx end of line

        #endregion
    }
}
