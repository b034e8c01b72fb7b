/*
 * Maps a token reply made of counters, string values and a flag, all as plain settable properties
 * filled by matching JSON keys.
 */
using System;

namespace SOLNOTEC.Devices
{
    public class JSONBondBridgeToken
    {
        /// <summary>
        /// locked and pin_attempts_left are plain ints, not nullable, so a reply lacking either key
        /// leaves 0, which cannot be told apart from a 0 that was actually sent.
        /// </summary>
        private int _locked;
        private int _pin_attempts_left;
        /// <summary>
        /// These strings stay null when their keys are absent, so code reading token or nonce needs
        /// a null check.
        /// </summary>
        private String _token;
        private String _nonce;
        private String _v1_nonce;
        private String _account_code;
        private String _v1_email;
        /// <summary>
        /// Defaults to false when the key is missing.
        /// </summary>
        private Boolean _disable;

        public JSONBondBridgeToken() {}

        public int locked
        {
            get { return this._locked; }
            set { this._locked = value; }
        }

        public int pin_attempts_left
        {
            get { return this._pin_attempts_left; }
            set { this._pin_attempts_left = value; }
        }

        public string token
        {
            get { return this._token; }
            set { this._token = value; }
        }

        public string nonce
        {
            get { return this._nonce; }
            set { this._nonce = value; }
        }

        public string v1_nonce
        {
            get { return this._v1_nonce; }
            set { this._v1_nonce = value; }
        }

        public string account_code
        {
            get { return this._account_code; }
            set { this._account_code = value; }
        }

        public string v1_email
        {
            get { return this._v1_email; }
            set { this._v1_email = value; }
        }

        public bool disable
        {
            get { return this._disable; }
            set { this._disable = value; }
        }
    }
}
