/*
 * A minimal message header made of a long id and a method name, both plain properties; YLPSet
 * carries the same two fields plus a node list.
 */
namespace SOLNOTEC.Device.YeeLightPro
    {
    public class YLPRequest
        {
        private long _id;

        public long id
            {
            get
                {
                return _id;
                }

            set
                {
                _id = value;
                }
            }

        private string _method;

        public string method
            {
            get
                {
                return _method;
                }

            set
                {
                _method = value;
                }
            }
        }
    }
