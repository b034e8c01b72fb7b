/*
 * Sets up the click, auto, feedback and tile-only settings of a bound device. establishAttributes
 * adds a boolean entry only for each prompt the device enables, and retrieveAttributes copies the
 * answers into the device's has and useOnlyFeedback flags. Where a prompt is disabled, click,
 * tile-only and feedback fall back to the device defaults. The UI methods produce no markup and
 * only mark the UI as initialized.
 */
using Crestron.SimplSharp;

using SOLNOTEC.Support;
using SOLNOTEC.BaseClass;

namespace SOLNOTEC.SDK.Extension {
	/// <summary>
	/// Define prompt attributes for click, auto, feedback and tile only settings
	/// </summary>
	public class CPLLCSDKExtensionUIPrompts : CPLLCSDKExtensionUIBase {
		/// <summary>
		/// Zero because the four attribute keys all derive from the single id passed in rather than
		/// from offsets after it.
		/// </summary>
		public const			int totalIDs			= 0;	// The number of IDs used.
	/// <param name="owner">Pass the owner object using this extension</param>
	/// <param name="device">Pass the bound device object using this extension</param>
	/// <param name="id">Pass the unique range for the id/index component of all nameable items</param>
	/// <param name="isList">If this object is a list entry, indicate this by enabling this flag</param>
		public CPLLCSDKExtensionUIPrompts(ICPLLCOwner owner, SOLNOTECBaseDevice device, int id, bool isList = false)	{
			establishOwner(owner);
			establishDevice(device);
			establishType(getDevice().coverType);
			establishID(id);
			establishList(isList);
		}
		public override void Dispose() { 
			onConsole?.Invoke("End: " + getType() + disposed);
		}

		#region Properties
		public override void establishProperties() { 
			onConsole?.Invoke("Begin: " + getType() + establishPropertiesCalled);
		}
		#endregion
		#region Attributes
		/// <summary>
		/// Each key is the id, a hyphen and the base name, so with id 30 the click key is "30-"
		/// followed by attrPromptClick.
		/// </summary>
		private string attrClick { 
			get { return getID() + "-" + attrPromptClick;  }
		}
		private string attrAuto { 
			get { return getID() + "-" + attrPromptAuto;  }
		}
		private string attrFeedback { 
			get { return getID() + "-" + attrPromptFeedback;  }
		}
		private string attrPromptTileOnly { 
			get { return getID() + "-" + attrPromptTileOnlyName;  }
		}
		public override void establishAttributes() { 
			onConsole?.Invoke("Begin: " + getType() + establishAttributesCalled);
			// The list entries are prefixed with getType() to tell rows apart, and they never offer
			// tile-only.
			if (isListEntry()) {
				#region Toggled Variant
				if (getDevice().promptClick) 
					getOwner().nd.addBoolean(attrClick, getType() + promptClickListName, promptClickListDescription, getDevice().defClick, true);
				if (getDevice().promptAuto) 
					getOwner().nd.addBoolean(attrAuto, getType() + promptAutoListName, promptAutoDescription, false, true);
				if (getDevice().promptFeedback) 
					getOwner().nd.addBoolean(attrFeedback, getType() + promptFeedback, promptFeedbackDescription, getDevice().defFeedback, true);
				#endregion
			} else {
				#region Normal Variant
				// The normal variant uses the plain names, with no type prefix.
				if (getDevice().promptClick) 
					getOwner().nd.addBoolean(attrClick, promptClickName, promptClickDescription, getDevice().defClick, true);
				if (getDevice().promptTileOnly) 
					getOwner().nd.addBoolean(attrPromptTileOnly, promptTileOnlyName, promptTileOnlyDescription, getDevice().defTileOnly, true);
				if (getDevice().promptAuto) 
					getOwner().nd.addBoolean(attrAuto, promptAutoName, promptAutoDescription, false, true);
				if (getDevice().promptFeedback) 
					getOwner().nd.addBoolean(attrFeedback, promptFeedbackName, promptFeedbackDescription, getDevice().defFeedback, true);
				#endregion
			}
		}
		public override void retrieveAttributes() { 
			onConsole?.Invoke("Begin: " + getType() + retrieveAttributesCalled);
			// The ternaries skip the read when the prompt is off: with promptClick false, hasClick
			// becomes defClick and the click attribute is never read.
			getDevice().hasClick = getDevice().promptClick ? getOwner().nd.getBool(attrClick) : getDevice().defClick;
			getDevice().hasTileOnly = getDevice().promptTileOnly ? getOwner().nd.getBool(attrPromptTileOnly) : getDevice().defTileOnly;
			getDevice().hasAuto = getOwner().nd.getBool(attrAuto);
			getDevice().useOnlyFeedback = getDevice().promptFeedback ? getOwner().nd.getBool(attrFeedback) : getDevice().defFeedback;
		}
		#endregion

		#region Actions
		public override void establishActions() { 
			onConsole?.Invoke("Begin: " + getType() + establishActionsCalled + isListEntry());
		}
		#endregion

		#region UIX
		public override void establishEvents() { 
			onConsole?.Invoke("Begin: " + getType() + establishEventsCalled);
		}

		/// <summary>
		/// Contributes nothing to the owner's markup; indent is only logged.
		/// </summary>
		public override string createUI(int indent) {
			onConsole?.Invoke("Begin: " + getType() + calledFrom("createUI") + indent);
			return string.Empty;
		}
		public override void initializeUI()	{
			onConsole?.Invoke("Begin: " + getType() + calledFrom("initializeUI"));
			useUI = true;
		}
		/// <summary>
		/// The first call runs initializeUI, and the later calls only log; visible and enabled have
		/// no effect.
		/// </summary>
		public override void updateUI(bool visible = true, bool enabled = true)
		{
			onConsole?.Invoke("Begin: " + getType() + calledFrom("updateUI"));
			if (!useUI) initializeUI();
		}

		#endregion
	}
}
