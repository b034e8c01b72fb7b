/*
 * Builds a STATUS_NAVIGATION entry: a status line with label, status text, icon and an optional
 * navigation target, with no button label or action parts. The string id and the event id carry an
 * N prefix, e.g. id 7 gives "N07", while property keys use the bare id. establishProperties
 * registers the properties that createUI references and that initializeUI and updateUI later
 * write, so it has to run first. establishActions only records hasActions; no actions are
 * registered here.
 */
using System;

using SOLNOTEC.BaseClass;

using Crestron.DeviceDrivers.EntityModel.Data;

namespace SOLNOTEC.SDK.Extension
{
    /// <summary>
    /// STATUS_BUTTON with only navigation
    /// </summary>
    public class CPLLCSDKExtensionUIStatusNavigation : CPLLCSDKExtensionUIBase
    {
        public const int totalIDs = 1;

        public Action onButtonPressed;

        private CPLLCSDKUIXButton _Value;

        /// <summary>
        /// Set by createUI and read by updateUI(bool, bool). Both stay false until createUI runs.
        /// </summary>
        private bool hasVisible;
        private bool hasEnable;

        /// <summary>
        /// SOLNOTEC SDK Extension Constructor
        /// </summary>
        public CPLLCSDKExtensionUIStatusNavigation(ICPLLCOwner owner, SOLNOTECBaseDevice device, CPLLCSDKUIXButton button, int id)
        {
            this.owner = owner;
            this.device = device;
            this.type = this.device.coverType;
            this.Value = button;
            this.id = id;
            // Value.id carries an N prefix, e.g. id 7 gives "N07". The device attribute and the
            // event entry are keyed by it.
            this.Value.id = string.Format("N{0:00}", id);
        }

        public CPLLCSDKUIXButton Value
        {
            get
            {
                return _Value;
            }

            set
            {
                _Value = value;
            }
        }

        public override string ToString()
        {
            return Value.ToString();
        }

        /// <summary>
        /// Only logs. Nothing registered on the owner is removed.
        /// </summary>
        public override void Dispose()
        {
            onConsole?.Invoke("STATUS_NAVIGATION " + type + "[" + this.Value.id + "] Dispose");
        }

        #region Attributes

        /// <summary>
        /// Registers the device string attribute under the N-prefixed id unless noAttributes is
        /// set.
        /// </summary>
        public void establishAttributes(string title, string help, string value = "", Boolean required = false)
        {
            onConsole?.Invoke(string.Format("{0}[{1}.{2}] establishAttributes. noAttributes = {3}",
                "STATUS_NAVIGATION", type, this.Value.id, this.Value.noAttributes));

            if (this.Value.noAttributes) return;

            owner.Device.addString(Value.id, title, help, value, required);
        }

        /// <summary>
        /// The attribute text becomes both text and uiText, and active is true only for a non-empty
        /// text. With noAttributes set, the read is skipped and the earlier values stay.
        /// </summary>
        public override void retrieveAttributes()
        {
            onConsole?.Invoke(string.Format("{0}[{1}.{2}] retrieveAttributes. noAttributes = {3}",
                "STATUS_NAVIGATION", type, this.Value.id, this.Value.noAttributes));

            if (this.Value.noAttributes) return;

            this.Value.text = this.owner.Device.getString(this.Value.id);
            this.Value.uiText = this.Value.text;
            this.Value.active = !string.IsNullOrEmpty(this.Value.text);

            onConsole?.Invoke(string.Format("{0}[{1}.{2}] retrieveAttributes. text = {3}, active = {4}",
                "STATUS_NAVIGATION", type, this.Value.id, this.Value.text, this.Value.active));
        }

        #endregion

        #region Properties

        /// <summary>
        /// Property keys use the unprefixed, unpadded id, e.g. id 7 gives "7%b_Label" rather than
        /// "N07".
        /// </summary>
        private string uiLabel
        {
            get
            {
                return string.Format("{0}%b_Label", id);
            }
        }

        private string uiStatus
        {
            get
            {
                return string.Format("{0}%b_Status", id);
            }
        }

        private string uiIcon
        {
            get
            {
                return string.Format("{0}%b_Icon", id);
            }
        }

        private string uiNavigation
        {
            get
            {
                return string.Format("{0}%b_Navigation", id);
            }
        }

        private string uiNavigationParameters
        {
            get
            {
                return string.Format("{0}%b_NavigationParameters", id);
            }
        }

        private string uiVisible
        {
            get
            {
                return string.Format("{0}%b_Visible", id);
            }
        }

        private string uiEnable
        {
            get
            {
                return string.Format("{0}%b_Enable", id);
            }
        }

        /// <summary>
        /// Unlike the status button, the icon property is always registered. This matches createUI,
        /// which always emits the icon, and both initializeUI overloads, which always write it.
        /// Navigation properties depend on hasNavigation, and the parameters property also needs a
        /// non-empty navigationParameters.
        /// </summary>
        public override void establishProperties()
        {
            onConsole?.Invoke("STATUS_NAVIGATION " + type + "[" + this.Value.id + "] establishProperties");

            owner.Properties[uiLabel] = new SOLNOTECProperty<string>(owner, uiLabel);
            owner.Properties[uiStatus] = new SOLNOTECProperty<string>(owner, uiStatus);
            owner.Properties[uiIcon] = new SOLNOTECProperty<string>(owner, uiIcon);

            owner.Properties[uiEnable] = new SOLNOTECProperty<bool>(owner, uiEnable);
            owner.Properties[uiVisible] = new SOLNOTECProperty<bool>(owner, uiVisible);

            if (this.Value.hasNavigation)
            {
                owner.Properties[uiNavigation] = new SOLNOTECProperty<string>(owner, uiNavigation);

                if (!string.IsNullOrEmpty(this.Value.navigationParameters))
                    owner.Properties[uiNavigationParameters] = new SOLNOTECProperty<string>(owner, uiNavigationParameters);
            }
        }

        #endregion

        #region Action

        private string actionUIChangeID
        {
            get
            {
                return string.Format("{0:00}", id);
            }
        }

        private string actionUIReloadID
        {
            get
            {
                return string.Format("{0:00}", id);
            }
        }

        /// <summary>
        /// Only records hasActions. usePress and ignoreType are not used, and no action is
        /// registered.
        /// </summary>
        public void establishActions(bool usePress = true, bool hasActions = true, bool ignoreType = false)
        {
            onConsole?.Invoke(string.Format("{0}[{1}.{2}] establishActions. hasActions = {3}",
                "STATUS_NAVIGATION", type, this.Value.id, hasActions));

            this.hasActions = hasActions;
        }
        #endregion

        #region Event

        private string eventExecutedID
        {
            get
            {
                return string.Format("N{0:00}", id);
            }
        }

        /// <summary>
        /// Stores the event flags and, when useEvents is true, registers an event keyed by the
        /// N-prefixed id.
        /// </summary>
        public void establishEvents(bool usePress = true, bool useEvents = true, bool triggerEvent = true)
        {
            onConsole?.Invoke(string.Format("{0}[{1}.{2}] establishEvents. usePress = {3}, useEvents = {4}, triggerEvent = {5}",
                "STATUS_NAVIGATION", type, this.Value.id, usePress, useEvents, triggerEvent));

            this.useEvents = useEvents;
            this.triggerEvents = triggerEvent;

            // The event is removed and re-created under the prefixed id ("N07"), the same key it is
            // stored under in Events. No path in this class ever triggers it.
            SOLNOTECEvent.Remove(owner, eventExecutedID);

            if (this.useEvents)
            {
                var feedback = CPLLCSDKUIX.cleanIt(Value.uiFeedback);

                // E.g. feedback "Home" with usePress gives coverType + ".Home.Pressed"; with
                // usePress false it gives coverType + ".Release.Home".
                var eventText = device.coverType
                    + (usePress ? string.Empty : ".Release")
                    + "." + feedback
                    + (usePress ? ".Pressed" : string.Empty);

                owner.Events[Value.id] = new SOLNOTECEvent(owner, eventExecutedID, eventText);
            }
        }
        #endregion

        #region UI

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
        /// Stores hasVisible and hasEnable for updateUI. It returns one STATUS_NAVIGATION line with
        /// id, label, status and icon, then the navigation target plus its parameters when present,
        /// then the optional visible and enabled bindings.
        /// </summary>
        public string createUI(int indent, bool hasVisible = true, bool hasEnable = true)
        {
            onConsole?.Invoke(string.Format("{0}[{1}.{2}.{3}] createUI. indent = {4}, hasAction = {5}, hasNavigation = {6}",
                "STATUS_NAVIGATION", type, this.Value.id, id, indent, Value.hasAction, Value.hasNavigation));

            this.establishVisible(hasVisible);
            this.establishStatus(hasEnable);

            var navigation = this.Value.hasNavigation ? CPLLCSDKUIX.uiNavigation(uiNavigation)
                + (string.IsNullOrEmpty(this.Value.navigationParameters) ? string.Empty
                : CPLLCSDKUIX.uiNavigationParameters(uiNavigationParameters)) : string.Empty;

            return CPLLCSDKUIX.uiBeginOfLine("STATUS_NAVIGATION", indent) +

                CPLLCSDKUIX.uiId(this.Value.id) +

                CPLLCSDKUIX.uiLabel(uiLabel) +
                CPLLCSDKUIX.uiStatus(uiStatus) +
                CPLLCSDKUIX.uiStatusIcon(uiIcon) +

                navigation +

                (hasVisible ? CPLLCSDKUIX.uiVisible(uiVisible) : string.Empty) +
                (hasEnable ? CPLLCSDKUIX.uiEnabled(uiEnable) : string.Empty) +

                CPLLCSDKUIX.uiEndofLine(true);
        }

        /// <summary>
        /// Publishes uiText as the label, uiFeedback as the status text and Value.icon to the icon
        /// property. The status button instead puts the icon into its status property.
        /// </summary>
        public override void initializeUI()
        {
            onConsole?.Invoke("STATUS_NAVIGATION " + type + "[" + this.Value.id + "] initializeUI. Text = " + Value.uiText + "; " + Value.icon);

            ((SOLNOTECProperty<string>)owner.Properties[uiLabel]).Value = this.Value.uiText;
            ((SOLNOTECProperty<string>)owner.Properties[uiStatus]).Value = this.Value.uiFeedback;

            ((SOLNOTECProperty<string>)owner.Properties[uiIcon]).Value = this.Value.icon;
        }

        /// <summary>
        /// Writes explicit label, status text and icon in place of the button's stored values.
        /// </summary>
        public void initializeUI(string label, string text, string icon)
        {
            onConsole?.Invoke("STATUS_NAVIGATION " + type + "[" + this.Value.id + "] initializeUI. Text = " + label + "; " + text + "; " + icon);

            ((SOLNOTECProperty<string>)owner.Properties[uiLabel]).Value = label;
            ((SOLNOTECProperty<string>)owner.Properties[uiStatus]).Value = text;

            ((SOLNOTECProperty<string>)owner.Properties[uiIcon]).Value = icon;
        }

        public void initializeUI(string label)
        {
            onConsole?.Invoke("STATUS_NAVIGATION " + type + "[" + this.Value.id + "] initializeUI. Text = " + label);

            ((SOLNOTECProperty<string>)owner.Properties[uiLabel]).Value = label;
        }

        /// <summary>
        /// Writes visibility and enable first, then icon, status and label. Any exception from
        /// these writes, such as a property of another type failing the cast, is passed to
        /// onException instead of propagating.
        /// </summary>
        public void updateUI(string label, string text, string icon, bool visible = true, bool enable = true)
        {
            try
            {
                onConsole?.Invoke("STATUS_NAVIGATION " + type + "[" + this.Value.id + "] updateUI. Label = " + label + "; " + text + "; " + icon);

                this.updateUI(visible, enable);

                ((SOLNOTECProperty<string>)owner.Properties[uiIcon]).Value = icon;

                ((SOLNOTECProperty<string>)owner.Properties[uiStatus]).Value = text;
                ((SOLNOTECProperty<string>)owner.Properties[uiLabel]).Value = label;
            }
            catch (Exception e)
            {
                onException?.Invoke("STATUS_NAVIGATION " + type + "[" + this.Value.id + "] Exception: ", e);
            }
        }

        /// <summary>
        /// Writes each flag only when createUI emitted the matching binding.
        /// </summary>
        public override void updateUI(bool visible = true, bool enable = true)
        {
            onConsole?.Invoke(string.Format("{0}[{1}.{2}] updateUI. visible = {3}, enable = {4}",
                "STATUS_NAVIGATION", type, this.Value.id, visible, enable));

            if (establishVisible())
                ((SOLNOTECProperty<bool>)owner.Properties[uiVisible]).Value = visible;

            if (establishStatus())
                ((SOLNOTECProperty<bool>)owner.Properties[uiEnable]).Value = enable;
        }
        #endregion
    }
}
