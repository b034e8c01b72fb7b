/*
 * Base for devices that act on a press and an optional release. hasPress defaults to true and
 * hasRelease to false. setPress and setRelease are empty virtual hooks, so calling them on this
 * class does nothing until a subclass overrides them.
 */
using Crestron.DeviceDrivers.SDK.Vaulting;
using Crestron.DeviceDrivers.SDK;
using Crestron.DeviceDrivers.SDK.Extensions;
using Crestron.DeviceDrivers.SDK.Enums;
using Crestron.DeviceDrivers.SDK.Attributes;

namespace SOLNOTEC.BaseClass
{
    public class SOLNOTECButtonDevice : SOLNOTECBaseDevice
    {
		private bool _hasPress = true;

		public bool hasPress
		{
			get
			{
				return _hasPress;
			}
			set
			{
				_hasPress = value;
			}
		}

		private bool _hasRelease;
		public bool hasRelease
		{
			get
			{
				return _hasRelease;
			}
			set
			{
				_hasRelease = value;
			}
		}

		/// <summary>
		/// pressIcon, pressText, pressUI and pressFeedback have no initialiser, so they stay null
		/// until set. Any code that reads them must handle null.
		/// </summary>
		private string _pressIcon;
		public string pressIcon
		{
			get
			{
				return _pressIcon;
			}
			set
			{
				_pressIcon = value;
			}
		}

		private string _pressText;
		public string pressText
		{
			get
			{
				return _pressText;
			}
			set
			{
				_pressText = value;
			}
		}

		private string _pressUI;
		public string pressUI
		{
			get
			{
				return _pressUI;
			}
			set
			{
				_pressUI = value;
			}
		}

		private string _pressFeedback;
		public string pressFeedback
		{
			get
			{
				return _pressFeedback;
			}
			set
			{
				_pressFeedback = value;
			}
		}
		
		public virtual void setPress()
		{

		}

		public virtual void setRelease()
		{

		}
    }
}
