/*
 * Registers open and close transition times, labelled in seconds, as configurable number
 * attributes for a cover device and reads them back into that device. Both steps happen only when
 * cover() implements ICPLLCTransition and its promptTransition flag is set. The properties,
 * actions and events steps only log, and createUI adds no markup. updateUI falls back to
 * initializeUI until the instance has been marked initialized.
 */
namespace SOLNOTEC.SDK.Extension
{
    /// <summary>
    /// Extension transition implementation for the cover device (shade)
    /// </summary>
    using System;
    using Crestron.DeviceDrivers.EntityModel.Data;

    using BaseClass;

    public class CPLLCSDKExtensionUITransitions : CPLLCSDKExtensionUIBase
    {
        public const int totalIDs = 0;

        public CPLLCSDKExtensionUITransitions(ICPLLCOwner owner, SOLNOTECBaseDevice device, int id, bool isList = false)
        {
            this.owner(owner);
            this.owner(device);
            // coverType is copied from cover() only after both owner calls, so it reflects
            // whatever cover() returns once the device has been assigned.
            coverType(cover().coverType);
            this.id(id);
            this.isList(isList);
        }

        public override void Dispose()
        {
            onConsole?.Invoke("SOLNOTECTransitions [" + ownerID() + "] disposed");
        }

        public override void establishProperties()
        {
            onConsole?.Invoke("SOLNOTECTransitions [" + ownerID() + "] establishing properties");
        }

        // Attribute names with leading SIMPL tokens - begin
        private string attrTransitionOpen()
        {
            // Attribute keys embed uniqueID(), so each instance gets its own keys.
            // establishAttributes and retrieveAttributes must build the keys with these same
            // helpers so that stored values are found again.
            return string.Format("AttrOpenTransition_{0}", uniqueID());
        }

        private string attrTransitionClose()
        {
            return string.Format("AttrCloseTransition_{0}", uniqueID());
        }
        // Attribute names with leading SIMPL tokens - end

        public override void establishAttributes()
        {
            onConsole?.Invoke($"SOLNOTECTransitions [{ownerID()}] establishing attributes {cover().promptTransition}");

            ICPLLCTransition icc = cover() as ICPLLCTransition;
            if (icc == null) return;
            if (!cover().promptTransition) return;
            // The device's current transition values, converted to int, become the defaults for
            // the new attributes.
            owner().nd.addNumber(attrTransitionClose(), "Close Transition (Secs)", "Adjust close delay",
                (int)icc.transitionClose);
            owner().nd.addNumber(attrTransitionOpen(), "Open Transition (Secs)", "Adjust open delay",
                (int)icc.transitionOpen);
        }

        public override void retrieveAttributes()
        {
            onConsole?.Invoke($"SOLNOTECTransitions [{ownerID()}] retrieving attributes {cover().promptTransition}");

            ICPLLCTransition icc = cover() as ICPLLCTransition;
            // These guards match those in establishAttributes, so values are read back only under
            // the conditions in which the attributes were registered.
            if (icc == null) return;
            if (!cover().promptTransition) return;

            icc.transitionOpen = owner().nd.getLong(attrTransitionOpen());
            icc.transitionClose = owner().nd.getLong(attrTransitionClose());
        }

        public override void establishActions()
        {
            onConsole?.Invoke($"SOLNOTECTransitions [{ownerID()}] adding actions {areaOfInterest()}");
        }

        public override void establishEvents()
        {
            onConsole?.Invoke("SOLNOTECTransitions [" + ownerID() + "] establishing events");
        }

        public override string createUI(int indent)
        {
            onConsole?.Invoke($"SOLNOTECTransitions [{ownerID()}] createUI({indent})");

            // An empty string is returned, so this extension contributes nothing to the generated
            // UI.
            return (String.Empty);
        }

        public override void initializeUI()
        {
            onConsole?.Invoke("SOLNOTECTransitions [" + ownerID() + "] initializeUI [vanilla] {cover().actionTransitionInterval}");
            isInited(true);
        }

        public override void updateUI(bool visible = true, bool enabled = true)
        {
            onConsole?.Invoke("SOLNOTECTransitions [" + ownerID() + "] updateUI [vanilla]");
            // initializeUI runs on the first update if it has not run yet. After that, isInited
            // stays true, and the visible and enabled arguments have no effect here.
            if (!isInited())
            {
                initializeUI();
            }
        }
    }
}
