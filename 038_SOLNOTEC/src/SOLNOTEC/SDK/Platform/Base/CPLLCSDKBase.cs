/*
 * Presents an outlet device as a binary-sensor style tile inside the platform. Link builds
 * everything in a fixed order: first a configuration screen with four icon and text strings, then
 * the tile properties, an empty action set, and two events keyed "raised" and "lowered". Applied
 * configuration values land in four private fields. onUpdate derives the icons, title, status and
 * checkbox icons from the device's isOn flag. onClear swaps the status for a message and turns
 * controls off.
 */
using System;

using SOLNOTEC.BaseClass.Member;
using SOLNOTEC.BaseClass;
using SOLNOTEC.SDK.Extension;

using System.Collections.Generic;
using Crestron.DeviceDrivers.SDK.EntityModel;
using Crestron.DeviceDrivers.EntityModel.Data;
using static SOLNOTEC.SDK.Platform.Member;

namespace SOLNOTEC.SDK.Platform.Base
{
    public class CPLLCSDKBase : CPLLCSDKPlatformExtension
    {
        #region PROPERTIES
        internal SOLNOTECBaseDevice _device { get; set; }
        #endregion

        #region CONSTRUCTOR

        /// <summary>
        /// The device's ID becomes this extension's id in the base constructor. The device is kept
        /// as its base type for later reads of isOn and Name.
        /// </summary>
        public CPLLCSDKBase(CPLLCSDKPlatform owner, SOLNOTECOutletDevice device, Boolean testing = false) : base(owner, device.ID)
        {
            _device = device;
            _owner = owner;

        }

        /// <summary>
        /// Attributes come first because they create nd and the configuration controller whose
        /// callback is ApplyConfigurationItems. Properties then set the tile flags before the first
        /// onUpdate.
        /// </summary>
        public override void Link()
        {
            onConsole(string.Format("CPLLCSDKOutlet Link  D:{0}", _device.isOn));
            establishAttributes();
            establishProperties();
            establishActions();
            establishEvents();
        }
        #endregion

        #region FUNCTIONS and OVERRIDES

        #region ESTABLISH
        private void establishAttributes()
        {
            // nd is built over the inherited Attributes and cfgArgs and collects the screen and
            // its four string items before the controller is made from nd.Args.
            nd = new CPLLCIO(Attributes, cfgArgs);
            nd.addStep("test");
            nd.addScreen(false, true, false);
            // Each string item has an id, a label, a description and a default. The four defaults
            // here are "icRemoteButtonGreen", "Raised", "icRemoteButtonRed" and "Lowered".
            nd.addString("raisedIcon", "Raised Icon", "Icon displayed when binary sensor signal is raised.", "icRemoteButtonGreen", true, false);
            nd.addString("raisedText", "Raised Text", "Text displayed with binary sesnor signal is raised.", "Raised", true, false);
            nd.addString("loweredIcon", "Lowered Icon", "Icon displayed when binary sensor signal is lowered.", "icRemoteButtonRed", true, false);
            nd.addString("loweredText", "Lowered Text", "Text displayed with binary sesnor signal is lowered.", "Lowered", true, false);

            // The controller hands applied values back to ApplyConfigurationItems below. It is
            // created after all items are added, so nd.Args already holds them.
            ConfigurationController = new DelegateDataDrivenConfigurationController(nd.Args, ApplyConfigurationItems, null, null);
        }

        private void establishProperties()
        {
            try
            {
                establishPropertiesMain();
                // The flags and ui name are set before updateUiDefinition, so the definition it
                // builds sees a tile-only, non-clickable "BinarySensor". Any failure in this block
                // is reported under the area "Constructor".
                _device.hasClick = false;
                _device.hasTileOnly = true;
                _device.ui = "BinarySensor";

                updateUiDefinition();
                onUpdate();
            }
            catch (Exception ex)
            {
                onException("Constructor", ex);
            }
        }

        protected void establishActions()
        {


        }
        protected void establishEvents()
        {
            // Both events are stored under lower-case keys with capitalised display names, and
            // both get true as the fourth argument.
            Events["raised"] = new SOLNOTECEvent(this, "Raised", "Raised", true);
            Events["lowered"] = new SOLNOTECEvent(this, "Lowered", "Lowered", true);
        }

        #endregion


        private string _raiseIcon { get; set; }
        private string _raiseText { get; set; }

        private string _lowerIcon { get; set; }
        private string _lowerText { get; set; }
        protected override ConfigurationItemErrors ApplyConfigurationItems(DataDrivenConfigurationController.ApplyConfigurationAction action, string stepId, IDictionary<string, DriverEntityValue?> values)
        {
            // The base step runs first and its result is discarded.
            base.ApplyConfigurationItems(action, stepId, values);

            // An entry without a value is passed over. Only the four listed keys are read; all
            // others are ignored.
            foreach (KeyValuePair<string, DriverEntityValue?> keyValuePair in values)
            {
                onConsole(String.Format("{0}:{1}", keyValuePair.Key, keyValuePair.Value.ToString()));
                if (keyValuePair.Value == null) continue;

                switch (keyValuePair.Key)
                {
                    case "raisedIcon": _raiseIcon = keyValuePair.Value.Value.GetValue<String>(); break;
                    case "raisedText": _raiseText = keyValuePair.Value.Value.GetValue<String>(); break;
                    case "loweredIcon": _lowerIcon = keyValuePair.Value.Value.GetValue<String>(); break;
                    case "loweredText": _lowerText = keyValuePair.Value.Value.GetValue<String>(); break;

                }
            }


            // Always null, so this class never sends a configuration error back to the controller.
            return null;
        }

        /// <summary>
        /// The casts assume "controls" is a Boolean property and "mainStatus" a String property. A
        /// missing key or other type throws here, since there is no catch.
        /// </summary>
        public override void onClear(String message)
        {
            ((SOLNOTECProperty<Boolean>)Properties["controls"]).Value = false;
            ((SOLNOTECProperty<String>)Properties["mainStatus"]).Value = message;
        }

        /// <summary>
        /// Example: with isOn true the tile shows icon "icPower", status "^On", iOn "icCheckboxOn"
        /// and iOff "icCheckboxOff". With isOn false each of these flips to its other value.
        /// secIcon is always cleared and controls are always enabled.
        /// </summary>
        public override void onUpdate()
        {
            try
            {

                onConsole(String.Format("SOLNOTECKasa Outlet onUpdate {0}", _device.isOn));

                ((SOLNOTECProperty<String>)Properties["mainIcon"]).Value = _device.isOn ? "icPower" : "icPowerDisabled";                
                ((SOLNOTECProperty<String>)Properties["secIcon"]).Value = "";
                ((SOLNOTECProperty<String>)Properties["mainTitle"]).Value = _device.Name;
                
                ((SOLNOTECProperty<String>)Properties["mainStatus"]).Value = _device.isOn ? "^On" : "^Off";
                ((SOLNOTECProperty<Boolean>)Properties["controls"]).Value = true;

                ((SOLNOTECProperty<String>)Properties["iOn"]).Value = _device.isOn ? "icCheckboxOn" : "icCheckboxOff";
                ((SOLNOTECProperty<String>)Properties["iOff"]).Value = _device.isOn ? "icCheckboxOff" : "icCheckboxOn";
            }
            catch (Exception ex)
            {
                // A missing property or a property of another type ends up here and goes to
                // onException instead of escaping.
                onException("SOLNOTECKasa Outlet onUpdate", ex);
            }
        }
        #endregion
    }
}
