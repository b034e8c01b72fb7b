/*
 * Keeps a shower device's presets and live state in step with a Pusher channel over a web socket,
 * and sends control commands on that channel. Preset and Outlet copy device settings into local
 * objects, and Initialize and Update put the "complete" entry built from the shower root at index
 * 0 of the preset list. Pusher must be used in order: Initialize fills Names, Presets and the
 * system outlets, Connect opens the socket and blocks until the channel auth token is fetched, and
 * Subscribe blocks until the server confirms the subscription. Incoming messages then update
 * outlet icons, presets and temperatures and raise the public callbacks, while turnOn, turnOff and
 * the temperature methods send client events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using Newtonsoft.Json;
using System.Net.Http;

using SOLNOTEC.Support;


namespace SOLNOTEC.Device.UbyBelratia
{
	/// <summary>
	/// Local copy of an outlet; icon is storage separate from icon_index, and neither constructor
	/// sets it, so it stays 0 until assigned.
	/// </summary>
	public class Outlet : gsOutlet
	{
		private int _icon;

		public Outlet(gsOutlet outlet)
		{
			active = outlet.active;
			icon_index = outlet.icon_index;
			position = outlet.position;
		}

		/// <summary>
		/// The incoming outlet supplies active and position, but the icon index comes from the
		/// system outlet with the same position, so systemOutlets must hold such an entry;
		/// otherwise Find yields null and the constructor throws.
		/// </summary>
		public Outlet(csdOutlet outlet, List<gsOutlet> systemOutlets)
		{
			active = outlet.active;
			icon_index = systemOutlets.Find(x => x.position == outlet.position).icon_index;
			position = outlet.position;
		}

		public int icon { set { _icon = value; } get { return _icon; } }
	}

	public class Preset : gsPreset
	{
		/// <summary>
		/// Builds the "complete" entry from the shower's own settings, with greeting and title
		/// fixed to "complete" and position 0, matching the "complete" name that Pusher puts first
		/// in Names. Outlets are copied into new Outlet objects, so edits to them do not touch the
		/// shower's outlets.
		/// </summary>
		public Preset(gsRoot shower)
		{
			greeting = "complete";
			title = "complete";
			ready_pauses_water = shower.ready_pauses_water;
			ready_pushes_notification = shower.ready_pushes_notification;
			ready_sounds_alert = shower.ready_sounds_alert;
			target_temperature = shower.target_temperature;
			timer_enabled = shower.timer_enabled;
			timer_ends_shower = shower.timer_ends_shower;
			timer_length = shower.timer_length;
			timer_sounds_alert = shower.timer_sounds_alert;
			position = 0;
			outlets = new List<gsOutlet>();
			foreach (gsOutlet outlet in shower.outlets)
			{
				outlets.Add(new Outlet(outlet));
			}
		}

		public Preset(gsPreset preset)
		{
			greeting = preset.greeting;
			ready_pauses_water = preset.ready_pauses_water;
			ready_pushes_notification = preset.ready_pushes_notification;
			ready_sounds_alert = preset.ready_sounds_alert;
			target_temperature = preset.target_temperature;
			timer_enabled = preset.timer_enabled;
			timer_ends_shower = preset.timer_ends_shower;
			timer_length = preset.timer_length;
			timer_sounds_alert = preset.timer_sounds_alert;
			title = preset.title;
			position = preset.position;
			outlets = new List<gsOutlet>();
			foreach (gsOutlet outlet in preset.outlets)
			{
				outlets.Add(new Outlet(outlet));
			}
		}
		/// <summary>
		/// Used for presets arriving in presets_updated messages; because outlet icons are looked
		/// up in systemOutlets, icons changed by thing_updated messages show up here.
		/// </summary>
		public Preset(csdPreset preset, List<gsOutlet> systemOutlets)
		{
			greeting = preset.greeting;
			ready_pauses_water = preset.ready_pauses_water;
			ready_pushes_notification = preset.ready_pushes_notification;
			ready_sounds_alert = preset.ready_sounds_alert;
			target_temperature = preset.target_temperature;
			timer_enabled = preset.timer_enabled;
			timer_ends_shower = preset.timer_ends_shower;
			timer_length = preset.timer_length;
			timer_sounds_alert = preset.timer_sounds_alert;
			title = preset.title;
			position = preset.position;
			outlets = new List<gsOutlet>();
			foreach (csdOutlet outlet in preset.outlets)
			{
				outlets.Add(new Outlet(outlet, systemOutlets));
			}
		}
	}

	/// <summary>
	/// Names and Presets are kept index-aligned: Names[i] is the title of Presets[i], so a title
	/// reported by the device and an index passed to turnOn refer to the same entry.
	/// </summary>
	public class Pusher : IDisposable
	{
		/// <summary>
		/// Every call site uses ?.Invoke, so any callback left unset is skipped.
		/// </summary>
		public Action<string> onConsole;
		public Action<string, Exception> onException;
		public Action onSubscription;
		public Action<bool> onConnectionChanged;
		public Action<eModes> onModeChanged;
		public Action<int> onTempChanged;
		public Action<int> onTargetChanged;
		public Action<string> onNameChanged;
		public Action<List<Preset>> onPresetsChanged;

		private Barrier _waitForPresets;
		private Barrier _waitForUpdate;
		private CPLLCWS _solnotecWS;
		private getCredentials _credentials;
		private string _authorization;
		private string _authUrl;
		private string _socket_id;
		/// <summary>
		/// These four hold the values last passed to the change callbacks and are compared with
		/// each pioneer_updated message to decide which callbacks to raise.
		/// </summary>
		private eModes _currentMode;
		private string _currentName;
		private int _currentTemp;
		private int _targetTemp;
		private int _showerTargetTemp;
		private int _showerCurrentTemp;
		private List<string> _Names;
		private List<Preset> _Presets;

		private bool _allowUpdates;
		private gsRoot _shower;
		/// <summary>
		/// Holds the shower's own outlet objects, not copies; gsOutlet is a class, since Outlet
		/// derives from it, so icon updates from thing_updated also reach _shower.outlets and the
		/// "complete" preset that Update rebuilds.
		/// </summary>
		private List<gsOutlet> _systemOutlets;

		/// <summary>
		/// Connect fills {0} with the credentials' cluster.
		/// </summary>
		public string SocketUrl { get; set; } = "wss://{0}.pusher.com";
		public int targetTemp { set { _showerTargetTemp = value; } get { return _showerTargetTemp; } }
		public int currentTemp { set { _showerCurrentTemp = value; } get { return _showerCurrentTemp; } }
		public List<string> Names { set { _Names = value; } get { return _Names; } }
		public List<Preset> Presets { set { _Presets = value; } get { return _Presets; } }

		public Pusher()
		{
			Names = new List<string>();
			Presets = new List<Preset>();
			_systemOutlets = new List<gsOutlet>();
			// Starting true means the first presets_updated message after construction is skipped.
			_allowUpdates = true;
	}

		public void Dispose()
		{
			onConsole?.Invoke("\nPUSH: Dispose...");

			// Any exception, including one from a barrier or socket that Connect has not yet
			// created, goes to onException instead of being thrown.
			try
			{
				_waitForUpdate.Dispose();
				_waitForPresets.Dispose();
				_solnotecWS.Dispose();
			}
			catch (Exception e) { onException?.Invoke("\nPUSH: Dispose...", e); }
		}

		/// <summary>
		/// Must run before Connect, which reads the cluster and key from the stored credentials.
		/// The channel gets the "private-" prefix Pusher uses for private channels, which is why
		/// Connect fetches an auth token before Subscribe can join.
		/// </summary>
		public void Initialize(getCredentials credentials, string authUrl, gsRoot shower)
		{
			onConsole?.Invoke(string.Format("\nPUSH: Initialize... Url:{0}, Credentials: {1}", authUrl, credentials));

			try
			{
				_authUrl = authUrl;
				_credentials = credentials;
				_credentials.channel = "private-" + credentials.channel;
				_shower = shower;

				Names.Clear();
				Presets.Clear();
				Names.Add("complete");
				Presets.Add(new Preset(shower));

				// Stored presets follow "complete" in their own order: two presets A and B give
				// Names ["complete", "A", "B"] and three Presets.
				foreach (var preset in shower.presets)
				{
					Names.Add(preset.title);
					Presets.Add(new Preset(preset));
				}

				_systemOutlets.Clear();
				foreach (var outlet in shower.outlets)
				{
					_systemOutlets.Add(outlet);
				}

				onConsole?.Invoke(string.Format("\nPUSH: Initialize... Presets: {0}", Presets.Count));
				onPresetsChanged?.Invoke(Presets);
			}
			catch (Exception e) { onException?.Invoke("\nPUSH: ERROR: Initialize...", e); }
		}

		/// <summary>
		/// Rebuilds both lists from a received preset message, keeping "complete" first from the
		/// shower saved by Initialize, which must have run. If a preset fails to convert, the lists
		/// stay partly rebuilt and onPresetsChanged is not raised.
		/// </summary>
		public void Update(csdTypePreset presets)
		{
			onConsole?.Invoke("\nPUSH: Update...");

			try
			{
				Names.Clear();
				Presets.Clear();
				Names.Add("complete");
				Presets.Add(new Preset(_shower));

				foreach (var preset in presets.data)
				{
					Names.Add(preset.title);
					Presets.Add(new Preset(preset, _systemOutlets));
				}

				onConsole?.Invoke(string.Format("\nPUSH: Update... Presets: {0}", Presets.Count));
				onPresetsChanged?.Invoke(Presets);
			}
			catch (Exception e) { onException?.Invoke("\nPUSH: Update...", e); }
		}

		public void Connect()
		{
			onConsole?.Invoke("\nPUSH: Connect...");

			var url = string.Format(SocketUrl, _credentials.cluster) + "/app/" + _credentials.app_key + "?protocol=7&client=dotnet&version=1.0.0&flash=false";

			_solnotecWS = new CPLLCWS();
			_solnotecWS.onConsole += onConsole;
			_solnotecWS.onException += onException;
			_solnotecWS.onOpened += Event_OnOpened;
			_solnotecWS.onMessageReceived += Event_OnMessage;
			_solnotecWS.onClosed += Event_OnClosed;

			// Connect() blocks until the handler for "pusher:connection_established" has tried to
			// fetch the auth token and signalled; without a token it throws, so Subscribe has one
			// once Connect returns. The post-phase action reports the connection as up. The barrier
			// stands before the socket opens, so an early "connection_established" finds it.
			_authorization = null;
			_waitForUpdate = new Barrier(2, x => { onConnectionChanged?.Invoke(true); } );
			// Subscribe() waits here until the "pusher:subscription_succeeded" message arrives.
			// Once both sides have signalled, onSubscription is raised. Made on each Connect, as
			// Disconnect disposes it.
			_waitForPresets = new Barrier(2, x => { onSubscription?.Invoke(); });
			_solnotecWS.Link(url);
			_solnotecWS.Open();
			_waitForUpdate.SignalAndWait();
			if (string.IsNullOrEmpty(_authorization)) throw new InvalidOperationException("PUSH: Connect... no channel authorization");

			// Resetting these makes the first pioneer_updated raise onNameChanged and, unless the
			// mode is unknown, onModeChanged; a first temperature of 0 raises neither temperature
			// callback.
			_currentMode = eModes.unknown;
			_currentName = "XXXXXXXXXX";
			_currentTemp = 0;
			_targetTemp = 0;
		}

		public void Disconnect()
		{
			onConsole?.Invoke("\nPUSH: Disconnect...");

			try
			{
				// Handlers are removed before Close, so Event_OnClosed no longer runs for this
				// socket and Disconnect itself does not raise onConnectionChanged(false). Dispose
				// then releases both barriers and the socket; a later Connect creates new ones.
				_solnotecWS.onConsole -= onConsole;
				_solnotecWS.onException -= onException;
				_solnotecWS.onOpened -= Event_OnOpened;
				_solnotecWS.onMessageReceived -= Event_OnMessage;
				_solnotecWS.onClosed -= Event_OnClosed;

				_solnotecWS.Close(false);
				Dispose();
			}
			catch (Exception e) { onException?.Invoke("\nPUSH: Disconnect...", e); }
		}

		public void Subscribe()
		{
			onConsole?.Invoke("\nPUSH: Subscribe...");

			var message = JsonConvert.SerializeObject(new subChannel()
			{
				evt = "pusher:subscribe",
				data = new scData()
				{
					auth = _authorization,
					channel = _credentials.channel,
					channel_data = null
				}
			});

			_solnotecWS.Send(message);
			// SignalAndWait has no timeout here, so Subscribe returns only once
			// subscription_succeeded arrives.
			_waitForPresets.SignalAndWait();
		}

		public void turnOff()
		{
			onConsole?.Invoke("\nPUSH: turnOff...");

			// The command is serialized to a JSON string first, and sendData nests that string as
			// the data field of the outer event.
			var outerData = JsonConvert.SerializeObject(new tsTrigger("set_shift", -1));

			sendData(outerData);
		}

		public void turnOn(int preset = 0)
		{
			onConsole?.Invoke("\nPUSH: turnOn...");

			// Index 0 is the "complete" preset; an index outside Presets throws
			// ArgumentOutOfRangeException to the caller, as nothing here catches it.
			var outerData = JsonConvert.SerializeObject(new pssTrigger("shower_set_settings", Presets[preset]));

			sendData(outerData);
		}

		public void raiseTemp()
		{
			editTemp(+1);
		}

		public void lowerTemp()
		{
			editTemp(-1);
		}

		private void editTemp(int amt)
		{
			onConsole?.Invoke(string.Format("\nPUSH: editTemp... Amount: {0})", amt));
			// The new target is the last reported target plus amt, e.g. 38 + 1 sends 39.
			// targetTemp changes only when a pioneer_updated message arrives, so two raises before
			// that both send 39.
			var outerData = JsonConvert.SerializeObject(new ttTrigger(targetTemp + amt));

			sendData(outerData);
		}

		/// <summary>
		/// Wraps a serialized command as a "client-state-change" event on the subscribed channel;
		/// Pusher accepts client events only on authenticated channels, so this is used after
		/// Subscribe.
		/// </summary>
		private void sendData(string data)
		{
			onConsole?.Invoke("\nPUSH: sendData... Data:" + data);

			var outerData = JsonConvert.SerializeObject(new pushStateEvent()
			{
				evt = "client-state-change",
				channel = _credentials.channel,
				data = data
			});

			onConsole?.Invoke("\nPUSH: sendServiceBus... " + outerData);

			_solnotecWS.Send(outerData);
		}

		/// <summary>
		/// Posts channel_name and socket_id as a form to the auth URL and blocks on Result inside
		/// the connection_established handler; the reply's auth field becomes the token Subscribe
		/// sends. A failed request throws out of here, yet the handler's finally still releases
		/// Connect, which then finds no token.
		/// </summary>
		private void authorizePusher()
		{
			onConsole?.Invoke("\nPUSH: authorizePioneer...");

			using (var client = new HttpClient())
			{
				var values = new List<KeyValuePair<string, string>>()
				{
					new KeyValuePair<string, string>("channel_name", _credentials.channel),
					new KeyValuePair<string, string>("socket_id", _socket_id)
				};

				var content = new FormUrlEncodedContent(values);

				var response = client.PostAsync(_authUrl, content);
				var authData = JsonConvert.DeserializeObject<getAuthorization>(response.Result.Content.ReadAsStringAsync().Result);

				_authorization = authData.auth;
				onConsole?.Invoke("\nPUSH: authorizePioneer... Authorization: " + (string.IsNullOrEmpty(_authorization) ? "none" : "received") + "\n");
			}
		}

		/// <summary>
		/// Reports the socket as up as soon as it opens; Connect's barrier reports it again once
		/// the token step has finished.
		/// </summary>
		private void Event_OnOpened()
		{
			onConsole?.Invoke("\nPUSH: Event_OnOpened...");

			onConnectionChanged?.Invoke(true);
		}

		/// <summary>
		/// Each message is a Pusher envelope whose data field is itself a JSON string, so each case
		/// deserializes ps.data a second time into the type that evt and the inner type select.
		/// </summary>
		private void Event_OnMessage(string message)
		{
			onConsole?.Invoke("\nPUSH: Event_OnMessage... Message: " + message);

			var ps = JsonConvert.DeserializeObject<pushStateEvent>(message);
			if (ps == null) return;

			switch (ps.evt)
			{
				case "pusher:connection_established":
					var sid = JsonConvert.DeserializeObject<getSocketId>(ps.data);
					_socket_id = sid.socket_id;
					onConsole?.Invoke("\nPUSH: authorizePioneer... Pusher Socket Id: " + _socket_id + "\n");
					// The auth token must be stored before the signal, because Subscribe uses it
					// as soon as Connect returns; a failed POST still signals, leaving none.
					try { authorizePusher(); }
					finally { _waitForUpdate.SignalAndWait(); }
					break;

				case "pusher:subscription_succeeded":
					_waitForPresets.SignalAndWait();
					break;

				case "pusher:error":
					onConsole?.Invoke("\nPUSH: Event Error: " + message + "\n");
					break;

				case "client-state-change":

					var csOuter = JsonConvert.DeserializeObject<csdType>(ps.data);
					var type = csOuter.type;
					switch (type)
					{
						case "thing_updated":
							onConsole?.Invoke("\nPUSH: client-state-change... display_outlets items");

							onConsole?.Invoke("\nPUSH: data " + ps.data + "\n");

							var settingsRcvd = JsonConvert.DeserializeObject<settingsReceived>(ps.data);
							if (settingsRcvd.data.outlet_icon != null)
							{
								foreach (var outlet in settingsRcvd.data.outlet_icon)
								{
									// Outlet positions serve as indexes into _systemOutlets, so
									// position p updates the p-th outlet in the shower's order; a
									// position outside the list throws.
									_systemOutlets[outlet.position].icon_index = outlet.icon;
								}
							}
							break;

						case "presets_updated":
							var presetsRcvd = JsonConvert.DeserializeObject<csdTypePreset>(ps.data);
							onConsole?.Invoke(string.Format("\nPUSH: presets_updated... Count: {0}", presetsRcvd.data.Count));
							// Only every second presets_updated message is applied: with the flag
							// true the message is skipped and the flag cleared, and the next one
							// runs Update and sets it back. From construction, messages 1, 3 and 5
							// are skipped, and 2 and 4 applied.
							if (_allowUpdates)
							{
								_allowUpdates = false;
								return;
							}
							onConsole?.Invoke("\nPUSH: data " + ps.data + "\n");
							Update(presetsRcvd);
							_allowUpdates = true;
							break;

						case "action_done":
							onConsole?.Invoke("\nPUSH: action_done...");
							onConsole?.Invoke("\nPUSH: data " + ps.data + "\n");
							var csActionOuter = JsonConvert.DeserializeObject<csdTypeAction>(ps.data);
							break;

						default:
							break;
					}
					break;

				case "client-mobile_state":
					var stOuter = JsonConvert.DeserializeObject<csdType>(ps.data);
					onConsole?.Invoke("\nPUSH: client-mobile_state... Type = " + stOuter.type + "\n");
					switch (stOuter.type)
					{
						case "thing_updated":
							onConsole?.Invoke("\nPUSH: client-mobile_state... display outlets items\n");
							break;

						case "pioneer_updated":

							onConsole?.Invoke("\nPUSH: client-mobile_state... Update State");
							var psOuter = JsonConvert.DeserializeObject<psRoot>(ps.data);

							// The mode text is parsed case-insensitively, so "OFF" and "off" both
							// give eModes.off; text naming no eModes member throws
							// ArgumentException.
							var psMode = (eModes)Enum.Parse(typeof(eModes), psOuter.data.current_mode, true);
							if (psMode != _currentMode)
							{
								onModeChanged?.Invoke(psMode);
								_currentMode = psMode;
							}

							// The public properties always take the latest values, while the
							// private copies change only when their callback is raised.
							targetTemp = psOuter.data.target_temperature;
							currentTemp = psOuter.data.current_temperature;
							if (currentTemp != _currentTemp)
							{
								onTempChanged?.Invoke(currentTemp);
								_currentTemp = currentTemp;

							}
							if (targetTemp != _targetTemp)
							{
								onTargetChanged?.Invoke(targetTemp);
								_targetTemp = targetTemp;
							}
							// An empty title means the shower is running the "complete" entry.
							var psTitle = string.IsNullOrEmpty(psOuter.data.title) ? "complete" : psOuter.data.title;
							var listIndex = Names.FindIndex(x => x == psTitle);
							// While the mode is off, or the title is not in Names, the reported name
							// is an empty string.
							var psName = psMode == eModes.off || listIndex < 0 ? string.Empty : Names[listIndex];
							if (psName != _currentName)
							{
								onNameChanged?.Invoke(psName);
								_currentName = psName;
							}
							onConsole?.Invoke(String.Format("\nPUSH: pioneer_updated... Mode = {0}, Current Temp = {1}, Target Temp = {2}, Name = {3}\n",
																psMode, currentTemp, targetTemp, psName));

							break;

						default:
							break;
					}
					break;

				default:
					break;
			}
		}

		/// <summary>
		/// Reports the socket as down when it closes on its own; Disconnect unhooks this handler
		/// first.
		/// </summary>
		private void Event_OnClosed()
		{
			onConsole?.Invoke("\nPUSH: Event_OnClosed...");

			onConnectionChanged?.Invoke(false);
		}
	}
}
