/*
 * Holds callbacks that a caller assigns for logging, errors, the start and end of a run, devices
 * added or updated, and rejected address or login. Nothing in this class invokes them.
 */
using System;

namespace SOLNOTEC.BaseClass
{
	public class SOLNOTECBaseActions : IDisposable
	{
		public Action<string> onConsole;
		public Action<string, Exception> onException;
		public Action onBegin;
		public Action onEnd;
		public Action<SOLNOTECBaseDevice> onAdd;
		public Action<SOLNOTECBaseDevice> onUpdate;
		public Action onInvalidIP;
		public Action onInvalidLogin;
		public Action<string> onError;

		public SOLNOTECBaseActions() {}

		/// <summary>
		/// Does nothing here. It is virtual so that subclasses can release their own resources.
		/// </summary>
		public virtual void Dispose() {}

	}
}
