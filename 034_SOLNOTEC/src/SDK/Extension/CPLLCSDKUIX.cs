/*
 * Builds the text of a UI program by joining fixed string fragments, and fills button records from
 * open/close/stop device settings. A program is put together in order, as Extension.createUI does:
 * uiHeader, then uiPageBegin, then the rows of the page, then uiPageEnd and uiFooter. Rows are
 * wrapped in matching group Begin/End calls and built from uiBeginOfLine, the attribute helpers
 * and uiEndofLine. Every formatted fragment takes Name with its spaces removed, so all parts of
 * one program share one identifier. CPLLCSDKUIXButton is the record a button row is built from.
 */
using System;
using SOLNOTEC.BaseClass;

namespace SOLNOTEC.SDK.Extension
{
    public static partial class CPLLCSDKUIX
    {

        //SOLNOTEC BUTTON BASIC DEFINITION
        //id - index
        //icon - Symbolic references to SVG icons that are stored in web page....(i.e. dining)
        //text - html text
        //uiText - command text for button action
        //uiFeedback - command text for button status
        //uiMoving - command text for button moving status
        //active - is the button active
        //navigation - command to host out the secondary page
        //navigationParameters - command to host parameters for the secondary page
        //hasNavigation - wheter or not to use the host page navigation parameters of secondary page
        //hasAction - if the given item has associated action or not
        //actionParameters - selection items


        public static string uiRemoveSpaces(string input)
        {
            // Removes only the plain space character; tabs and other whitespace stay. Used to turn
            // the device Name into an identifier, so "SOLNOTEC SDK License Manager" becomes
            // "SOLNOTECSDKLicenseManager".
            return input.Replace(@" ", string.Empty);

        }

        /// <summary>
        /// TrimEnd removes every trailing 's', not just one. So "Lights" becomes "Light", and "ss"
        /// becomes an empty string.
        /// </summary>
        public static string uiSingular(string input)
        {
            return input.TrimEnd('s');
        }

        /// <summary>
        /// Simple header: home and room become "yes"/"no" flags in UiInitialize. It has no click,
        /// tile or close-screen handling; the five-flag overload below adds that.
        /// </summary>
        public static string uiHeader(bool home = false, bool room = true)
        {

            string iniHome = home ? "yes" : "no";
            string iniRoom = room ? "yes" : "no";

            return UIOpen +
                   string.Format(UIName, uiRemoveSpaces(Name)) +
                   string.Format(UiVersion, uiRemoveSpaces(Name)) +
                   string.Format(UiMain, uiRemoveSpaces(Name)) +
                   string.Format(UiInitialize, uiRemoveSpaces(Name), iniHome, iniRoom) +
                   string.Format(UIInterface, uiRemoveSpaces(Name));
        }

        /// <summary>
        /// Header with click/tile handling. Example: home=false, pin=false, click=true, tile=true
        /// keeps tile, so there is no close-screen fragment and the click timeout is included. With
        /// click=false and tile=true, tile is cleared first, so the close-screen fragment is
        /// included and the timeout is left out.
        /// </summary>
        public static string uiHeader(bool home = false, bool room = true, bool click = false, bool tile = false,
            bool pin = false)
        {
            // Home and pin screens override click and tile behaviour, so both are switched off
            // before any fragment is chosen.
            if (home || pin)
            {
                click = false;
                tile = false;
            }

            // A tile-only screen is only allowed together with click, so tile alone is dropped.
            if (!click && tile) tile = false;

            string iniHome = home ? "yes" : "no";
            string iniRoom = room ? "yes" : "no";
            // The close-screen fragment is left out only when the tile layout survived the checks
            // above.
            string iniClose = !tile ? UiCloseScreen : string.Empty;
            if (!tile && !click) iniClose = UiCloseScreen;
            // The timeout fragment goes into UiClickTile only for click screens; otherwise an
            // empty string fills that format slot.
            string iniTimeout = !click? string.Empty : UiClickTimeOut;
            

            return UIOpen +
                   string.Format(UIName, uiRemoveSpaces(Name)) +
                   string.Format(UiVersion, uiRemoveSpaces(Name)) +
                   string.Format(UiClickTile, uiRemoveSpaces(Name), iniClose, iniTimeout) +
                   string.Format(UiClickInitialize, uiRemoveSpaces(Name), iniHome, iniRoom) +
                   string.Format(UIInterface, uiRemoveSpaces(Name));
        }

        /// <summary>
        /// Opens a page and marks it as the default page ("yes") or not ("no"). The page title
        /// fragment always follows.
        /// </summary>
        public static string uiPageBegin(string page, bool isDefault = false)
        {
            string def = isDefault ? "yes" : "no";
            return string.Format(UiPageBegin, uiRemoveSpaces(Name), page, def) +
                   string.Format(UiPageTitle, uiRemoveSpaces(Name));
        }

        public static string uiPageSubTitle(string page)
        {
            return page + "ID";
        }
        /// <summary>
        /// Titled page variant: the visible title sits between the UiPageTitle* fragments, followed
        /// by a sub-title id made from the page name. For example, "Main" gives "MainID".
        /// </summary>
        public static string uiPageBegin(string page, string title)
        {
            return string.Format(UiPageBeginTitle, uiRemoveSpaces(Name), page) +
                   UiPageTitleIni +
                   title +
                   UiPageTitleMid +
                   uiPageSubTitle(page) +
                   UiPageTitleEnd +
                   string.Format(UiPageTitle, uiRemoveSpaces(Name));
        }

        /// <summary>
        /// Each group helper prefixes its fragment with indent spaces. Controls default to 12 and
        /// buttons to 15, so a Begin and its End line up when called with the same indent.
        /// </summary>
        public static string uiControlGroupBegin(int indent = 12)
        {
            return new string(' ', indent) +
                   UiControlGroupBegin;
        }
        /// <summary>
        /// Conditional group: the visibility attribute is placed between the opening and closing
        /// fragments, so the group shows only when the named variable allows it.
        /// </summary>
        public static string uiControlGroupBegin(string visible, int indent = 12)
        {
            return new string(' ', indent) +
                   UiControlGroupBeginIfIni +
                   uiVisible(visible) +
                   UiControlGroupBeginFini;
        }

        public static string uiButtonGroupBegin(int indent = 15)
        {
            return new string(' ', indent) +
                   UiButtonGroupBegin;
        }
        /// <summary>
        /// Reuses UiControlGroupBeginFini as its closing fragment, so button and control groups end
        /// their opening tag the same way.
        /// </summary>
        public static string uiButtonGroupBegin(string visible, int indent = 15)
        {
            return new string(' ', indent) +
                   UiButtonGroupBeginIfIni +
                   uiVisible(visible) +
                   UiControlGroupBeginFini;
        }
        public static string uiButtonGroupEnd(int indent = 15)
        {
            return new string(' ', indent) +
                   UiButtonGroupEnd;
        }

        public static string uiControlGroupEnd(int indent = 12)
        {
            return new string(' ', indent) +
                   UiControlGroupEnd;
        }

        /// <summary>
        /// Starts a row: indentation, the line opener, the command text, then the space-free Name
        /// appended directly. For example, command "Btn" gives "Btn" + Name with no separator.
        /// </summary>
        public static string uiBeginOfLine( string command, int indent)
        {
            return new string ( ' ', indent) + 
                    UiBeginOfLine +
                    command +
                    uiRemoveSpaces(Name);
        }

        /// <summary>
        /// Returns only indentation. A negative indent makes the string constructor throw
        /// ArgumentOutOfRangeException.
        /// </summary>
        public static string uiBeginOfLine(int indent)
        {
            return new string (' ',indent) ?? string.Empty;
        }

        /// <summary>
        /// The attribute helpers all have the same shape: a fixed prefix constant, the caller's
        /// value, then a terminator. UiOpeningQuotes, UiClosingQuotes or UiClosingTag is the only
        /// difference between them, so the value is inserted as-is, without escaping.
        /// </summary>
        public static string uiId(string variable)
        {
            return UiId + variable + UiOpeningQuotes;
        }

        public static string uiIcon(string variable)
        {
            return UiIcon + variable + UiClosingTag;
        }

        public static string uiStatus(string variable)
        {
            return UiIsOn + variable + UiClosingTag;
        }

        public static string uiStatusIcon(string variable)
        {
            return UiIsIcon + variable + UiClosingTag;
        }

        public static string uiLabel(string variable)
        {
            return UiLabel + variable + UiClosingQuotes;
        }

        public static string uiValue(string variable)
        {
            return UiValue + variable + UiClosingQuotes;
        }

        public static string uiAction(string variable)
        {
            return UiHasAction + variable + UiOpeningQuotes;
        }

        public static string uiActionParameters(string variable)
        {
            return UiHasActionParameters + variable + UiClosingQuotes;
        }

        public static string uiButtonLabel(string variable)
        {
            return UiButtonLabel + variable + UiClosingQuotes;
        }
        public static string uiButtonAction(string variable)
        {
            return UiButtonHasAction + variable + UiOpeningQuotes;
        }

        public static string uiVisible(string variable)
        {
            return UiIsVisible + variable + UiClosingQuotes;
        }

        public static string uiNavigation(string variable)
        {
            return UiHasNavigation + variable + UiOpeningQuotes;
        }

        public static string uiNavigationParameters(string variable)
        {
            return UiHasNavigationParameters + variable + UiClosingQuotes;
        }

        public static string uiEnabled(string variable)
        {
            return UiIsEnabled + variable + UiClosingQuotes;
        }

        public static string uiFormat(string variable)
        {
            return UiActionParameter + variable + UiOpeningQuotes;
        }

        /// <summary>
        /// When type is true, UiEndOfLineIni comes before UiEndOfLine. When false, only UiEndOfLine
        /// is returned.
        /// </summary>
        public static string uiEndofLine(bool type = true)
        {
            return (type ? UiEndOfLineIni : string.Empty) + UiEndOfLine;
        }
        /// <summary>
        /// Page closing uses two formatted fragments, both keyed by the space-free Name.
        /// </summary>
        public static string uiPageEnd()
        {
            return 
            string.Format(UiPageEnd, uiRemoveSpaces(Name)) +
             string.Format(UiPageEnd2, uiRemoveSpaces(Name));
        }

        public static string uiFooter()
        {
            return
            string.Format(UiFooter, uiRemoveSpaces(Name)) +
            UIClose;
        }

        /// <summary>
        /// Removes every backslash from the command texts taken from the device before they are
        /// embedded in the UI text.
        /// </summary>
        public static string cleanIt(string input)
        {
            return input.Replace(@"\", string.Empty);
        }

        /// <summary>
        /// The open button copies the device's open icon, text, command, feedback and active flag.
        /// Other fields keep the record's defaults, so hasAction stays true.
        /// </summary>
        public static CPLLCSDKUIXButton openButton (SOLNOTECBaseDeviceOpenCloseStop device)
        {
            return new CPLLCSDKUIXButton
            {
                icon =device.iconOpen,
                text = device.textOpen,
                uiText = cleanIt ( device.uiOpen ),
                uiFeedback = cleanIt ( device.uiOpenFeedback),
                uiMoving = cleanIt ( device.uiClosing ),
                active = device.hasOpen
            };
        }

        public static CPLLCSDKUIXButton closeButton(SOLNOTECBaseDeviceOpenCloseStop device)
        {
            return new CPLLCSDKUIXButton
            {
                icon = device.iconClose,
                text = device.textClose,
                uiText = cleanIt(device.uiClose),
                uiFeedback = cleanIt(device.uiCloseFeedback),
                uiMoving = cleanIt(device.uiOpening),
                active = device.hasClose
            };
        }

        /// <summary>
        /// A stop command has no separate feedback or moving text, so uiStop is used for all three
        /// command fields.
        /// </summary>
        public static CPLLCSDKUIXButton stopButton(SOLNOTECBaseDeviceOpenCloseStop device)
        {
            return new CPLLCSDKUIXButton
            {
                icon = device.iconStop,
                text = device.textStop,
                uiText = cleanIt(device.uiStop),
                uiFeedback = cleanIt(device.uiStop),
                uiMoving = cleanIt(device.uiStop),
                active = device.hasStop
            };
        }
    }

    /// <summary>
    /// Plain mutable record for one UI button. Every string starts empty, and only hasAction
    /// defaults to true. The documented meaning of each field is listed in the comment block at the
    /// top of CPLLCSDKUIX.
    /// </summary>
    public class CPLLCSDKUIXButton
    {
        private int _index = 0;
        private string _id = string.Empty;
        private string _icon = string.Empty;
        private string _text = string.Empty;
        private string _uiText = string.Empty;
        private string _uiFeedback = string.Empty;
        private string _uiMoving = string.Empty;
        private bool _active;
        private bool _hasAction = true;
        private string _actionParameters = string.Empty;
        private bool _hasNavigation;
        private string _navigation = string.Empty;
        private string _navigationParameters = string.Empty;
        private bool _noAttributes = false;
        private bool _hasStatusIcon = false;
        public int index
        {
            get { return (_index); }
            set { _index = value; }
        }
        public string id
        {
            get { return (_id); }
            set { _id = value; }
        }
        public string icon
        {
            get { return (_icon); }
            set { _icon = value; }
        }
        public string text
        {
            get { return (_text); }
            set { _text = value; }
        }
        public string uiText
        {
            get { return (_uiText); }
            set { _uiText = value; }
        }
        public string uiFeedback
        {
            get { return (_uiFeedback); }
            set { _uiFeedback = value; }
        }
        public string uiMoving
        {
            get { return (_uiMoving); }
            set { _uiMoving = value; }
        }
        public bool active
        {
            get { return (_active); }
            set { _active = value; }
        }
        public bool hasAction
        {
            get { return (_hasAction); }
            set { _hasAction = value; }
        }
        public string actionParameters
        {
            get { return (_actionParameters); }
            set { _actionParameters = value; }
        }

        public bool hasNavigation
        {
            get { return (_hasNavigation); }
            set { _hasNavigation = value; }
        }
        public string navigation
        {
            get { return (_navigation); }
            set { _navigation = value; }
        }
        public string navigationParameters
        {
            get { return (_navigationParameters); }
            set { _navigationParameters = value; }
        }

        public bool noAttributes
        {
            get { return (_noAttributes); }
            set { _noAttributes = value; }
        }

        public bool hasStatusIcon
        {
            get { return (_hasStatusIcon); }
            set { _hasStatusIcon = value; }
        }

        /// <summary>
        /// Gives a one-line summary for console output. It covers only index, id, icon, text,
        /// active, navigation and hasAction; the ui command texts and parameters are left out.
        /// </summary>
        public override string ToString()
        {
            return string.Format ( "Ndx {0} Id {1} Icon {2} text {3} Act {4} Nav {5} hAct {6}", index , id , icon , text , active , navigation , hasAction );
        }
        }
    }
