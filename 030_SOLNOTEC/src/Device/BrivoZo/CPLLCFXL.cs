using System.Collections.Generic;
using System;
using System.Net;

using SOLNOTEC.BaseClass;
using SOLNOTEC.Support;
using Newtonsoft.Json;

namespace SOLNOTEC.Device.BrivoZo
{
	/// <summary>
	/// Primary Class to host Luxor Groups and Themes
	/// </summary>
	public partial class CPLLCFXL : SOLNOTECBaseActions
	{
		/// <summary>
		/// Dictionary of Luxor Groups keyed by GroupNumber
		/// </summary>
		private Dictionary<int, FXLGroup> _Groups = new Dictionary<int, FXLGroup>();
		/// <summary>
		/// Dictionary of Luxor themes keyed by ThemeIndex
		/// </summary>
		private Dictionary<int, FXLTheme> _Themes = new Dictionary<int, FXLTheme>();

		/// <summary>
		/// Gets or sets the Luxor Groups dictionary
		/// </summary>
		public Dictionary<int, FXLGroup> Groups { get { return _Groups; } set { _Groups = value; } }
		/// <summary>
		/// Gets or sets the Luxor Themes dictionary
		/// </summary>
		public Dictionary<int, FXLTheme> Themes { get { return _Themes; } set { _Themes = value; } }

		/// <summary>
		/// IP address of the controller as a string
		/// </summary>
		private string _controller;
		/// <summary>
		/// Gets or Sets the controller as a string
		/// </summary>
		public string Controller { get { return _controller; } set { _controller = value;} }

		/// <summary>
		/// Gets or Sets the login PIN of the controller as a string
		/// </summary>
		public string Pin { get; set; } = "1234";

		/// <summary>
		/// Current Luxor global intensity value as an integer
		/// </summary>
		private int _intensity;
		/// <summary>
		/// Gets or Sets the global intensity value as an integer
		/// </summary>
		public int Intensity
		{
			get
			{
				return _intensity;
			}
			set
			{
				_intensity = value;
			}
		}


		/// <summary>
		/// Primary string to build API call 
		/// </summary>
		private string _baseURL;
		/// <summary>
		/// Gets or Sets the _baseURL as a string
		/// </summary>
		private string baseURL
		{
			get
			{
				return _baseURL;
			}
			set
			{
				_baseURL = value;
			}
		}

		/// <summary>
		/// flag of Luxor in test mode
		/// </summary>
		private bool _testing;
		/// <summary>
		/// Gets or Sets the testing flag as a bool
		/// </summary>
		private bool testing
		{
			get
			{
				return _testing;
			}
			set
			{
				_testing = value;
			}
		}

		/// <summary>
		/// flag for invalidIP or connection issue
		/// TRUE = INVLAID IP
		/// </summary>
		private bool _exitLoop;
		/// <summary>
		/// Gets or Sets the exitLoop flag as a bool
		/// </summary>
		private bool exitLoop
		{
			get
			{
				return _exitLoop;
			}
			set
			{
				_exitLoop = value;
			}
		}

		/// <summary>
		/// An instance of the HttpClient class
		/// </summary>
		private System.Net.Http.HttpClient _httpClient = new System.Net.Http.HttpClient();
		/// <summary>
		/// Gets or Sets the httpClient as a HttpClient class
		/// </summary>
		private System.Net.Http.HttpClient httpClient
		{
			get
			{
				return _httpClient;
			}
			set
			{
				_httpClient = value;
			}
		}

		/// <summary>
		/// An instance of our http class
		/// </summary>
		private SOLNOTECHttp _http = new SOLNOTECHttp(); 
		/// <summary>
		/// Gets or Sets the _http as a SOLNOTECHttp class
		/// </summary>
		private SOLNOTECHttp http
		{
			get
			{
				return _http;
			}
			set
			{
				_http = value;
			}
		}

		/// <summary>
		/// instance of our class that uses our httpClient and our http objects to make API calls
		/// </summary>
		public CPLLCFXL()
		{
		}
		// .................. Primary methods ..........................

		/// <summary>
		/// Links to the Luxor Controller
		/// </summary>
		/// <param name="ip">IP address of the Luxor Controller</param>
		/// <param name="testing">testing flag of bool</param>
		public bool Link(string ip, bool testing = false)
        {
			try
			{
				onConsole?.Invoke("FXLuxor  Link IP: " + ip);
				this.baseURL = ip;
				this.testing = testing;
				// An empty address reports an invalid IP and returns false before any handlers are
				// attached or requests made.
				if (string.IsNullOrEmpty(this.baseURL))
				{
					onInvalidIP?.Invoke();
					return false;
				}
				// Console forwarding from the http helper is wired only in testing mode;
				// exceptions and invalid address or connection events are always forwarded.
				if (this.testing)
				{
					http.onConsole += this.onConsole;
				}
				// Handlers are added with += on every call, so linking more than once on the same
				// instance attaches duplicate handlers and repeats each event.
				http.onException += this.onException;
				http.onInvalidUri += this.onInvalidIP;
				http.onInvalidConnection += this.onInvalidConnection;
				if (!http.Link(httpClient, "http://" + baseURL + "/userinterface/api/login.json", 180, JsonConvert.SerializeObject(new { pin = Pin })))
				{
					return false;
				}
				else
				{
					return Refresh();
				}
			}
			catch (Exception e)
			{
				onException?.Invoke("FXLuxor  Link Refresh Exception: ", e);
			}
			return false;
        }

		/// <summary>
		/// Unlinks from the HttpClient and SOLNOTECHttp
		/// </summary>
		public override void Dispose()
		{
			onConsole?.Invoke("FXLuxor  Unlink for disposal");
			// Unlink http and httpClient
			http?.Dispose();
			httpClient?.Dispose();
		}

		/// <summary>
		/// Updates Luxor Groups and Themes from the connected Luxor Controller
		/// </summary>
		public bool Refresh()
        {
			try
			{
				onConsole?.Invoke("FXLuxor  Start Refresh");
				onBegin?.Invoke();
				// Status is fetched first; if it fails, exitLoop is set and groups and themes are
				// not refreshed and onEnd is not raised.
				RefreshStatus();
				if (exitLoop)
				{
					return false;
				}
				else
				{
					// Groups and themes are refreshed without checking exitLoop between them, so a
					// failure here does not stop the themes refresh.
					RefreshGroups();
					RefreshThemes();
					onEnd?.Invoke();
					return true;
				}
			}
			catch (Exception e)
			{
				onException?.Invoke("FXLuxor  Start Refresh", e);
			}
			return false;
		}

		/// <summary>
		/// Private implementation of SOLNOTECHttp class which serializes to/from static JSON strings.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="apiCall"></param>
		/// <param name="jsonClass"></param>
		/// <returns></returns>
		private T Post<T>(string apiCall, object jsonClass)
		{
			onConsole?.Invoke("FXLuxor  Enter Post<T>(" + apiCall);
			// Cleared at the start of each call so a failure from an earlier request does not stop
			// a later refresh.
			exitLoop = false;
			T t = default(T);
			try
			{
				var payload = jsonClass ?? @"{""none"":""none""}";
				// The fixed _dc query value is sent on every call, and a null body is replaced by
				// a placeholder JSON object so the request always has a payload.
				t = http.postJSON<T>(apiCall + "?_dc=1605687443237", payload, 3);
				// Any status other than OK is treated as an unreachable controller: it raises
				// onInvalidIP and sets exitLoop, which Refresh checks to stop before groups and
				// themes.
				switch (http.Response.StatusCode)
				{
					case System.Net.HttpStatusCode.OK:
						return t;
					case System.Net.HttpStatusCode.NotFound:
						onInvalidIP?.Invoke();
						exitLoop = true;
						break;
					default:
						onInvalidIP?.Invoke();
						exitLoop = true;
						break;
				}
			}
			catch (Exception e)
			{
				onException?.Invoke("FXLuxor  Post Exception: ", e);
			}
			// On a non-OK status or an exception this returns whatever postJSON produced or
			// default(T), so callers must not assume a usable result.
			return t;
		}

		/// <summary>
		/// Delegate for invalid connection and invalidIP address
		/// </summary>
		private void onInvalidConnection()
		{
			onConsole?.Invoke("FXLuxor  onInvalidConnection");
			onInvalidIP?.Invoke();
			// Setting exitLoop lets an in-progress Refresh abandon the remaining steps after a
			// connection failure.
			exitLoop = true;
		}
	}

	//......................... Int Classes
	// IPL JSON Classes

	/// <summary>
	/// Controller Name Class
	/// </summary>
	public class FXLControllerName
	{ 
		//{"STATUS":0,"controller":"LC:32:69:EB:23:73:30","Type":"Wired","RSSI":-48}
		/// <summary>
		/// Status of REST API call
		/// 0 = no error
		/// </summary>
		private int _Status;
		/// <summary>
		/// Gets or Sets the Status as an int
		/// </summary>
		public int Status
		{
			get
			{
				return _Status;
			}
			set
			{
				_Status = value;
			}
		}
		/// <summary>
		/// Name of the Controller from the API
		/// </summary>
		private string _Controller;
		/// <summary>
		/// Gets or Sets the controller as a string
		/// </summary>
		public string Controller
		{
			get
			{
				return _Controller;
			}
			set
			{
				_Controller = value;
			}
		}
		/// <summary>
		/// Connection Type from the API
		/// WIRED
		/// </summary>
		private string _ConnType;
		/// <summary>
		/// Gets or Sets the ConnType as a string
		/// </summary>
		public string ConnType
		{
			get
			{
				return _ConnType;
			}
			set
			{
				_ConnType = value;
			}
		}
		/// <summary>
		/// RSSI number of the connection
		/// </summary>
		private int _RSSI;
		/// <summary>
		/// Gets or Sets the RSSI as an int
		/// </summary>
		public int RSSI
		{
			get
			{
				return _RSSI;
			}
			set
			{
				_RSSI = value;
			}
		}
	}

	/// <summary>
	/// BrivoZo Group Device Class
	/// </summary>
	public class FXLGroup : SOLNOTECLightDevice, IFXLDevice
	{
		/// <summary>
		/// Index recorded by the connected controller as an int
		/// </summary>
		private int _Index;
		/// <summary>
		/// Gets or Sets the Luxor index value
		/// </summary>
		public int Index
		{
			get
			{
				return _Index;
			}
			set
			{
				_Index = value;
			}
		}

		/// <summary>
		/// instance of a BrivoZo Group with an initializer on the _Keeper CPLLCFXL 
		/// </summary>
		public FXLGroup(CPLLCFXL keeper)
		{
			this.Keeper = keeper;
			// Groups start with a full 100 adjustment and are dimmable, so the level set through
			// setI goes straight to the controller.
			Iadj = 100;
			isDimmable = true;
			isColor = false;
			isCCT = false;
			// Themes are on/off only and so are created as switched, not dimmable.
			Category = SOLNOTECLightCat.dimmable;
			Manufacturer = "FXL";
			Model = "Luxor";
			isAvailable = true;
		}
		/// <summary>
		/// toString method for debugging
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
			return string.Format("ID:{0} | Name:{1} | I:{2}", ID, Name, I);
		}
		/// <summary>
		/// Turns the group on to 100% intensity
		/// </summary>
		public override void setOn()
		{
			isOn = true;
			hasChanged = true;
			// The level is sent with a transition of zero; setting 100 is what makes the group
			// implicitly on.
			setI(100, 0); // new command for lighting to transition and be implicitly on
		}
		
		/// <summary>
		/// Turns the group off with a transition setting of zero
		/// </summary>
		public override void setOff()
		{
			isOn = false;
			hasChanged = true;
			// Sending level 0 with a zero transition is what turns the group off on the
			// controller.
			setI(0, 0); // new command for lighting to transition and be implicitly off
		}

		/// <summary>
		/// Implements the intensity control
		/// </summary>
		public override void setI()
		{
			isOnHasChanged();
			((CPLLCFXL)Keeper).setGroup(Index, I);
		}

	}
	/// <summary>
	/// ...IPL Groups:[{...}])
	/// </summary>
	public class FXLGroupEntry
	{
		/// <summary>
		/// Group Name as given by the controller UI
		/// </summary>
		private string _Name;
		/// <summary>
		/// Gets or Sets the Group Name as a string
		/// </summary>
		public string Name
		{
			get
			{
				return _Name;
			}
			set
			{
				_Name = value;
			}
		}
		/// <summary>
		/// Group Index as given by the controller UI
		/// </summary>
		private int _Grp;
		/// <summary>
		/// Gets or Sets the Group Index as an int
		/// </summary>
		public int Grp
		{
			get
			{
				return _Grp;
			}
			set
			{
				_Grp = value;
			}
		}
		/// <summary>
		/// Group Intensity as of the last SOLNOTEC database refresh from the Controller
		/// </summary>
		private int _Inten;
		/// <summary>
		/// Gets or Sets the Group Intensity as an int
		/// </summary>
		public int Inten
		{
			get
			{
				return _Inten;
			}
			set
			{
				_Inten = value;
			}
		}
		/// <summary>
		/// Group Color as of the last SOLNOTEC database refresh from the Controller
		/// </summary>
		private int _Colr;
		/// <summary>
		/// Gets or Sets the Group Color as an int
		/// </summary>
		public int Colr
		{
			get
			{
				return _Colr;
			}
			set
			{
				_Colr = value;
			}
		}
		/// <summary>
		/// toString method for debugging
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
			return string.Format("Group:{0} | Name:{1}", Grp, Name);
		}
	}

	/// <summary>
	/// /groupList.json - used to convert the groupList into FXLGroupList class
	/// </summary>
	public class FXLGroupList
	{
		//  {
		//	  "status": 0,
		//	  "groups": [
		//	    { "name": "Component 1", "grp": 11, "inten": 21, "colr": 0 },
		//	    { "name": "Component 2", "grp": 12, "inten": 22, "colr": 0 },
		//	    { "name": "Component 3", "grp": 13, "inten": 23, "colr": 0 },
		//	    { "name": "Component 4", "grp": 14, "inten": 0, "colr": 0 },
		//	    { "name": "Component 5", "grp": 15, "inten": 0, "colr": 0 },
		//	    { "name": "Group 1", "grp": 1, "inten": 60, "colr": 4096 },
		//	    { "name": "Group 2", "grp": 2, "inten": 20, "colr": 6000 },
		//	    { "name": "Group 3", "grp": 3, "inten": 35, "colr": 5000 },
		//	    { "name": "Group 4", "grp": 4, "inten": 25, "colr": 65535 },
		//	    { "name": "Group 5", "grp": 5, "inten": 30, "colr": 4096 },
		//	    { "name": "Group 6", "grp": 6, "inten": 6, "colr": 4096 },
		//	    { "name": "Group 7", "grp": 7, "inten": 7, "colr": 5000 },
		//	    { "name": "Group 8", "grp": 8, "inten": 8, "colr": 65535 },
		//	    { "name": "Group 9", "grp": 9, "inten": 9, "colr": 4096 },
		//	    { "name": "Group 10", "grp": 10, "inten": 10, "colr": 4096 }
		//	]}

		/// <summary>
		/// Flag of 0 means the request is successful, otherwise the request is unsuccessful
		/// </summary>
		private int _Status;
		/// <summary>
		/// Gets or Sets the status as an int
		/// </summary>
		public int S0tatus
		{
			get
			{
				return _Status;
			}
			set
			{
				_Status = value;
			}
		}
		/// <summary>
		/// FXLGroupEntry list of groups with index, name, and intensity
		/// </summary>
		private List<FXLGroupEntry> _groupList;
		/// <summary>
		/// Gets or Sets the groupList as a List<FXLGroupEntry>
		/// </summary>
		public List<FXLGroupEntry> GroupList
		{
			get
			{
				return _groupList;
			}
			set
			{
				_groupList = value;
			}
		}
	}
	/// <summary>
	/// [/api/groupSet.json] field
	/// </summary>
	public class FXLGroupSet
	{
		//{
		//	"GROUPNUMBER": 1,
		//	"INTENSITY": 60
		//}
		/// <summary>
		/// Group index which in some cases may be a component
		/// </summary>
		private int _groupNumber;
		/// <summary>
		/// Gets or Sets the groupNumber as an int
		/// </summary>
		public int GroupNumber
		{
			get
			{
				return _groupNumber;
			}
			set
			{
				_groupNumber = value;
			}
		}
		/// <summary>
		/// Group intensity from 0 to 100 as an int
		/// </summary>
		private int _intensity;
		/// <summary>
		/// Gets or Sets the intensity as an int
		/// </summary>
		public int Intensity
		{
			get
			{
				return _intensity;
			}
			set
			{
				_intensity = value;
			}
		}
	}

	/// <summary>
	/// Command Return Status for all API Calls that do not return a status
	/// as defined as the parent class of a useful return class
	/// </summary>
	public class FXLStatus
	{
		//	{
		//		"Status": 0
		//	}
		/// <summary>
		/// Status of REST API call
		/// 0 = no error
		/// </summary>
		private int _status;
		/// <summary>
		/// Gets or Sets the Status as an int
		/// </summary>
		public int Status
		{
			get
			{
				return _status;
			}
			set
			{
				_status = value;
			}
		}
	}

	/// <summary>
	/// BrivoZo Theme Device Class
	/// </summary>
	public class FXLTheme: SOLNOTECLightDevice, IFXLDevice
	{
		/// <summary>
		/// Index recorded by the connected controller as an int
		/// </summary>
		private int _Index;
		/// <summary>
		/// Gets or Sets the Luxor index value
		/// </summary>
		public int Index
		{
			get
			{
				return _Index;
			}
			set
			{
				_Index = value;
			}
		}
		/// <summary>
		/// instance of a BrivoZo Theme with an initializer on the _Keeper CPLLCFXL
		/// </summary>
		/// <param name="keeper"></param>
		public FXLTheme (CPLLCFXL keeper)
		{
			this.Keeper = keeper;
			Iadj = 100;
			isDimmable = false;
			isColor = false;
			isCCT = false;
			Category = SOLNOTECLightCat.switched;
			Manufacturer = "FXL";
			Model = "Luxor83";
			isAvailable = true;
		}
		/// <summary>
		/// toString method for debugging
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
			return string.Format("ID:{0} | Name:{1} | isOn:{2}", ID, Name, isOn);
		}
		/// <summary>
		/// Turn theme on
		/// </summary>
		public override void setOn()
		{
			// The local state is set before the controller call, so it shows the request even if
			// that call fails.
			isOn = true;
			hasChanged = true;
			((CPLLCFXL)Keeper).setTheme(Index, isOn);
		}
		/// <summary>
		/// Turn theme off
		/// </summary>
		public override void setOff()
		{
			isOn = false;
			hasChanged = true;
			((CPLLCFXL)Keeper).setTheme(Index, isOn);
		}
	}

	/// <summary>
	/// ...IPL Themes:[{...}])
	/// </summary>
	public class FXLThemeEntry
	{
		/// <summary>
		/// Theme Name as given by the controller UI
		/// </summary>
		private string _Name; 
		/// <summary>
		/// Gets or Sets the _Name as a string
		/// </summary>
		public string Name
		{
			get
			{
				return _Name;
			}
			set
			{
				_Name = value;
			}
		}

		/// <summary>
		/// ThemeIndex recorded by the connected controller as an int.
		/// </summary>
		private int _ThemeIndex;
		/// <summary>
		/// Gets or Sets the _ThemeIndex as an int
		/// </summary>
		public int ThemeIndex
		{
			get
			{
				return _ThemeIndex;
			}
			set
			{
				_ThemeIndex = value;
			}
		}

		/// <summary>
		/// OnOff status of the Theme as given by the controller during the last refresh.
		/// </summary>
		private int _OnOff;
		/// <summary>
		/// Gets or Sets the _OnOff int where 0 = off, 1 = on
		/// </summary>
		public int OnOff
		{
			get
			{
				return _OnOff;
			}
			set
			{
				_OnOff = value;
			}
		}
		/// <summary>
		/// toString method for debugging
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
			return string.Format("Theme:{0} | Name:{1}", ThemeIndex, Name);
		}
	}
	/// <summary>
	/// /api/themeGet.json
	/// </summary>
	public class FXLThemeGet
	{
		//  sample of PAYLOAD
		//	{
		//      "THEMENUMBER": 16
		//  }
		/// <summary>
		/// Index recorded by the connected controller as an int
		/// </summary>
		private int _themeIndex;
		/// <summary>
		/// Gets or Sets the _themeIndex as an int
		/// </summary>
		public int ThemeIndex
		{
			get
			{
				return _themeIndex;
			}
			set
			{
				_themeIndex = value;
			}
		}
	}

	/// <summary>
	/// /groupList.json - used to convert the groupList into FXLGroupList class
	/// </summary>
	public class FXLThemeGroup
	{
		//  {
		//	   "GROUPNUMBER":11,
		//	   "INTENSITY":21,
		//	   "COLOR":0
		//  }

		/// <summary>
		/// Group index which in some cases may be a component
		/// </summary>
		private int _groupNumber;
		/// <summary>
		/// Gets or Sets the groupNumber as an int
		/// </summary>
		public int GroupNumber
		{
			get
			{
				return _groupNumber;
			}
			set
			{
				_groupNumber = value;
			}
		}

		/// <summary>
		/// Group intensity from 0 to 100 as an int
		/// </summary>
		private int _intensity;
		/// <summary>
		/// Gets or Sets the intensity as an int
		/// </summary>
		public int Intensity
		{
			get
			{
				return _intensity;
			}
			set
			{
				_intensity = value;
			}
		}

		/// <summary>
		/// Group preset color temperature from 0 to 65535 as an int
		/// </summary>
		private int _color;
		/// <summary>
		/// Gets or Sets the _color as an int
		/// </summary>
		public int Color
		{
			get
			{
				return _color;
			}
			set
			{
				_color = value;
			}
		}
	}
	/// <summary>
	/// /groupList.json - used to convert the groupList into FXLGroupList class
	/// </summary>
	public class FXLThemeGroups
	{
		//  {
		//	  "status": 0,
		//	  "GROUPS ": [
		//	{
		//	   "GROUPNUMBER":11,
		//	   "INTENSITY":21,
		//	   "COLOR":0
		//	},
		//
		//	... repeats for each group number from 1 to 15
		//
		//    ]}
		/// <summary>
		/// Flag of 0 means the request is successful, otherwise the request is unsuccessful
		/// </summary>
		private int _status;
		/// <summary>
		/// Gets or Sets the status as an int
		/// </summary>
		public int Status
		{
			get
			{
				return _status;
			}
			set
			{
				_status = value;
			}
		}

		/// <summary>
		/// GroupNumber[i], Intensity[i], Color[i] as a List
		/// </summary>
		private List<FXLThemeGroup> _groups;
		/// <summary>
		/// Gets or Sets the _groups as a List<FXLThemeGroup>
		/// </summary>
		public List<FXLThemeGroup> Groups
		{
			get
			{
				return _groups;
			}
			set
			{
				_groups = value;
			}
		}
		
	}
	/// <summary>
	/// /themeList.json - gives the setup of themes and restricted possibility
	/// used to convert the groupList into FXLGroupList class
	/// </summary>
	public class FXLThemeList
	{
		//{
		//    "STATUS": 0,
		//    "RESTRICTED": 0,
		//    "THEMES": [
		//   {
		//      "NAME": "THEME 1",
		//      "THEMENUMBER": 1,
		//      "ONOFF": 1
		//      },
		// ... repeat for THEME 1 to THEME 256
		//           ]
		//   }

		/// <summary>
		/// Flag of 0 means the request is successful, otherwise the request is unsuccessful
		/// </summary>
		private int _status;
		/// <summary>
		/// Gets or Sets the _status as an int
		/// </summary>
		public int Status
		{
			get
			{
				return _status;
			}
			set
			{
				_status = value;
			}
		}

		/// <summary>
		/// Flag of restricted access as it relates to programming solutions
		/// 0 = open access, 1 = restricted 
		/// </summary>
		private int _restricted;
		/// <summary>
		/// Gets or Sets the _restricted as an int
		/// </summary>
		public int Restricted
		{
			get
			{
				return _restricted;
			}
			set
			{
				_restricted = value;
			}
		}

		/// <summary>
		/// THEMES[i] Name, ThemeNumber, and OnOff status as a List
		/// </summary>
		private List<FXLThemeEntry> _themeList;
		/// <summary>
		/// Gets or Sets the _themeList as a List<FXLThemeEntry>
		/// </summary>
		public List<FXLThemeEntry> ThemeList
		{
			get
			{
				return _themeList;
			}
			set
			{
				_themeList = value;
			}
		}
	}
	/// <summary>
	/// /api/themeSet.json
	/// </summary>
	public class FXLThemeSet
	{
		//	{
		//      "THEMENUMBER": 16,
		//      "ONOFF": 1
		//    }
		/// <summary>
		/// Index which each group is assigned
		/// </summary>
		private int _themeIndex;
		/// <summary>
		/// Gets or Sets the _themeIndex as an int
		/// </summary>
		public int ThemeIndex
		{
			get
			{
				return _themeIndex;
			}
			set
			{
				_themeIndex = value;
			}
		}
		/// <summary>
		/// OnOff int where 0 = OFF, 1 = ON 
		/// </summary>
		private int _onOff;
		/// <summary>
		/// Gets or Sets the _onOff as an int
		/// </summary>
		public int OnOff
		{
			get
			{
				return _onOff;
			}
			set
			{
				_onOff = value;
			}
		}
	}
}
