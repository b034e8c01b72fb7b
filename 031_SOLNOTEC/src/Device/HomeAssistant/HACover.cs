/*
 * Adapts a cover entity to the tri-state device base. establishObject reads friendly_name and the
 * supported_features bit mask to set the capability flags. establishAttributes turns each reported
 * state into isOn, isMoving, and position and tilt divided by 100. Commands from the base flow
 * through the set overrides into the Cover methods, each posting a cover/ service through Keeper
 * cast to CPLLCHA. Position and tilt requests first store the value in Position or TiltPosition,
 * which the payload then reads. ManageState catches its own exceptions; the post methods do not.
 */
using System;
using SOLNOTEC.BaseClass;
using System.Collections.Generic;

namespace SOLNOTEC.Device.HomeAssistant
{
    public class HACover : SOLNOTEC.BaseClass.SOLNOTECTriStateDevice, IHAEntityState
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

        bool _assumedState;
        public bool AssumedState
        {
            get { return _assumedState; }
            set { _assumedState = value; }
        }

        int _currentPosition;
        public int CurrentPosition
        {
            get { return _currentPosition; }
            set { _currentPosition = value; }
        }

        int _currentTiltPosition;
        public int CurrentTiltPosition
        {
            get { return _currentTiltPosition; }
            set { _currentTiltPosition = value; }
        }

        /// <summary>
        /// Holds the last reported current_position, or the value just requested by setPosition
        /// until the next update overwrites it; TiltPosition below works the same way with
        /// current_tilt_position.
        /// </summary>
        int _position;
        public int Position
        {
            get { return _position; }
            set { _position = value; }
        }

        int _tiltPosition;
        public int TiltPosition
        {
            get { return _tiltPosition; }
            set { _tiltPosition = value; }
        }

        HACoverTypes _coverType;
        public HACoverTypes CoverType
        {
            get { return _coverType; }
            set { _coverType = value; }
        }

        /// <summary>
        /// Raw supported_features bit mask; establishObject decodes it into the has flags.
        /// </summary>
        int _supported;
        public int Supported
        {
            get { return _supported; }
            set { _supported = value; }
        }

        public override string ToString()
        {
            return $"HACover(Cover Type[{CoverType}] Position[{CurrentPosition}] Tilt[{TiltPosition}] Supported[{Supported}])";
        }

        // PARENT (SOLNOTECTriStateDevice) Method implementations or overrides

        public override void setRetract()
        {
            // do nothing;
        }
        public override void setExtend()
        {
            // do nothing;
        }
        public override void setOpen()
        {
            /// override to build your own ise
            CoverOpen();
        }
        public override void setOpening()
        {
            // do nothing;
        }
        public override void setClosing()
        {
            // do nothing;
        }
        public override void setClose()
        {
            /// override to build your own ise
            CoverClose();
        }
        public override void setStop()
        {
            /// override to build your own ise
            CoverStop();
        }
        public override void setPosition(int position)
        {
            // The value is stored before the post because CoverSetPosition reads Position rather
            // than taking an argument.
            Position = position;
            /// override to build your own ise
            CoverSetPosition();
        }
        /// <summary>
        /// Empty overrides like this one, and the tilt close and stop, preset, recall and store
        /// ones below, drop the command. Tilt movement without a position is therefore reached only
        /// by calling CoverTiltOpen, CoverTiltClose or CoverTiltStop directly.
        /// </summary>
        public override void setTiltOpen()
        {
            // do nothing;
        }
        public override void setTiltClose()
        {
            // do nothing;
        }
        public override void setTiltStop()
        {
            // do nothing;
        }
        public override void setTiltPosition(int position)
        {
            // Same order as setPosition: CoverTiltSetPosition reads TiltPosition.
            TiltPosition = position;
            /// override to build your own ise
            CoverTiltSetPosition();
        }
        public override void setPreset(int preset)
        {
            // do nothing;
        }
        public override void setPreset(string preset)
        {
            // do nothing;
        }
        public override void setRecall()
        {
            // do nothing;
        }
        public override void setStore()
        {
            // do nothing;
        }

        public HACover(CPLLCHA owner)
        {
            Owner = owner;
            useSaveState = false;
            hasTransition = false;
        }

        /// <summary>
        /// Action
        /// </summary>
        /// <param name="entity"></param>
        public void ManageState(IHAEntityState entity)
        {
            try
            {
                onConsole?.Invoke($"ManageState() {entity.Name}");

                // The entity must be an HACover; otherwise the cast throws and is reported below.
                // Every value in this method, including those from establishAttributes, is written
                // to that entity rather than to this instance.
                HACover tri = (HACover)entity;
                tri.Changed = entity.Current.state != entity.Prior.state;

                tri.AssumedState = CPLLCHA.attributesCheckCurrent<bool>(entity, "assumed_state", false);
                string ct = CPLLCHA.attributesCheckCurrent<string>(entity, "device_class", string.Empty);

                HACoverTypes haCoverType = HACoverTypes.unknown;

                // This overload of Enum.TryParse is case-sensitive. When device_class is empty or
                // names no HACoverTypes member, CoverType keeps its previous value, since
                // haCoverType is not assigned on failure.
                if (Enum.TryParse(ct, out haCoverType))
                {
                    tri.CoverType = haCoverType;
                }

                tri.establishAttributes(entity.Current);

                // Logs this instance's Domain next to the updated entity's values.
                onConsole?.Invoke($"[{Domain}] [{tri.CoverType}] Position[{tri.Position}]");
            }
            catch (Exception ex)
            {
                onException?.Invoke($"ManageState()", ex);
            }
        }

        public SOLNOTECBaseDevice establishObject(CPLLCHAState state)
        {
            try
            {
                onConsole?.Invoke($"structureObject() {Name}");

                Name = HAExtract.getAttribute(state, "friendly_name", string.Empty);
                // A missing supported_features gives 0, which sets hasNothing and clears every
                // flag below.
                Supported = HAExtract.getAttribute(state, "supported_features", 0);

                // set capabilities switch/level all-purpose
                hasNothing = Supported == 0;
                // Bits 0 to 3 are open, close, set position and stop, and bits 4 to 7 are the same
                // four for tilt. Example: Supported 15 (1+2+4+8) enables open, close, set position
                // and stop with no tilt; 143 adds set tilt position (128).
                hasOpen = (Supported & (1 << 0)) != 0;
                hasClose = (Supported & (1 << 1)) != 0;
                hasSetPosition = (Supported & (1 << 2)) != 0;
                hasStop = (Supported & (1 << 3)) != 0;

                hasOpenTilt = (Supported & (1 << 4)) != 0;
                hasCloseTilt = (Supported & (1 << 5)) != 0;
                hasStopTilt = (Supported & (1 << 6)) != 0;
                hasSetTiltPosition = (Supported & (1 << 7)) != 0;

                // promptStop is cleared for every cover, whatever the mask says.
                promptStop = false;

                establishAttributes(state);
            }
            catch (Exception ex)
            {
                onException?.Invoke($"structureObject() {Name}", ex);
            }

            return this;
        }

        /// <summary>
        /// The reported state reaches the base device, which the cover tile reads: isOn is open (or opening), as a
        /// shade's, isMoving opening or closing, and the position and tilt.
        /// </summary>
        void establishAttributes(CPLLCHAState state)
        {
            State = HAExtract.getState(state);
            // Only open and opening count as on, so closing reads as off while isMoving is true.
            // Unknown, unavailable or an unparsed state leave both flags false.
            isOn = State == HAStates.open || State == HAStates.opening;
            isMoving = State == HAStates.opening || State == HAStates.closing;
            // Missing attributes read as 0. Example: current_position 40 gives Position 40 and
            // position 0.4, and a cover with no tilt attribute gets tilt 0.
            Position = HAExtract.getAttribute(state, "current_position", 0);
            TiltPosition = HAExtract.getAttribute(state, "current_tilt_position", 0);
            position = Position / 100.0;
            tilt = TiltPosition / 100.0;
            onConsole?.Invoke($"[{Domain}] {isOn} {isMoving}");
        }

        // END IHAEntityState //



        /// <summary>
        /// Open a cover.
        /// </summary>
        public void CoverOpen()
        {
            // Like every post method here, this has no try block. If Keeper is not a CPLLCHA, the
            // cast throws out of CoverOpen and through setOpen to the caller.
            onConsole?.Invoke($"CoverOpen() {Name}");

            ((CPLLCHA)Keeper).postService($"cover/open_cover", new CPLLCHApostState(this));
        }

        /// <summary>
        /// Close a cover. 
        /// </summary>
        public void CoverClose()
        {
            onConsole?.Invoke($"CoverClose() {Name}");

            ((CPLLCHA)Keeper).postService($"cover/close_cover", new CPLLCHApostState(this));
        }

        /// <summary>
        /// Stop the cover. 
        /// </summary>
        public void CoverStop()
        {
            onConsole?.Invoke($"CoverStop() {Name}");

            ((CPLLCHA)Keeper).postService($"cover/stop_cover", new CPLLCHApostState(this));
        }

        /// <summary>
        /// Toggle a cover open/closed. 
        /// </summary>
        public void CoverToggle()
        {
            onConsole?.Invoke($"CoverToggle() {Name}");

            ((CPLLCHA)Keeper).postService($"cover/toggle", new CPLLCHApostState(this));
        }

        /// <summary>
        /// Accepted JSON Field:
        ///  double position
        /// </summary>
        public class postCoverPosition : CPLLCHApostState
        {
            /// <summary>
            /// Adds the requested position as its own property on top of the base payload built
            /// from the device; pos is 0 when omitted.
            /// </summary>
            public postCoverPosition(HACover device, int pos = 0) : base(device)
            {
                position = pos;
            }

            int _position;
            public int position
            {
                get { return _position; }
                set { _position = value; }
            }
        }

        /// <summary>
        /// Set cover position. 
        /// </summary>
        public void CoverSetPosition()
        {
            // Sends Position as it stands, so it must be set first, as setPosition does. Called on
            // its own after an update, it posts the last reported current_position.
            onConsole?.Invoke($"CoverSetPosition() {Name}");

            ((CPLLCHA)Keeper).postService($"cover/set_cover_position", new postCoverPosition(this, Position));
        }

        /// <summary>
        /// Tilt a cover open
        /// </summary>
        public void CoverTiltOpen()
        {
            onConsole?.Invoke($"CoverTiltOpen() {Name}");

            ((CPLLCHA)Keeper).postService($"cover/open_cover_tilt", new CPLLCHApostState(this));
        }

        /// <summary>
        /// Tilt a cover closed
        /// </summary>
        public void CoverTiltClose()
        {
            onConsole?.Invoke($"CoverTiltClose() {Name}");

            ((CPLLCHA)Keeper).postService($"cover/close_cover_tilt", new CPLLCHApostState(this));
        }

        /// <summary>
        /// Stop a tilting cover
        /// </summary>
        public void CoverTiltStop()
        {
            onConsole?.Invoke($"CoverTiltStop() {Name}");

            ((CPLLCHA)Keeper).postService($"cover/stop_cover_tilt", new CPLLCHApostState(this));
        }

        /// <summary>
        /// Toggle a cover tilt open/closed
        /// </summary>
        public void CoverTiltToggle()
        {
            onConsole?.Invoke($"CoverTiltToggle() {Name}");

            ((CPLLCHA)Keeper).postService($"cover/toggle_cover_tilt", new CPLLCHApostState(this));
        }

        /// <summary>
        /// Accepted JSON Field:
        ///  double tilt_position
        /// </summary>
        public class postCoverTiltPosition : CPLLCHApostState
        {
            /// <summary>
            /// Same shape as postCoverPosition, with the value carried in tilt_position.
            /// </summary>
            public postCoverTiltPosition(HACover device, int tpos = 0) : base(device)
            {
                tilt_position = tpos;
            }

            int _tilt_position;
            public int tilt_position
            {
                get { return _tilt_position; }
                set { _tilt_position = value; }
            }
        }

        /// <summary>
        /// Move a cover tilt to a specific position.
        /// </summary>
        public void CoverTiltSetPosition()
        {
            // Sends TiltPosition as it stands; setTiltPosition stores the requested value first.
            onConsole?.Invoke($"CoverTiltSetPosition() {Name}");

            ((CPLLCHA)Keeper).postService($"cover/set_cover_tilt_position", new postCoverTiltPosition(this, TiltPosition));
        }
    }
}
