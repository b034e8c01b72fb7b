/*
 * Connects a five-button directional pad (up, down, left, right, OK) in the extension UI to the
 * owner's actions, and forwards each press to a public callback. The constructor derives every
 * entity-model name from one numeric id. establishProperties creates the visible and enabled
 * flags, and establishActions registers the press actions. createUI emits markup bound to those
 * same names, and updateUI writes the flags. establishProperties must run before updateUI, because
 * updateUI casts and writes the two properties it creates.
 */
using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.EntityModel.Data;
using System.Collections.Generic;
using SOLNOTEC.SDK.Extension;

namespace SOLNOTEC.SDK.Extension
{
    /// <summary>
    /// This UI extension is to provide for systems navigation - control modules have virtual DPAD. This connects them to physical DPAd
    /// This is the D-PAD UI Extension - which means this is where it is created used interacted with.
    /// </summary>
    public class CPLLCSDKExtensionUIDNAV : CPLLCSDKExtensionUIBase
    {
        /// <summary>
        /// Prefix for every console message from this class; the pad type follows it in brackets.
        /// </summary>
        private const string UIX = "CPLLCSDKXUIDNAV";

        /// <summary>
        /// Dispose, Link, establishAttributes and establishEvents only write a console line; the
        /// pad keeps no saved attributes and raises no events.
        /// </summary>
        public override void Dispose()
        {
            onConsole?.Invoke($"{UIX}[{_type}] Dispose");
        }

        public override void Link(bool isTesting = false)
        {
            onConsole?.Invoke($"{UIX}[{_type}] Link");
        }

        public override void establishProperties()
        {
            onConsole?.Invoke($"{UIX}[{_type}] establishProperties");
            // The keys are the dp###E and dp###V names built in the constructor; createUI binds
            // them to enabled and visible, and updateUI writes them.
            _owner.Properties[caUIEnable] = new SOLNOTECProperty<bool>(_owner.Entity, caUIEnable);
            _owner.Properties[caUIVisible] = new SOLNOTECProperty<bool>(_owner.Entity, caUIVisible);
        }

        public override void establishAttributes()
        {
            onConsole?.Invoke($"{UIX}[{_type}] establishAttributes");

        }

        public void establishActions(bool usePress=true, bool hasActions = true, bool ignoreType = false)
        {
            onConsole?.Invoke($"{UIX}[{_type}] establishActions {usePress}:{hasActions}");

            // Each setDp### name is removed before it may be registered again, and the removal
            // runs even when hasActions is false, so with false these names are removed and not
            // re-added here.
            SOLNOTECAction.Remove(_owner, caUiUpCommand);
            SOLNOTECAction.Remove(_owner, caUiDownCommand);
            SOLNOTECAction.Remove(_owner, caUiLeftCommand);
            SOLNOTECAction.Remove(_owner, caUiRightCommand);
            SOLNOTECAction.Remove(_owner, caUiOKCommand);
            if (hasActions)
            {
                // The friendly name joins the pad type and the direction, e.g. type "Menu" gives
                // "Menu Up Press"; each handler ignores its arguments and only raises the matching
                // callback, doing nothing when none is set.
                SOLNOTECAction.SQ(_owner, caUiUpCommand, _type + " Up Press").onExecuted += (a, v) => { onUpPressed?.Invoke(); };
                SOLNOTECAction.SQ(_owner, caUiDownCommand, _type + " Down Press").onExecuted += (a, v) => { onDownPressed?.Invoke(); };
                SOLNOTECAction.SQ(_owner, caUiLeftCommand, _type + " Left Press").onExecuted += (a, v) => { onLeftPressed?.Invoke(); };
                SOLNOTECAction.SQ(_owner, caUiRightCommand, _type + " Right Press").onExecuted += (a, v) => { onRightPressed?.Invoke(); };
                SOLNOTECAction.SQ(_owner, caUiOKCommand, _type + " OK Press").onExecuted += (a, v) => { onOKPressed?.Invoke(); };
            }
            // The dp### actions are rebuilt whatever hasActions is; createUI wires these names to
            // the pad's buttons, and they raise the same five callbacks as the setDp### actions.
            SOLNOTECAction.Remove(_owner, caUpCommand);
            SOLNOTECAction.Remove(_owner, caDownCommand);
            SOLNOTECAction.Remove(_owner, caLeftCommand);
            SOLNOTECAction.Remove(_owner, caRightCommand);
            SOLNOTECAction.Remove(_owner, caOKCommand);
            SOLNOTECAction.UI(_owner, caUpCommand).onExecuted += (a, v) => { onUpPressed?.Invoke(); };
            SOLNOTECAction.UI(_owner, caDownCommand).onExecuted += (a, v) => { onDownPressed?.Invoke(); };
            SOLNOTECAction.UI(_owner, caLeftCommand).onExecuted += (a, v) => { onLeftPressed?.Invoke(); };
            SOLNOTECAction.UI(_owner, caRightCommand).onExecuted += (a, v) => { onRightPressed?.Invoke(); };
            SOLNOTECAction.UI(_owner, caOKCommand).onExecuted += (a, v) => { onOKPressed?.Invoke(); };
        }



        private bool _eventsExist { get; set; }

        public override void establishEvents()
        {
            onConsole?.Invoke($"{UIX}[{_type}] establishEvents");

        }

        /// <summary>
        /// Emits one dpad element spread over three text lines: the first two uiEndofLine(false)
        /// calls break the line without closing the tag, and continuation lines are indented 35
        /// past indent. For id 10 the buttons bind to commands dp011 to dp015 and the flags to
        /// {dp010E} and {dp010V}.
        /// </summary>
        public override string createUI(int indent)
        {
            return (
                CPLLCSDKUIX.uiBeginOfLine("dpad", indent) + CPLLCSDKUIX.uiId(caDPAD) +
                CPLLCSDKUIX.uiDNAVAction("buttonpadup", caUpCommand) + CPLLCSDKUIX.uiDNAVAction("buttonpaddown", caDownCommand) +
                        CPLLCSDKUIX.uiEndofLine(false) +
                CPLLCSDKUIX.uiBeginOfLine(indent + 35) + CPLLCSDKUIX.uiDNAVAction("buttonpadleft", caLeftCommand) +
                CPLLCSDKUIX.uiDNAVAction("buttonpadright", caRightCommand) + CPLLCSDKUIX.uiDNAVAction("buttonpadcenter", caOKCommand) +
                        CPLLCSDKUIX.uiEndofLine(false) +
                CPLLCSDKUIX.uiBeginOfLine(indent + 35) + CPLLCSDKUIX.uiEnabled(caUIEnable) + CPLLCSDKUIX.uiVisible(caUIVisible) +
                        CPLLCSDKUIX.uiEndofLine()
                );

        }

        public override void initializeUI()
        {
            onConsole?.Invoke($"{UIX}[{_type}] initializeUI");
            // Only marks the pad initialized, so updateUI does not call this again.
            _isInitialized = true;
        }


        public bool Value
        {
            get; set;
        }



        public override void updateUI(bool visible = true, bool enabled = true)
        {
            // Value is only logged here; it plays no part in the properties written.
            onConsole?.Invoke($"{UIX}[{_type}] updateUI {Value}");

            // An updateUI before any initializeUI initializes here, so callers need not order the
            // two.
            if (!_isInitialized) { initializeUI(); }

            (_owner.Properties[caUIVisible] as SOLNOTECProperty<bool>).Value = visible;
            (_owner.Properties[caUIEnable] as SOLNOTECProperty<bool>).Value = enabled;

        }

        private string _uiPage { get; set; }
        private string _uiSubTitle { get; set; }
        private bool _hasPage { get; set; }
        /// <summary>
        /// Press callbacks shared by the dp### and setDp### actions; subscribers receive no
        /// arguments.
        /// </summary>
        public System.Action onUpPressed;
        public System.Action onDownPressed;
        public System.Action onLeftPressed;
        public System.Action onRightPressed;
        public System.Action onOKPressed;
        public bool isWaiting { get; set; }

        private string caDPAD { get; set; }
        private string caUpCommand { get; set; }
        private string caUiUpCommand { get; set; }
        private string caDownCommand { get; set; }
        private string caUiDownCommand { get; set; }
        private string caLeftCommand { get; set; }
        private string caUiLeftCommand { get; set; }
        private string caRightCommand { get; set; }
        private string caUiRightCommand { get; set; }
        private string caOKCommand { get; set; }
        private string caUiOKCommand { get; set; }
        private string caUIVisible { get; set; }
        private string caUIEnable { get; set; }

        /// <summary>
        /// Matches the five increments of id in the constructor; the pad also uses id itself for
        /// dp###, dp###V and dp###E, so it occupies id through id+5.
        /// </summary>
        public const int totalIDs = 5;

        public CPLLCSDKExtensionUIDNAV(ICPLLCOwner owner, string dnavType, int id)
        {
            _owner = owner;
            _type = dnavType;
            _id = id;

            // _id keeps the original id because it is stored before the increments below. With id
            // 10: dp010, dp010V and dp010E here, then up dp011/setDp011, down dp012, left dp013,
            // right dp014, OK dp015; :000 pads to three digits, so id 7 gives dp007.
            caDPAD = $"dp{id:000}";
            caUIVisible = $"dp{id:000}V";
            caUIEnable = $"dp{id:000}E";

            caUpCommand = $"dp{++id:000}";
            caUiUpCommand = $"setDp{id:000}";
            caDownCommand = $"dp{++id:000}";
            caUiDownCommand = $"setDp{id:000}";
            caLeftCommand = $"dp{++id:000}";
            caUiLeftCommand = $"setDp{id:000}";
            caRightCommand = $"dp{++id:000}";
            caUiRightCommand = $"setDp{id:000}";
            caOKCommand = $"dp{++id:000}";
            caUiOKCommand = $"setDp{id:000}";
        }
    }
}
