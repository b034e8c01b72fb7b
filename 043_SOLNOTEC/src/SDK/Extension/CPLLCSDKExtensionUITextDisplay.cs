/*
 * Builds a TEXT_DISPLAY entry that shows a title and up to three extra lines. The constructor
 * derives every property key from the N-prefixed, padded id, e.g. id 3 gives "N03", "N03.Text" and
 * "N03.Line1" through "N03.Line3". establishProperties, createUI and initializeUI each include a
 * line only when the line count given to the constructor exceeds that line's index, so all three
 * agree on which line properties exist. Actions and events are only logged.
 */
using System;

namespace SOLNOTEC.SDK.Extension
{
    /// <summary>
    /// TEXT_DISPLAY
    /// </summary>
    public class CPLLCSDKExtensionUITextDisplay : CPLLCSDKExtensionUIBase
    {
        public const int totalIDs = 1;

        public Action onButtonPressed;

        private string _prID;

        private string _prText;
        private string _prLine1;
        private string _prLine2;
        private string _prLine3;

        private string _prVisible;
        private string _prEnable;

        /// <summary>
        /// Line count from the constructor. 0 gives the title only, values above 3 behave like 3,
        /// and negative values behave like 0.
        /// </summary>
        private int hasLines;

        /// <summary>
        /// Unlike the status controls, these start true. createUI overwrites them with its
        /// arguments.
        /// </summary>
        private bool hasVisible = true;
        private bool hasEnable = true;

        /// <summary>
        /// SOLNOTEC SDK Extension Constructor
        /// </summary>
        /// <param name="owner"></param>
        /// <param name="id"></param>
        /// <param name="lines">total lines [0-3] (zero for no lines)</param>
        public CPLLCSDKExtensionUITextDisplay(ICPLLCOwner owner, int id, int lines = 0)
        {
            this.owner = owner;
            this.id = id;
            this.hasLines = lines;

            // Keys are computed once here. If a pr* setter replaces one, establishProperties has
            // to run afterwards so the registered keys match those used by createUI and the
            // writers.
            prID = string.Format("N{0:00}", id);

            prText = string.Format("N{0:00}.Text", id);

            prVisible = string.Format("N{0:00}.Visible", id);
            prEnable = string.Format("N{0:00}.Enable", id);

            prLine1 = string.Format("N{0:00}.Line1", id);
            prLine2 = string.Format("N{0:00}.Line2", id);
            prLine3 = string.Format("N{0:00}.Line3", id);
        }

        public string prID
        {
            get{return _prID;}

            set{_prID = value;}
        }

        public string prText
        {
            get{return _prText;}

            set{_prText = value;}
        }

        public string prLine1
        {
            get{return _prLine1;}

            set{_prLine1 = value;}
        }

        public string prLine2
        {
            get{return _prLine2;}

            set{_prLine2 = value;}
        }

        public string prLine3
        {
            get{return _prLine3;}

            set{_prLine3 = value;}
        }

        public string prVisible
        {
            get{return _prVisible;}

            set{_prVisible = value;}
        }

        public string prEnable
        {
            get{return _prEnable;}

            set{_prEnable = value;}
        }

        #region Dispose()

        public override void Dispose()
        {
            onConsole?.Invoke("TEXT_DISPLAY Dispose");
        }

        #endregion 
        #region establishProperties()

        public override void establishProperties()
        {
            onConsole?.Invoke("TEXT_DISPLAY establishProperties");

            owner.Properties[prText] = new SOLNOTECProperty<string>(owner, prText);

            owner.Properties[prEnable] = new SOLNOTECProperty<bool>(owner, prEnable);
            owner.Properties[prVisible] = new SOLNOTECProperty<bool>(owner, prVisible);

            if (hasLines > 0)
                owner.Properties[prLine1] = new SOLNOTECProperty<string>(owner, prLine1);

            if (hasLines > 1)
                owner.Properties[prLine2] = new SOLNOTECProperty<string>(owner, prLine2);

            if (hasLines > 2)
                owner.Properties[prLine3] = new SOLNOTECProperty<string>(owner, prLine3);
        }

        #endregion 
        #region establishActions()

        /// <summary>
        /// Only logs. None of the parameters are used.
        /// </summary>
        public void establishActions(bool usePress = true, bool hasActions = true, bool ignoreType = false)
        {
            onConsole?.Invoke("TEXT_DISPLAY establishActions");
        }

        #endregion 
        #region establishEvents()

        public void establishEvents(bool usePress = true, bool useEvents = true, bool triggerEvent = true)
        {
            onConsole?.Invoke("TEXT_DISPLAY establishEvents (" + usePress + "; " + useEvents + "; " + triggerEvent + ")");
        }

        #endregion 

        #region createUI()

        private bool establishVisible()
        {
            return hasVisible;
        }

        private void establishVisible(bool b)
        {
            hasVisible = b;
        }

        private bool establishStatus()
        {
            return hasEnable;
        }

        private void establishStatus(bool b)
        {
            hasEnable = b;
        }

        /// <summary>
        /// Stores the flags first and then reads them back through establishVisible and
        /// establishStatus, so the emitted bindings match the stored state. Line labels follow
        /// hasLines, as in establishProperties.
        /// </summary>
        public string createUI(int indent, bool hasVisible = true, bool hasEnable = true)
        {
            onConsole?.Invoke("TEXT_DISPLAY createUI (" + id + "; " + indent + ")");

            this.establishStatus(hasEnable);
            this.establishVisible(hasVisible);

            return CPLLCSDKUIX.uiBeginOfLine("TEXT_DISPLAY", indent) +
                CPLLCSDKUIX.uiId(prID) +
                CPLLCSDKUIX.uititle(prText) +
                (hasLines > 0 ? CPLLCSDKUIX.uiLine1Label(prLine1) : string.Empty) +
                (hasLines > 1 ? CPLLCSDKUIX.uiLine2Label(prLine2) : string.Empty) +
                (hasLines > 2 ? CPLLCSDKUIX.uiLine3Labe(prLine3) : string.Empty) +
                (establishVisible() ? CPLLCSDKUIX.uiVisible(prVisible) : string.Empty) +
                (establishStatus() ? CPLLCSDKUIX.uiEnabled(prEnable) : string.Empty) +
                CPLLCSDKUIX.uiEndofLine(true);
        }

        #endregion 

        #region initializeUI()

        public void initializeUI(string label, string line1, string line2 = "", string line3 = "")
        {
            ((SOLNOTECProperty<string>)owner.Properties[prText]).Value = label;

            if (hasLines > 0) ((SOLNOTECProperty<string>)owner.Properties[prLine1]).Value = line1;

            if (hasLines > 1) ((SOLNOTECProperty<string>)owner.Properties[prLine2]).Value = line2;

            if (hasLines > 2) ((SOLNOTECProperty<string>)owner.Properties[prLine3]).Value = line3;
        }

        /// <summary>
        /// Only the label is stored. The icon appears only in the log.
        /// </summary>
        public override void initializeUI(string label, string icon)
        {
            onConsole?.Invoke("TEXT_DISPLAY initializeUI: " + label + "; " + icon);

            ((SOLNOTECProperty<string>)owner.Properties[prText]).Value = label;
        }

        public void initializeUI(string label)
        {
            onConsole?.Invoke("TEXT_DISPLAY initializeUI: " + label);

            ((SOLNOTECProperty<string>)owner.Properties[prText]).Value = label;
        }

        #endregion 
        #region updateUI()

        /// <summary>
        /// Writes visible and enable first, then the title. The icon is logged but not stored.
        /// </summary>
        public void updateUI(string label, string icon, bool visible = true, bool enable = true)
        {
            onConsole?.Invoke("TEXT_DISPLAY updateUI: " + label + "; " + icon);

            this.updateUI(visible, enable);

            ((SOLNOTECProperty<string>)owner.Properties[prText]).Value = label;
        }

        /// <summary>
        /// Visibility is written on every call regardless of createUI's hasVisible argument. Enable
        /// is written only when createUI kept the enabled binding.
        /// </summary>
        public override void updateUI(bool visible = true, bool enable = true)
        {
            onConsole?.Invoke("TEXT_DISPLAY updateUI (" + visible + "; " + enable + ")");

            ((SOLNOTECProperty<bool>)owner.Properties[prVisible]).Value = visible;

            if (establishStatus()) ((SOLNOTECProperty<bool>)owner.Properties[prEnable]).Value = enable;
        }

        #endregion
    }
}
