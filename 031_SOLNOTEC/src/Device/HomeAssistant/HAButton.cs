/*
 * Adapts a button entity to the button device base: presses and releases from the program become
 * service calls, and incoming updates refresh State and availability. setPress and setRelease
 * route through ButtonPress and ButtonRelease, which post through Keeper cast to CPLLCHA and then
 * set isOn. As a result, isOn follows the last command sent rather than any reported state.
 * establishObject and ManageState share establishAttributes and report exceptions through
 * onException instead of throwing.
 */
using System;
using SOLNOTEC.BaseClass;
using System.Collections.Generic;

namespace SOLNOTEC.Device.HomeAssistant
{
    public class HAButton : SOLNOTEC.BaseClass.SOLNOTECButtonDevice, IHAEntityState
    {
        //##################################
        // EXAMPLE OBJECT IMPLEMENTATION
        //##################################
        // IHAENTITYSTATE

        IHAEntityState _parent;
        public IHAEntityState Parent
        { get { return _parent; } set { _parent = value; } }

        CPLLCHA _owner;
        public CPLLCHA Owner
        { get { return _owner; } set { _owner = value; } }

        string _domain;
        public string Domain
        { get { return _domain; } set { _domain = value; } }

        string _key;
        public string Key
        { get { return _key; } set { _key = value; } }

        HAStates _state;
        public HAStates State
        { get { return _state; } set { _state = value; } }

        CPLLCHAState _prior;
        public CPLLCHAState Prior
        { get { return _prior; } set { _prior = value; } }

        CPLLCHAState _current;
        public CPLLCHAState Current
        { get { return _current; } set { _current = value; } }

        bool _active;
        public bool Active
        { get { return _active; } set { _active = value; } }

        bool _changed;
        public bool Changed
        { get { return _changed; } set { _changed = value; } }

        bool _subordinate;
        public bool Subordinate
        { get { return _subordinate; } set { _subordinate = value; } }

        Dictionary<string, IHAEntityState> _subStates = new Dictionary<string, IHAEntityState>();
        public Dictionary<string, IHAEntityState> SubStates
        { get { return _subStates; } set { _subStates = value; } }

        public override string ToString()
        {
            return $"{{\"domain\":\"{Domain}\", \"name\":\"{Name}\", \"relayOn\":\"{isOn}\", \"state\":\"{State}\", \"id\":\"{ID}\"}}";
        }

        // SOLNOTECButtonDevice Implementations

        public override void setPress()
        {
            // Passes this as the entity, so the posted payload is constructed from this button.
            ButtonPress(this);
        }

        public override void setRelease()
        {
            ButtonRelease(this);
        }

        public HAButton(CPLLCHA owner)
        {
            Owner = owner;
            useSaveState = false;
        }

        /// <summary>
        /// Action
        /// </summary>
        /// <param name="entity"></param>
        public void ManageState(IHAEntityState entity)
        {
            try
            {
                onConsole?.Invoke($"[{Domain}] {this}");

                ((HAButton)entity).Changed = entity.Current.state != entity.Prior.state;
                establishAttributes(entity.Current);
            }
            catch (Exception ex)
            {
                onException?.Invoke("ManageState()", ex);
            }
        }

        public SOLNOTECBaseDevice establishObject(CPLLCHAState state)
        {
            try
            {
                onConsole?.Invoke($"structureObject() {Name}");

                // Without a friendly_name the button is named Test Button.
                Name = HAExtract.getAttribute(state, "friendly_name", "Test Button");
                establishAttributes(state);
            }
            catch (Exception ex)
            {
                onException?.Invoke($"structureObject() {Name}", ex);
            }

            // Returns this whether or not the try block succeeded.
            return this;
        }

        void establishAttributes(CPLLCHAState state)
        {
            // Refreshes State from the incoming state. A pressed button reports the time of its
            // last press, which reads as unknown and so counts as available.
            State = HAExtract.getState(state);
            isAvailable = State != HAStates.unavailable;
        }

        // END IHAEntityState //

        public void ButtonPress(IHAEntityState entity)
        {
            // Posting goes through Keeper, not Owner. If Keeper is not a CPLLCHA the cast throws,
            // and nothing in this method catches it, so isOn is only set once the post has
            // returned.
            onConsole?.Invoke($"ButtonPress() [{Domain}] {this}");

            ((CPLLCHA)Keeper).postService($"button/press", new CPLLCHApostState(entity));
            isOn = true;
        }

        public void ButtonRelease(IHAEntityState entity)
        {
            // Only this method clears isOn, because establishAttributes never touches it. A
            // release that throws while posting therefore leaves the button reading as on.
            onConsole?.Invoke($"ButtonRelease() [{Domain}] {this}");
            ((CPLLCHA)Keeper).postService($"button/release", new CPLLCHApostState(entity));
            isOn = false;
        }
    }
}
