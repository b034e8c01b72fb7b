/*
 * Controls a fan and light device through its HTTP JSON interface, using a SOLNOTECHttp wrapper
 * around one HttpClient. Link must run first because it sets the base URI and wires the callbacks.
 * It then probes "config-read" with GET and falls back to POST, which sets isVersion3, then reads
 * static capabilities and the name, and then queries dynamic state. Each setter updates the cached
 * property at once and then posts a single-key command to "/mf". An OK reply with a body replaces
 * the cache with the device's reported state and raises onUpdate. Failures are reported through
 * onException and are not rethrown.
 */
using System;

using Crestron.SimplSharp;
using Crestron.SimplSharp.CrestronIO;


using System.Net.Http;
using SOLNOTEC.Support;
using Newtonsoft.Json;
using System.Net.Http.Headers;
using System.Net;

namespace SOLNOTEC.Devices
{
	public class ModernForms : IDisposable
	{
		/// <summary>
		/// Created with the object, passed to _restClient in Link and disposed in Dispose, so this
		/// class owns it.
		/// </summary>
		private HttpClient _client { get; set; } = new HttpClient();
		private SOLNOTECHttp _restClient { get; set; } = new SOLNOTECHttp();
		public Action<string> onConsole;
		public Action<string, Exception> onException;
		public Action onBegin;
		public Action onEnd;
		public Action onUpdate;
		public Action onHTTPInvalid;

		public ModernForms()
		{
		}

		private string _httpAddress { get; set; }
		public bool hasFan { get; set; }
		public bool hasLights { get; set; }
		public string Name { get; set; }

		public bool fanState { get; set; }
		public int fanSpeed { get; set; }
		public bool fanDirection { get; set; }
		public bool lightState { get; set; }
		public int lightLevel { get; set; }
		public bool isVersion3 { get; set; }
		public bool windState { get; set; }
		public int windSpeed { get; set; }
		public void Link(string httpAddress)
		{
			_httpAddress = httpAddress;
			onConsole?.Invoke("ModernForms Link " + httpAddress);
			// With no address, nothing is linked, so any later command goes through an unlinked
			// wrapper.
			if (string.IsNullOrEmpty(_httpAddress))
			{
				onHTTPInvalid?.Invoke();
				return;
			}
			// The base URI ends in "/" so that relative paths such as "config-read" resolve
			// beneath the device root.
			_restClient.Link(_client, @"http://" + _httpAddress + @"/", 180, @"application/json");
			_restClient.onConsole += onConsole;
			_restClient.onException += onException;
			_restClient.onInvalidConnection += onHTTPInvalid;
			_restClient.onInvalidUri += onHTTPInvalid;
			try
			{
				onBegin?.Invoke();

				// getV12Configuration returns false on a non-OK status or an exception, and only
				// then is the POST form tried. That choice decides whether the wind fields are
				// read later.
				if (!getV12Configuration()) postV3Configuration();
				getStaticStatus();
				getDynamicStatus();

				onEnd?.Invoke();
			}
			catch (Exception e)
			{
				onException?.Invoke(@"ModernForms Link", e);
			}
		}
		public void Dispose()
		{
			onConsole?.Invoke(@"ModernForms Diposed");
			_restClient?.Dispose();
			_client?.Dispose();
		}
		/// <summary>
		/// Only the status code decides the result, and the deserialized body is not used.
		/// </summary>
		public bool getV12Configuration()
		{
			try
			{
				onConsole?.Invoke("ModernForms getV12Configuration");

				var r = _restClient.getJSON<MFJSONgetConfigRead>("config-read", 3);
				switch (_restClient.Response.StatusCode)
				{
					case HttpStatusCode.OK: break;
					default: return false;
				}
				isVersion3 = false;
				return true;
			}
			catch (Exception e)
			{
				onException?.Invoke(@"ModernForms getV12Configuration", e);
			}
			return false;
		}
		public bool postV3Configuration()
		{
			try
			{
				onConsole?.Invoke("ModernForms postConfiguration");

				var r = _restClient.postJSON<MFJSONpostConfigRead>(@"config-read", null, 3);
				switch (_restClient.Response.StatusCode)
				{
					case HttpStatusCode.OK: break;
					default: return false;
				}
				isVersion3 = true;
				return true;
			}
			catch (Exception e)
			{
				onException?.Invoke(@"ModernForms getConfiguration", e);
			}
			return false;
		}
		public bool getStaticStatus()
		{
			try
			{
				onConsole?.Invoke("ModernForms getStaticStatus");
				var r = _restClient.postJSON<MFJSONpostStaticShadowData>(@"mf", new MFJSONStaticQuery() { queryStaticShadowData = 1 }, 3);
				switch (_restClient.Response.StatusCode)
				{
					case HttpStatusCode.OK: break;
					default: return false;
				}
				// A missing or empty fanType or lightType means that capability is absent.
				hasFan = (!string.IsNullOrEmpty(r.fanType));
				hasLights = (!string.IsNullOrEmpty(r.lightType));
				Name = r.deviceName;
				return true;
			}
			catch (Exception e)
			{
				onException?.Invoke(@"ModernForms getConfiguration", e);
			}
			return false;
		}
		public void getDynamicStatus()
		{
			// Defaults are set before the query, so if it fails or returns an empty body the cache
			// shows fan off at speed 3 and light off at level 50.
			fanState = false;
			fanSpeed = 3;
			lightState = false;
			lightLevel = 50;
			sendCommand(new MFJSONDynamicQuery() { queryDynamicShadowData = 1 });
		}



		public void incrementFanSpeed()
		{
			// Speed stays within 1 to 6. For example, at 6 it stays 6 but the speed is still sent
			// again.
			if (fanSpeed != 6) fanSpeed++;
			setFanSpeed(fanSpeed);
		}
		public void decrementFanSpeed()
		{
			if (fanSpeed != 1) fanSpeed--;
			setFanSpeed(fanSpeed);
		}
		public void setFan(bool state)
		{
			fanState = state;
			sendCommand(new MFJSONFanOn() { fanOn = state });
		}
		public void setFanSpeed(int speed)
		{
			fanSpeed = speed;
			sendCommand(new MFJSONFanSpeed() { fanSpeed = speed });
		}
		public void setFanDirection(bool direction)
		{
			fanDirection = direction;
			sendCommand(new MFJSONFanDirection() { fanDirection = direction ? "forward" : "reverse" });
		}
		public void setFanTimer(DateTime dt)
		{
		}
		public void setLight(bool state)
		{
			lightState = state;
			sendCommand(new MFJSONSetLight() { lightOn = state });
		}
		public void setLightLevel(int level)
		{
			lightLevel = level;
			// A level of 0 also turns the light off, and any other level turns it on.
			sendCommand(new MFJSONSetLightLevel() { lightBrightness = level, lightOn = (level != 0) });
		}
		public void setLightTimer(DateTime dt)
		{
		}
		public void setWind(bool state)
		{
			windState = state;
			sendCommand(new MFJSONSetWind() { wind = state });
		}
		public void setWindSpeed(int speed)
		{
			windSpeed = speed;
			sendCommand(new MFJSONSetWindSpeed() { windSpeed = speed });
		}

		/// <summary>
		/// The command is logged with {0}, and because these command classes do not override
		/// ToString, this prints the type name.
		/// </summary>
		private void sendCommand(object command)
		{
			onConsole?.Invoke(string.Format(@"ModernForms sendCommand {0}", command));

			try
			{
				var r = _restClient.postJSON<MFJSONResponse>(@"/mf", command, 3);
				switch (_restClient.Response.StatusCode)
				{
					case HttpStatusCode.OK:
						// An OK status with an empty body leaves the cache as the setter left it,
						// and onUpdate still fires.
						if (!string.IsNullOrEmpty(_restClient.getContentString()))
						{
							fanState = r.fanOn;
							fanSpeed = r.fanSpeed;
							// Any value other than exactly "forward", including null, counts as
							// reverse.
							fanDirection = (r.fanDirection == @"forward");
							lightState = r.lightOn;
							lightLevel = r.lightBrightness;
							if (isVersion3)
							{
								windState = r.wind;
								windSpeed = r.windSpeed;
							}
						}
						onUpdate?.Invoke();
						break;
					// A 404 raises onHTTPInvalid, and every other status is dropped without any
					// callback.
					case HttpStatusCode.NotFound:
						onHTTPInvalid?.Invoke();
						break;
				}
			}
			catch (Exception e)
			{
				onException?.Invoke(@"ModernForms sendCommand", e);
			}
		}
	}
}
