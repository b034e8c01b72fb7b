/*
 * Holds only the event_type text from a websocket event object.
 */
namespace SOLNOTEC.Device.HomeAssistant
{
    public class CPLLCHSWSEventType
    {
        public CPLLCHSWSEventType()
        {

        }
        string _eventType;
        public string event_type
        {
            get => _eventType;
            set => _eventType = value;
        }
    }
}
