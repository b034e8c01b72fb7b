/*
 * Connects to a Home Assistant server through its REST API and its websocket API, builds device
 * objects for the supported domains, and keeps their states current from websocket events. Link
 * drives setup: it configures the HTTP helper and waits on a ping thread that checks the API. It
 * then starts the websocket thread and blocks until the websocket has authenticated and loaded the
 * entity registry. After that it pulls the configuration, the filtered entity list, the devices of
 * each implemented domain, each device's state and the full state list, storing matches in Devices
 * and States. Incoming websocket messages pass through a queue to parseMessagesWS, which answers
 * authentication, routes registry results by request id and applies state_changed events before
 * raising onUpdate, with two barriers and the shared cWSId counter tying the threads together.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using SOLNOTEC.BaseClass;
using SOLNOTEC.Device.HomeAssistant;
using SOLNOTEC.Support;

using Newtonsoft.Json;

namespace SOLNOTEC.Device.HomeAssistant {
	/// <summary>
	/// Callers read the collections after Link returns. Devices holds every created device object,
	/// and States maps entity ids to those same objects once getStates matches them. DeviceDB and
	/// EntityDB are filled from websocket registry results.
	/// </summary>
	public class CPLLCHA : SOLNOTECBaseActions {
		/// <summary>
		/// Handed to httpHelper.Link together with the API base address; Dispose disposes it after
		/// the helper.
		/// </summary>
		private HttpClient cHTTP = new HttpClient();
		/// <summary>
		///     HTTP helper
		/// </summary>
		private SOLNOTECHttp httpHelper = new SOLNOTECHttp();

		/// <summary>
		///     Event callback
		/// </summary>
		public Action onInvalidURL;

		/// <summary>
		///     Event callback
		/// </summary>
		public Action onInvalidToken;

		/// <summary>
		///     Event callback
		/// </summary>
		public Action onAPINotRunning;

		/// <summary>
		///     Event callback
		/// </summary>
		public Action onNotFound;

		/// <summary>
		///     Event callback
		/// </summary>
		public Action onBadRequest;

		/// <summary>
		///     Event callback
		/// </summary>
		public Action onInvalidMethod;

		/// <summary>
		///     Event callback
		/// </summary>
		public Action onDatabaseDevices;

		/// <summary>
		///     Event callback
		/// </summary>
		public Action onDatabaseEntites;

		/// <summary>
		///     Event callback
		/// </summary>
		public Action<string> onMessageReceived;

		/// <summary>
		///     Event callback
		/// </summary>
		public Action<CPLLCHAState> onEventChange;

		/// <summary>
		///     Web socket connection to the Home Assistant server
		/// </summary>
		private CPLLCWS cWS = new CPLLCWS();

		/// <summary>
		///     Queue for websocket messages
		/// </summary>
		private PCQueue<string> cWSMessages = new PCQueue<string>("WebSocket messages", ThreadPriority.Normal, 100);

		/// <summary>
		///     Address of the Home Assistant server
		/// </summary>
		private string cURL;

		/// <summary>
		///     Access token
		/// </summary>
		private string cKey;

		/// <summary>
		///     Filter of the selected devices
		/// </summary>
		private string cSelectedFilter;

		/// <summary>
		///     Id of the last websocket request
		/// </summary>
		private int cWSId;

		/// <summary>
		///     Use HTTPS
		/// </summary>
		private bool cHTTPs;

		/// <summary>
		///     Port for HTTP call
		/// </summary>
		private int cPort;

		/// <summary>
		///     Is restart
		/// </summary>
		private bool cRestart;

		/// <summary>
		///     Set when the Home Assistant API could not be reached
		/// </summary>
		private bool cRestartSuccess = true;

		/// <summary>
		///     gets and sets flag to send console messages
		/// </summary>
		public bool isTesting { get; set; }

		/// <summary>
		///     List of devices to get data from
		/// </summary>
		private List<string> cSelectedDevices;

		/// <summary>
		///     Services within the Home Assistant domain
		/// </summary>
		public Dictionary<string, HAService> Services { get; set; } = new Dictionary<string, HAService>();

		/// <summary>
		///     States of devices returned from stateURL Read-only
		/// </summary>
		public Dictionary<string, IHAEntityState> States { get; set; } = new Dictionary<string, IHAEntityState>();

		/// <summary>
		///     Devices available to the driver, based on filter
		/// </summary>
		public List<IHAEntityState> Devices { get; set; } = new List<IHAEntityState>();

		/// <summary>
		///     Devices registered on entities
		/// </summary>
		public Dictionary<string, HADBDevice> DeviceDB { get; set; } = new Dictionary<string, HADBDevice>();

		/// <summary>
		///     Entities registered
		/// </summary>
		public Dictionary<string, HADBEntity> EntityDB { get; set; } = new Dictionary<string, HADBEntity>();

		/// <summary>
		///     List of available domains
		/// </summary>
		private Dictionary<string, HADomain> cDomains = new Dictionary<string, HADomain> {
			{HADomain.DVcover, new HADomain(HADomain.DVcover, HAObjects.Cover, true, false, false)},
			{HADomain.DVswitch, new HADomain(HADomain.DVswitch, HAObjects.Switch, true, false, true)},
			{HADomain.DVoutlet, new HADomain(HADomain.DVoutlet, HAObjects.Outlet, true, false, true)},
			{HADomain.DVsensor, new HADomain(HADomain.DVsensor, HAObjects.Sensor, true, false, true)},
			{HADomain.DVfan, new HADomain(HADomain.DVfan, HAObjects.Fan, true, false, true)},
			{HADomain.DVscene, new HADomain(HADomain.DVscene, HAObjects.Scene, true, false, true)},
			{HADomain.DVlight, new HADomain(HADomain.DVlight, HAObjects.Light, true, false, true)},
			{HADomain.DVbinarysensor, new HADomain(HADomain.DVbinarysensor, HAObjects.BinarySensor, true, false, true)},
			{HADomain.DVselect, new HADomain(HADomain.DVselect, HAObjects.Select, true, false, true)},
			{HADomain.DVlock, new HADomain(HADomain.DVlock, HAObjects.Lock, true, false, true)},
			{HADomain.DVscripts, new HADomain(HADomain.DVscripts, HAObjects.Script, true, false, false)},
			{HADomain.DVinputboolean, new HADomain(HADomain.DVinputboolean, HAObjects.Boolean, true, false, true)},
			{HADomain.DVperson, new HADomain(HADomain.DVperson, HAObjects.Person, true, false, true)},
			{HADomain.DVzone, new HADomain(HADomain.DVzone, HAObjects.Zone, true, false, true)},
			{HADomain.DVsun, new HADomain(HADomain.DVsun, HAObjects.Sun, true, false, true)},
			{HADomain.DVbutton, new HADomain(HADomain.DVbutton, HAObjects.Button, true, false, true)}
		};

		/// <summary>
		///     Is the HTTP Link phase done?
		/// </summary>
		private Barrier homeAssistantReady = new Barrier(2);

		/// <summary>
		///     Is the wss done?
		/// </summary>
		private Barrier websocketReady = new Barrier(2);

		/// <summary>
		///     Cleans all resources
		/// </summary>
		public override void Dispose() {
			try {
				// The message queue is disposed before the socket it is fed from.
				onConsole?.Invoke("Start Dispose()");

				//close and dispose of queues
				cWSMessages?.Dispose();

				httpHelper?.Dispose();

				cHTTP?.Dispose();

				// Callbacks are detached before the socket is disposed; otherwise a close raised
				// during disposal would reach mOnClose, which calls Open again.
				if (cWS != null) {
					cWS.onConsole = null;
					cWS.onOpened = null;
					cWS.onClosed = null;
					cWS.onError = null;
					cWS.onException = null;
					cWS.onMessageReceived = null;
				}

				cWS?.Dispose();

				// Both worker threads are aborted; the ping thread may be sleeping for up to a
				// minute inside getAPIStatus while it waits for a restarting server.
				cWebsocketThread?.Abort();
				cRestartPing?.Abort();

				base.Dispose();
			} catch (Exception e) {
				onException?.Invoke("Start Dispose()", e);
			}
		}

		/// <summary>
		/// Throws InvalidCastException if the matched entry does not derive from
		/// SOLNOTECBaseDevice; returns null when no key matches.
		/// </summary>
		public SOLNOTECBaseDevice getDevice(string key) {
			// Matches with key.Equals, so a null key throws NullReferenceException, which is not
			// caught here.
			return (SOLNOTECBaseDevice)Devices.Find(x => key.Equals(x.Key));
		}

		/// <summary>
		///     thread for websocket connection
		/// </summary>
		private Thread cWebsocketThread;

		/// <summary>
		///     Ping Thread
		/// </summary>
		private Thread cRestartPing;


		/// <summary>
		///     links the SDK to Home Assistant
		/// </summary>
		/// <returns>true success, false does not</returns>
		public bool Link(string filter, bool https, string token, string url, int port = 8123, bool istesting = false, bool isRestart = false) {
			try {
				// The token is masked in the log line, while the other connection settings are
				// logged as given.
				onConsole?.Invoke($"url:{url}, port:{port}, filter:'{filter}', https:{https}, token:****");

				cURL = url;
				cPort = port;
				cSelectedFilter = filter;
				cKey = token;
				cHTTPs = https;
				isTesting = istesting;
				cRestart = isRestart;

				onBegin?.Invoke();

				// parseMessagesWS is attached before the websocket thread starts, so the server's
				// first auth_required message is handled.
				cWSMessages.onDequeued += parseMessagesWS;

				// testing?
				if (isTesting) {
					httpHelper.onConsole += onConsole;
				}

				// establish event reporting
				httpHelper.onException += onException;

				// on invalid URL from HTTP calls
				httpHelper.onInvalidUri += onInvalidURL;

				// how do I know I made a connection
				httpHelper.onInvalidConnection += onInvalidURL;

				var httpsSuffix = cHTTPs ? "s" : string.Empty;

				//Set base address for pegasus get
				var triedurl = httpHelper.Link(cHTTP, $"http{httpsSuffix}://{cURL}:{cPort}/api/", 180, "application/json");

				// A false result from the helper ends Link before any thread is started.
				if (!triedurl) {
					return false;
				}

				//Add authentication for HTTPS
				httpHelper.AddBearerAuthetication(cKey);

				// The ping runs on its own thread while this thread waits at homeAssistantReady;
				// both parties of the two-party barrier must arrive, so Link resumes only after
				// mTryToHitHomeAssistant has set cRestartSuccess.
				cRestartPing = new Thread(mTryToHitHomeAssistant);
				cRestartPing.Start();
				homeAssistantReady.SignalAndWait();
				onConsole?.Invoke($"whatsRestart: {cRestartSuccess}");
				// cRestartSuccess holds the negation of getAPIStatus, so true here means the API
				// check failed and Link returns false without opening the websocket.
				if (cRestartSuccess) {
					return false;
				}

				// Link then blocks at websocketReady until parseMessagesWS signals after handling
				// the result with id 3, the entity registry.
				cWebsocketThread = new Thread(mWebSocketSetup);
				cWebsocketThread.Start();

				websocketReady.SignalAndWait();

				// gets configuration details from Home Assistant
				getConfiguration();

				// gather list of devices included within the filter
				getTemplate();

				// gets all devices
				foreach (var item in cDomains.Where(x => x.Value.Implemented)) {
					// Only domains marked Implemented are queried; each call appends device
					// objects to Devices.
					getDevicesByDomain(item.Value);
				}

				//gets states of all objects
				foreach (var item in Devices.ToList()) {
					// The loop iterates a copy because DomainState can replace a switch with an
					// outlet in Devices; changing the list while enumerating it directly would
					// throw InvalidOperationException.
					DomainState(item);
				}

				// getStates runs last, so it finds the final device objects, including outlet
				// replacements, when it matches entity ids.
				getStates();

				onEnd?.Invoke();

				return true;
			} catch (Exception e) {
				onException?.Invoke("Link(string filter, bool https, string token, string url, int port = DefaultPort, bool istesting = false, bool isWSTest = false)", e);
				return false;
			}
		}

		/// <summary>
		///     thread that checks the Home Assistant API
		/// </summary>
		private void mTryToHitHomeAssistant() {
			onConsole?.Invoke($"Ping Info - Testing is Restart:{cRestart}");

			// Runs on cRestartPing; the result is stored before the barrier, so Link reads it only
			// after both parties arrive.
			cRestartSuccess = !getAPIStatus();

			homeAssistantReady.SignalAndWait();
		}

		/// <summary>
		///     thread for websocket connections
		/// </summary>
		private void mWebSocketSetup() {
			// Runs on cWebsocketThread and returns after Open. Received text goes to
			// websocketMessage, which only enqueues it, so parsing happens where the queue
			// delivers it through onDequeued.
			onConsole?.Invoke($"Start WebSocket setup, url:{cURL}, port:{cPort}");

			// testing?
			if (isTesting) {
				cWS.onConsole += onConsole;
			}

			// establish event reporting
			cWS.onException += onException;
			cWS.onOpened += mOnOpen;
			cWS.onClosed += mOnClose;
			cWS.onMessageReceived += websocketMessage;

			var wss = cHTTPs ? "s" : string.Empty;
			cWS.Link($"ws{wss}://{cURL}:{cPort}/api/websocket");
			cWS.Open();
		}

		/// <summary>
		///     Filters the states by the given filter
		/// </summary>
		public List<IHAEntityState> filterStates(string filter) {
			// Substring match on the entity id with String.Contains, which is ordinal and
			// case-sensitive. For example, the filter "kitchen" returns both light.kitchen and
			// switch.kitchen_fan when both are in States. A null filter throws
			// ArgumentNullException.
			return States.Values.ToList().FindAll(x => x.ID.Contains(filter)).ToList();
		}

		/// <summary>
		///     Looks up a state by its entity id
		/// </summary>
		public IHAEntityState lookUpState(string id) {
			// Returns the first entry whose ID equals the given id exactly, or null when none
			// matches.
			return States.Values.FirstOrDefault(x => x.ID.Equals(id));
		}

		/// <summary>
		///     Looks up a state by its entity
		/// </summary>
		public IHAEntityState lookUpState(CPLLCHAState entity) {
			// Compares against the entity_id of the given state object and returns null when none
			// matches.
			return States.Values.FirstOrDefault(x => x.ID.Equals(entity.entity_id));
		}

		/// <summary>
		/// Compares the state field of Current and Prior. Right after getStates both hold the same
		/// snapshot, so this stays false until a state_changed event replaces them.
		/// </summary>
		public static bool didStateChange(IHAEntityState entity) {
			return entity.Current.state != entity.Prior.state;
		}

		/// <summary>
		///     Reads an attribute of the prior state
		/// </summary>
		public static T attributesCheckPrior<T>(IHAEntityState entity, string key, T original) {
			// Converts the stored attribute with Convert.ChangeType under the invariant culture,
			// so the value "21.5" read as double gives 21.5 on any locale. A missing key returns
			// original, while a value that cannot be converted throws.
			if (entity.Prior.attributes.ContainsKey(key)) {
				return (T)Convert.ChangeType(entity.Prior.attributes[key], typeof(T), CultureInfo.InvariantCulture);
			}

			return original;
		}

		/// <summary>
		///     Reads an attribute of the current state
		/// </summary>
		public static T attributesCheckCurrent<T>(IHAEntityState entity, string key, T original) {
			// Same rules as attributesCheckPrior, applied to the Current state.
			if (entity.Current.attributes.ContainsKey(key)) {
				return (T)Convert.ChangeType(entity.Current.attributes[key], typeof(T), CultureInfo.InvariantCulture);
			}

			return original;
		}

		/// <summary>
		/// Only sets the Active flag of the entity stored under the same id in States; entities not
		/// yet stored by getStates are ignored.
		/// </summary>
		public void setUpdate(IHAEntityState entity, Action<SOLNOTECBaseDevice> update) {
			if (!States.ContainsKey(entity.ID)) {
				return;
			}

			States[entity.ID].Active = true;
		}

		/// <summary>
		/// Counterpart of setUpdate: clears Active for a stored entity and ignores unknown ids.
		/// </summary>
		public void removeUpdate(IHAEntityState entity) {
			if (!States.ContainsKey(entity.ID)) {
				return;
			}

			States[entity.ID].Active = false;
		}

		/// <summary>
		/// Polls the API root until a result is decided. A 200 carrying the message "API running."
		/// (any case) or a 201 succeeds. The listed error codes raise their callback and fail, and
		/// any other status fails silently.
		/// </summary>
		private bool getAPIStatus() {
			try {
				
				onConsole?.Invoke("Get API Status");

				var counter = 0;
				while (true) {
					var data = httpHelper.getJSON<CPLLCHAgetAPI>("", 3);

					onConsole?.Invoke($"Ping Info - Response:{httpHelper.Response.StatusCode}");
					switch (httpHelper.Response.StatusCode) {
						case HttpStatusCode.OK:
							if (string.Equals(data.message, "API running.", StringComparison.OrdinalIgnoreCase)) {
								return true;
							} 
							onAPINotRunning?.Invoke();
							return false;
						case HttpStatusCode.Created:
							return true;
						case HttpStatusCode.BadRequest:
							onBadRequest?.Invoke();
							return false;
						case HttpStatusCode.Unauthorized:
							onInvalidToken?.Invoke();
							return false;
						case HttpStatusCode.NotFound:

							onConsole?.Invoke($"Ping Spin Up: {cRestart} and success: {cRestartSuccess}");

							// Without the restart flag a 404 fails at once. With it, each 404
							// increments counter and sleeps 60 s. The check runs after the
							// increment, so 15 sleeps occur and the 16th 404 fails, after about
							// fifteen minutes of waiting.
							if (!cRestart) {
								onNotFound?.Invoke();
								return false;
							}

							counter ++;
							onConsole?.Invoke($"Ping Info - Response:{counter}");
							if (counter > 15) {
								onNotFound?.Invoke();
								return false;
							}

							Thread.Sleep(60000);
							// break leaves only the switch, so the while loop sends the request
							// again.
							break;
						case HttpStatusCode.MethodNotAllowed:
							onInvalidMethod?.Invoke();
							return false;
						default:
							return false;
					}
				}
			} catch (Exception e) {
				// Any exception is reported and treated as failure.
				onException?.Invoke("Get API Status", e);
			}

			return false;
		}

		private bool getConfiguration() {
			try {
				onConsole?.Invoke("Start GetConfiguration()");

				// Only the status code is used; the parsed configuration is not stored. 200 or 201
				// returns true, the listed error codes raise their callback, and every other case
				// returns false.
				var data = httpHelper.getJSON<CPLLCHAConfig>("config", 3);

				switch (httpHelper.Response.StatusCode) {
					case HttpStatusCode.OK:
						return true;
					case HttpStatusCode.Created:
						return true;
					case HttpStatusCode.BadRequest:
						onBadRequest?.Invoke();
						break;
					case HttpStatusCode.Unauthorized:
						onInvalidToken?.Invoke();
						break;
					case HttpStatusCode.NotFound:
						onNotFound?.Invoke();
						break;
					case HttpStatusCode.MethodNotAllowed:
						onInvalidMethod?.Invoke();
						break;
				}
			} catch (Exception e) {
				onException?.Invoke("Get API Status", e);
			}

			return false;
		}

		/// <summary>
		///     Retrieve list of devices using the templateapi
		/// </summary>
		/// <returns>true success, false does not</returns>
		private bool getTemplate() {
			// Sends one template request per comma-separated part of the filter and collects the
			// entity ids from each 200 response. cSelectedDevices serves as the allow list for
			// getDevicesByDomain.
			try {
				onConsole?.Invoke($"Start getTemplate() {cSelectedFilter}");

				//create template
				var split = cSelectedFilter.Split(',');
				// The list is rebuilt on each call, so a filter with no matches leaves it empty,
				// and getDevicesByDomain then applies no filtering.
				cSelectedDevices = new List<string>();
				foreach (var item in split) {
					const string includeFilter = "lc( states.'";
					const string countFilter = ") | count";
					// Each pair of braces in the interpolated string yields one literal brace, so
					// the template starts with {{ and ends with }}. The filter part is inserted as
					// the pattern for the match test unchanged, including any spaces around the
					// comma.
					var template = $"{{{{states | selectattr('entity_id','match','{item}') | list | {includeFilter}{countFilter}}}}}";
					var data = httpHelper.postJSON<List<string>>("template", new CPLLCHApostTemplate {template = template}, 3);
					if (httpHelper.Response.StatusCode == HttpStatusCode.OK) {
						// mIsCorrectSubscribe is evaluated while items are added, so an id already
						// present is skipped, whether it came from an earlier part or from earlier
						// in the same response. If the parts "light.a" and "light" both return
						// light.a, it is stored once.
						foreach (var entityId in data.Where(mIsCorrectSubscribe)) {
							cSelectedDevices.Add(entityId);
						}
					}
				}

				return true;
			} catch (Exception e) {
				onException?.Invoke("getTemplate()", e);
			}

			return false;
		}

		private bool getServices() {
			HttpStatusCode status;
			try {
				onConsole?.Invoke("Start getServices()");
				// Creates an HAService marked not implemented for each domain in the 200 response,
				// then ensures cover and fan entries exist. Dictionary.Add throws on a domain
				// already in Services, which ends in the catch and returns false.
				var data = httpHelper.getJSON<List<CPLLCHAServices>>("services", 3);
				status = httpHelper.Response.StatusCode;
				switch (status) {
					case HttpStatusCode.OK: {
						foreach (var item in data) {
							var service = new HAService {Domain = item.domain, Implemented = false};
							Services.Add(item.domain, service);
							onConsole?.Invoke($"service domain is:{item.domain}");
						}

						if (!Services.ContainsKey(HADomain.DVcover)) {
							Services.Add(HADomain.DVcover, new HAService {Domain = HADomain.DVcover});
						}

						if (!Services.ContainsKey(HADomain.DVfan)) {
							Services.Add(HADomain.DVfan, new HAService {Domain = HADomain.DVfan});
						}

						return true;
					}

					case HttpStatusCode.Created:
						return true;
					case HttpStatusCode.BadRequest:
						onBadRequest?.Invoke();
						break;
					case HttpStatusCode.Unauthorized:
						onInvalidToken?.Invoke();
						break;
					case HttpStatusCode.NotFound:
						onNotFound?.Invoke();
						break;
					case HttpStatusCode.MethodNotAllowed:
						onInvalidMethod?.Invoke();
						break;
				}
			} catch (Exception e) {
				onException?.Invoke("Start getServices()", e);
			}

			return false;
		}

		/// <summary>
		///     Retrieve list of devices within a domain
		/// </summary>
		/// <param name="domain">the specific domain to pull the device from</param>
		/// <returns>true success, false does not</returns>
		private bool getDevicesByDomain(HADomain domain) {
			HttpStatusCode status;
			try {
				onConsole?.Invoke($"Start Get Devices By Domain:{domain.Key}");

				//create template
				var template = $"{{{{states.{domain.Key} | list}}}}";
				// The template asks the server to list every state of the domain, as "{{states.K |
				// list}}" for domain key K; the 200 response is read as device descriptions.
				var data = httpHelper.postJSON<List<CPLLCHAgetDevices>>("template", new CPLLCHApostTemplate {template = template}, 3);

				status = httpHelper.Response.StatusCode;
				switch (status) {
					case HttpStatusCode.OK: {
						// Filtering applies only when the domain is marked Filtered and
						// getTemplate found at least one id; otherwise every entity of the domain
						// becomes a device.
						var filtered = cSelectedDevices.Count > 0;
						foreach (var item in data) {
							if (domain.Filtered && filtered && !cSelectedDevices.Contains(item.id)) {
								continue;
							}

							// Only an empty string, not null, is replaced. Model defaults exist
							// only for DVscene, DVlight, DVlock and DVcover, and other domains
							// keep the empty model.
							if (item.manufacturer == string.Empty) {
								item.manufacturer = "Home Assistant";
							}

							if (item.model == string.Empty) {
								switch (domain.Key) {
									case HADomain.DVscene:
										item.model = "Scene";
										break;
									case HADomain.DVlight:
										item.model = "Light";
										break;
									case HADomain.DVlock:
										item.model = "Lock";
										break;
									case HADomain.DVcover:
										item.model = "Garage Door Opener";
										break;
								}
							}

							// CreateDomainObject builds the object for the domain's object kind,
							// and a null result skips the item. The object gets this instance as
							// Keeper and the console and exception handlers before it joins
							// Devices.
							var device = (SOLNOTECBaseDevice)HADomain.CreateDomainObject(domain.Object, this);
							if (device != null) {
								device.ID = item.id;
								device.Keeper = this;
								device.Manufacturer = item.manufacturer;
								device.Model = item.model;
								device.isDevice = true;

								// testing?
								if (isTesting) {
									device.onConsole += onConsole;
								}

								// establish event reporting
								device.onException += onException;

								Devices.Add((IHAEntityState)device);
							}
						}

						return true;
					}

					case HttpStatusCode.Created:
						return true;
					case HttpStatusCode.BadRequest:
						onBadRequest?.Invoke();
						break;
					case HttpStatusCode.Unauthorized:
						onInvalidToken?.Invoke();
						break;
					case HttpStatusCode.NotFound:
						onNotFound?.Invoke();
						break;
					case HttpStatusCode.MethodNotAllowed:
						onInvalidMethod?.Invoke();
						break;
				}
			} catch (Exception e) {
				onException?.Invoke("Start getServices()", e);
			}

			return false;
		}

		/// <summary>
		///     determines the status of a device
		/// </summary>
		/// <param name="device"></param>
		/// <returns></returns>
		private bool DomainState(IHAEntityState device) {
			try {
				onConsole?.Invoke($"Start Domain state, object:{device}");

				// Fetches states/{id} for one device. On 200 the object fills itself from the data
				// through establishObject, and onAdd is raised only for objects that are not
				// Subordinate.
				var data = httpHelper.getJSON<CPLLCHAState>($"states/{device.ID}", 3);

				switch (httpHelper.Response.StatusCode) {
					case HttpStatusCode.OK:
						// A switch whose device_class attribute equals HADomain.DVoutlet is
						// rebuilt as an HAOutlet from the switch and takes its place in Devices. A
						// missing device_class reads as the empty default, so that switch stays a
						// switch.
						if (device is HASwitch hSwitch) {
							var type = HAExtract.getAttribute<string>(data, "device_class", string.Empty);
							onConsole?.Invoke($"switch type is {type}");
							if (type == HADomain.DVoutlet) {
								onConsole?.Invoke("Outlet is confirmed, should hop in here");
								var outlet = new HAOutlet(hSwitch);
								Devices.Add(outlet);
								Devices.Remove(hSwitch);
								var outletObject = (IHAEntityState)outlet.establishObject(data);
								if (!outletObject.Subordinate) {
									onAdd?.Invoke((SOLNOTECBaseDevice)outletObject);
								}
							} else {
								var switchObject = (IHAEntityState)hSwitch.establishObject(data);
								if (!switchObject.Subordinate) {
									onAdd?.Invoke((SOLNOTECBaseDevice)switchObject);
								}
							}
						} else {
							var entityObject = (IHAEntityState)device.establishObject(data);
							if (!entityObject.Subordinate) {
								onAdd?.Invoke((SOLNOTECBaseDevice)entityObject);
							}
						}

						return true;
					case HttpStatusCode.Created:
						return true;
					case HttpStatusCode.BadRequest:
						onBadRequest?.Invoke();
						break;
					case HttpStatusCode.Unauthorized:
						onInvalidToken?.Invoke();
						break;
					case HttpStatusCode.NotFound:
						onNotFound?.Invoke();
						break;
					case HttpStatusCode.MethodNotAllowed:
						onInvalidMethod?.Invoke();
						break;
				}
			} catch (Exception e) {
				onException?.Invoke("getServices()", e);
			}

			return false;
		}

		/// <summary>
		///     gets the state of the device
		/// </summary>
		/// <param name="deviceId"></param>
		/// <returns></returns>
		public CPLLCHAState getState(string deviceId) {
			try {
				onConsole?.Invoke($"Start getState, deviceId:{deviceId}");

				// Returns the parsed state only on 200; every other status, including 201, and any
				// exception return null.
				var data = httpHelper.getJSON<CPLLCHAState>($"states/{deviceId}", 3);
				switch (httpHelper.Response.StatusCode) {
					case HttpStatusCode.OK:
						return data;
					case HttpStatusCode.BadRequest:
						onBadRequest?.Invoke();
						break;
					case HttpStatusCode.Unauthorized:
						onInvalidToken?.Invoke();
						break;
					case HttpStatusCode.NotFound:
						onNotFound?.Invoke();
						break;
					case HttpStatusCode.MethodNotAllowed:
						onInvalidMethod?.Invoke();
						break;
				}
			} catch (Exception e) {
				onException?.Invoke("getServices()", e);
			}

			return null;
		}

		/// <summary>
		///     gets current states per set interval
		/// </summary>
		/// <returns></returns>
		private bool getStates() {
			try {
				onConsole?.Invoke("Start getStates");

				var data = httpHelper.getJSON<List<CPLLCHAState>>("states", 3);
				switch (httpHelper.Response.StatusCode) {
					case HttpStatusCode.OK:
						foreach (var mstate in data) {
							// The text before the first dot of entity_id is the domain, so
							// "light.kitchen" gives "light". Only entities of a listed domain that
							// already have a device object are kept.
							var vid = mstate.entity_id.Split('.');
							if (cDomains.ContainsKey(vid[0])) {
								var device = Devices.Find(x => x.ID.Equals(mstate.entity_id));
								if (device != null) {
									device.Domain = vid[0];
									// Current and Prior get the same snapshot and Active is
									// cleared, so didStateChange is false until the first
									// state_changed event.
									device.Current = mstate;
									device.Prior = mstate;
									device.Active = false;
									device.ManageState(device);
									// Dictionary.Add throws on an id already in States, which ends
									// the loop in the catch and returns false.
									States.Add(mstate.entity_id, device);
									onConsole?.Invoke($"Added device:{device.ID} :: {device.Name} }}");
								}
							}
						}
						return true;
					case HttpStatusCode.Created:
						return true;
					case HttpStatusCode.BadRequest:
						onBadRequest?.Invoke();
						break;
					case HttpStatusCode.Unauthorized:
						onInvalidToken?.Invoke();
						break;
					case HttpStatusCode.NotFound:
						onNotFound?.Invoke();
						break;
					case HttpStatusCode.MethodNotAllowed:
						onInvalidMethod?.Invoke();
						break;
				}
			} catch (Exception e) {
				onException?.Invoke("Start getStates", e);
			}

			return false;
		}

		/// <summary>
		///     Takes a service and uses the payload to change the state of the device
		/// </summary>
		/// <param name="service"></param>
		/// <param name="payload"></param>
		public void postService(string service, object payload) {
			try {
				onConsole?.Invoke($"Start postService, payload:{payload},");

				// Posts the payload to services/{service}. The response is parsed but not
				// examined, so failures show only through the helper's events or onException.
				var data = httpHelper.postJSON<List<CPLLCHAState>>($"services/{service}", payload, 3);
			} catch (Exception e) {
				onException?.Invoke("getServices()", e);
			}
		}

		/// <summary>
		///     send a get websocket of the system config - for testing purposes
		/// </summary>
		public void getWSConfig() {
			// Its result is forwarded to onMessageReceived unless its request id happens to be 1,
			// 2 or 3, which parseMessagesWS routes to fixed handlers.
			getWSSend("get_config");
		}

		/// <summary>
		///     send a get websocket of the devices - for testing purposes
		/// </summary>
		public void getWSDeviceRegistry() {
			getWSSend("config/device_registry/list");
		}

		/// <summary>
		///     send a get websocket of the entities - for testing purposes
		/// </summary>
		public void getWSEntityRegistry() {
			getWSSend("config/entity_registry/list");
		}

		/// <summary>
		///     send a get websocket of the services - for testing purposes
		/// </summary>
		public void getWSServiceRegistry() {
			getWSSend("get_services");
		}

		/// <summary>
		///     Websockets get
		/// </summary>
		public void getWSSend(string command) {
			var post = new CPLLCHAfetchWS();
			// Each request takes the next value of cWSId. On a fresh connection, the requests sent
			// after auth_ok are therefore numbered 1, 2 and 3, and parseMessagesWS routes results
			// by those ids. A numbered request sent before auth_ok shifts them.
			var id = cWSId + 1;
			cWSId = id;
			post.id = id;
			post.type = command;
			var body = JsonConvert.SerializeObject(post);
			cWS.Send(body);
		}

		/// <summary>
		///     Event captured on web socket event trigger
		/// </summary>
		/// <param name="message"></param>
		private void websocketMessage(string message) {
			// Only enqueues; parsing is left to parseMessagesWS, which the queue calls through
			// onDequeued.
			cWSMessages.Enqueue(message);
		}

		/// <summary>
		///     Parse messages coming down from Home Assistant websocket
		/// </summary>
		/// <param name="message"></param>
		private void parseMessagesWS(string message) {
			try {
				onConsole?.Invoke("*************Websocket Received**********");
				onConsole?.Invoke("Websocket message: " + message);
				onConsole?.Invoke("*************Websocket Received**********");

				// Empty or null messages are ignored before deserialization.
				if (string.IsNullOrEmpty(message)) {
					return;
				}

				// The first read only needs type and id; the event and result branches deserialize
				// the message again into their own shapes.
				var initial = JsonConvert.DeserializeObject<CPLLCHAWSResponse>(message);
				onConsole?.Invoke($"Websocket Type : {initial.type}");
				switch (initial.type) {
					case "auth_required":
						// Answers auth_required with the access token. A reply type other than
						// auth_ok reaches the default branch and onMessageReceived.
						cWS.Send(JsonConvert.SerializeObject(new CPLLCHSWSAuthorize {access_token = cKey}));
						break;
					case "auth_ok": {
						// The order fixes the request ids: subscription 1, device registry 2,
						// entity registry 3.
						subscribeAll();
						getWSDeviceRegistry();
						getWSEntityRegistry();
						break;
					}
					case "event": {
						// parse the event_type
						var x = JsonConvert.DeserializeObject<CPLLCHSWSEventResponseEventType>(message);
						// A message without an event_type is dropped, and event types not listed
						// fall through the inner switch without action.
						var sub = x.e.event_type;
						if (sub == null) {
							break;
						}

						switch (sub) {
							case "state_changed":
								getEventStateChanged(message);
								break;
							case "call_service":
								getEventCallService(message);
								break;
							case "service_registered":
								getEventServiceRegistered(message);
								break;
							case "service_removed":
								getEventServiceRemoved(message);
								break;
							case "component_loaded":
								getEventComponentLoaded(message);
								break;
							case "homeassistant_start":
								getEventHomeAssistantStart(message);
								break;
							case "homeassistant_stop":
								getEventHomeAssistantStop(message);
								break;
							case "homeassistant_close":
								getEventHomeAssistantClose(message);
								break;
							case "homeassistant_started":
								getEventHomeAssistantStarted(message);
								break;
							case "automation_triggered":
								getEventAutomationTriggered(message);
								break;
						}

						break;
					}
					case "result": {
						// Result 1 acknowledges the subscription and is dropped. Results 2 and 3
						// fill DeviceDB and EntityDB, and any other id is passed on.
						switch (initial.id) {
							case 2:
								getWSDevclock(message);
								break;
							case 3:
								getWSEntities(message);
								break;
							case 1:
								break;
							default: //results
								onMessageReceived?.Invoke(message);
								break;
						}

						// The signal comes after getWSEntities, so EntityDB is filled before the
						// waiting Link call continues.
						if (initial.id == 3) {
							websocketReady.SignalAndWait();
						}

						break;
					}

					default: //every other case
						onMessageReceived?.Invoke(message);
						break;
				}
			} catch (Exception e) {
				onException?.Invoke("parseMessagesWS", e);
			}
		}

		private void subscribe(string eventType) {
			// Sends a subscription for one event type with the next request id from cWSId.
			var post = new CPLLCHSWSSubscribe();
			var id = cWSId + 1;
			cWSId = id;
			post.id = id;
			post.event_type = eventType;
			cWS.Send(JsonConvert.SerializeObject(post));
		}

		private void subscribeAll() {
			// Sends the CPLLCHSWSSubscribeAll message with the next request id; on a fresh
			// connection this is id 1, whose result parseMessagesWS drops.
			var post = new CPLLCHSWSSubscribeAll();
			var id = cWSId + 1;
			cWSId = id;
			post.id = id;
			cWS.Send(JsonConvert.SerializeObject(post));
		}

		private void getWSDevice(string message) { }

		private void getWSDevclock(string message) {
			onConsole?.Invoke("***********Websockets Device Clock**********");
			// Builds an HADBDevice per registry entry, preferring the user-given name. For
			// example, name "Bulb" with name_by_user "Desk lamp" gives Name "Desk lamp" and
			// NameInternal "Bulb". Add throws on a repeated id, which stops the loop before
			// onDatabaseDevices; parseMessagesWS catches it.
			var data = JsonConvert.DeserializeObject<CPLLCHADevicesWS>(message);
			foreach (var item in data.result) {
				var device = new HADBDevice {
					ID = item.id,
					Manufacturer = item.manufacturer,
					Model = item.model,
					Name = string.IsNullOrEmpty(item.name_by_user) ? item.name : item.name_by_user,
					NameInternal = item.name
				};
				DeviceDB.Add(device.ID, device);
			}

			onDatabaseDevices?.Invoke();
			onConsole?.Invoke($"Added {DeviceDB.Count} devices");
		}

		private void getWSEntities(string message) {
			onConsole?.Invoke("***********Websockets Device Clock**********");
			// Builds an HADBEntity per registry entry, with Name falling back to original_name
			// when name is empty. ID holds the entity id and UniqueID the registry's own id, so
			// EntityDB is keyed like States.
			var data = JsonConvert.DeserializeObject<CPLLCHAEntitiesWS>(message);
			foreach (var item in data.result) {
				var entity = new HADBEntity {
					ID = item.entity_id,
					Device = item.device_id,
					Name = string.IsNullOrEmpty(item.name) ? item.original_name : item.name,
					NameOriginal = item.name,
					Platform = item.platform,
					ConfigEntry = item.config_entry_id,
					UniqueID = item.id
				};
				EntityDB.Add(entity.ID, entity);
			}

			onDatabaseEntites?.Invoke();
			onConsole?.Invoke($"Added {EntityDB.Count} entities");
		}

		private void getEventCallService(string message) { }

		private void getEventStateChanged(string message) {
			onConsole?.Invoke("***********Websockets Event State Changed**********");

			// Replaces Prior and Current of a stored entity with the event's old and new states
			// and lets the object update itself through ManageState. It then raises onUpdate for
			// the device, or for its Parent when it has one.
			CPLLCHSWSEventResponseStateChanged data = JsonConvert.DeserializeObject<CPLLCHSWSEventResponseStateChanged>(message);
			var entityId = data.e.data.entity_id;
			onConsole?.Invoke($"Search Requirements:{entityId}, {States.ContainsKey(entityId)}");
			// Events for entities that getStates never stored are ignored.
			if (!string.IsNullOrEmpty(entityId)) {
				onConsole?.Invoke($"Output of bool==>{entityId}, {States.ContainsKey(entityId)}");
				if (States.ContainsKey(entityId)) {
					States[entityId].Prior = data.e.data.old_state;
					States[entityId].Current = data.e.data.new_state;
					onConsole?.Invoke($"Is current null: {entityId}, {States[entityId]}");
					States[entityId].ManageState(States[entityId]);

					onConsole?.Invoke($"Checking current status:{entityId} is {States[entityId].State}");

					var entity = Devices.Find(x => x.ID.Equals(entityId));
					// An entity found in States but not in Devices raises no onUpdate.
					if (entity == null) {
						return;
					}

					if (entity.Parent != null) {
						entity = entity.Parent;
					}

					onUpdate?.Invoke((SOLNOTECBaseDevice)entity);
				}
			}
		}


		private void getEventServiceRegistered(string message) { }

		private void getEventServiceRemoved(string message) { }

		private void getEventComponentLoaded(string message) { }

		private void getEventHomeAssistantStart(string message) { }

		private void getEventHomeAssistantStop(string message) { }

		private void getEventHomeAssistantClose(string message) { }

		private void getEventHomeAssistantStarted(string message) { }

		private void getEventAutomationTriggered(string message) { }

		private void mOnOpen() {
			onConsole?.Invoke("***********Websocket Opened**********");
		}

		private void mOnClose() {
			// Reopens the socket on every close; Dispose clears onClosed first, so this does not
			// run during teardown.
			onConsole?.Invoke("***********Websocket Closed**********");
			cWS.Open();
		}

		private bool mIsCorrectSubscribe(string item) {
			// True when the id is not yet in cSelectedDevices; getTemplate uses it to skip
			// duplicates.
			return !cSelectedDevices.Contains(item);
		}
	}
}
