/*
 * Holds the settings of one UI button and has no logic beyond ToString. Every string starts empty
 * rather than null and index starts at zero. hasAction starts true, and hasNavigation,
 * noAttributes, hasStatusIcon and active start false. An object filled only by the openButton,
 * closeButton or stopButton builders therefore still has defined values for the fields those
 * builders leave alone.
 */
using SOLNOTEC.BaseClass;
using System;
using System.Collections.Concurrent;

namespace SOLNOTEC.SDK.Extension
{
    public class CPLLCSDKUIXButton //this is just a parameter container
    {
        private int _index;
        private string _id = string.Empty;
        private string _icon = string.Empty;
        private string _text = string.Empty;
        private string _uiText = string.Empty;
        private string _uiFeedback = string.Empty;
        private string _uiMoving = string.Empty;
        private bool _active;

        /// <summary>
        /// Plain pass-through properties; assigning null to a string replaces its empty default,
        /// and nothing here stops that.
        /// </summary>
        public int index { get => _index; set => _index = value; }
        public string id { get => _id; set => _id = value; }
        public string icon { get => _icon; set => _icon = value; }
        public string text { get => _text; set => _text = value; }
        public string uiText { get => _uiText; set => _uiText = value; }
        public string uiFeedback { get => _uiFeedback; set => _uiFeedback = value; }
        public string uiMoving { get => _uiMoving; set => _uiMoving = value; }
        public bool active { get => _active; set => _active = value; }

        private bool _hasAction = true;
        private String _actionParameters = String.Empty;

        public bool hasAction { get => _hasAction; set => _hasAction = value; }
        public string actionParameters { get => _actionParameters; set => _actionParameters = value; }

        private bool _hasNavigation = false;
        private String _navigation = String.Empty;
        private String _navigationParameters = String.Empty;

        public bool hasNavigation { get => _hasNavigation; set => _hasNavigation = value; }
        public string navigation { get => _navigation; set => _navigation = value; }
        public string navigationParameters { get => _navigationParameters; set => _navigationParameters = value; }

        private bool _noAttributes = false;
        public bool noAttributes { get => _noAttributes; set => _noAttributes = value; }

        private bool _hasStatusIcon = false;
        public bool hasStatusIcon { get => _hasStatusIcon; set => _hasStatusIcon = value; }

        /// <summary>
        /// Writes a one-line summary in which active and hasAction print as True or False; uiText,
        /// uiFeedback, uiMoving and the parameter strings are left out.
        /// </summary>
        public override string ToString()
        {
            return String.Format("idx:{0} id:{1} icon:{2} text:{3} ({4}) navigation:{5} action:{6}", index, id, icon, text, active, navigation, hasAction);
        }

    }
}
