/*
 * Adds boolean settings that choose a device's click, tile-only, order and feedback behaviour, and
 * copies their values onto the device. Each setting is offered only when the matching device
 * prompt flag is on, with a key built from the ID. In list mode the labels start with the title
 * and tile-only is not offered. No properties, actions, events or markup are created, so the UI
 * methods only log and mark the extension initialized.
 */
using Crestron.DeviceDrivers.SDK.EntityModel;
using SOLNOTEC.BaseClass;
using SOLNOTEC.Support;
using System;
using System.Collections.Generic;

namespace SOLNOTEC.SDK.Extension
{
    public class CPLLCSDKExtensionUIPrompts : CPLLCSDKExtensionUIBase
    {
        /// <summary>
        /// Uses no IDs beyond the one passed in.
        /// </summary>
        public const int totalIDs = 0;

        //G L O B A L S

        public CPLLCSDKExtensionUIPrompts(ICPLLCOwner owner, SOLNOTECBaseDevice device, int id, bool isList = false)
        {
            //constructor

            Owner(owner);
            Device(device);
            CoverType(device.coverType);
            ID(id);
            // IsList selects which labels and groups establishAttributes uses.
            IsList(isList);
        }

        public override void Dispose()
        {
            //dispose

            onConsole?.Invoke("Dispose() - " + Title() + " destructor");
        }

        public override void establishProperties()
        {
            //establish properties

            onConsole?.Invoke("establishProperties() - " + Title() + " [Establish Extender Properites]");
        }

        /// <summary>
        /// Keys follow the pattern ttClick{id}; with id 3 they are ttClick3, ttAuto3, ttFeedback3
        /// and ttTile3.
        /// </summary>
        private String getClick()
        {
            return String.Format("ttClick{0:0}", ID());
        }

        private String getAuto()
        {
            return String.Format("ttAuto{0:0}", ID());
        }

        private String getFeedback()
        {
            return String.Format("ttFeedback{0:0}", ID());
        }

        private String getTile()
        {
            return String.Format("ttTile{0:0}", ID());
        }

        public override void establishAttributes()
        {
            //establish attributes

            onConsole?.Invoke("establishAttributes() - " + Title() + " [Establish Extender Attributes]");

            // List mode places click in Setting ID=1, while the other mode uses Setting ID=2 for
            // click and ID=3 for tile; order and feedback use Display ID=1 and ID=2 in both modes.
            if (IsList())
            {
                if (Device().promptClick)
                {
                    Owner().nd.addBoolean(getClick(), Title() + " ?click=true?", "Setting | ID=1", Device().defClick, true, false);
                }

                if (Device().promptAuto)
                {
                    // The order setting always defaults to false, while click, tile and feedback
                    // take the device's defaults.
                    Owner().nd.addBoolean(getAuto(), Title() + " ?order=true?", "Display | ID=1", false, true, false);
                }

                if (Device().promptFeedback)
                {
                    Owner().nd.addBoolean(getFeedback(), Title() + " ?feedback=true?", "Display | ID=2", Device().defFeedback, true, false);
                }
            }
            else
            {
                if (Device().promptClick)
                {
                    Owner().nd.addBoolean(getClick(), "Has Click |  ?click=true?", "Setting | ID=2", Device().defClick, true, false);
                }

                if (Device().promptTileOnly)
                {
                    Owner().nd.addBoolean(getTile(), "Use Tile Only |  ?tile=true?", "Setting | ID=3", Device().defTileOnly, true, false);
                }

                if (Device().promptAuto)
                {
                    Owner().nd.addBoolean(getAuto(), "Show in Order |  ?order=true?", "Display | ID=1", false, true, false);
                }

                if (Device().promptFeedback)
                {
                    Owner().nd.addBoolean(getFeedback(), "Feedback Only |  ?feedback=true?", "Display | ID=2", Device().defFeedback, true, false);
                }
            }
        }

        public override void retrieveAttributes()
        {
            //retrieve atributes

            onConsole?.Invoke("retrieveAttributes() - " + Title() + " [Set Extender Attributes]");

            // Each flag comes from its attribute when the prompt was on, and otherwise from the
            // device default; for example, promptClick false with defClick true gives hasClick
            // true without reading any attribute.
            Device().hasClick = Device().promptClick ? Owner().nd.getBool(getClick()) : Device().defClick;
            Device().hasTileOnly = Device().promptTileOnly ? Owner().nd.getBool(getTile()) : Device().defTileOnly;
            // hasAuto is read from its attribute whatever promptAuto says, with no default
            // fallback.
            Device().hasAuto = Owner().nd.getBool(getAuto());
            Device().useOnlyFeedback = Device().promptFeedback ? Owner().nd.getBool(getFeedback()) : Device().defFeedback;
        }

        public override void establishActions()
        {
            //establish actions

            onConsole?.Invoke("establishActions() - " + Title() + " [List = " + IsList() + "] [Establish Extender Actions]");
        }

        public override void establishEvents()
        {
            //establish events

            onConsole?.Invoke("establishEvents() - " + Title() + " [Establish Extender Events]");
        }

        public override string createUI(Int32 indent)
        {
            //create UI

            onConsole?.Invoke("createUi() - " + Title() + " [Indent = " + indent + "] [Extender UI Management]");

            // Contributes no markup to the owner's UI.
            return string.Empty;
        }

        public override void initializeUI()
        {
            //initialize UI

            onConsole?.Invoke("initializeUi() - " + Title() + " [Extender UI Initialization]");

            Initialized(true);
        }

        public override void updateUI(bool visible = true, bool enabled = true)
        {
            //update UI

            onConsole?.Invoke("updateUi() - " + Title() + " [Update Extender UI]");

            // Lazily marks the extension initialized on the first update; there are no child
            // controls to refresh.
            if (!Initialized())
            {
                initializeUI();
            }
        }
    }
}
