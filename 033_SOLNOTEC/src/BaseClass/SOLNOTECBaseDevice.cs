/*
 * Holds the identity and state that every device type in this namespace shares. It stores strings
 * for naming and addressing, and flags for power, availability, change, testing and removal, all
 * through plain get/set properties with no validation. Callers set these fields directly.
 * Subclasses also set them, as the light device's brightness setter does with isOn. The optional
 * keeper links a device to the callback holder that reports it.
 */
using System;

namespace SOLNOTEC.BaseClass
{
	public class SOLNOTECBaseDevice
	{
		/// <summary>
		/// Null until a caller assigns Keeper. Nothing here checks it before use.
		/// </summary>
		private SOLNOTECBaseActions keeper;
		public Action<string> onConsole;
		public Action<string, Exception> onException;
		/// <summary>
		/// Every string starts empty rather than null, so reading one before it is set never yields
		/// null.
		/// </summary>
		private string id = string.Empty;
		private string name = string.Empty;
		private string address = string.Empty;
		private string url = string.Empty;
		private string manufacturer = string.Empty;
		private string model = string.Empty;
		private string serialNumber = string.Empty;
		private string ip = string.Empty;
		private string debug = string.Empty;
		/// <summary>
		/// A new device counts as available and powered off, with no pending change, test or
		/// removal.
		/// </summary>
		private bool available = true;
		private bool changed = false;
		private bool power = false;
		private bool testing = false;
		private bool remove = false;

		public SOLNOTECBaseDevice()
		{
		
		}

		public SOLNOTECBaseActions Keeper
		{
			get { return keeper; }
			set { keeper = value; }
		}

		public string ID
		{
			get { return id; }
			set { id = value; }
		}
		public string Name
		{
			get { return name; }
			set { name = value; }
		}
		public string Address
		{
			get { return address; }
			set { address = value; }
		}
		public string URL
		{
			get { return url; }
			set { url = value; }
		}

		public string Manufacturer
		{
			get { return manufacturer; }
			set { manufacturer = value; }
		}
		public string Model
		{
			get { return model; }
			set { model = value; }
		}
		public string SerialNumber
		{
			get { return serialNumber; }
			set { serialNumber = value; }
		}
		public string IPAddress
		{
			get { return ip; }
			set { ip = value; }
		}

		public string Debug
		{
			get { return debug; }
			set { debug = value; }
		}

		public bool hasChanged 
		{
			get { return changed; }
			set { changed = value; }
		}
		public bool isOn 
		{
			get { return power; }
			set { power = value; }
		}
		public bool isAvailable
		{
			get { return available; }
			set { available = value; }
		}

		public bool isTesting 
		{
			get { return testing; }
			set { testing = value; }
		}

		/// <summary>
		/// Backed by the field remove, which starts false.
		/// </summary>
		public bool doRemove 
		{
			get { return remove; }
			set { remove = value; }
		}

		/// <summary>
		/// Returns an empty string unless a subclass overrides it. It does not read the Debug
		/// property.
		/// </summary>
		public virtual string getDebug()
		{
			return String.Empty;
		}
	}
}
