/*
 * Models a reply message: version and result text, a YLPData payload, an id and method like a
 * request's, and a list of YLPNode entries. Every property is a plain get/set with no validation,
 * so a missing part stays null, or 0 for id.
 */
using System.Collections.Generic;

namespace SOLNOTEC.Device.YeeLightPro
    {
    public class YLPResponse
        {
        private string _version;

        public string version
            {
            get
                {
                return _version;
                }

            set
                {
                _version = value;
                }
            }

        private string _result;

        public string result
            {
            get
                {
                return _result;
                }

            set
                {
                _result = value;
                }
            }

        private YLPData _data;

        public YLPData data
            {
            get
                {
                return _data;
                }

            set
                {
                _data = value;
                }
            }

        private int _id;

        /// <summary>
        /// An int here, while YLPSet and YLPRequest use long ids.
        /// </summary>
        public int id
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

        private List<YLPNode> _nodes;

        /// <summary>
        /// Node entries of the shape YLPLight.initializeDevice and updateDevice read.
        /// </summary>
        public List<YLPNode> nodes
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
