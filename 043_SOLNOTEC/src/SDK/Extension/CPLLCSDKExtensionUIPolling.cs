/*
 * Holds the device's polling interval in seconds. establishProperties passes the device's current
 * pollingSeconds to the owner. establishAttributes offers it as a number bounded by the device's
 * pollingMin and pollingMax, and retrieveAttributes writes the chosen value back to the device as
 * an int. The timer and thread are not assigned in this class; Dispose releases whichever is set.
 */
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
		/// With the default id of 100, the attribute key is "100-" followed by attrPolling.
		/// </summary>
		public CPLLCSDKExtensionUIPolling(ICPLLCOwner owner, SOLNOTECBaseDevice device, int id = 100)	{
			establishOwner(owner);
			establishDevice(device);
			establishID(id);
		}
		public override void Dispose() { 
			onConsole?.Invoke("End: " + getType() + disposed);
			_timer?.Dispose();
			_thread?.Abort();
		}
		
		public override void establishProperties() { 
			onConsole?.Invoke("Begin: " + getType() + establishPropertiesCalled);
			getOwner().nd.addPolling(getDevice().pollingSeconds);
		}
		private string attrPollingSeconds { 
			get { return getID() + "-" + attrPolling;  }
		}
		public override void establishAttributes() { 
			onConsole?.Invoke("Begin: " + getType() + establishAttributesCalled + getDevice().pollingSeconds + getDevice().pollingMin + getDevice().pollingMax);
			getOwner().nd.addNumber(attrPollingSeconds, pollingSecondsName, pollingSecondsDescription, getDevice().pollingSeconds, getDevice().pollingMin, getDevice().pollingMax, true);
		}
		public override void retrieveAttributes() { 
			onConsole?.Invoke("Begin: " + getType() + retrieveAttributesCalled);
			getDevice().pollingSeconds = (int)getOwner().nd.getLong(attrPollingSeconds);
		}
		/// <summary>
		/// Only logs the description; no actions or events are created here.
		/// </summary>
		public void establishActions(string description = "Extension") { 
			onConsole?.Invoke("Begin: " + getType() + establishActionsCalled + description);
		}
		public void establishEvents(string description = "Extension") { 
			onConsole?.Invoke("Begin: " + getType() + establishEventsCalled + description);
		}
	}
}
