/*
 * Holds a fixed list of navigation buttons, each pointing at a layout named LayoutNNN, whose
 * visible text comes from configuration. The constructor builds all slots with placeholder text
 * and icon. retrieveAttributes then reads each button's text and marks only buttons with text as
 * active. createUI and initializeUI work only on those active buttons, so retrieveAttributes has
 * to run first. Unlike the interlock list, no selected state is kept: presses go straight to
 * onButtonPressed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Crestron.SimplSharp;
using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.EntityModel.Component;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK.EntityModel;

namespace SOLNOTEC.SDK.Extension
{
    // Interlocking button group with text associated.  Used for mutual exclusion and navigation
    public class CPLLCSDKExtensionUIListNavigation : CPLLCSDKExtensionUIBase
    {
        /// <summary>
        /// Prefix for console messages of this class.
        /// </summary>
        const string UIX = "CPLLCSDKXUIListNavigation";
        public Action<string, string> onStateChanged;
        /// <summary>
        /// Linked into every button by Link. It must be assigned before Link, since += copies the
        /// invocation list at that moment and later changes to this field are not seen by the
        /// buttons.
        /// </summary>
        public Action onButtonPressed;
        const string unKnown = "Unknown";
        const string unIcon = "icPlaceholder";
        private const string cpHeader = "header";
        private const string cText = "Descriptive button text.  If button is not being used, leave blank";
        private string _listType { get; set; }
        private int _id { get; set; }
        private int _number { get; set; }
        public List<CPLLCSDKExtensionUIButton> Buttons { get; set; } = new List<CPLLCSDKExtensionUIButton>(); // contains the UI sensitive buttons defined initially
        /// <summary>
        /// Indexes here are 0-based, and targets start at Layout001. Ids come from the incremented
        /// parameter while _id keeps the passed value: id 200 with number 3 gives ids 200, 201 and
        /// 202.
        /// </summary>
        public CPLLCSDKExtensionUIListNavigation(ICPLLCOwner owner, string listType, int id, int number = 10)
        {
            _owner = owner; _listType = listType; _id = id; _number = number;
            // Create Buttons
            for (var i = 1; i < _number + 1; i++)
            {
                var button = new CPLLCSDKUIXButton() { index = i - 1, icon = unIcon, text = unKnown, navigation = string.Format("Layout{0:000}", i) };
                Buttons.Add(new CPLLCSDKExtensionUIButton(_owner, string.Format("Button {0:00}", i), button, id++));
            }
        }
        public override void Dispose()
        {
            onConsole?.Invoke($"CPLLCSDKXUIListNavigation[{_listType}] Dispose");
            // Each child button is disposed in turn.
            Buttons.ForEach(x => x.Dispose());
        }
        public override void Link(bool isTesting = false)
        {
            onConsole?.Invoke($"{UIX}[{_listType}] Link {isTesting}");
            foreach (var item in Buttons) 
            { 
                if(isTesting) item.onConsole += onConsole; 
                item.onException += onException; 
                item.onButtonPressed += onButtonPressed; 
            }
        }
        #region Base Overrides
        public override void establishProperties()
        {
            onConsole?.Invoke($"CPLLCSDKXUIListNavigation[{_listType}] establishProperties");
            foreach (var item in Buttons) { item?.establishProperties(); }
        }
        public override void establishAttributes()
        {
            onConsole?.Invoke($"CPLLCSDKXUIListNavigation[{_listType}] establishAttributes");
            int i = 1;
            // The lambda captures i and increments it per call, so labels read "Button 01
            // Descriptor", "Button 02 Descriptor" and so on in list order.
            Buttons?.ForEach(x => x.establishAttributes(string.Format("Button {0:00} Descriptor", i++), cText));
        }
        /// <summary>
        /// Each button's text is looked up by its own id, and blank text makes the button inactive.
        /// The UI is not refreshed here; initializeUI does that later.
        /// </summary>
        public override void retrieveAttributes()
        {
            onConsole?.Invoke($"CPLLCSDKXUIListNavigation[{_listType}] retrieveAttributes");
            foreach (var item in Buttons)
            {
                item.Value.text = _owner.nd.getString(item.Value.id);
                // Display and feedback text mirror the configured text.
                item.Value.uiText = item.Value.text;
                item.Value.uiFeedback = item.Value.text;
                item.Value.active = !string.IsNullOrEmpty(item.Value.text);
            }
        }
        public override void establishActions()
        {
            onConsole?.Invoke($"CPLLCSDKXUIListNavigation[{_listType}] establishActions {_listType}");
            // Each button's actions are created with both flags false.
            foreach (var item in Buttons) { item.establishActions(false, false); }
        }
        private bool _eventsExist { get; set; }
        private static string getActive(int index) { return string.Format("e{0:00}A", index); }
        private static string getInactive(int index) { return string.Format("e{0:00}I", index); }

        // Events not used for this UI Class since the states have custom values
        public override void establishEvents(bool usePress = true) { }

        /// <summary>
        /// Only sets the flag; no per-slot events are created for navigation.
        /// </summary>
        public void establishEvents(bool hasActive, bool hasInactive)
        {
            onConsole?.Invoke($"{UIX}{_listType}] establishEvents");
            _eventsExist = true;
        }
        public override string createUI(int indent)
        {
            onConsole?.Invoke($"{UIX}{_listType}] createUI");
            var sb = new StringBuilder();
            foreach (var item in Buttons.Where(b => b.Value.active)) 
            {
                // hasAction is cleared on each active button before its markup is built.
                item.Value.hasAction = false;
                sb.Append(item.createUI(indent, false, false));
            }
            return sb.ToString();
        }
        public override void initializeUI()
        {
            onConsole?.Invoke($"CPLLCSDKXUIListNavigation[{_listType}] initializeUI");
            // Inactive buttons are skipped, so they stay uninitialized.
            foreach (var item in Buttons.Where(b => b.Value.active)) { item.initializeUI(); }
            _isInitialized = true;
        }
        public override void updateUI(bool visible = true, bool enabled = true)
        {
            onConsole?.Invoke($"CPLLCSDKXUIListNavigation[{_listType}] updateUI");
            // Initializes lazily on the first update.
            if (!_isInitialized) initializeUI(); 
        }
        #endregion
    }
}
