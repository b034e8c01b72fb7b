/*
 * Shapes the websocket authentication message; type starts as "auth", so only access_token needs
 * setting before serializing.
 */
using Newtonsoft.Json;

namespace SOLNOTEC.Device.HomeAssistant
{
    public class CPLLCHSWSAuthorize
    {
        public CPLLCHSWSAuthorize()
        {
        }
        string auth_type = "auth";
        public string type
        {
            get => auth_type;
            set => auth_type = value;
        }
        string aAccess_token;
        public string access_token
        {
            get => aAccess_token;
            set => aAccess_token = value;
        }        
    }
}
