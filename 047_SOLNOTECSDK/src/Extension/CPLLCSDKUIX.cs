/*
 * Builds text for a Crestron-style touch panel page by string concatenation, and holds button data
 * taken from open/close/stop devices. The uiHeader and uiPage* methods return JavaScript
 * fragments. The group, line and attribute helpers return HTML markup with cr-* attributes and
 * CRLF line ends. Each Begin helper has an End partner at the same default indent (12 for control
 * groups, 15 for button groups), so a caller nesting them must pass matching indents to keep the
 * text aligned. The three button factories copy a device's icon, text and flag into a
 * CPLLCSDKUIXButton, with its ui strings passed through cleanIt.
 */
namespace SOLNOTEC.SDK.Extension
{
    public static class CPLLCSDKUIX
    {
        /// <summary>
        /// Only the plain space character is removed; tabs and line breaks stay.
        /// </summary>
        public static string uiRemoveSpaces(string input) { return input.Replace(" ", string.Empty); }
        /// <summary>
        /// TrimEnd strips every trailing lowercase 's', not just one: "Rooms" gives "Room" but
        /// "Glass" gives "Gla", and "ROOMS" is unchanged.
        /// </summary>
        public static string uiSingular(string input) { return input.TrimEnd(new char[] { 's' }); }
        public static string uiHeader(bool home = false, bool room = true)
        {
            // When home and room are equal, both page lines get the same key; home=true, room=true
            // yields two "true:" entries.
            string h = home ? "true" : "false";
            string r = room ? "true" : "false";
            // Every placeholder is filled with a single space, so the page paths come out as
            // "js/pages/solnotec- -true.js" style strings; the flag text itself ("true"/"false")
            // is used as the key name.
            return "js/jquery/jquery.min.js\",\r\n" + string.Format("resourceDename: \"solnotec-{0}\",\r\n", " ") + string.Format("templates: \"{0}/Templates\",\r\n", " ") + string.Format("templateDename: \"solnotec-{0}-templates\",\r\n", " ") + string.Format("{1}: \"js/pages/solnotec-{0}-{1}.js\",\r\n{2}: \"js/pages/solnotec-{0}-{2}.js\",\r\n", " ", h, r) + string.Format("{0}/Themes\");\r\n", " ");
        }
        /// <summary>
        /// Calls that pass click, tile or pin reach this overload; it also writes the script lines
        /// built from those flags.
        /// </summary>
        public static string uiHeader(bool home = false, bool room = true, bool click = false, bool tile = false, bool pin = false)
        {
            // Home or pin pages force both click and tile off, whatever the caller passed.
            if (home || pin)
            {
                click = false;
                tile = false;
            }
            // Tile only survives when click is also on, so after these steps tile is true only for
            // click=true, tile=true, home=false, pin=false.
            if (!click && tile)
                tile = false;
            string h = home ? "true" : "false";
            string r = room ? "true" : "false";
            // After the normalization above, cc is crestron.js in every case except click and tile
            // both true, where it is empty; for example click=true, tile=false gives crestron.js
            // plus the websocket script.
            string cc = !tile ? "js/components/CrComLib/crestron.js" : string.Empty;
            if (!tile && !click)
                cc = "js/components/CrComLib/crestron.js";
            // The websocket script is added only when click is still true after normalization.
            string cs = !click ? string.Empty : "js/components/CrComLib/cwebsocket.wss.js";
            // cc is written before customScriptResources and cs after it; an empty cc or cs leaves
            // only the surrounding quote and comma text.
            return "js/jquery/jquery.min.js\",\r\n" + string.Format("resourceDename: \"solnotec-{0}\",\r\n", " ") + string.Format("templates: \"{0}/Templates\",\r\n", " ") + string.Format("{1}\",\r\ncustomScriptResources: \"{0}/Resources/js/extensions/solnotec-{0}-extensions.js,{0}/{0}.js\",\r\n{2}", " ", cc, cs) + string.Format("\",\r\n{1}: \"js/pages/solnotec-{0}-{1}.js\",\r\n{2}: \"js/pages/solnotec-{0}-{2}.js\",\r\n", " ", h, r) + string.Format("{0}/Themes\");\r\n", " ");
        }
        /// <summary>
        /// The page value is used for both title and name, and the doubled braces are Format
        /// escapes that emit single braces.
        /// </summary>
        public static string uiPageBegin(string page, bool isDefault = false)
        {
            string d = isDefault ? "true" : "false";
            // The result ends with an unfinished "StartupHome = " assignment, so whatever text is
            // appended next becomes its right-hand side.
            return string.Format("CPLLCSDK.Extension.pages.push({{title: \"{1}\", name: \"{1}\", default: {2}}});\r\n", " ", page, d) + string.Format("if (typeof(StartupHome) === \"undefined\") {{ StartupHome = ", " ");
        }
        /// <summary>
        /// For example "Lobby" becomes "Lobby Demo".
        /// </summary>
        public static string uiPageSubTitle(string page) { return page + " Demo"; }
        /// <summary>
        /// The page is written after "CPLLCSDK.Extension." as a property name, and title and
        /// subtitle are placed unescaped inside double-quoted strings in the emitted script.
        /// </summary>
        public static string uiPageBegin(string page, string title) { return string.Format("CPLLCSDK.Extension.{1} = function () {{\r\n", " ", page) + "    $(\".page\").append(\"<div class=\\\"statusbar--title--pages-and-rooms\\\">" + title + "</div>\");\r\n    $(\".js-content-padding\").append(\"<div class=\\\"page-title--pages-and-rooms\\\">" + uiPageSubTitle(page) + "</div>\");\r\n" + string.Format("if (typeof(StartupHome) === \"undefined\") {{ StartupHome = ", " ");
        }
        /// <summary>
        /// The indent is a count of spaces; a negative value makes the string constructor throw
        /// ArgumentOutOfRangeException.
        /// </summary>
        public static string uiControlGroupBegin(int indent = 12) { return new string(' ', indent) + "<div class=\"uiSDK-Container\" cr-id=\"control-groups\">\r\n"; }
        /// <summary>
        /// Same div as the overload above, with a cr-visible attribute built by uiVisible.
        /// </summary>
        public static string uiControlGroupBegin(string visible, int indent = 12) { return new string(' ', indent) + "<div class=\"uiSDK-Container\" cr-id=\"control-groups\" " + uiVisible(visible) + ">\r\n"; }
        public static string uiButtonGroupBegin(int indent = 15) { return new string(' ', indent) + "<div class=\"uiSDK-Buttons\">\r\n"; }
        public static string uiButtonGroupBegin(string visible, int indent = 15) { return new string(' ', indent) + "<div class=\"uiSDK-Buttons\" " + uiVisible(visible) + ">\r\n"; }
        public static string uiButtonGroupEnd(int indent = 15) { return new string(' ', indent) + "</div>\r\n"; }
        public static string uiControlGroupEnd(int indent = 12) { return new string(' ', indent) + "</div>\r\n"; }

        /// <summary>
        /// The tag is left open after a trailing space, so attribute helpers can be appended before
        /// uiEndofLine closes it.
        /// </summary>
        public static string uiBeginOfLine(string command, int indent) { return new string(' ', indent) + "<" + command + " "; }
        public static string uiBeginOfLine(int indent) { return new string(' ', indent) ?? string.Empty; }
        /// <summary>
        /// These helpers emit a backslash before each quote, so the text reads as a quote only once
        /// it sits inside a double-quoted JavaScript string; uiAction, uiButtonAction, uiNavigation
        /// and uiFormat do the same.
        /// </summary>
        public static string uiId(string variable) { return "id=\\\"" + variable + "\\\""; }
        /// <summary>
        /// Icon and the two status helpers wrap the value in braces with no quotes; the remaining
        /// helpers use plain double quotes.
        /// </summary>
        public static string uiIcon(string variable) { return "cr-icon={" + variable + "}"; }
        public static string uiStatus(string variable) { return "cr-status={" + variable + "}"; }
        public static string uiStatusIcon(string variable) { return "cr-status-icon={" + variable + "}"; }
        public static string uiLabel(string variable) { return "cr-label=\"" + variable + "\""; }
        public static string uiValue(string variable) { return "cr-value=\"" + variable + "\""; }
        public static string uiAction(string variable) { return "cr-click=\\\"" + variable + "\\\""; }
        public static string uiActionParameters(string variable) { return "cr-action-parameters=\"" + variable + "\""; }
        public static string uiButtonLabel(string variable) { return "cr-buttonlabel=\"" + variable + "\""; }
        public static string uiButtonAction(string variable) { return "cr-buttonclick=\\\"" + variable + "\\\""; }
        public static string uiVisible(string variable) { return "cr-visible=\"" + variable + "\""; }
        public static string uiNavigation(string variable) { return "cr-pagenav=\\\"" + variable + "\\\""; }
        public static string uiNavigationParameters(string variable) { return "cr-pagenav-parameters=\"" + variable + "\""; }
        public static string uiEnabled(string variable) { return "cr-enabled=\"" + variable + "\""; }
        public static string uiFormat(string variable) { return "cr-format=\\\"" + variable + "\\\""; }

        /// <summary>
        /// With type true the tag is self-closing ("/&gt;"); false gives "&gt;" for a tag that
        /// needs a separate closing tag, such as the group divs.
        /// </summary>
        public static string uiEndofLine(bool type = true) { return (type ? "/" : string.Empty) + ">\r\n"; }
        /// <summary>
        /// The placeholder is filled with a single space, giving " ;" and " ();" lines.
        /// </summary>
        public static string uiPageEnd() { return string.Format("{0};\r\n", " ") + string.Format("{0}();\r\n", " "); }
        public static string uiFooter() { return string.Format("{0}();\r\n", " ") + "}();"; }
        /// <summary>
        /// Only single quotes are removed; double quotes and other characters pass through.
        /// </summary>
        public static string cleanIt(string input) { return input.Replace("'", string.Empty); }

        /// <summary>
        /// Icon and text are copied as given; the three ui strings have single quotes stripped, and
        /// active follows hasOpen.
        /// </summary>
        public static CPLLCSDKUIXButton openButton(SOLNOTEC.BaseClass.SOLNOTECBaseDeviceOpenCloseStop device)
        {
            return new CPLLCSDKUIXButton()
            {
                icon = device.iconOpen,
                text = device.textOpen,
                uiText = cleanIt(device.uiOpen),
                uiFeedback = cleanIt(device.uiOpenFeedback),
                uiMoving = cleanIt(device.uiClosing),
                active = device.hasOpen
            };
        }
        public static CPLLCSDKUIXButton closeButton(SOLNOTEC.BaseClass.SOLNOTECBaseDeviceOpenCloseStop device)
        {
            return new CPLLCSDKUIXButton()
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
        /// The stop button uses the device's uiStop text for its label, its feedback and its moving
        /// state alike.
        /// </summary>
        public static CPLLCSDKUIXButton stopButton(SOLNOTEC.BaseClass.SOLNOTECBaseDeviceOpenCloseStop device)
        {
            return new CPLLCSDKUIXButton()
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
    /// Data holder for one panel button; every property is a plain get/set over the fields below,
    /// with no checks.
    /// </summary>
    public class CPLLCSDKUIXButton
    {
        public CPLLCSDKUIXButton() { }
        private string _id = string.Empty;
        private string _icon = string.Empty;
        private string _text = string.Empty;
        private string _uiText = string.Empty;
        private string _uiFeedback = string.Empty;
        private string _uiMoving = string.Empty;
        private string _actionParameters = string.Empty;
        private string _navigation = string.Empty;
        private string _navigationParameters = string.Empty;

        /// <summary>
        /// Defaults: buttons have an action but no navigation, are inactive, and all strings start
        /// empty with index 0.
        /// </summary>
        private bool _hasAction = true;
        private bool _hasNavigation = false;
        private bool _active = false;
        private bool _noAttributes = false;
        private bool _hasStatusIcon = false;
        private int _index = 0;

        public int index { get { return _index; } set { _index = value; } }
        public string id { get { return _id; } set { _id = value; } }
        public string icon { get { return _icon; } set { _icon = value; } }
        public string text { get { return _text; } set { _text = value; } }
        public string uiText { get { return _uiText; } set { _uiText = value; } }
        public string uiFeedback { get { return _uiFeedback; } set { _uiFeedback = value; } }
        public string uiMoving { get { return _uiMoving; } set { _uiMoving = value; } }
        public bool active { get { return _active; } set { _active = value; } }
        public bool hasAction { get { return _hasAction; } set { _hasAction = value; } }
        public string actionParameters { get { return _actionParameters; } set { _actionParameters = value; } }
        public bool hasNavigation { get { return _hasNavigation; } set { _hasNavigation = value; } }
        public string navigation { get { return _navigation; } set { _navigation = value; } }
        public string navigationParameters { get { return _navigationParameters; } set { _navigationParameters = value; } }
        public bool noAttributes { get { return _noAttributes; } set { _noAttributes = value; } }
        public bool hasStatusIcon { get { return _hasStatusIcon; } set { _hasStatusIcon = value; } }

        /// <summary>
        /// Joins the values with slashes, and bools print as "True"/"False"; for example index 2,
        /// id "b1", empty icon, text "Open", active, no navigation, hasAction gives
        /// "2/b1//Open/True//True".
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0}/{1}/{2}/{3}/{4}/{5}/{6}", index, id, icon, text, active, navigation, hasAction);
        }
    }
}
