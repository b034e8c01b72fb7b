using System;

using SOLNOTEC.BaseClass;
using SOLNOTEC.SDK.Extension;

namespace SOLNOTEC.SDK.Platform
{
    /// <summary>
    /// Base of a paired tile: an extension (041's CPLLCSDKExtensionBase) made from the platform's creation arguments,
    /// that logs through the platform, takes the platform's licence state and gets its device's updates. Every tile
    /// shows the general properties (name, message, icon, text, initialized, extension installed).
    /// </summary>
    public class CPLLCSDKPlatformExtension : CPLLCSDKExtensionBase
    {
        internal CPLLCSDKPlatform _owner { get; set; }
        public global::Definitions.DeviceUxCategory UxCategory { get; set; }
        /// <summary>Whether a press on the tile acts, and whether the tile alone is shown (no page).</summary>
        public bool _onClick { get; set; } = true;
        public bool _onlyTile { get; set; }
        public string bpSystemIconOpen { get; set; } = Definitions.DeviceIconOpen;
        public string bpSystemIconClose { get; set; } = Definitions.DeviceIconClose;

        protected CPLLCSDKPlatformExtension(CPLLCSDKPlatform owner, string id) : base(owner.Args, owner.Resources, id)
        {
            SetOwner(owner);
            foreach (var key in new[] { SOLNOTECPlatformExtensionMisc.propGeneralName, SOLNOTECPlatformExtensionMisc.propGeneralMessage, SOLNOTECPlatformExtensionMisc.propGeneralIcon, SOLNOTECPlatformExtensionMisc.propGeneralText })
            {
                Properties[key] = new SOLNOTECProperty<string>(this, key, null, null, null, null, false, true, false);
            }
            Properties[SOLNOTECPlatformExtensionMisc.propGeneralInitialized] = new SOLNOTECProperty<bool>(this, SOLNOTECPlatformExtensionMisc.propGeneralInitialized, null, null, null, null, false, true, false);
            Properties[SOLNOTECPlatformExtensionMisc.propGeneralExtInstalled] = new SOLNOTECProperty<bool>(this, SOLNOTECPlatformExtensionMisc.propGeneralExtInstalled, null, null, null, null, false, true, false) { Value = true };
        }

        public void SetOwner(CPLLCSDKPlatform owner)
        {
            _owner = owner;
            _module = owner._module;
        }

        public virtual void Link() { }
        public virtual void Update() { onUpdate(); }
        public virtual void updateDevice(SOLNOTECBaseDevice device) { }

        public override void onConsole(string message)
        {
            _owner?.onConsole(ControllerId + " " + message);
        }

        public override void onException(string area, Exception ex)
        {
            _owner?.onException(ControllerId + " " + area, ex);
        }

        /// <summary>The platform's licence state: an expired licence is shown, a new one lifts it.</summary>
        public void onLicenseStateChanged(bool state)
        {
            isLicensed = state;
            if (state) { onIsLicensed(); } else { onLicenseExpired(); }
        }

        /// <summary>The tile's click and tile-only settings go into the UI definition.</summary>
        public override void updateUiDefinition()
        {
            if (Device != null)
            {
                Device.hasClick = _onClick;
                Device.hasTileOnly = _onlyTile;
            }
            base.updateUiDefinition();
        }
    }
}
