/*
 * Adapts a two-state entity to the relay device base so the rest of the program can read it as on
 * or off and available or not. establishObject takes the name from friendly_name and then derives
 * State, isOn and isAvailable. ManageState repeats that derivation on each later update and flags
 * whether the state text changed. Both methods catch every exception and report it through
 * onException instead of throwing to the caller.
 */
using System;
using SOLNOTEC.BaseClass;
using System.Collections.Generic;

namespace SOLNOTEC.Device.HomeAssistant
{
    public class HABinarySensor : SOLNOTEC.BaseClass.SOLNOTECRelayDevice, IHAEntityState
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

        /// <summary>
        /// Starts as an empty dictionary, so SubStates is non-null unless it is replaced through
        /// the setter.
        /// </summary>
        Dictionary<string, IHAEntityState> _subStates = new Dictionary<string, IHAEntityState>();
        public Dictionary<string, IHAEntityState> SubStates
        { get { return _subStates; } set { _subStates = value; } }

        public override string ToString()
        {
            return $"{{\"domain\":\"{Domain}\", \"name\":\"{Name}\", \"relayOn\":\"{isOn}\", \"state\":\"{State}\", \"id\":\"{ID}\"}}";
        }

        public HABinarySensor(CPLLCHA owner)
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

                ((HABinarySensor)entity).Changed = entity.Current.state != entity.Prior.state;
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

                // A missing friendly_name leaves Name empty rather than null.
                Name = HAExtract.getAttribute(state, "friendly_name", string.Empty);
                establishAttributes(state);
            }
            catch (Exception ex)
            {
                onException?.Invoke($"structureObject() {Name}", ex);
            }

            // Returns this even when the try block failed, so the caller always gets the device
            // back.
            return this;
        }

        void establishAttributes(CPLLCHAState state)
        {
            State = HAExtract.getState(state);
            // Only on, open and true count as on, so off, unknown and any text HAExtract.getState
            // could not parse read as off. Only unavailable clears isAvailable, so unknown still
            // counts as available. Example: "off" gives isOn false and isAvailable true;
            // "unavailable" makes both false.
            isOn = State == HAStates.on || State == HAStates.open || State == HAStates.@true;
            isAvailable = State != HAStates.unavailable;
        }

        // END IHAEntityState //
    }
}
