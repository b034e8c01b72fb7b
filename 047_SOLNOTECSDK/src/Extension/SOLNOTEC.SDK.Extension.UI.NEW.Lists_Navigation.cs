/*
 * Builds a fixed set of navigation buttons, each preset to the "Blank_Button" icon, the text
 * "None" and a numbered menu target. A button counts as active once its text attribute is
 * non-empty. Attribute reading, action setup and UI creation are handed to each button, and only
 * active buttons are rendered and initialized. Presses are forwarded to the list's own
 * onButtonPressed handler, and the list keeps no selection and creates no events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Crestron.DeviceDrivers.EntityModel.Data;
using SOLNOTEC.BaseClass;

namespace SOLNOTEC.SDK.Extension
{
    public class CPLLCSDKExtensionUIListNavigation : CPLLCSDKExtensionUIBase
    {
        private List<CPLLCSDKExtensionUIButton> _Buttons = new List<CPLLCSDKExtensionUIButton>();
        public List<CPLLCSDKExtensionUIButton> Buttons
        {
            get { return _Buttons; }
            set { _Buttons = value; }
        }

        public Action<string, string> onStateChanged;
        public Action onButtonPressed;

        private bool eventsHasActive;

        /// <summary>
        /// Button indexes are 0-based here; the doubled braces are escapes, so j = 1 gives the
        /// navigation "{PRODNAME Menu 1}". Ids come from incrementing the id parameter, so id 200
        /// with 10 buttons uses 200 to 209 while idBase stays 200.
        /// </summary>
        public CPLLCSDKExtensionUIListNavigation(ICPLLCOwner owner, string listType, int id, int number = 10)
        {
            this.owner = owner;
            this.prType = listType;
            this.idBase = id;
            this.prNumber = number;

            for (int j = 1; j < this.prNumber + 1; j++)
            {
                SDK.CPLLCSDKUIXButton buttonData = new SDK.CPLLCSDKUIXButton
                {
                    index = j - 1,
                    icon = "Blank_Button",
                    text = "None",
                    navigation = string.Format("{{PRODNAME Menu {0}}}", j)
                };

                this.Buttons.Add(new CPLLCSDKExtensionUIButton(this.owner, this.prdh, buttonData, id++) { Name = string.Format("Button {0}", j) });
            }
        }

        #region Overrides of CPLLCSDKExtensionUIBase

        /// <summary>
        /// Disposes every button, active or not.
        /// </summary>
        public override void Dispose()
        {
            onConsole?.Invoke("ListNavigation: " + this.prName + " Dispose()");

            Buttons.ForEach(x => x.Dispose());
        }

        /// <summary>
        /// += takes the values onButtonPressed, onConsole and onException hold at this call, so
        /// assign them before Link; later reassignment does not reach the buttons.
        /// </summary>
        public override void Link(bool isTesting = false)
        {
            onConsole?.Invoke(string.Format("{0} {1} Link() with isTesting: {2}", "ListNavigation Info: ", this.prName, isTesting));

            foreach (var button in Buttons)
            {
                if (isTesting)
                {
                    button.onConsole += this.onConsole;
                }
                
                button.onException += this.onException;
                button.onButtonPressed += this.onButtonPressed;
            }
        }

        public override void establishProperties()
        {
            onConsole?.Invoke("ListNavigation: " + this.prName + " establishProperties()");

            foreach (var button in Buttons)
            {
                button?.establishProperties();
            }
        }
        #endregion
        #region Establish Types Functions
        #region Establish Actions
        /// <summary>
        /// Does the same work as retrieveAttributes: the text comes from the attribute keyed by the
        /// button's Value.id and is copied into uiText and uiFeedback. This replaces the "None"
        /// default, so a button becomes active only when that attribute has text.
        /// </summary>
        public override void establishAttributes()
        {
            onConsole?.Invoke("ListNavigation: " + this.prName + " establishAttributes()");

            int j = 1;
            Buttons?.ForEach(x => { x.Value.text = owner.Attributes.getString(x.Value.id); x.Value.uiText = x.Value.text; x.Value.uiFeedback = x.Value.text; x.Value.active = !string.IsNullOrEmpty(x.Value.text); });
        }

        public override void retrieveAttributes()
        {
            onConsole?.Invoke("ListNavigation: " + this.prName + " retrieveAttributes()");

            foreach (var button in Buttons)
            {
                button.Value.text = owner.Attributes.getString(button.Value.id);
                button.Value.uiText = button.Value.text;
                button.Value.uiFeedback = button.Value.text;
                button.Value.active = !string.IsNullOrEmpty(button.Value.text);
            }
        }

        public override void establishActions()
        {
            onConsole?.Invoke("ListNavigation: " + this.prName + " establishActions() &&  establishActionsProducts()-" + this.prName);

            foreach (var button in Buttons)
            {
                button.establishActions(false, false, false);
            }
        }
        #endregion
        #region Establish Events
        private bool hasEvents()
        {
            return eventsHasActive;
        }

        private void hasEvents(bool b)
        {
            eventsHasActive = b;
        }

        public override void establishEvents(bool usePress = true)
        {
        }

        /// <summary>
        /// Only records the flag; both arguments are ignored and no events are created.
        /// </summary>
        public void establishEvents(bool hasActive, bool hasInactive)
        {
            onConsole?.Invoke("ListNavigation Info: " + this.prName + " establishEvents()");

            hasEvents(true);
        }
        #endregion
        #region Establish UI
        /// <summary>
        /// hasAction is cleared on each active button before its markup is built, and the markup is
        /// concatenated in list order.
        /// </summary>
        public override string createUI(int indent)
        {
            onConsole?.Invoke("ListNavigation Info: " + this.prName + " createUI()");

            var sb = new StringBuilder();

            foreach (var button in Buttons.Where(x => x.Value.active))
            {
                button.Value.hasAction = false;
                sb.Append(button.createUI(indent, false, false));
            }

            return sb.ToString();
        }

        /// <summary>
        /// Initializes active buttons only, then marks the list initialized, so updateUI runs this
        /// just once.
        /// </summary>
        public override void initializeUI()
        {
            onConsole?.Invoke("ListNavigation: " + this.prName + " initializeUI()");

            foreach (var button in Buttons.Where(x => x.Value.active))
            {
                button.initializeUI();
            }

            isInitialized(true);
        }

        public override void updateUI(bool visible = true, bool enabled = true)
        {
            onConsole?.Invoke("ListNavigation: " + this.prName + " updateUI()");

            /*
             * If not initialized, then move to initialization process
             */
            if (!isInitialized())
            {
                this.initializeUI();
            }
        }
        #endregion
        #endregion
    }
}
