/*
 * Manages a fixed set of navigation buttons, each pointing at a numbered sub-page, that forward
 * presses to a single onButtonPressed callback and keep no selection. establishAttributes numbers
 * every button and marks it active. retrieveAttributes then replaces the texts with stored values
 * and deactivates blank buttons. createUI and initializeUI afterwards cover active buttons only.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SOLNOTEC.BaseClass;
using Crestron.DeviceDrivers.EntityModel.Data;

namespace SOLNOTEC.SDK.Extension
{
    public class CPLLCSDKExtensionUIListNavigation : CPLLCSDKExtensionUIBase
    {
        public Action<string, string> onStateChanged;
        public Action onButtonPressed;

        private bool mUI;

        private List<CPLLCSDKExtensionUIButton> mButtons = new List<CPLLCSDKExtensionUIButton>();

        /// <summary>
        /// Buttons get a zero-based index i - 1 but take their one-based names and sub-page
        /// navigation from i; incrementing the id parameter gives ids id, id + 1 and so on without
        /// changing the base's uiIndex.
        /// </summary>
        public CPLLCSDKExtensionUIListNavigation(ICPLLCOwner owner, string listType, int id, int number = 10)
        {
            // parameters
            buiOwner = owner;
            buiType = listType;
            uiIndex = id;
            buiCount = number;

            // create buttons
            for (int i = 1; i < buiCount + 1; i++)
            {
                CPLLCSDKUIXButton button = new CPLLCSDKUIXButton
                {
                    index = i - 1,
                    icon = Defaults.sIcon,
                    text = Defaults.sTitle,
                    navigation = string.Format(Constants.fmtSubPageListButton, i),
                };
                Buttons.Add(new CPLLCSDKExtensionUIButton(buiOwner, buiDevice, button, id++)
                {
                    Name = string.Format(Constants.fmtButtonList, i),
                });
            }
        }

        public List<CPLLCSDKExtensionUIButton> Buttons
        {
            get { return mButtons; }
            set { mButtons = value; }
        }

        /// <summary>
        /// Disposes the controller of every button but keeps the list itself.
        /// </summary>
        public override void Dispose()
        {
            onConsole?.Invoke(Constants.sDispose + buiType + Constants.sTriesAction);
            Buttons.ForEach(button => button.Controller.Dispose());
        }

        public override void Link(bool isTesting = false)
        {
            onConsole?.Invoke(string.Format(Constants.fmtLinking, Constants.sNavigation, buiType, isTesting));

            foreach (CPLLCSDKExtensionUIButton button in Buttons)
            {
                if (isTesting)
                {
                    button.onConsole += onConsole;
                }
                button.onException += onException;
                // Adds the delegate value held at this moment, so handlers added to
                // onButtonPressed after Link do not reach the buttons, and a null value adds
                // nothing.
                button.onButtonPressed += onButtonPressed;
            }
        }

        public override void establishProperties()
        {
            onConsole?.Invoke(Constants.sDispose + buiType + Constants.sPropertiesTriesAgain);

            foreach (CPLLCSDKExtensionUIButton button in Buttons)
            {
                button?.establishProperties();
            }
        }

        public override void establishAttributes()
        {
            onConsole?.Invoke(Constants.sDispose + buiType + Constants.sAttributesTriesAgain);

            // For three buttons this sets text, uiText and feedback to 1, 2 and 3 and marks all of
            // them active.
            int itemCounter = 1;

            Buttons?.ForEach(button =>
            {
                button.Value.uiText = itemCounter.ToString();
                button.Value.text = itemCounter.ToString();
                button.Value.uiFeedback = itemCounter.ToString();
                button.Value.active = true;
                itemCounter++;
            });
        }

        /// <summary>
        /// Texts are read from owner data keyed by each button's id; an empty value deactivates the
        /// button, which drops it from createUI and initializeUI.
        /// </summary>
        public override void retrieveAttributes()
        {
            onConsole?.Invoke(Constants.sDispose + buiType + Constants.sAttributrsTriesAgain);

            foreach (CPLLCSDKExtensionUIButton button in Buttons)
            {
                button.Value.text = buiOwner.nd.getString(button.Value.id);
                button.Value.uiText = button.Value.text;
                button.Value.uiFeedback = button.Value.text;
                button.Value.active = string.IsNullOrEmpty(button.Value.text) ? false : true;
            }
        }

        public override void establishActions()
        {
            onConsole?.Invoke(Constants.sDispose + buiType + Constants.sActionsTriesAgain + buiType);

            // link buttons
            foreach (CPLLCSDKExtensionUIButton button in Buttons)
            {
                button.establishActions(false, false, false);
            }
        }

        private bool interlockEnabled
        {
            get { return mUI; }
            set { mUI = value; }
        }

        public override void establishEvents(bool usePress = true)
        {
        }

        /// <summary>
        /// Only sets the flag; no events are created for navigation buttons.
        /// </summary>
        public void establishEvents(bool hasActive, bool hasInactive)
        {
            onConsole?.Invoke(Constants.sNavigation + buiType + Constants.sEventTriesAgain);

            interlockEnabled = true;
        }

        public override string createUI(int indent)
        {
            onConsole?.Invoke(Constants.sNavigation + buiType + Constants.sCreateUITriesAgain);

            // build config script
            StringBuilder sb = new StringBuilder();
            foreach (CPLLCSDKExtensionUIButton button in (
                from x in Buttons
                where x.Value.active == true
                select x
                ))
            {
                // hasAction is cleared before each active button builds its script.
                button.Value.hasAction = false;
                sb.Append(button.createUI(indent, false, false));
            }

            return sb.ToString();
        }

        public override void initializeUI()
        {
            onConsole?.Invoke(Constants.sDispose + buiType + Constants.sUserInterfaceTriesAgain);

            foreach (CPLLCSDKExtensionUIButton button in 
                from x in Buttons
                where x.Value.active == true
                select x)
            {
                button.initializeUI();
            }

            uiInitialized = true;
        }

        /// <summary>
        /// Initializes only on the first call; visible and enabled are ignored.
        /// </summary>
        public override void updateUI(bool visible = true, bool enabled = true)
        {
            onConsole?.Invoke(Constants.sDispose + buiType + Constants.sUserInterfaceUpdateTriesAgain);
            if (!uiInitialized)
            {
                initializeUI();
            }
        }
    }
}
