/*
 * Builds the extension's XML UI definition as plain strings. A full definition is concatenated in
 * order: uiHeader opens the document and its layouts, uiPageBegin opens a layout and its controls,
 * and control and button groups nest inside. Element lines come from uiBeginOfLine, then attribute
 * helpers, then uiEndofLine. uiPageEnd and uiFooter close what was opened. Most attribute helpers
 * wrap their argument in braces to form a binding, while command: and show: helpers write it
 * literally. The three button factories copy one device's open, close or stop fields into a
 * CPLLCSDKUIXButton.
 */
using SOLNOTEC.BaseClass;

namespace SOLNOTEC.SDK.Extension
{
    /*
     *  SOLNOTEC SDK UIX
     *  
     *  This contains ALL the UI building-blocks for UIX
     *  
     *  
     */
    public static class CPLLCSDKUIX
    {
        public static string uiRemoveSpaces(string input)
        {
            // Removes only the space character; tabs and other whitespace stay.
            return input.Replace(" ", "");
        }

        public static string uiSingular(string input)
        {
            // TrimEnd removes every trailing lowercase s, not just one: "Shades" gives "Shade",
            // and "Blindss" gives "Blind".
            return input.TrimEnd('s');
        }

        public static string uiHeader(bool home = false, bool room = true)
        {
            // The values are the literal strings #true and #false. In the interpolated text below,
            // doubled braces come out single, so the tile binds icon to {mainIcon}, status to
            // {mainStatus} and secondaryicon to {secIcon}; this overload always writes the toggle
            // command action.
            string showHome = home ? "#true" : "#false";
            string showRm = room ? "#true" : "#false";

            return
                "<?xml version=\"1.0\" encoding=\"UTF-8\" ?>\r\n" +
                "<uidefinition xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"\n\r" +
                               $"{" ",3}xsi:noNamespaceSchemaLocation=\"https://prd-use-rad-assets.azurewebsites.net/ExtensionsSchemaDefinition_v1_0.xsd\" >\r\n" +
                               $"{" ",3}<version ver=\"1.0\" />\r\n" +
                               $"{" ",3}<tile icon=\"{{mainIcon}}\"  status=\"{{mainStatus}}\" action=\"command:toggle\"\r\n" +
                               $"{" ",6}showinhomepage=\"{showHome}\" showinroompage=\"{showRm}\" secondaryicon=\"{{secIcon}}\"/>\r\n" +
                               $"{" ",3}<layouts>\r\n";
        }

        public static string uiHeader(bool home = false, bool room = true, bool click = false, bool tile = false, bool pin = false)
        {
            // Home or pin clears click and tile, and tile survives only when click is set. Traced:
            // click and tile true give the toggle action and no navigation; click alone gives both
            // navigation to MainPage and the toggle action; home true gives navigation only.
            if ((home == true) | (pin == true))
            {
                click = false;
                tile = false;
            }
            if (click == false)
            {
                if (tile == true)
                    tile = false;
            }

            string showHome = home ? "#true" : "#false";
            string showRm = room ? "#true" : "#false";
            // nav stays empty only when tile ends true.
            string nav = "";
            if (tile == false)
                nav = "navigation=\"show:MainPage\"";
            if ((tile == false) && (click == false))
                nav = "navigation=\"show:MainPage\"";

            string act = click ? "action=\"command:toggle\"" : "";

            return
                "<?xml version=\"1.0\" encoding=\"UTF-8\" ?>\r\n" +
                "<uidefinition xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"\n\r" +
                               $"{" ",3}xsi:noNamespaceSchemaLocation=\"https://prd-use-rad-assets.azurewebsites.net/ExtensionsSchemaDefinition.xsd\" >\r\n" +
                               $"{" ",3}<version ver=\"2.0\" />\r\n" +
                               $"{" ",3}<tile icon=\"{{mainIcon}}\"  status=\"{{mainStatus}}\" {nav}  {act} \r\n" +
                               $"{" ",6}showinhomepage=\"{showHome}\" showinroompage=\"{showRm}\"  secondaryicon=\"{{secIcon}}\" />\r\n" +
                               $"{" ",3}<layouts>\r\n";
        }

        public static string uiPageBegin(string page, bool isDefault = false)
        // This is the main page of the UI
        {
            // The title binds to {mainTitle} and the subtitle to {pinCode}; indents 6 and 9 place
            // layout and controls one level inside layouts.
            string isDefaultPage = isDefault ? "#true" : "#false";

            return
                $"{" ",6}<layout id=\"{page}\" isdefaultlayout=\"{isDefaultPage}\" title=\"{{mainTitle}}\" subtitle=\"{{pinCode}}\">\r\n" +
                $"{" ",9}<controls>\r\n";

        }

        public static string uiPageSubTitle(string page)
        {
            // Appends S to the page id to form the subtitle binding name, e.g. page "Settings"
            // binds the subtitle to {SettingsS}.
            return page + "S";
        }

        public static string uiPageBegin(string page, string title)
        // This is a sub page on the MAIN page - typically setting and status
        {
            // Unlike the default-page overload, the title is written as literal text and
            // isdefaultlayout is omitted; the triple braces emit one brace pair around the
            // subtitle name.
            return $"{" ",6}<layout id=\"{page}\" " +
                                $"title=\"{title}\" " +
                                $"subtitle=\"{{{uiPageSubTitle(page)}}}\" >\r\n" +
                   $"{" ",9}<controls>\r\n";
        }

        /// <summary>
        /// Default indents 12 and 15 nest controlgroup inside controls and buttongroup inside
        /// controlgroup; output aligns when each Begin is matched by an End with the same indent.
        /// </summary>
        public static string uiControlGroupBegin(int indent = 12)
        {
            return new string(' ', indent) + "<controlgroup>\r\n";
        }

        public static string uiControlGroupBegin(string visible, int indent = 12)
        {
            return new string(' ', indent) + "<controlgroup  " + uiVisible(visible) + ">\r\n";
        }

        public static string uiButtonGroupBegin(int indent = 15)
        {
            return new string(' ', indent) + "<buttongroup>\r\n";
        }

        public static string uiButtonGroupBegin(string visible, int indent = 15)
        {
            return new string(' ', indent) + "<buttongroup  " + uiVisible(visible) + ">\r\n";
        }

        public static string uiButtonGroupEnd(int indent = 15)
        {
            return new string(' ', indent) + "</buttongroup>\r\n";
        }

        public static string uiControlGroupEnd(int indent = 12)
        {
            return new string(' ', indent) + "</controlgroup>\r\n";
        }

        public static string uiBeginOfLine(string command, int indent)
        {
            // Opens a tag without closing it: the command name is left-aligned in a 20-character
            // field, so "dpad" is followed by 16 padding spaces plus the separator, and attribute
            // helpers and uiEndofLine follow.
            return $"{new string(' ', indent)}<{command,-20} ";

        }

        public static string uiBeginOfLine(int indent)
        {
            // Indentation only, used for continuation lines of a tag that is already open.
            return new string(' ', indent);
        }

        public static string uiNewLine(int indent)
        {
            return "\n\r" + new string(' ', indent);
        }

        public static string uiId(string variable)
        {
            // The id is written literally, not as a binding.
            return $"id=\"{variable}\"  ";
        }

        public static string uiIcon(string variable)
        {
            // Triple braces yield {name}, a binding to the named property; each attribute helper
            // ends in spaces so results concatenate directly.
            return $"icon=\"{{{variable}}}\" ";
        }

        public static string uiStatus(string variable)
        {
            return $"status=\"{{{variable}}}\" ";
        }

        public static string uiStatusIcon(string variable)
        {
            return $"statusicon=\"{{{variable}}}\" ";
        }

        public static string uiLabel(string variable)
        {
            return $"label=\"{{{variable}}}\"  ";
        }

        public static string uiSecondaryLabel(string variable)
        {
            return $"secondarylabel=\"{{{variable}}}\"  ";
        }

        public static string uiValue(string variable)
        {
            return $"value=\"{{{variable}}}\"  ";
        }

        public static string uiToggleValue(string variable)
        {
            return $"togglevalue=\"{{{variable}}}\"  ";
        }

        public static string uiSliderValue(string variable)
        {
            return $"slidervalue=\"{{{variable}}}\"  ";
        }

        public static string uititle(string variable)
        {
            return $"title=\"{{{variable}}}\"  ";
        }

        public static string uiLine1Label(string variable)
        {
            return $"line1label=\"{{{variable}}}\"  ";
        }

        public static string uiLine2Label(string variable)
        {
            return $"line2label=\"{{{variable}}}\"  ";
        }

        public static string uiLine3Labe(string variable)
        {
            return $"line3label=\"{{{variable}}}\"  ";
        }

        public static string uiAction(string variable)
        {
            // Command and navigation helpers write the name without braces after command: or
            // show:, so it names an action or layout rather than a bound value.
            return $"action=\"command:{variable}\"  ";
        }

        public static string uiActionParameters(string variable)
        {
            return $"actionparameters=\"{{{variable}}}\"  ";
        }

        public static string uiButtonLabel(string variable)
        {
            return $"buttonlabel=\"{{{variable}}}\"  ";
        }

        public static string uiButtonAction(string variable)
        {
            return $"buttonaction=\"command:{variable}\"  ";
        }

        public static string uiVisible(string variable)
        {
            return $"visible=\"{{{variable}}}\"  ";
        }

        public static string uiNavigation(string variable)
        {
            return $"navigation=\"show:{variable}\"  ";
        }

        public static string uiNavigationParameters(string variable)
        {
            return $"navigationparameters=\"{{{variable}}}\"  ";
        }

        public static string uiEnabled(string variable)
        {
            return $"enabled=\"{{{variable}}}\"  ";
        }

        public static string uiFormat(string variable)
        {
            // valueformat is also written literally.
            return $"valueformat=\"{variable}\"  ";
        }

        public static string uiEndofLine(bool type = true)
        {
            // With type false only the line break is emitted, leaving the tag open for more
            // attribute lines.
            return ((type ? "/>" : "") + "\n\r");
        }

        public static string uiDNAVAction(string command, string variable)
        {
            // command becomes the attribute name, e.g. ("buttonpadup", "dp011") gives
            // buttonpadup="command:dp011".
            return $"{command}=\"command:{variable}\"  ";
        }

        public static string uiPageEnd()
        {
            // Closes controls and then layout, the reverse of uiPageBegin; uiFooter then closes
            // the layouts and uidefinition that uiHeader opened.
            return (
                $"{" ",9}</controls>\r\n" +
                $"{" ",6}</layout>\r\n");
        }

        public static string uiFooter()
        {
            return $"{" ",3}</layouts>\r\n" +
                   "</uidefinition>\r\n";
        }

        public static string cleanIt(string input)
        {
            // Removes every caret from device text before it is placed in a button.
            return input.Replace("^", "");
        }

        public static CPLLCSDKUIXButton openButton(SOLNOTECBaseDeviceOpenCloseStop device)
        {
            // Each factory copies the icon, the text and the matching has flag as active, and
            // passes the three ui strings through cleanIt.
            CPLLCSDKUIXButton tempButton = new CPLLCSDKUIXButton()
            {
                icon = device.iconOpen,
                text = device.textOpen,
                uiText = cleanIt(device.uiOpen),
                uiFeedback = cleanIt(device.uiOpenFeedback),
                uiMoving = cleanIt(device.uiClosing),
                active = device.hasOpen
            };
            return tempButton;
        }

        public static CPLLCSDKUIXButton closeButton(SOLNOTECBaseDeviceOpenCloseStop device)
        {
            CPLLCSDKUIXButton tempButton = new CPLLCSDKUIXButton()
            {
                icon = device.iconClose,
                text = device.textClose,
                uiText = cleanIt(device.uiClose),
                uiFeedback = cleanIt(device.uiCloseFeedback),
                uiMoving = cleanIt(device.uiOpening),
                active = device.hasClose
            };
            return tempButton;
        }

        public static CPLLCSDKUIXButton stopButton(SOLNOTECBaseDeviceOpenCloseStop device)
        {
            // Stop uses uiStop for both uiText and uiMoving.
            CPLLCSDKUIXButton tempButton = new CPLLCSDKUIXButton()
            {
                icon = device.iconStop,
                text = device.textStop,
                uiText = cleanIt(device.uiStop),
                uiFeedback = cleanIt(device.uiStopFeedback),
                uiMoving = cleanIt(device.uiStop),
                active = device.hasStop
            };
            return tempButton;
        }

    }
}
