/*
 * Defines a button device that adds press and release settings to the base device, kept in plain
 * get/set properties, plus empty virtual press and release hooks for subclasses to override.
 */
namespace SOLNOTEC.BaseClass
{
	public class SOLNOTECButtonDevice: SOLNOTECBaseDevice
	{
		
		#region Private Members
		
		/// <summary>
		/// Set from a call to o.cd with a fixed argument rather than from a literal.
		/// </summary>
		private string _coverType = o.cd(-469197208);
		
		/// <summary>
		/// By default a button handles press but not release.
		/// </summary>
		private bool _hasPress = true;
		
		private bool _hasRelease = false;
		
		private string _pressIcon;
		private string _pressText;
		private string _pressUI;
		private string _pressFeedback;
		
		#endregion
		/// <summary>
		/// Default Constructor.
		/// </summary>
		public SOLNOTECButtonDevice()
		{
		}
		public string coverType
		{
			get { return _coverType; }
			set { _coverType = value; }
		}
		public bool hasPress
		{
			get { return _hasPress; }
			set { _hasPress = value; }
		}
		public bool hasRelease
		{
			get { return _hasRelease; }
			set { _hasRelease = value; }
		}
		public string pressIcon
		{
			get { return _pressIcon; }
			set { _pressIcon = value; }
		}
		public string pressText
		{
			get { return _pressText; }
			set { _pressText = value; }
		}
		public string pressUI
		{
			get { return _pressUI; }
			set { _pressUI = value; }
		}
		public string pressFeedback
		{
			get { return _pressFeedback; }
			set { _pressFeedback = value; }
		}
		/// <summary>
		/// Does nothing here; subclasses override it to react to a press.
		/// </summary>
		public virtual void setPress()
		{
		}
		public virtual void setRelease()
		{
		}
		
		
	}
}
