/*
 * Maps an error reply whose keys start with an underscore. The public properties carry that
 * underscore, so the backing fields need two.
 */
using System;

namespace SOLNOTEC.Devices
{
    public class JSONBondBridgeError
    {
        private string __error_id;
        private String __error_msg;

        public JSONBondBridgeError() {}

        public string _error_id
        {
            get { return this.__error_id; }
            set { this.__error_id = value; }
        }

        public string _error_msg
        {
            get { return this.__error_msg; }
            set { this.__error_msg = value; }
        }
    }
}
