/*
 * Holds the settings for one UIX button as a plain mutable container, with no behaviour beyond its
 * properties and ToString; the UIX helpers fill these fields when they build buttons from a
 * device.
 */
using System;

namespace SOLNOTEC.SDK.Extension
{
    /// <summary>
    /// Class extends the basic UIX2 Button class to add methods necessary for the standard UIX Framework we use.
    /// merely a container
    /// </summary>
    public class CPLLCSDKUIXButton
    {
        public CPLLCSDKUIXButton() { }
        private int _index;
        /// <summary>
        /// String fields start empty rather than null, so callers can join them into markup without
        /// null checks.
        /// </summary>
        private string _id = string.Empty;
        private string _icon = string.Empty;
        private string _text = string.Empty;
        private string _uiText = string.Empty;
        private string _uiFeedback = string.Empty;
        private string _uiMoving = string.Empty;
        private bool _active = false;
        /// <summary>
        /// hasAction is the only flag that defaults to true; every other flag starts false.
        /// </summary>
        private bool _hasAction = true;
        private string _actionParameters = String.Empty;
        private bool _hasNavigation = false;
        private string _navigation = String.Empty;
        private string _navigationParameters = String.Empty;
        private bool _noAttributes = false;
        private bool _hasStatusIcon = false;
        public int index { get => _index; set => _index = value; }
        public string id { get => _id; set => _id = value; }
        public string icon { get => _icon; set => _icon = value; }
        public string text { get => _text; set => _text = value; }
        public string uiText { get => _uiText; set => _uiText = value; }
        public string uiFeedback { get => _uiFeedback; set => _uiFeedback = value; }
        public string uiMoving { get => _uiMoving; set => _uiMoving = value; }
        public bool active { get => _active; set => _active = value; }
        public bool hasAction { get => _hasAction; set => _hasAction = value; }
        public string actionParameters { get => _actionParameters; set => _actionParameters = value; }

        public bool hasNavigation { get => _hasNavigation; set => _hasNavigation = value; }
        public string navigation { get => _navigation; set => _navigation = value; }
        public string navigationParameters { get => _navigationParameters; set => _navigationParameters = value; }

        public bool noAttributes { get => _noAttributes; set => _noAttributes = value; }
        public bool hasStatusIcon { get => _hasStatusIcon; set => _hasStatusIcon = value; }

        /// <summary>
        /// Create a human readable view of the class
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Shows index, id, icon, text, active and navigation, and ends with hasAction, not
            // actionParameters: index 2, id "b", icon "X", text "Open", active true, empty
            // navigation and hasAction true give "2[b]<X: [Open]> is True go to () with (True)".
            return string.Format("{0}[{1}]<{2}: [{3}]> is {4} go to ({5}) with ({6})", index, id, icon, text, active, navigation, hasAction);
        }
    }
}
