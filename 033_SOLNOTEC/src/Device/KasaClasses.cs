/*
 * Builds the plain objects sent to the Kasa cloud. The login request carries the cloud URL, the
 * POST method, and the credentials inside a nested params object. A separate device-list request
 * names only its method.
 */
using System;

namespace SOLNOTEC.Device
{
    public class KasaJSgToken
    {
        private string _method;

        public KasaJSgToken(string username, string password)
        {
            method = "POST";
            // The nested params object is created by its property initializer before the
            // constructor body runs, so these assignments do not hit null.
            @params.cloudUserName = username;
            @params.cloudPassword = password;
        }

        public string url { get; set; } = Kasa.Config.CloudUrl_kasa;
        public KasaJSlogin @params { get; set; } = new KasaJSlogin();

        public string method
        {
            get => _method;
            set => _method = value;
        }
    }

    public class KasaJSlogin
    {
        /// <summary>
        /// Each KasaJSlogin instance gets its own fresh GUID prefixed with "SDK.", unless the
        /// terminalUUID setter later replaces it.
        /// </summary>
        private string _terminalUUID = $"SDK.{Guid.NewGuid().ToString()}";

        public KasaJSlogin()
        {
        }

        public string appType { get; set; } = "Kasa_Android";
        public string cloudUserName { get; set; }
        public string cloudPassword { get; set; }

        public string terminalUUID
        {
            get => _terminalUUID;
            set => _terminalUUID = value;
        }
    }

    public class KasaJSpDevices
    {
        public KasaJSpDevices()
        {
        }

        public string method { get; set; } = "getDeviceList";
    }
}
