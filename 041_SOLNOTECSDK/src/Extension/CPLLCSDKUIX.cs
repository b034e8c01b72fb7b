/*
 * Static string builders for the extension's XML user-interface definition. Callers concatenate
 * the pieces in nesting order: header, page begin, optional control and button groups, control
 * lines built from uiBeginOfLine, the attribute helpers and uiEndofLine, then page end and footer.
 * Indents of 3, 6, 9, 12 and 15 spaces follow that nesting. Attributes bound to a property put its
 * name in braces. The button helpers copy icon, text and UI strings from an open/close/stop
 * device.
 */
using System;

namespace SOLNOTEC.SDK.Extension
{
    public static class CPLLCSDKUIX
    {
        public static string uiRemoveSpaces(string input)
        {

            // Only spaces are removed: "Scene List" gives "SceneList".
            return input.Replace(" ", "");
        }

        public static string uiSingular(string input)
        {
            // TrimEnd removes every trailing 's', so "Blinds" gives "Blind" and "Glass" gives
            // "Gla".
            return input.TrimEnd('s');
        }

        /// <summary>
        /// In this overload the tile always carries the toggle action, and no navigation attribute
        /// is set.
        /// </summary>
        public static string uiHeader( bool home = false, bool room = true)
        {
            string hp = home ? "#true" : "#false";
            string rp = room ? "#true" : "#false";

            return "<?xml version=\"1.0\" encoding=\"UTF-8\" ?>\r\n" +
                   "<uidefinition xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"\n\r" +
                  $"{" ".PadRight(3)}xsi:noNamespaceSchemaLocation=\"https://prd-use-rad-assets.azurewebsites.net/ExtensionsSchemaDefinition_v1_0.xsd\" >\r\n" +
                  $"{" ".PadRight(3)}<version ver=\"1.0\" />\r\n" +
                  $"{" ".PadRight(3)}<tile icon=\"{{mainIcon}}\"  status=\"{{mainStatus}}\" action=\"command:toggle\"\r\n" +
                  $"{" ".PadRight(6)}showinhomepage=\"{hp}\" showinroompage=\"{rp}\" secondaryicon=\"{{secIcon}}\"/>\r\n" +
                  $"{" ".PadRight(3)}<layouts>\r\n";
        }


        /// <summary>
        /// Home or pin forces click and tile off, and tile without click is turned off. Tile
        /// therefore stays true only when click is true and neither home nor pin is set. Example:
        /// click and tile true gives the action but no navigation. Click true with tile false gives
        /// both navigation to MainPage and the toggle action. All false gives navigation only.
        /// </summary>
        public static string uiHeader(bool home = false, bool room = true, bool click = false, bool tile = false, bool pin = false)
        {
            if (home || pin)
            {
                click = false;
                tile = false;
            }
            else if (!click && tile)
                tile = false;

            string hp = home ? "#true" : "#false";
            string rp = room ? "#true" : "#false";


            string navigation = !tile ? "navigation=\"show:MainPage\"" : "";

            // Given the normalisation above, this re-sets the same navigation already
            // set above whenever tile is false.
            if (!tile && !click)
                navigation = "navigation=\"show:MainPage\"";

            string action = !click ? "" : "action=\"command:toggle\"";

            return "<?xml version=\"1.0\" encoding=\"UTF-8\" ?>\r\n" +
                   "<uidefinition xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"\n\r" +
                  $"{" ".PadRight(3)}xsi:noNamespaceSchemaLocation=\"https://prd-use-rad-assets.azurewebsites.net/ExtensionsSchemaDefinition_v1_0.xsd\" >\r\n" +
                  $"{" ".PadRight(3)}<version ver=\"1.0\" />\r\n" +
                  $"{" ".PadRight(3)}<tile icon=\"{{mainIcon}}\"  status=\"{{mainStatus}}\" {navigation}  {action} \r\n" +
                  $"{" ".PadRight(6)}showinhomepage=\"{hp}\" showinroompage=\"{rp}\"  secondaryicon=\"{{secIcon}}\" />\r\n" +
                  $"{" ".PadRight(3)}<layouts>\r\n";
        }

        /// <summary>
        /// Doubled braces in the interpolated string produce literal braces, so the title binds to
        /// {mainTitle} and the subtitle to {pinCode}.
        /// </summary>
        public static string uiPageBegin(string page, bool isDefault = false)
        {
            string def = isDefault ? "#true" : "#false";

            return $"{" ".PadRight(6)}<layout id=\"{page}\" isdefaultlayout=\"{def}\" title=\"{{mainTitle}}\" subtitle=\"{{pinCode}}\">\r\n" +
                   $"{" ".PadRight(9)}<controls>\r\n";
        }

        public static string uiPageSubTitle(string page)
        {
            return page + "S";
        }

        /// <summary>
        /// The title is literal text, while the subtitle binds to the page name plus "S": page
        /// "Main" gives subtitle "{MainS}".
        /// </summary>
        public static string uiPageBegin(string page, string title)
        {
            return $"{" ".PadRight(6)}<layout id=\"{page}\" " +
                   $"title=\"{title}\" subtitle=\"" + "{" + uiPageSubTitle(page) + "}\" >\r\n" +
                   $"{" ".PadRight(9)}<controls>\r\n";
        }

        /// <summary>
        /// The default indent of 12 places the group inside the controls element opened at 9.
        /// </summary>
        public static string uiControlGroupBegin(int indent = 12)
        {
            return new string(' ', indent) + "<controlgroup>\r\n";
        }
        public static string uiControlGroupBegin(string visible, int indent = 12)
        {
            return new string(' ', indent) + $"<controlgroup  " + uiVisible(visible) + ">\r\n";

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

        public static string uiBeginOfLine( string command, int indent)
        {
            return new string(' ', indent) + "<" + command  + " ";
        }

        /// <summary>
        /// Returns only indentation, for continuation lines that add attributes to an element left
        /// open by uiEndofLine(false).
        /// </summary>
        public static string uiBeginOfLine(int indent)
        {
            return new string(' ', indent) ?? "";
        }

        /// <summary>
        /// The id, action, navigation and format helpers write their argument literally. The icon,
        /// label, value, visible and enabled helpers wrap it in braces as a property binding. Each
        /// helper ends with spaces so the pieces can be concatenated directly.
        /// </summary>
        public static string uiId(string variable)
        {
            return $"id=\"{variable}\"  ";

        }

        public static string uiIcon(string variable)
        {
            return "icon=\"{" + variable + "}\" ";
        }

        public static string uiLabel(string variable)
        {
            return "label=\"{" + variable + "}\"  ";
        }

        public static string uiValue(string variable)
        {
            return "value=\"{" + variable + "}\"  ";
        }

        public static string uiAction(string variable)
        {
            return "action=\"command:" + variable + "\"  ";
        }

        public static string uiVisible(string variable)
        {
            return "visible=\"{" + variable + "}\"  ";
        }

        public static string uiNavigation(string variable)
        {
            return "navigation=\"show:" + variable + "\"  ";
        }

        public static string uiEnabled(string variable)
        {
            return "enabled=\"{" + variable + "}\"  ";
        }

        public static string uiFormat( string variable)
        {
            return $"valueformat=\"{variable}\"  ";
        }

        /// <summary>
        /// Passing false leaves the element open so more attribute lines can follow.
        /// </summary>
        public static string uiEndofLine(bool type = true)
        {
            return (type ? "/>": "") + "\n\r"; 
        }

        public static string uiPageEnd()
        {

            return $"{" ".PadRight(9)}</controls>\r\n" +
                   $"{" ".PadRight(6)}</layout>\r\n";
                  
        }

        public static string uiFooter()
        {
            return $"{" ".PadRight(3)}</layouts>\r\n" +
                   "</uidefinition>\r\n"; 
        }

        /// <summary>
        /// Removes every '^': "Open^ing" gives "Opening".
        /// </summary>
        public static string cleanIt(string input)
        {
            return input.Replace("^", "");
            
        }

        /// <summary>
        /// The moving text of the open button is taken from the device's closing text.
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
            /// <summary>
            /// The moving text of the close button is taken from the device's opening text.
            /// </summary>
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
        /// The stop button uses the device's stop text for all three UI strings.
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


}
