using System;

using System.Threading;

using Crestron.SimplSharp;

using SOLNOTEC.Support;
using SOLNOTEC.BaseClass;

namespace SOLNOTEC.SDK.Extension {
	/// <summary>
	/// Define polling frequency in seconds
	/// </summary>
	public class CPLLCSDKExtensionUIPolling : CPLLCSDKExtensionUIBase{

		public Action onPollingTriggered;
		public Thread _thread { get; set; }
		public SOLNOTECTimer _timer { get; set; }

		/// <summary>
		/// By default this takes ID 100, which gives it an attribute key separate from the
		/// low-numbered extensions.
		/// </summary>
		public CPLLCSDKExtensionUIPolling(ICPLLCOwner owner, SOLNOTECBaseDevice device, int id = 100)	{
			establishOwner(owner);
			establishDevice(device);
			establishID(id);
		}
		public override void Dispose() { 
			onConsole?.Invoke("End: " + bge() + disposed);
			// The timer is disposed before the thread is aborted, so it cannot fire into a stopped
			// worker.
			_timer?.Dispose();
			_thread?.Abort();
		}
		
		public override void establishProperties() { 
			onConsole?.Invoke("Begin: " + bge() + establishPropertiesCalled);
			// Uses the configured seconds as they stand at this point, not the value retrieved
			// later from attributes.
			aeq().nd.addPolling(bgc().pollingSeconds);
		}
		private string attrPollingSeconds { 
			get { return bgd() + "-" + attrPolling;  }
		}
		public override void establishAttributes() { 
			onConsole?.Invoke("Begin: " + bge() + establishAttributesCalled + bgc().pollingSeconds + bgc().pollingMin + bgc().pollingMax);
			// The installer's value is limited to the range pollingMin to pollingMax and defaults
			// to pollingSeconds.
			aeq().nd.addNumber(attrPollingSeconds, pollingSecondsName, pollingSecondsDescription, bgc().pollingSeconds, bgc().pollingMin, bgc().pollingMax, true);
		}
		public override void retrieveAttributes() { 
			onConsole?.Invoke("Begin: " + bge() + retrieveAttributesCalled);
			// The stored long is narrowed to int and written back to the shared config.
			bgc().pollingSeconds = (int)aeq().nd.getLong(attrPollingSeconds);
		}
		public void establishActions(string description = "Extension") { 
			onConsole?.Invoke("Begin: " + bge() + establishActionsCalled + description);
		}
		public void establishEvents(string description = "Extension") { 
			onConsole?.Invoke("Begin: " + bge() + establishEventsCalled + description);
		}
	}
}
