using System;

namespace SOLNOTEC.BaseClass
{
    public partial class SOLNOTECBaseActions
    {
        /// <summary>The device refused the access token it was given (003's bridge client reports a 401 through it).</summary>
        public Action onInvalidToken;
    }
}
