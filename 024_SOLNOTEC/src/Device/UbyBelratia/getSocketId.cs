/*
 * Binds a JSON object that has a single socket_id string.
 */
namespace SOLNOTEC.Device.UbyBelratia
{
    public class getSocketId
    {
        public string socket_id { get; set; }
    }
}
