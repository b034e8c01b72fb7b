/*
 * Two message shapes for an event subscription request, each with a caller-set id that starts at 0
 * and a type that defaults to subscribe_events. The first also carries event_type, preset to
 * state_changed. The second has no event_type field at all.
 */
namespace SOLNOTEC.Device.HomeAssistant
{
    public class CPLLCHSWSSubscribe
    {
        int _id;
        public int id
        {
            get { return _id; }
            set { _id = value; }
        }

        string _type = "subscribe_events";
        public string type
        {
            get { return _type; }
            set { _type = value; }
        }

        string _event_type = "state_changed";
        public string event_type
        {
            get { return _event_type; }
            set { _event_type = value; }
        }
    }

    public class CPLLCHSWSSubscribeAll
    {
        int _id;
        public int id
        {
            get { return _id; }
            set { _id = value; }
        }

        string _type = "subscribe_events";
        public string type
        {
            get { return _type; }
            set { _type = value; }
        }
    }
}
