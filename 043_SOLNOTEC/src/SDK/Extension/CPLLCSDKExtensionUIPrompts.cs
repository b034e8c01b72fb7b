using Crestron.SimplSharp;

using SOLNOTEC.Support;
using SOLNOTEC.BaseClass;

namespace SOLNOTEC.SDK.Extension {
	/// <summary>
	/// Define prompt attributes for click, auto, feedback and tile only settings
	/// </summary>
	public class CPLLCSDKExtensionUIPrompts : CPLLCSDKExtensionUIBase {
		/// <summary>
		/// The prompts only add attributes, so they take no IDs of their own beyond id.
		/// </summary>
		public const			int totalIDs			= 0;	// The number of IDs used.
	/// <param name="owner">Pass the owner object using this extension</param>
	/// <param name="device">Pass the bound device object using this extension</param>
	/// <param name="id">Pass the unique range for the id/index component of all nameable items</param>
	/// <param name="isList">If this object is a list entry, indicate this by enabling this flag</param>
		public CPLLCSDKExtensionUIPrompts(ICPLLCOwner owner, SOLNOTECBaseDevice device, int id, bool isList = false)	{
			establishOwner(owner);
			establishDevice(device);
			establishType(bgc().coverType);
			establishID(id);
			establishList(isList);
		}
		public override void Dispose() { 
			onConsole?.Invoke("End: " + bge() + disposed);
		}

		#region Properties
		public override void establishProperties() { 
			onConsole?.Invoke("Begin: " + bge() + establishPropertiesCalled);
		}
		#endregion
		#region Attributes
		private string attrClick { 
			get { return bgd() + "-" + attrPromptClick;  }
		}
		private string attrAuto { 
			get { return bgd() + "-" + attrPromptAuto;  }
		}
		private string attrFeedback { 
			get { return bgd() + "-" + attrPromptFeedback;  }
		}
		private string attrPromptTileOnly { 
			get { return bgd() + "-" + attrPromptTileOnlyName;  }
		}
		public override void establishAttributes() { 
			onConsole?.Invoke("Begin: " + bge() + establishAttributesCalled);
			// The list entries are prefixed with bge() to tell rows apart, and they never offer
			// tile-only.
			if (isListEntry()) {
				#region Toggled Variant
				if (bgc().promptClick) 
					aeq().nd.addBoolean(attrClick, bge() + promptClickListName, promptClickListDescription, bgc().defClick, true);
				if (bgc().promptAuto) 
					aeq().nd.addBoolean(attrAuto, bge() + promptAutoListName, promptAutoDescription, false, true);
				if (bgc().promptFeedback) 
					aeq().nd.addBoolean(attrFeedback, bge() + promptFeedback, promptFeedbackDescription, bgc().defFeedback, true);
				#endregion
			} else {
				#region Normal Variant
				if (bgc().promptClick) 
					aeq().nd.addBoolean(attrClick, promptClickName, promptClickDescription, bgc().defClick, true);
				if (bgc().promptTileOnly) 
					aeq().nd.addBoolean(attrPromptTileOnly, promptTileOnlyName, promptTileOnlyDescription, bgc().defTileOnly, true);
				if (bgc().promptAuto) 
					aeq().nd.addBoolean(attrAuto, promptAutoName, promptAutoDescription, false, true);
				if (bgc().promptFeedback) 
					aeq().nd.addBoolean(attrFeedback, promptFeedbackName, promptFeedbackDescription, bgc().defFeedback, true);
				#endregion
			}
		}
		public override void retrieveAttributes() { 
			onConsole?.Invoke("Begin: " + bge() + retrieveAttributesCalled);
			// A setting that was not prompted falls back to its default, so reading it never
			// depends on a missing attribute.
			bgc().hasClick = bgc().promptClick ? aeq().nd.getBool(attrClick) : bgc().defClick;
			bgc().hasTileOnly = bgc().promptTileOnly ? aeq().nd.getBool(attrPromptTileOnly) : bgc().defTileOnly;
			bgc().hasAuto = aeq().nd.getBool(attrAuto);
			bgc().useOnlyFeedback = bgc().promptFeedback ? aeq().nd.getBool(attrFeedback) : bgc().defFeedback;
		}
		#endregion

		#region Actions
		public override void establishActions() { 
			onConsole?.Invoke("Begin: " + bge() + establishActionsCalled + isListEntry());
		}
		#endregion

		#region UIX
		public override void establishEvents() { 
			onConsole?.Invoke("Begin: " + bge() + establishEventsCalled);
		}

		public override string createUI(int indent) {
			onConsole?.Invoke("Begin: " + bge() + calledFrom("createUI") + indent);
			// There is no markup, because the prompts live only in the installer's attributes.
			return string.Empty;
		}
		public override void initializeUI()	{
			onConsole?.Invoke("Begin: " + bge() + calledFrom("initializeUI"));
			useUI = true;
		}
		public override void updateUI(bool visible = true, bool enabled = true)
		{
			onConsole?.Invoke("Begin: " + bge() + calledFrom("updateUI"));
			if (!useUI) initializeUI();
		}

		#endregion
	}
}
