/*
 * Builds a page script as plain text: a header object, a page entry with its controls array,
 * nested control and button groups, one-line control fragments, and a closing page and footer. A
 * caller appends the pieces in order: header, page begin, groups, page end, footer. No method
 * tracks nesting, so brackets balance only if the caller pairs each begin with its end. Each field
 * helper returns one 'key: value,' fragment for a control line opened by uiBeginOfLine and closed
 * by uiEndofLine. The button routines turn an open/close/stop device into three CPLLCSDKUIXButton
 * containers.
 */
using System;
using System.Collections.Concurrent;
using SOLNOTEC.BaseClass;

namespace SOLNOTEC.SDK.Extension
{
    public static class CPLLCSDKUIX
    {
        /// <summary>
        /// Removes every space character but keeps other whitespace such as tabs; a null input
        /// throws NullReferenceException.
        /// </summary>
        public static string uiRemoveSpaces(string input)
        {
            return input.Replace(" ", string.Empty);
        }

        /// <summary>
        /// TrimEnd removes all trailing lowercase 's' characters, not only the last one: 'Lamps'
        /// gives 'Lamp' and 'Bass' gives 'Ba', while an uppercase 'S' stays.
        /// </summary>
        public static string uiSingular(string input)
        {
            return input.TrimEnd('s');
        }

        /// <summary>
        /// Used for the disabled page, so the version line gets no Tile/Click suffix. In each
        /// String.Format the first argument is a single space filling the {0} slots, so the home
        /// and room flags sit at {1} and {2}, and a doubled '}}' comes out as one '}'. With the
        /// defaults the lines read 'home: false,' and 'room: true,'.
        /// </summary>
        public static string uiHeader(bool home = false, bool room = true)
        {
            string HOME = home ? "true" : "false";
            string ROOM = room ? "true" : "false";

            return "// ======= Header =======\npageProperties = {\n" +
                        String.Format("    _type: 'Device.{0}',\n", " ") +
                        String.Format("    _name: '{0}',\n", " ") +
                        String.Format("    version: '{0}',\n", " ") +
                        String.Format("    home: {1},\n    room: {2},\n", " ", HOME, ROOM) +
                        String.Format("}};\n\n", " ");
        }

        /// <summary>
        /// A call with only one or two arguments binds to the overload above, because C# prefers
        /// the candidate that needs no default arguments. The click, tile and pin flags therefore
        /// only take effect when at least one of them is passed.
        /// </summary>
        public static string uiHeader(bool home = false, bool room = true, bool click = false, bool tile = false, bool pin = false)
        {
            // Home or pin forces click and tile off, and a tile without click is dropped next.
            // After these two checks tile is true only when click is true and neither home nor pin
            // is set.
            if (home | pin)
            {
                click = false;
                tile = false;
            }
            if (!click && tile)
            {
                tile = false;
            }

            string HOME = home ? "true" : "false";
            string ROOM = room ? "true" : "false";

            // The suffix follows the normalized flags. Click and tile both true give ' (Click)'
            // alone, click true with tile false gives ' (Tile) (Click)', and click false gives '
            // (Tile)'. Each result follows the single-space {0} inside the version quotes.
            string TILE = !tile ? " (Tile)" : string.Empty;
            if (!tile && !click)
            {
                TILE = " (Tile)";
            }
            string CLICK = !click ? string.Empty : " (Click)";

            return "// ======= Header =======\npageProperties = {\n" +
                        String.Format("    _type: 'Device.{0}',\n", " ") +
                        String.Format("    _name: '{0}',\n", " ") +
                        String.Format("    version: '{0}{1}{2}',\n", " ", TILE, CLICK) +
                        String.Format("    home: {1},\n    room: {2},\n", " ", HOME, ROOM) +
                        String.Format("}};\n\n", " ");
        }

        /// <summary>
        /// Example: page 'pnd_all' with isDefault true gives "pageData[pnd_all] = [", then "{",
        /// then a Page line with _name:'pnd_all' and isdefault:true, then "    controls: [". The
        /// page name goes inside the brackets unquoted.
        /// </summary>
        public static string uiPageBegin(string page, bool isDefault = false)
        {
            string DEFAULT = isDefault ? "true" : "false";
            return String.Format("pageData[{1}] = [\n{{\n    '_type':'Page' _visible: true, _name:'{1}', isdefault:{2},\n", " ", page, DEFAULT) +
                   String.Format("    controls: [", " ");
        }

        /// <summary>
        /// Appends a space and the '⟩' character; the titled page overload below uses it as its
        /// title value.
        /// </summary>
        public static string uiPageSubTitle(string page)
        {
            return page + " ⟩";
        }

        /// <summary>
        /// Title and subtitle are joined by concatenation, not String.Format, so braces in them are
        /// not read as format items. This variant writes a title key instead of isdefault.
        /// </summary>
        public static string uiPageBegin(string page, string title)
        {
            return String.Format("pageData[{1}] = [\n{{\n", " ", page) +
                   "    '_type':'Page' _visible: true, _name:'" + title + "', title:'" + uiPageSubTitle(page) + "',\n" +
                   String.Format("    controls: [", " ");
        }

        /// <summary>
        /// Indent is a count of leading spaces, and a negative value makes the string constructor
        /// throw ArgumentOutOfRangeException. Close the group with uiControlGroupEnd at the same
        /// indent.
        /// </summary>
        public static string uiControlGroupBegin(int indent = 12)
        {
            return new string(' ', indent) + "{ _type:'ControlGroup', data:[";
        }

        /// <summary>
        /// The visible value goes in unquoted through uiVisible, so it can be a script expression
        /// rather than a literal.
        /// </summary>
        public static string uiControlGroupBegin(string visible, int indent = 12)
        {
            return new string(' ', indent) + "{ _type:'ControlGroup', data:[" + uiVisible(visible) + ",";
        }

        /// <summary>
        /// Button groups default to 15 spaces, three deeper than control groups, so they indent
        /// inside one; close each with uiButtonGroupEnd.
        /// </summary>
        public static string uiButtonGroupBegin(int indent = 15)
        {
            return new string(' ', indent) + "{_type:'ButtonGroup', data:[";
        }

        public static string uiButtonGroupBegin(string visible, int indent = 15)
        {
            return new string(' ', indent) + "{_type:'ButtonGroup', data:[" + uiVisible(visible) + ",";
        }

        public static string uiButtonGroupEnd(int indent = 15)
        {
            return new string(' ', indent) + "]},";
        }

        /// <summary>
        /// Closes the data array and the group object, with a trailing comma for the next array
        /// element.
        /// </summary>
        public static string uiControlGroupEnd(int indent = 12)
        {
            return new string(' ', indent) + "] },";
        }


        /// <summary>
        /// Opens a control object whose _type is the quoted command; field helpers follow, and
        /// uiEndofLine closes the brace.
        /// </summary>
        public static string uiBeginOfLine(string command, int indent)
        {
            return new string(' ', indent) + "{_type:'" + command + "' ";
        }
        public static string uiBeginOfLine(int indent)
        {
            return new string(' ', indent) ?? string.Empty;
        }
        /// <summary>
        /// Field helpers come in two kinds: uiId, uiAction, uiButtonAction, uiNavigation and
        /// uiFormat wrap the value in single quotes, while the rest insert it as a raw expression.
        /// For those raw helpers, callers must quote literal strings themselves.
        /// </summary>
        public static string uiId(string variable)
        {
            return "id: '" + variable + "',";
        }
        public static string uiIcon(string variable)
        {
            return "icon: " + variable + ",";
        }
        public static string uiStatus(string variable)
        {
            return "status: " + variable + ",";
        }

        public static string uiStatusIcon(string variable)
        {
            return "statusIcon: " + variable + ",";
        }
        public static string uiLabel(string variable)
        {
            return "label: " + variable + ",";
        }
        public static string uiValue(string variable)
        {
            return "value: " + variable + ",";
        }
        public static string uititle(string variable)
        {
            return "title: " + variable + ",";
        }
        public static string uiLine1Label(string variable)
        {
            return "line1Label: " + variable + ",";
        }
        public static string uiLine2Label(string variable)
        {
            return "line2Label: " + variable + ",";
        }
        public static string uiLine3Labe(string variable)
        {
            return "line3Label: " + variable + ",";
        }
        public static string uiAction(string variable)
        {
            return "action: '" + variable + "',";
        }
        public static string uiActionParameters(string variable)
        {
            return "actionParams: " + variable + ",";
        }
        public static string uiButtonLabel(string variable)
        {
            return "buttonLabel: " + variable + ",";
        }
        public static string uiButtonAction(string variable)
        {
            return "buttonAction: '" + variable + "',";
        }
        public static string uiVisible(string variable)
        {
            return "visible: " + variable + ",";
        }
        public static string uiNavigation(string variable)
        {
            return "navigation: ' " + variable + "',";
        }
        public static string uiNavigationParameters(string variable)
        {
            return "navigationParameters: " + variable + ",";
        }
        public static string uiEnabled(string variable)
        {
            return "enabled: " + variable + ",";
        }
        /// <summary>
        /// Ends with a space instead of the comma the other helpers add.
        /// </summary>
        public static string uiFormat(string variable)
        {
            return "format: '" + variable + "' ";
        }

        /// <summary>
        /// True yields ',},' and false yields '},'. Both close the object opened by uiBeginOfLine
        /// and leave a comma for the next element.
        /// </summary>
        public static string uiEndofLine(bool type = true)
        {
            return (type ? "," : string.Empty) + "},";
        }

        /// <summary>
        /// Closes the controls array and the page object, then the pageData array; _name and the
        /// trailing comment receive the single-space argument.
        /// </summary>
        public static string uiPageEnd()
        {
            return String.Format("    ], _name: '{0}' }}\n", " ") +
                   String.Format("] // {0}", " ");
        }
        /// <summary>
        /// Closes the script with a comment line and a newline.
        /// </summary>
        public static string uiFooter()
        {
            return String.Format("// ======= End of {0} =======", " ") + "\n";
        }

        //Button Routines

        public static string cleanIt(string input)
        {
            // Strips commas from the device's ui strings before they go into a button, so no value
            // carries a comma; a null string throws NullReferenceException.
            return input.Replace(",", string.Empty);
        }

        /// <summary>
        /// Maps the open side of the device: uiMoving takes the device's uiClosing text and active
        /// follows hasOpen. Index, id and the action and navigation settings keep the container's
        /// defaults.
        /// </summary>
        public static CPLLCSDKUIXButton openButton(SOLNOTECBaseDeviceOpenCloseStop device)
        {
            return new CPLLCSDKUIXButton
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
        /// Mirrors openButton for the close side, with uiMoving taken from uiOpening.
        /// </summary>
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
        /// uiStop feeds both uiText and uiMoving, so both hold the same comma-free text.
        /// </summary>
        public static CPLLCSDKUIXButton stopButton(SOLNOTECBaseDeviceOpenCloseStop device)
        {
            return new CPLLCSDKUIXButton
            {
                icon = device.iconStop,
                text = device.textStop,
                uiText = cleanIt(device.uiStop),
                uiFeedback = cleanIt(device.uiStopFeedback),
                uiMoving = cleanIt(device.uiStop),
                active = device.hasStop
            };
        }

    }
}
