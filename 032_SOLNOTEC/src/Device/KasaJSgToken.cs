/*
 * Builds login and device-list request objects: KasaJSgToken's constructor sets its method to
 * login and writes the username and password into the KasaJSlogin it owns as @params.
 * KasaJSpDevices carries only the method getDeviceList.
 */
namespace SOLNOTEC.Device
{
    public class KasaJSgToken
    {
        private string _method;
        public string method
        {
            get { return _method;}
            set { _method = value;}
        }
        private string _url = "https://wap.tplinkcloud.com";
        public string url
        {
            get { return _url;}
            set { _url = value;}
        }
        public KasaJSgToken(string username, string password)
        {
            method = "login";
            // The _params field initializer runs before this constructor body, so @params already
            // holds a KasaJSlogin here; the @ is needed because params is a C# keyword.
            @params.cloudUserName = username;
            @params.cloudPassword = password;
        }
        private KasaJSlogin _params = new KasaJSlogin();
        /// <summary>
        /// Assigning a new object here discards the credentials the constructor wrote into the old
        /// one.
        /// </summary>
        public KasaJSlogin @params
        {
            get { return _params;}
            set { _params = value;}
        }
    }
	

    public class KasaJSlogin
    {
        private string _cloudUserName;
        public string cloudUserName
        {
            get { return _cloudUserName;}
            set { _cloudUserName = value;}
        }
        private string _cloudPassword;
        public string cloudPassword
        {
            get { return _cloudPassword;}
            set { _cloudPassword = value;}
        }
        private string _appType = "Kasa_Android";
        public string appType
        {
            get { return _appType;}
            set { _appType = value;}
        }
        /// <summary>
        /// Each KasaJSlogin gets a new GUID, which the {0} format writes as 36 characters with
        /// hyphens, so two tokens differ here unless the setter overrides it.
        /// </summary>
        private string _terminalUUID = string.Format("{0}",System.Guid.NewGuid());
        public string terminalUUID
        {
            get { return _terminalUUID;}
            set { _terminalUUID = value;}
        }
    }
    
    public class KasaJSpDevices
    {
        private string _method = "getDeviceList";
        public string method 
        {
            get { return _method; }
            set { _method = value; }
        }
    }
}
