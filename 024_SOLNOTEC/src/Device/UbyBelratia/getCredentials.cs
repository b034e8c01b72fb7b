/*
 * Reply read by getCredentials and handed on to Pusher.Initialize.
 */
namespace SOLNOTEC.Device.UbyBelratia
{
    public class getCredentials
    {
        public string app_key { get; set; }
        public string cluster { get; set; }
        public string channel { get; set; }
    }
}
