/*
 * Signs in to a cloud water-valve service, finds the device whose MAC address matches one in the
 * user's locations, then reads and changes the valve position and the location mode. Two HTTP
 * clients are used: one for sign-in at AuthUrl and one for every user, location and device call at
 * ApiUrl. Before each request the default headers are rebuilt so they carry the current token.
 * Link must run first, because it fills the token and the user, device and location IDs that every
 * later path is built from. The device calls share one pattern: a 401 signs in again and repeats,
 * a 502 repeats at once, and any other status ends the call. Results are written to public
 * properties, and failures are reported through callbacks rather than thrown.
 */
using System;
using System.Linq;
using System.Net;
using System.Collections.Generic;

using SOLNOTEC.Support;

namespace SOLNOTEC.Device.FlobyBelratia
{
	/// <summary>
	/// Reports trouble only through the callback fields, so each one should be assigned before
	/// Link; a callback that is left null is simply skipped.
	/// </summary>
	public class SOLNOTECFloByBelratia : IDisposable
	{
		/// <summary>
		/// Receives trace lines from every method, with the password always masked as *** in the
		/// Link line.
		/// </summary>
		public Action<String>    onConsole;
		/// <summary>
		/// Receives a context label naming the method plus the caught exception; no public method
		/// lets an exception escape.
		/// </summary>
		public Action<string, Exception> onException;

		/// <summary>
		/// Raised when sign-in returns anything other than 200 or 400, and also handed to both HTTP
		/// clients for their own connection and URI errors.
		/// </summary>
		public Action onInvalidConnection;
		/// <summary>
		/// Raised by getStatus when none of the user's locations lists a device with the normalised
		/// MAC.
		/// </summary>
		public Action onMACNotFound;
		/// <summary>
		/// Raised when the sign-in call answers 400.
		/// </summary>
		public Action onInvalidLogin;
		public Action onAlarms;

        /// <summary>
        /// Raised after each timer tick, once both the device and the location have been read
        /// again.
        /// </summary>
        public Action onUpdate;

		/// <summary>
		/// Sent as the authorization header until getToken replaces it with the service's token,
		/// which is sent as-is with no scheme prefix.
		/// </summary>
		private string     _token  { get; set; } = "0";

		/// <summary>
		/// Created along with the object, so Dispose works even if Link never ran; this client only
		/// ever calls the sign-in path.
		/// </summary>
		private SOLNOTECHttp  _restClientv1 { get; set; } = new SOLNOTECHttp(false);
		/// <summary>
		/// Handles the user, location and device calls. Its headers are rebuilt before every
		/// request, because getToken may replace the token in the middle of a retry loop.
		/// </summary>
		private SOLNOTECHttp  _restClientv2 { get; set; } = new SOLNOTECHttp(false);

		public SOLNOTECFloByBelratia()
        {
		}

		/// <summary>
		/// The credentials are kept so that getToken can sign in again whenever a later call gets
		/// 401.
		/// </summary>
		private string _username   { get; set; }
		private string _password   { get; set; }
		private string _mac        { get; set; }
		private bool   _isTesting  { get; set; }

		/// <summary>
		/// Set by getToken and used to build the user path in getStatus.
		/// </summary>
		private string _userID     { get; set; }
		/// <summary>
		/// Set together with _locationID by getStatus, from the first matching device and the
		/// location that holds it.
		/// </summary>
		private string _deviceID   { get; set; }
		private string _locationID { get; set; }

		/// <summary>
		/// The full user record from the last successful getStatus.
		/// </summary>
		private FbyMgetUsers _users { get; set; }

		/// <summary>
		/// Only created by Link when seconds is non-zero.
		/// </summary>
		private SOLNOTECTimer   _timer     { get; set; }

        /// <summary>
        /// Set by setMode and setValue to whether the reply's valve target and last-known strings
        /// differ; getdevice leaves it untouched.
        /// </summary>
        public bool Changed { get; set; }

		/// <summary>
		/// Set from the valve's last-known position by getdevice, but from the requested target by
		/// setValue.
		/// </summary>
		public FbyMState State       { get; set; }
		/// <summary>
		/// Set from the location's system mode by getLocation and from the device reply by setMode.
		/// </summary>
		public FbyMModes Mode        { get; set; }
		/// <summary>
		/// Copied from the telemetry tempF value of the last device reply.
		/// </summary>
		public double    Temperature { get; set; }
		/// <summary>
		/// Copied from the telemetry psi value of the last device reply.
		/// </summary>
		public double    Pressure    { get; set; }

		/// <summary>
		/// The sign-in and device hosts; the settings point them elsewhere, such as at a local stand-in.
		/// </summary>
		public string    AuthUrl     { get; set; } = "https://api.meetflo.com/api/";
		public string    ApiUrl      { get; set; } = "https://api-gw.meetflo.com/api/";

		/// <summary>
		/// Disposes both HTTP clients and the timer. Any exception is passed to onException instead
		/// of escaping.
		/// </summary>
		public void Dispose()
        {
			try
			{
				onConsole?.Invoke($"SOLNOTECFlobyBelratia Dispose");

				_restClientv1?.Dispose();
				_restClientv2?.Dispose();
                _timer?.Dispose();
			}
			catch (Exception ex)   { onException?.Invoke("SOLNOTECFlobyBelratia Dispose", ex);   }
		}

		/// <summary>
		/// Returns false when sign-in or the device lookup fails. It returns true even if the first
		/// device read fails, since that result is not checked. A seconds value of 0 turns off the
		/// periodic refresh.
		/// </summary>
		public bool Link(string username, string password, string mac, int seconds = 45, bool isTesting = false)
		{
			try
			{
				onConsole?.Invoke($"SOLNOTECFlobyBelratia Link {username}:***:{mac}:{seconds}:{isTesting}");

				_username  = username;
				_password  = password;
				// Strips colons and dashes and uppercases, so "0a:1b-2c" becomes "0A1B2C". The
				// service's macAddress is compared case-insensitively but is not stripped, so it
				// only matches when the service reports the MAC without separators.
				_mac       = mac.Replace(":","").Replace("-", "").ToUpper();
				_isTesting = isTesting;

				if (_isTesting)
				{
					// Handlers are added, not replaced, so each further Link call on the same
					// object attaches another copy of every callback.
					_restClientv1.onConsole              += onConsole;
				}

				_restClientv1.onException            += onException;
				_restClientv1.onInvalidConnection    += onInvalidConnection;
				// Bad-URI errors from the client are reported through the same connection
				// callback.
				_restClientv1.onInvalidUri           += onInvalidConnection;

				_restClientv1.Link(AuthUrl, 180, "application/json");

				if (_isTesting)
				{
					_restClientv2.onConsole              += onConsole;
				}

				_restClientv2.onException            += onException;
				_restClientv2.onInvalidConnection    += onInvalidConnection;
				_restClientv2.onInvalidUri           += onInvalidConnection;

				_restClientv2.Link(ApiUrl, 180, "application/json");

				// Sign-in must come first, because getStatus builds its path from the user ID that
				// the sign-in reply provides.
				if (getToken() == false)
				{
					return false;
				}

				if (getStatus() == false)
				{
					return false;
				}

				// Fills State, Temperature and Pressure once, so they hold values before the first
				// timer tick.
				getdevice();

				if (seconds != 0)
                {
					_timer = new SOLNOTECTimer(seconds, true, false);
					// Each tick reads the device and then the location before raising onUpdate, so
					// handlers see both refreshed values together.
					_timer.onTimedout += () =>
                    {
						getdevice();
						getLocation();

						onUpdate?.Invoke();
                    };
				}

				return true;
			}
			catch (Exception ex)   { onException?.Invoke("SOLNOTECFlobyBelratia Link", ex);   }

			return false;
		}

		/// <summary>
		/// Runs at the top of every request and every loop pass. That way a token renewed after a
		/// 401 goes out on the very next attempt.
		/// </summary>
		private void resetHeaders(SOLNOTECHttp restClient)
        {
			restClient.ClearDefaultHeaders();

			restClient.AddDefaultHeader("User-Agent",    "SOLNOTEC FloByBelratia");
			restClient.AddAcceptHeader("application/json");
			restClient.AddDefaultHeader("authorization", _token);
		}

		/// <summary>
		/// Returns true only on 200. Any exception, such as a reply missing tokenPayload, is
		/// reported and gives false.
		/// </summary>
		private bool getToken()
		{
			try
			{
				onConsole?.Invoke("SOLNOTECFlobyBelratia getToken");

				resetHeaders(_restClientv1);

				Dictionary<object, object> param = new Dictionary<object, object>()
				{
					{"username", _username},
					{"password", _password}
				};

				// The status is read afterwards from the client's Response rather than from the
				// returned object, so the object is only used in the OK branch.
				FbyMpostAuthResponse response = _restClientv1.postJSON<FbyMpostAuthResponse>("v1/users/auth", param, 3);

				switch (_restClientv1.Response.StatusCode)
				{
					case HttpStatusCode.OK:
						// Both values are stored before returning, so any caller looping on 401
						// gets the new token at its next resetHeaders.
						_token  = response.token;
						_userID = response.tokenPayload.user.user_id;

						onConsole?.Invoke($"SOLNOTECFlobyBelratia token:[***] user:[{_userID}]");

						return true;

					case HttpStatusCode.BadRequest:
						onInvalidLogin?.Invoke();

						break;

					default:
						onInvalidConnection?.Invoke();

						break;
				}
			}
			catch (Exception ex)   { onException?.Invoke("SOLNOTECFlobyBelratia getToken", ex);   }

			return false;
		}

		/// <summary>
		/// Fetches the user with its locations expanded and picks the device to control, setting
		/// _deviceID and _locationID for every later call.
		/// </summary>
		private bool getStatus()
		{
			try
			{
				onConsole?.Invoke("SOLNOTECFlobyBelratia getStatus");

				// Loops until a definite answer: on 401 it signs in again and retries (a refused
				// sign-in ends it), and on 502 it retries at once. There is no retry limit or delay,
				// so a persistent 502 or a token that keeps being rejected blocks the caller.
				while(true)
				{
					resetHeaders(_restClientv2);

					FbyMgetUsers response = _restClientv2.getJSON<FbyMgetUsers>($"v2/users/{_userID}?expand=locations", 3);

					switch (_restClientv2.Response.StatusCode)
					{
						case HttpStatusCode.OK:
							_users = response;

							// Locations and devices are searched in the order the service returns
							// them, and the first match wins. If two locations hold the same MAC,
							// the earlier location is used.
							foreach (FbyMLocation location in response.locations)
							{
								// Uses a culture-aware, case-insensitive comparison, so a service
								// value of "0a1b2c" matches a stored "0A1B2C".
								foreach (FbyMDevice device in location.devices.Where(d => string.Equals(d.macAddress, _mac, StringComparison.CurrentCultureIgnoreCase)))
								{
									_deviceID   = device.id;
									_locationID = location.id;

									onConsole?.Invoke($"SOLNOTECFlobyBelratia Found Device {_mac}");

									return true;
								}
							}

							// Reached only when no location holds a matching device. The previous
							// IDs are left as they were.
							onConsole?.Invoke($"SOLNOTECFlobyBelratia Device Not Found {_mac}");

							onMACNotFound?.Invoke();

							return false;

						case HttpStatusCode.Unauthorized:
							// A successful sign-in falls through to the next loop pass with the
							// new token; a refused one ends the lookup.
							if (getToken() == false) return false;

							break;

						default:
							// Only 502 is retried. Any other status returns false without raising
							// a callback.
							if (_restClientv2.Response.StatusCode == HttpStatusCode.BadGateway)
							{
								continue;
							}

							return false;
					}
				}
			}
			catch (Exception ex)   { onException?.Invoke("SOLNOTECFlobyBelratia getStatus", ex);   }

			return false;
		}

		/// <summary>
		/// Needs the location ID set by getStatus. Its only output is the Mode property, and
		/// failures are reported only through callbacks.
		/// </summary>
		public void getLocation()
        {
			try
			{
				onConsole?.Invoke("SOLNOTECFlobyBelratia getLocation");

				while(true)
				{
					resetHeaders(_restClientv2);

					FbyMLocation response = _restClientv2.getJSON<FbyMLocation>($"v2/locations/{_locationID}?expand=devices", 3);

					switch (_restClientv2.Response.StatusCode)
					{
						case HttpStatusCode.OK:
							// The parse ignores case, so "Away" gives away. A target that is not
							// home, away or sleep throws, which is caught below and leaves Mode
							// unchanged.
							Mode = (FbyMModes)Enum.Parse(typeof(FbyMModes), response.SystemMode.target.ToLower(), true);

							return;

						case HttpStatusCode.Unauthorized:
							// After signing in again the loop repeats the read. If sign-in is
							// refused, the method returns with Mode unchanged.
							if (getToken() == false) return;

							break;

						default:
							if (_restClientv2.Response.StatusCode == HttpStatusCode.BadGateway)
							{
								continue;
							}

							return;
					}
				}
			}
			catch (Exception ex)   { onException?.Invoke("SOLNOTECFlobyBelratia getLocation", ex);   }

		}

		/// <summary>
		/// Reads the chosen device and copies its reported valve position and current telemetry
		/// into the public properties.
		/// </summary>
		private void getdevice()
        {
			try
			{
				onConsole?.Invoke("SOLNOTECFlobyBelratia getDevice");

				while(true)
				{
					resetHeaders(_restClientv2);

					FbyMgetDevice response = _restClientv2.getJSON<FbyMgetDevice>($"v2/devices/{_deviceID}", 3);

					switch (_restClientv2.Response.StatusCode)
					{
						case HttpStatusCode.OK:
							// State comes from lastKnown, the position the device last reported,
							// rather than from the target. An unrecognised value throws here,
							// before Temperature and Pressure are assigned, so neither is updated
							// on that pass.
							State       = (FbyMState)Enum.Parse(typeof(FbyMState), response.valve.lastKnown.ToLower(), true);
							Temperature = response.telemetry.Current.tempF;
							Pressure    = response.telemetry.Current.psi;

							return;

						case HttpStatusCode.Unauthorized:
							if (getToken() == false) return;

							break;

						default:
							if (_restClientv2.Response.StatusCode == HttpStatusCode.BadGateway)
							{
								continue;
							}

							return;
					}
				}
			}
			catch (Exception ex)   { onException?.Invoke("SOLNOTECFlobyBelratia getDevice", ex);   }
		}

		/// <summary>
		/// Posts an empty JSON object under the same 401/502 loop. An OK reply ends the call, and
		/// nothing from it is kept.
		/// </summary>
		public void getAlerts()
        {
            try
            {
				onConsole?.Invoke($"SOLNOTECFlobyBelratia getAlerts");

				fbyMgetAlertsParameters param = new fbyMgetAlertsParameters();
				param.locationId = _locationID;
				param.severity   = "warning";
				param.status     = "triggered";

				while(true)
				{
					resetHeaders(_restClientv2);

					FbyMgetAlerts response = _restClientv2.postJSON<FbyMgetAlerts>($"v2/session/firestore", new FbyMNull(), 3);

					switch (_restClientv2.Response.StatusCode)
					{
						case HttpStatusCode.OK:

							return;

						case HttpStatusCode.Unauthorized:
							if (getToken() == false) return;

							break;

						default:
							if (_restClientv2.Response.StatusCode == HttpStatusCode.BadGateway)
							{
								continue;
							}

							return;
					}
				}
			}
			catch (Exception ex)   { onException?.Invoke("SOLNOTECFlobyBelratia getAlerts", ex);   }
		}

		/// <summary>
		/// The reply is read as a device record, so one call both changes the mode and refreshes
		/// Changed and the telemetry.
		/// </summary>
		public void setMode(FbyMModes mode)
		{
			try
			{
				onConsole?.Invoke($"SOLNOTECFlobyBelratia setMode {mode}");

				FbyMTarget param = new FbyMTarget();
				// The enum names are declared in the service's lowercase spelling, so
				// FbyMModes.sleep goes out as "sleep".
				param.target     = mode.ToString();

				while(true)
				{
					resetHeaders(_restClientv2);

					FbyMgetDevice response = _restClientv2.postJSON<FbyMgetDevice>($"v2/locations/{_locationID}/systemMode", param, 3);

					switch (_restClientv2.Response.StatusCode)
					{
						case HttpStatusCode.OK:
							// Reads the device reply's systemMode, not the location's SystemMode
							// used by getLocation. An unknown value throws before Changed and the
							// telemetry are set.
							Mode        = (FbyMModes)Enum.Parse(typeof(FbyMModes), response.systemMode.target.ToLower(), true);
							// For example, a target of "closed" with a last-known value of "open"
							// gives true; identical strings give false.
							Changed     = response.valve.target != response.valve.lastKnown;
							Temperature = response.telemetry.Current.tempF;
							Pressure    = response.telemetry.Current.psi;

							return;

						case HttpStatusCode.Unauthorized:
							if (getToken() == false) return;

							break;

						default:
							if (_restClientv2.Response.StatusCode == HttpStatusCode.BadGateway)
							{
								continue;
							}

							return;
					}
				}
			}
			catch (Exception ex)   { onException?.Invoke("SOLNOTECFlobyBelratia getDevice", ex);   }
		}

		/// <summary>
		/// Posts a body whose valve target is the state's name, for example "closed", to the device
		/// path, and reads the device record that comes back.
		/// </summary>
		public void setValue(FbyMState state)
		{
			try
			{
				onConsole?.Invoke($"SOLNOTECFlobyBelratia setValue {state}");

				FbyMsetValue param = new FbyMsetValue();
				param.valve        = new FbyMTarget();
				param.valve.target = state.ToString();

				while(true)
				{
					resetHeaders(_restClientv2);

					FbyMgetDevice response = _restClientv2.postJSON<FbyMgetDevice>($"v2/devices/{_deviceID}", param, 3);

					switch (_restClientv2.Response.StatusCode)
					{
						case HttpStatusCode.OK:
							// Takes the target rather than lastKnown, so State shows the requested
							// position at once. Changed tells whether the reported position still
							// differs from it.
							State       = (FbyMState)Enum.Parse(typeof(FbyMState), response.valve.target.ToLower(), true);
							Changed     = response.valve.target != response.valve.lastKnown;
							Temperature = response.telemetry.Current.tempF;
							Pressure    = response.telemetry.Current.psi;

							return;

						case HttpStatusCode.Unauthorized:
							if (getToken() == false) return;

							break;

						default:
							if (_restClientv2.Response.StatusCode == HttpStatusCode.BadGateway)
							{
								continue;
							}

							return;
					}
				}
			}
			catch (Exception ex)   { onException?.Invoke("SOLNOTECFlobyBelratia getDevice", ex);   }
		}
	}

	/// <summary>
	/// The valve positions, named as the service spells them; unknown is the state before any read.
	/// </summary>
	public enum FbyMState { unknown, open, closed }

	/// <summary>
	/// The location modes, named as the service spells them.
	/// </summary>
	public enum FbyMModes { home, away, sleep }

	//region - post user auth - //

	public class FbyMpostAuth
	{
		public string username { get; set; }
		public string password { get; set; }
	}

	/// <summary>
	/// Sign-in reply. Of its fields, only token and tokenPayload.user.user_id are read.
	/// </summary>
	public class FbyMpostAuthResponse
	{
		public string              token           { get; set; }
		public FbyMtokenPayload    tokenPayload    { get; set; }
		public int                 tokenExpiration { get; set; }
		public int                 timeNow         { get; set; }
	}

	public class FbyMtokenPayload
	{
		public FbyMtokenUser user      { get; set; }

		public int          timestamp { get; set; }
	}

	public class FbyMtokenUser
	{
		public string user_id { get; set; }
		public string email   { get; set; }
	}

	//region - get user - //

	public class FbyMgetUsers
	{
		public string                     id                        { get; set; }
		public string                     email                     { get; set; }
		public bool                       isActive                  { get; set; }
		public string                     firstname                 { get; set; }
		public string                     lastname                  { get; set; }
		public string                     unitSystem                { get; set; }
		public string                     phoneMobile               { get; set; }
		public string                     locale                    { get; set; }
		/// <summary>
		/// Walked by getStatus to find the device by MAC.
		/// </summary>
		public List<FbyMLocation>         locations                 { get; set; }
		public List<Object>               alarmSettings             { get; set; }
		public List<FbyMLocRole>          locationRoles             { get; set; }
		public FbyMAcctRole               accountRole               { get; set; }
		public FbyMAccount                account                   { get; set; }
		public List<Object>               enabledFeatures           { get; set; }
	}

	/// <summary>
	/// Used both inside the user record and as the reply to getLocation; only id, devices and
	/// SystemMode are read.
	/// </summary>
	public class FbyMLocation
	{
		public string                    id                         { get; set; }
		public List<Object>              children                   { get; set; }
		public List<FbyMUser>            users                      { get; set; }
		public List<FbyMDevice>          devices                    { get; set; }
		public List<FbyMRole>            userRoles                  { get; set; }
		public string                    address                    { get; set; }
		public string                    city                       { get; set; }
		public string                    state                      { get; set; }
		public string                    country                    { get; set; }
		public string                    postalCode                 { get; set; }
		public string                    timezone                   { get; set; }
		public int                       gallonsPerDayGoal          { get; set; }
		public string                    nickname                   { get; set; }
		public FbyMIrrigation            irrigationSchedule         { get; set; }
		/// <summary>
		/// getLocation parses this mode's target into the Mode property.
		/// </summary>
		public FbyMSystemMode            SystemMode                 { get; set; }
		public string                    locationSize               { get; set; }
		public string                    waterShutoffKnown          { get; set; }
		public List<string>              indoorAmenities            { get; set; }
		public List<Object>              outdoorAmenities           { get; set; }
		public List<string>              plumbingAppliances         { get; set; }
		public FbyMNotification          notifications              { get; set; }
		public FbyMAreas                 areas                      { get; set; }
		public FbyMClass                 @class                     { get; set; }
		public FbyMAccount               account                    { get; set; }
		public int?                      occupants                  { get; set; }
		public int?                      stories                    { get; set; }
		public bool?                     hasPastWaterDamage         { get; set; }
		public int?                      showerBathCount            { get; set; }
		public int?                      toiletCount                { get; set; }
		public string                    locationType               { get; set; }
		public string                    residenceType              { get; set; }
		public string                    waterSource                { get; set; }
		public string                    plumbingType               { get; set; }
		public FbyMGeo                   geoLocation                { get; set; }
	}

	public class FbyMUser
	{
		public string id      { get; set; }
	}

	public class FbyMDevice
	{
		public string id       { get; set; }
		/// <summary>
		/// Compared case-insensitively with the normalised MAC given to Link.
		/// </summary>
		public string macAddress { get; set; }

        public int count                      { get; set; }
        public int absolute                   { get; set; }
	}

	public class FbyMRole
	{
		public string userId                  { get; set; }
		public List<string> roles             { get; set; }
	}

	public class FbyMIrrigation
	{
		public bool isEnabled                 { get; set; }
	}

	/// <summary>
	/// Its target string is parsed into FbyMModes by getLocation and setMode.
	/// </summary>
	public class FbyMSystemMode
	{
		public string target                  { get; set; }
		public bool isLocked                  { get; set; }
		public bool shouldInherit             { get; set; }
		public string lastKnown               { get; set; }
	}

	public class FbyMNotification
	{
		public FbyMPending Pending            { get; set; }
	}

	public class FbyMPending
	{
		public int infoCount                  { get; set; }
		public int warningCount               { get; set; }
		public int criticalCount              { get; set; }
	}

	public class FbyMInfo
	{
		public int count                      { get; set; }
		public FbyMDevice devices             { get; set; }
	}

	public class FbyMWarning
	{
		public int count                      { get; set; }
		public FbyMDevice devices             { get; set; }
	}

	public class FbyMCritical
	{
		public int count                      { get; set; }
		public FbyMDevice devices             { get; set; }
	}

	public class FbyMAreas
	{
		public List<FbyMDefault> @default     { get; set; }
		public List<Object> custom            { get; set; }
	}

	public class FbyMDefault
	{
		public string id                      { get; set; }
		public string name                    { get; set; }
	}

	public class FbyMClass
	{
		public string key                     { get; set; }
		public string level                   { get; set; }
	}

	public class FbyMAccount
	{
		public string id                      { get; set; }
	}

	public class FbyMGeo
	{
		public FbyMCoordinates coordinates    { get; set; }
	}

	public class FbyMCoordinates
	{
		public double latitude                { get; set; }
		public double longitude                { get; set; }
	}

	public class FbyMLocRole
	{
		public string locationId              { get; set; }
		public List<string> roles             { get; set; }
	}

	public class FbyMAcctRole
	{
		public string accountId               { get; set; }
		public List<string> roles             { get; set; }
	}

	//region - get device - //

	public class FbyMgetDevice
	{
		public string id                      { get; set; }
		public string nickname                { get; set; }
		public string deviceModel             { get; set; }
		public string deviceType              { get; set; }
		public string serialNumber            { get; set; }
		public string macAddress              { get; set; }
		public string fwVersion               { get; set; }
		public DateTime lastHeardFromTime     { get; set; }
		public bool isPaired                  { get; set; }
		public FbyMFwProperties fwProperties  { get; set; }
		public FbyMSystemMode systemMode      { get; set; }
		public FbyMValve valve                { get; set; }
		public FbyMInstallStatus installStatus { get; set; }
		public FbyMLearning learning           { get; set; }
		public FbyMNotifications notifications { get; set; }
		public FbyMTelemetry telemetry         { get; set; }
		public FbyMConnectivity connectivity   { get; set; }
		public FbyMHealthTest healthTest       { get; set; }
	}

	public class FbyMFwProperties
	{
		public string fw_ver                 { get; set; }
		public long device_uptime_sec        { get; set; }
		public int valve_state               { get; set; }
		public int wifi_rssi                 { get; set; }
		public string wifi_sta_ip            { get; set; }
		public double telemetry_pressure     { get; set; }
		public double telemetry_temperature  { get; set; }
		public double telemetry_flow_rate    { get; set; }
		public int reboot_count              { get; set; }
		public string pt_state               { get; set; }
		public int system_mode               { get; set; }
	}

	/// <summary>
	/// Both values are strings, and comparing them sets Changed; getdevice takes lastKnown and
	/// setValue takes target as State.
	/// </summary>
	public class FbyMValve
	{
		public string target                 { get; set; }
		public string lastKnown              { get; set; }
	}

	public class FbyMInstallStatus
	{
		public bool isInstalled              { get; set; }
		public DateTime installDate          { get; set; }
	}

	public class FbyMLearning
	{
		public bool enabled                  { get; set; }
		public DateTime outOfLearningDate    { get; set; }
		public string expiresOnOrAfter       { get; set; }
	}

	public class FbyMNotifications
	{
		public FbyMPending pending           { get; set; }
	}

	public class FbyMHardwareThresholds
	{
		public FbyMValues gpm                { get; set; }
		public FbyMValues psi                { get; set; }
		public FbyMValues lpm                { get; set; }
		public FbyMValues kPa                { get; set; }
		public FbyMValues tempF              { get; set; }
		public FbyMValues tempC              { get; set; }
	}

	public class FbyMValues
	{
		public double okMin                  { get; set; }
		public double okMax                  { get; set; }
		public double minValue               { get; set; }
		public double maxValue               { get; set; }
	}

	public class FbyMConnectivity
	{
		public double rssi                   { get; set; }
		public string ssid                   { get; set; }
	}

	public class FbyMTelemetry
	{
		public FbyMCurrent Current { get; set; }
	}

	/// <summary>
	/// tempF and psi are copied into Temperature and Pressure by every device read and write.
	/// </summary>
	public class FbyMCurrent
	{
		public double gpm { get; set; }
		public double psi { get; set; }
		public double tempF { get; set; }
		public DateTime updated { get; set; }
	}

	public class FbyMHealthTest
	{
		public FbyMConfig Config              { get; set; }
	}

	public class FbyMConfig
	{
		public bool enabled { get; set; }
		public int timesPerDay { get; set; }
		public string start { get; set; }
		public string end { get; set; }
	}

	//region - shutoff - //

	public class FbyMShutoff
	{
		public DateTime shceduledAt { get; set; }
    }

	//region - alerts - //

	public class fbyMgetAlertsParameters
	{
		public string isInternalAlarm { get; set; }
		public string locationId      { get; set; }
		public string status          { get; set; }
		public string severity        { get; set; }
	}

	public class FbyMgetAlerts
	{
	}

	/// <summary>
	/// Gives an empty object as the request body in getAlerts.
	/// </summary>
	public class FbyMNull
	{
	}

	public class FbyMgetValve
	{
	}

	public class FbyMsetValue
	{
		public FbyMTarget valve { get; set; }
	}

	/// <summary>
	/// Used both as the setMode body and nested under valve in the setValue body.
	/// </summary>
	public class FbyMTarget
	{
		public string target { get; set; }
	}
}
