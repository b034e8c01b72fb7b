/*
 * The envelope of an outgoing command. YLPLight.SendSet sets id from the keeper's incremented
 * Request counter, method to CPLLCYLProP.SET and nodes to one YLPNodeSet, then passes it to the
 * keeper's sendTx.
 */
using System.Collections.Generic;

namespace SOLNOTEC.Device.YeeLightPro
    {
    public class YLPSet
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

        private List<YLPNodeSet> _nodes;

        public List<YLPNodeSet> nodes
            {
            get
                {
                return _nodes;
                }

            set
                {
                _nodes = value;
                }
            }
        }
    }
