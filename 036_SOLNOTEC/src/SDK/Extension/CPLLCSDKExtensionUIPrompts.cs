using System;
using System.Linq;
using Crestron.DeviceDrivers.SDK.EntityModel;
using SOLNOTEC.Support;
using SOLNOTEC.BaseClass;

namespace SOLNOTEC.SDK.Extension
{
    /// <summary>
    /// <c>CPLLCSDKExtensionUIPrompts</c> Class to be used with an interface extension to create programmatic property prompts
    /// </summary>
    public class CPLLCSDKExtensionUIPrompts : CPLLCSDKExtensionUIBase
    {
        const string UIX = "CPLLCSDKXUIPrompts";
         
        /// <summary>
        /// Prompts add no buttons, so no extra ids are used beyond this instance's own.
        /// </summary>
        public const Int32 totalIDs = 0;        

        const string cClickB = @"If checked, pressing the list button will toggle the state.  If unchecked, an additional page would " 
                               + @" be displayed with discreet buttons to set state by pressing the ""..."" in the upper right handle corner. If this"
                               + @" is unchedked and Only Display Tile is unchecked, Only Display Tile will be ignored. ";
        const string cClickT = @"If checked, pressing the UI tile will toggle the state.  If unchecked, an additional page would " 
                               + @" be displayed with discreet buttons to set state by pressing the ""..."" in the upper right handle corner. If this"
                               + @" is unchedked and Only Display Tile is unchecked, Only Display Tile will be ignored. ";
        const string cAuto  = @"If checked, auto termination timer will be available";
        const string cFeed  = @"If checked, feedback shown would only come from the feedback Actions.  If unchecked, feedback displayed would be based on the last button pushed or sequence option executed.";
        const string cTile  = @"If checked, only the Tile would be displayed in the room or home page.  If unchecked, there would be an additional page(s) "
                                + @"of controls.  The additional controls would be reached by pressing the ""..."" in the upper right handle corner of the Tile.  If this is unchecked and Tile Clickable is also unchecked, this setting will be ignored";

        /// <summary>
        /// <c>CPLLCSDKExtensionUIPrompts</c> Constructor
        /// </summary>
        /// <param name="owner">Reference to the extension's owner.  Typically the device</param>
        /// <param name="device">Crestron backplane to request services from.</param>
        /// <param name="id">Optional id.  Must be unique from all other extensions created.  Needed for multiple like extensions</param>
        public CPLLCSDKExtensionUIPrompts(ICPLLCOwner owner, SOLNOTECBaseDevice device, int id, Boolean isList=false)
            : base()
        {
            this._owner = owner;
            this._device = device;
            this._type = this._device.coverType;

            this._id = id;
            this._isList = isList;
        } // CPLLCSDKExtensionUIPrompts

        /// <summary>
        /// <c>Dispose</c> Clean up memory for unmanaged elements
        /// </summary>
        public override void Dispose()
        {
            onConsole?.Invoke("CPLLCSDKXUIPrompts[" + _type + "] Dispose");
           

        } //Dispose

        /// <summary>
        /// <c>establishProperties</c> establish the additional programmatic property values
        /// </summary>
        public override void establishProperties()
        {
            onConsole?.Invoke("CPLLCSDKXUIPrompts[" + _type + "] establishProperties");

        } //establishProperties

        /// <summary>
        /// Keys embed the padded id, so id 3 gives "003prClick", "003prActive", "003prFeed" and
        /// "003prTile".
        /// </summary>
        private string getClick() { return string.Format("{0:000}prClick", _id); }
        private string getAuto() { return string.Format("{0:000}prActive", _id); }
        private string getFeed() { return string.Format("{0:000}prFeed", _id); }

        private string getDisp() { return string.Format("{0:000}prTile", _id); }

        /// <summary>
        /// <c>establishAttributes</c> prepare the serialization of the attributes
        /// </summary>
        public override void establishAttributes()
        {
            onConsole?.Invoke("CPLLCSDKXUIPrompts[" + _type + "] establishAttributes");

            // List devices word the prompts per item type and never ask about tile-only display.
            if (_isList)
            {
                if (_device.promptClick)
                    this._owner.nd.addBoolean(getClick(), _type + " Button Clickable", cClickB, _device.defClick, true, false);

                if (_device.promptAuto)
                    this._owner.nd.addBoolean(getAuto(), _type + " Auto Enabled", cAuto, false, true, false);

                if (_device.promptFeedback)
                    this._owner.nd.addBoolean(getFeed(), _type + " Only Display Feedback", cFeed, _device.defFeedback, true, false);
            }
            else
            {
                if (_device.promptClick)
                    this._owner.nd.addBoolean(getClick(), "Tile Clickable", cClickT, _device.defClick, true, false);

                if (_device.promptTileOnly)
                    this._owner.nd.addBoolean(getDisp(), "Only Display Tile", cTile, _device.defTileOnly, true, false);

                // The auto setting always defaults to false, with no device default used.
                if (_device.promptAuto)
                    this._owner.nd.addBoolean(getAuto(), "Auto Enabled", cAuto, false, true, false);
                if (_device.promptFeedback)
                    this._owner.nd.addBoolean(getFeed(), "Only Display Feedback ", cFeed, _device.defFeedback, true, false);
             }
        } //establishAttributes

        /// <summary>
        /// <c>retrieveAttributes</c> load the existing property values
        /// </summary>
        public override void retrieveAttributes()
        {
            onConsole?.Invoke("CPLLCSDKXUIPrompts[" + _type + "] retrieveAttributes");

            // Each setting falls back to the device default when its prompt was not registered, so
            // a missing attribute never decides the value.
            _device.hasClick      = _device.promptClick    ? _owner.nd.getBool(this.getClick()) : _device.defClick;
            // For list devices promptTileOnly may be set even though getDisp was never registered,
            // since only the non-list branch adds it.
            _device.hasTileOnly   = _device.promptTileOnly ? _owner.nd.getBool(this.getDisp()) : _device.defTileOnly;
            // The auto setting is read even when its prompt was not registered, with no fallback
            // to a default.
            _device.hasAuto       = _owner.nd.getBool(this.getAuto());  
            _device.useOnlyFeedback = _device.promptFeedback ? _owner.nd.getBool(this.getFeed()) : _device.defFeedback;
        } //retrieveAttributes

        /// <summary>
        /// <c>establishActions</c> method to create actions and associate them with an extension
        /// </summary>
        public override void establishActions()
        {
            onConsole?.Invoke($"{UIX}[{_type}] establishActions {_isList}");
        } // establishActions
         

        /// <summary>
        /// <c>establishEvents</c> method to create the list of events available from an extension
        /// </summary>
        public override void establishEvents()
        {
            onConsole?.Invoke(UIX + _type + "] establishEvents");
        } //establishEvents


        /// <summary>
        /// <c>createUI</c> Prompts have no UI controls of their own
        /// </summary>
        /// <returns>An empty string</returns>
        public override string createUI(int indent)
        {
            onConsole?.Invoke($"{UIX}{_type}] createUI {indent}");

            // Returns an empty string so the owner can append this extension's UI without adding
            // controls.
            return ("");     
        } //createUI

        /// <summary>
        /// <c>initializesUI</c> One time initialization, marks the extension as initialized
        /// </summary>
        public override void initializeUI()
        {
            onConsole?.Invoke("CPLLCSDKXUIPrompts[" + _type + "] initializeUI");

            this._isInitialized = true;
        } //initializeUI

        /// <summary>
        /// <c>updateUI</c> Initializes the extension if that has not been done yet
        /// </summary>
        public override void updateUI(Boolean visible = true, Boolean enabled = true)
        {
            onConsole?.Invoke("CPLLCSDKXUIPrompts[" + _type + "] updateUI");

            // The first update marks the prompts as initialized; there is nothing else to refresh.
            if (!this._isInitialized) initializeUI();
        } //updateUI
    } //CPLLCSDKExtensionUIPrompts
} //SOLNOTEC.SDK.Extension
