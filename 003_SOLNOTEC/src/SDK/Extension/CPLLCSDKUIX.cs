/*
 * Builds UIX markup as plain strings that callers join into a page: page and header wrappers,
 * indented group containers, element openers, attribute snippets and line endings. An element is
 * usually built from uiBeginOfLine, then any number of attribute helpers, then uiEndofLine; most
 * attribute helpers end in a space so they can be chained. Several helpers open tags they do not
 * close, so the caller must match each begin helper with its end helper. Values are written
 * between double quotes exactly as given, with no escaping. The three button factories copy a
 * device's open, close and stop texts into CPLLCSDKUIXButton containers.
 */
using System;
using SOLNOTEC.BaseClass;

namespace SOLNOTEC.SDK.Extension
{
    /// <summary>
    /// Series of static functions to simplify the construction of consistent UI
    /// </summary>
    public static class CPLLCSDKUIX
    {
        /// <summary>
        /// Removes only the space character; tabs and other whitespace stay, and a null input
        /// throws.
        /// </summary>
        public static string uiRemoveSpaces(string input)
        {
            return input.Replace(" ", String.Empty);
        }

        /// <summary>
        /// Strips every trailing lowercase 's', not just one, so "Blinds" gives "Blind" and "Ss"
        /// gives "S"; an uppercase 'S' is kept.
        /// </summary>
        public static string uiSingular(string input)
        {
            return input.TrimEnd('s');
        }

        public static string uiHeader(bool home = false, bool room = true)
        {
            string home_visibility = (home) ? "!" : "\"!$";
            string room_visibility = (room) ? "!" : "\"!$";
            var uix = "<div class=\"sgd-text@1.1 sgd-padding-top@1.0\">";
            uix = uix + string.Format("<div @align=\"Left\" @visible=\"{0}\">", " ");
            uix = uix + string.Format("<Button @visible=\"{0}\" @action=\"!$Home\">Back to Home</Button>", " ");
            uix = uix + string.Format("<Button @visible=\"{0}\" @action=\"!$Room\">Back to Room</Button>", " ");
            uix = uix + string.Format("<Button @visible=\"{0}{1}{2}\" @action=\"!$System\">System Settings</Button>", " ", home_visibility, room_visibility);
            uix = uix + string.Format("</div>", " ");
            return uix;
        }

        public static string uiHeader(bool home = false, bool room = true, bool click = false, bool tile = false, bool pin = false)
        {
            if (home || pin)
            {
                click = false;
                tile = false;
            }
            if (!click && tile)
            {
                tile = false;
            }
            string home_visibility = (home) ? "!" : "\"!$";
            string room_visibility = (room) ? "!" : "\"!$";
            string tile_mode = (!tile) ? "!" : string.Empty;
            string click_mode = (click) ? "!deviceMode" : string.Empty;
            var uix = "<div class=\"sgd-text@1.1 sgd-padding-top@1.0\">";
            uix = uix + string.Format("<div @align=\"Left\" @visible=\"{0}\">", " ");
            uix = uix + string.Format("<Button @visible=\"{0}\" @action=\"!$Home\">Back to Home</Button>", " ");
            uix = uix + string.Format("<Button @visible=\"{0}{1}{2}\" @action=\"!$Room\">Back to Room</Button>", " ", tile_mode, click_mode);
            uix = uix + string.Format("<Button @visible=\"{0}{1}{2}\" @action=\"!$System\">System Settings</Button>", " ", home_visibility, room_visibility);
            uix = uix + string.Format("</div>", " ");
            return uix;
        }

        public static string uiPageBegin(string page, bool isDefault = false)
        {
            string startValue = (isDefault) ? "!" : "\"!$"; 
            return string.Format("<Page @id=\"11\" @visible=\"!$page{0}\" @action=\"!LaunchPopOver\" @message=\"{1}\" @value=\"{2}\"><div class=\"sgd-text@1.1 sgd-padding-top@1.0\">", " ", page, startValue) + string.Format("<div class=\"sgd-text@1.13 sgd-color@neutral5\"", " ");
        }

        /// <summary>
        /// Puts the text first, closes the enclosing element, then opens a heading div that the
        /// caller must close.
        /// </summary>
        public static string uiPageSubTitle(string page)
        {
            return page + "</div><div class=\"cmn-h4 cmn-color@neutral7 cmn-gutter-t@xl cmn-width@100%\">";
        }

        public static string uiPageBegin(string page, string title)
        {
            // The subtitle and its closing tag are written inline. The trailing div is again left
            // open for the caller.
            return string.Format("<Page @id=\"11\" @visible=\"!$page{0}\" @action=\"!LaunchPopOver\" @message=\"{1}", " ", page) + "\" @value=\"!" + title + "\">" + uiPageSubTitle(title) + "</div>" + string.Format("<div class=\"sgd-text@1.13 sgd-color@neutral5\"", " ");
        }

        /// <summary>
        /// The indentation is indent spaces, and a negative indent throws. Begin and end helpers
        /// share the same defaults (12 for control groups, 15 for button groups), so a pair called
        /// without arguments lines up.
        /// </summary>
        public static string uiControlGroupBegin(int indent = 12)
        {
            return new string(' ', indent) + "<div class=\"ctl-group\">";
        }

        /// <summary>
        /// uiVisible leaves a trailing space, so this tag has a space before its '&gt;'.
        /// </summary>
        public static string uiControlGroupBegin(string visible, int indent = 12)
        {
            return new string(' ', indent) + "<div class=\"ctl-group\" " + uiVisible(visible) + ">";
        }

        public static string uiButtonGroupBegin(int indent = 15)
        {
            return new string(' ', indent) + "<div class=\"btn-grp\">";
        }

        public static string uiButtonGroupBegin(string visible, int indent = 15)
        {
            return new string(' ', indent) + "<div class=\"btn-grp\" " + uiVisible(visible) + ">";
        }

        public static string uiButtonGroupEnd(int indent = 15)
        {
            return new string(' ', indent) + "</div>";
        }

        public static string uiControlGroupEnd(int indent = 12)
        {
            return new string(' ', indent) + "</div>";
        }

        /// <summary>
        /// Leaves the start tag open with a trailing space so attribute helpers can follow;
        /// uiEndofLine then closes it.
        /// </summary>
        public static string uiBeginOfLine(string command, int indent)
        {
            return String.Format("{0}<{1} ", new string(' ', indent), command);
        }

        public static string uiBeginOfLine(int indent)
        {
            return new string(' ', indent) + String.Empty;
        }

        public static string uiNewLine(int indent)
        {
            return "\n" + new string(' ', indent);
        }

        /// <summary>
        /// The value is inserted exactly as given, so it must not contain a double quote.
        /// </summary>
        public static string uiId(string variable)
        {
            return "@id=\"" + variable + "\" ";
        }

        /// <summary>
        /// Unlike most helpers, uiIcon, uiStatus and uiStatusIcon add no trailing space, so the
        /// next attribute needs its own separator.
        /// </summary>
        public static string uiIcon(string variable)
        {
            return "@icon=\"" + variable + "\"";
        }

        public static string uiStatus(string variable)
        {
            return "@status=\"" + variable + "\"";
        }

        public static string uiStatusIcon(string variable)
        {
            return "@statusIcon=\"" + variable + "\"";
        }

        public static string uiLabel(string variable)
        {
            return "@label=\"" + variable + "\" ";
        }

        public static string uiSecondaryLabel(string variable)
        {
            return "@secondaryLabel=\"" + variable + "\" ";
        }

        public static string uiValue(string variable)
        {
            return "@value=\"" + variable + "\" ";
        }

        public static string uiToggleValue(string variable)
        {
            return "@toggle=\"" + variable + "\" ";
        }

        public static string uiSliderValue(string variable)
        {
            return "@slider=\"" + variable + "\" ";
        }

        public static string uititle(string variable)
        {
            return "@title=\"" + variable + "\" ";
        }

        public static string uiLine1Label(string variable)
        {
            return "@line1Label=\"" + variable + "\" ";
        }

        public static string uiLine2Label(string variable)
        {
            return "@line2Label=\"" + variable + "\" ";
        }

        public static string uiLine3Labe(string variable)
        {
            return "@line3Label=\"" + variable + "\" ";
        }

        public static string uiAction(string variable)
        {
            return "@action=\"" + variable + "\" ";
        }

        public static string uiActionParameters(string variable)
        {
            return "@value=\"" + variable + "\" ";
        }

        public static string uiButtonLabel(string variable)
        {
            return "@children=\"" + variable + "\" ";
        }

        public static string uiButtonAction(string variable)
        {
            return "@action=\"" + variable + "\" ";
        }

        public static string uiVisible(string variable)
        {
            return "@visible=\"" + variable + "\" ";
        }

        public static string uiNavigation(string variable)
        {
            return "@navigation=\"" + variable + "\" ";
        }

        public static string uiNavigationParameters(string variable)
        {
            return "@message=\"" + variable + "\" ";
        }

        public static string uiEnabled(string variable)
        {
            return "@enabled=\"" + variable + "\" ";
        }

        public static string uiFormat(string variable)
        {
            return "@format=\"" + variable + "\" ";
        }

        /// <summary>
        /// With type true the element closes itself; with false only the newline is added, for a
        /// tag that other text has already closed.
        /// </summary>
        public static string uiEndofLine(bool type = true)
        {
            return (type ? "/>" : string.Empty) + "\n";
        }

        /// <summary>
        /// Emits two spacer line breaks, then closes one div and the Page element that uiPageBegin
        /// opened.
        /// </summary>
        public static string uiPageEnd()
        {
            return String.Format("<br @id=spacer_{0}/>", " ") + String.Format("<br @id=spacer_{0}/></div></Page>", " ");
        }

        public static string uiFooter()
        {
            return String.Format("<br @id=spacer_{0}/>", " ") + "</div>";
        }

        /// <summary>
        /// Removes every occurrence of "_intro_" anywhere in the text, not only at the start.
        /// </summary>
        public static string cleanIt(string input)
        {
            return input.Replace("_intro_", string.Empty);
        }
        
        /// <summary>
        /// The open button's moving text comes from the device's closing text, and closeButton's
        /// comes from its opening text. Icon and text are copied without cleanIt, and active copies
        /// the device's matching has flag.
        /// </summary>
        public static CPLLCSDKUIXButton openButton(SOLNOTECBaseDeviceOpenCloseStop device)
        {
            return new CPLLCSDKUIXButton() { icon = device.iconOpen, text = device.textOpen, uiText = cleanIt(device.uiOpen), uiFeedback = cleanIt(device.uiOpenFeedback), uiMoving = cleanIt(device.uiClosing), active = device.hasOpen };
        }

        public static CPLLCSDKUIXButton closeButton(SOLNOTECBaseDeviceOpenCloseStop device)
        {
            return new CPLLCSDKUIXButton() { icon = device.iconClose, text = device.textClose, uiText = cleanIt(device.uiClose), uiFeedback = cleanIt(device.uiCloseFeedback), uiMoving = cleanIt(device.uiOpening), active = device.hasClose };
        }

        public static CPLLCSDKUIXButton stopButton(SOLNOTECBaseDeviceOpenCloseStop device)
        {
            // Uses the device's stop text both as uiText and as the moving text.
            return new CPLLCSDKUIXButton() { icon = device.iconStop, text = device.textStop, uiText = cleanIt(device.uiStop), uiFeedback = cleanIt(device.uiStopFeedback), uiMoving = cleanIt(device.uiStop), active = device.hasStop };
        }
    }
}
