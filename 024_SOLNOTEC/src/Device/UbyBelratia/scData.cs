/*
 * Payload of a subChannel message: a channel name, an auth string and free-form channel data.
 */
namespace SOLNOTEC.Device.UbyBelratia
{
    public class scData
    {
        // Private fields ---------------------------------------------------------------------
        private string _channel;
        private string _auth;
        /// <summary>
        /// channel_data is typed object, so any JSON shape or null fits, and callers must cast or
        /// inspect it.
        /// </summary>
        private object _channelData;

        // Public properties ---------------------------------------------------------------------
        public string channel { get { return this._channel; } set { this._channel = value; } }
        public string auth { get { return this._auth; } set { this._auth = value; } }
        public object channel_data { get { return this._channelData; } set { this._channelData = value; } }
    }
}
