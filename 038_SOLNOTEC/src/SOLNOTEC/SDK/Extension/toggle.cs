/*
 * Carries a boolean state, a 64-bit units value and a feedback flag, all freely settable.
 */
using System;

namespace SOLNOTEC.SDK.Extension
{
    public class toggle
    {
        public Boolean state { get; set; }
        public Int64 units { get; set; }
        public Boolean feedback { get; set; }


        public toggle()
        {

        }
    }
}
