/*
 * Holds token and lock-status values as plain properties, without validation or behavior.
 */
namespace SOLNOTEC.Devices
{
    public class JSONBondBridgeToken
    {
		/// <summary>
		/// locked and pin_attempts_left are ints that start at 0; nothing here decrements the
		/// attempts or reacts to locking.
		/// </summary>
		int _locked;
		int _pin_attempts_left;
		/// <summary>
		/// Each string field is null until assigned, so readers must handle null as well as empty.
		/// </summary>
		string _token;
		string _nonce;
		string _v1_nonce;
		string _account_code;
		string _v1_email;
		bool _disable;


		public JSONBondBridgeToken() { }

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
