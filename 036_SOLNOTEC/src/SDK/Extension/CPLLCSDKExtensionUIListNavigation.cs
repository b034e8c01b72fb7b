/*
 * Holds a fixed set of navigation buttons. Each starts with a placeholder icon, "Unknown" text and
 * a layout navigation target by position. Each button registers its own descriptor attribute, and
 * retrieveAttributes reads it back into the button's text and feedback, marking only buttons with
 * non-empty text active. Presses are forwarded to onButtonPressed in Link; createUI and
 * initializeUI handle only active buttons, and no selection state is kept.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace SOLNOTEC.SDK.Extension
{
    public class CPLLCSDKExtensionUIListNavigation : CPLLCSDKExtensionUIBase
    {
        private const string UIX = "CPLLCSDKXUIListNavigation";
        #region Declarations
        public Action<string, string> onStateChanged;
        public Action onButtonPressed;
        #endregion

        #region Properties
        private const string unKnown = "Unknown";
        private const string unIcon = "icPlaceholder";
        public List<CPLLCSDKExtensionUIButton> Buttons { get; set; } = new List<CPLLCSDKExtensionUIButton>();
        #endregion

        #region Constructor
        public CPLLCSDKExtensionUIListNavigation(ICPLLCOwner owner, string listType, int id, int number = 10)
        {
            _owner = owner;
            _type = listType;
            _id = id;
            _number = number;

            for (int index = 1; index < _number + 1; index++)
            {
                // The stored index is zero-based while the name and target are one-based: the
                // first button has index 0, Name "Button 01" and navigation "Layout001".
                CPLLCSDKUIXButton bb = new CPLLCSDKUIXButton() { index = index - 1, icon = unIcon, text = unKnown, navigation = $"Layout{index:000}" };
                // Incrementing the parameter gives the buttons consecutive ids starting at id,
                // while _id keeps the first value.
                Buttons.Add(new CPLLCSDKExtensionUIButton(_owner, _device, bb, id++) { Name = $"Button {index:00}" });
            }
        }

        public override void Dispose()
        {
            onConsole?.Invoke("CPLLCSDKXUIListNavigation[" + _type + "] Dispose");
            // Each button is disposed in turn.
            Buttons.ForEach(x => { x.Dispose(); });
        }
        #endregion

        #region Methods

        public override void Link(bool isTesting = false)
        {
            onConsole?.Invoke($"{UIX}[{_type}] Link {isTesting}");
            foreach (var button in Buttons)
            {
                if (isTesting)
                    button.onConsole += onConsole;
                button.onException += onException;
                // Subscribes whatever onButtonPressed holds at this moment, so handlers must be
                // assigned before Link; a handler set later never reaches the buttons.
                button.onButtonPressed += this.onButtonPressed;
            }
        }
        #endregion

        #region Attributes
        public override void establishProperties()
        {
            onConsole?.Invoke("CPLLCSDKXUIListNavigation[" + _type + "] establishProperties");

            foreach (CPLLCSDKExtensionUIButton button in Buttons)
                button?.establishProperties();
        }

        private const string cpHeader = "header";
        private const string cText = "Descriptive button text.  If button is not being used, leave blank";

        public override void establishAttributes()
        {
            onConsole?.Invoke("CPLLCSDKXUIListNavigation[" + _type + "] establishAttributes");
            int n = 1;
            // The captured counter gives labels "Button 01 Descriptor", "Button 02 Descriptor" and
            // so on in list order.
            Buttons?.ForEach(x => x.establishAttributes($"Button {n++:00} Descriptor", cText, ""));
        }

        public override void retrieveAttributes()
        {
            onConsole?.Invoke("CPLLCSDKXUIListNavigation[" + _type + "] retrieveAttributes");
            foreach (var button in Buttons)
            {
                // Reads each button's configured string by its Value.id and copies it to the
                // display text and the feedback text.
                button.Value.text = _owner.nd.getString(button.Value.id);
                button.Value.uiText = button.Value.text;
                button.Value.uiFeedback = button.Value.text;
                // Buttons left blank become inactive and are skipped by createUI and initializeUI.
                button.Value.active = !string.IsNullOrEmpty(button.Value.text);
            }
        }

        public override void establishActions()
        {
            onConsole?.Invoke("CPLLCSDKXUIListNavigation[" + _type + "] establishActions " + _type);
            foreach (CPLLCSDKExtensionUIButton button in Buttons)
                button.establishActions(false);
        }
        #endregion

        #region Events

        private bool _eventsExist { get; set; }
        private static string getActive(int index) => $"e{index:00}A";
        private static string getInactive(int index) => $"e{index:00}I";

        public override void establishEvents(bool usePress = true)
        {
        }
        /// <summary>
        /// Registers no events; it only records that events were established.
        /// </summary>
        public void establishEvents(bool hasActive, bool hasInactive)
        {
            onConsole?.Invoke($"{UIX}{_type}] establishEvents");
            _eventsExist = true;
        }
        #endregion

        #region UI

        public override string createUI(int indent)
        {
            onConsole?.Invoke($"{UIX}{_type}] createUI");
            var buf = new StringBuilder();
            foreach (var b in Buttons.Where(b => b.Value.active))
            {
                // hasAction is cleared on each active button before its markup is built.
                b.Value.hasAction = false;
                buf.Append(b.createUI(indent, false, false));
            }
            return buf.ToString();
        }

        public override void initializeUI()
        {
            onConsole?.Invoke("CPLLCSDKXUIListNavigation[" + _type + "] initializeUI");
            foreach (var b in Buttons.Where(b => b.Value.active))
            {
                b.initializeUI();
            }
            _isInitialized = true;
        }

        /// <summary>
        /// Runs initializeUI only on the first call; the arguments are not used.
        /// </summary>
        public override void updateUI(bool visible = true, bool enabled = true)
        {
            onConsole?.Invoke("CPLLCSDKXUIListNavigation[" + _type + "] updateUI");
            if (!_isInitialized)
                initializeUI();
            return;
        }
        #endregion
    }
}
