/*
 * Static helpers that build the text of a UI profile by plain string concatenation. uiHeader,
 * uiPageBegin, uiPageEnd and uiFooter open and close the outer document, a page and its touchpanel
 * section. The group, line and binding helpers produce indented fragments whose "type" fields name
 * a property or action. Callers must pair each Begin with its End in order, since no helper checks
 * nesting.
 */
using System;

namespace SOLNOTEC.SDK.Extension
{
    public static class CPLLCSDKUIX
    {
        /// <summary>
        /// Used to turn a display name into a property or action name, for example "Living Room"
        /// becomes "LivingRoom". Null input throws.
        /// </summary>
        public static string uiRemoveSpaces (string input)
        {
            return input.Replace (" ", String.Empty);
        }

        // CreateHeaderElements

        public static string uiHeader (bool home = false, bool room = true, bool click = false, bool tile = false)
        {
            string home_ = home ? "true" : "false";
            string room_ = room ? "true" : "false";
            // The click action text is click_ and tile_ joined by a space. With both flags false
            // it is "sgdListPage " with a trailing space. With click true it is " sgTempStyle",
            // and with only tile true it is "sgdListPage sgTempStyle".
            string click_ = click ? String.Empty : "sgdListPage";
            string tile_ = (click == false && tile == false) ? String.Empty : "sgTempStyle";

            // Opens the root object and its pages array, which uiFooter closes.
            return
            "\r\n{\r\n" +
                string.Format ("\"name\" : \"KRAMERVP5081.0.1\",\r\n", " ") +

                string.Format ("\"driverDependancy\": \"SOLNOTEC_Pharos_SDK_Control_Driver\",\r\n", " ") + 

                string.Format ("\"options\": {{ \"format\": \"v4\", \"onClickAction\": \"{1} {2}\"}},\r\n", " ", click_, tile_) +

                string.Format ("\"header\": {{ \"home\": {1}, \"room\": {2} }},\r\n", " ", home_, room_) +

                string.Format ("\"pages\":\r\n[\r\n", " ");
            }

        /// <summary>
        /// Emits the page descriptor and opens the touchpanel object, which uiPageEnd closes.
        /// </summary>
        public static string uiPageBegin (string page, bool isDefault = false)
        {
            string isDefault_ = isDefault ? "true" : "false";

            return
            string.Format ("  \"page\": {{ \"pageName\": \"{1}\", \"isDefault\": {2} }},\r\n", " ", page, isDefault_) +
            string.Format ("  \"touchpanel\":\r\n  {{\r\n", " ");
        }

        public static string uiControlGroupBegin (int indent = 12)
        {
            return new String (' ', indent) + "[\r\n";
        }

        /// <summary>
        /// With a visibility property, the group starts with a divider and a visible binding
        /// instead of an opening bracket.
        /// </summary>
        public static string uiControlGroupBegin (string visible, int indent = 12)
        {
            return new String (' ', indent) + "\"divider\" : true,\r\n" + uiVisible (visible) + "\r\n";
        }

        public static string uiButtonGroupBegin (int indent = 15)
        {
            return new String (' ', indent) + "{ \"props\": [\r\n";
        }

        public static string uiButtonGroupBegin (string visible, int indent = 15)
        {
            return new String (' ', indent) + "[{ \"divider\": true },\r\n" + uiVisible (visible) + "\r\n";
        }

        public static string uiButtonGroupEnd (int indent = 15)
        {
            return new String (' ', indent) + "]},\r\n";
        }

        public static string uiControlGroupEnd (int indent = 12)
        {
            return new String (' ', indent) + "],\r\n";
        }

        /// <summary>
        /// Opens an object with its type and a trailing space before the next binding. uiEndofLine
        /// closes it.
        /// </summary>
        public static string uiBeginOfLine (string command, int indent)
        {
            return new String (' ', indent) + "{ \"type\": \"" + command + " ";
        }

        public static string uiBeginOfLine (int indent)
        {
            // An indent of 0 gives an empty string, and a negative indent makes the String
            // constructor throw.
            return new String (' ', indent) ?? String.Empty;
        }

        public static string uiId (string variable)
        {
            return "\"id\": { \"type\": \"" + variable + "\" }";
        }

        public static string uiIcon (string variable)
        {
            return "\"icon\": { \"type\": \"" + variable + "\"}";
        }

        public static string uiLabel (string variable)
        {
            // The "{0:0}" here stays literal because this text never passes through string.Format.
            return "\"label\": { \"type\": \"" + variable + "\", \"format\": \"{0:0}\" }";
        }

        public static string uiValue (string variable)
        {
            return "\"value\": { \"type\": \"" + variable + "\", \"format\": \"{0:0}\" }";
        }

        public static string uiAction (string variable)
        {
            return "\"action\": { \"type\": \"" + variable + "\" }";
        }

        public static string uiVisible (string variable)
        {
            return "\"visible\": { \"type\": \"" + variable + "\", \"format\": \"{0:0}\" }";
        }

        public static string uiEnabled (string variable)
        {
            return "\"enabled\": { \"type\": \"" + variable + "\", \"format\": \"{0:0}\" }";
        }

        public static string uiFormat (string variable)
        {
            return "\"format\": { \"type\": \"" + variable + "\" }";
        }

        /// <summary>
        /// With type false, only the closing brace and comma are written, without the leading line
        /// break.
        /// </summary>
        public static string uiEndofLine (bool type = true)
        {
            return (type ? "\r\n" : String.Empty) + "},\r\n";
        }

        /// <summary>
        /// Adds a final entry of type sgeGoToPageMain, then closes the controls array and the
        /// touchpanel object opened by uiPageBegin.
        /// </summary>
        public static string uiPageEnd ()
        {
            return 
                 string.Format ("    {{ \"type\": \"sgeGoToPageMain\" }}", " ") +

                 string.Format ("\r\n  ]\r\n  }}", " ");
        }

        /// <summary>
        /// Closes the pages array and the root object opened by uiHeader.
        /// </summary>
        public static string uiFooter ()
        {
            return 
            string.Format ("\r\n]\r\n}}", " ") + "\r\n";
        }
    }
}
