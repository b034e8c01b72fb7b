/*
 * Wraps a Home Assistant lock as a SOLNOTEC lock device. establishObject reads the name and then
 * calls establishValues; ManageState refreshes the values from later state snapshots.
 * establishValues maps HA's locking, locked, unlocking and unlocked states onto isOn, isMoving and
 * Status, where isOn means locked or locking. setClose and setOpen post lock/lock and lock/unlock
 * and set the expected in-between state locally until HA reports the final one.
 */
using System;
using System.Collections.Generic;
using SOLNOTEC.BaseClass;

namespace SOLNOTEC.Device.HomeAssistant
{
    public class HALock : SOLNOTECLockDevice, IHAEntityState
    {
        IHAEntityState _Parent;
        CPLLCHA _Owner;
        string _Domain;
        string _Key;
        HAStates _State;
        CPLLCHAState _Prior;
        CPLLCHAState _Current;
        bool _Active;
        bool _Changed;
        bool _Subordinate;
        private Dictionary<string, IHAEntityState> _SubStates = new Dictionary<string, IHAEntityState>();

        public HALock(CPLLCHA owner)
        {
            this.Owner = owner;
            // useSaveState is switched off for every lock built here.
            this.useSaveState = false;
        }

        public IHAEntityState Parent { get => _Parent; set => _Parent = value; }
        public CPLLCHA Owner { get => _Owner; set => _Owner = value; }
        public string Domain { get => _Domain; set => _Domain = value; }
        public string Key { get => _Key; set => _Key = value; }
        public HAStates State { get => _State; set => _State = value; }
        public CPLLCHAState Prior { get => _Prior; set => _Prior = value; }
        public CPLLCHAState Current { get => _Current; set => _Current = value; }
        public bool Active { get => _Active; set => _Active = value; }
        public bool Changed { get => _Changed; set => _Changed = value; }
        public bool Subordinate { get => _Subordinate; set => _Subordinate = value; }
        public Dictionary<string, IHAEntityState> SubStates { get => _SubStates; set => _SubStates = value; }

        public override string ToString()
        {
            return $"{"HALock"}: {Name} On: {isOn} State: {State} ID: {ID}";
        }

        public override void setClose()
        {
            lockLock();
        }
        public override void setOpen()
        {
            lockUnLock();
        }

        public void ManageState(IHAEntityState entity)
        {
            try
            {
                onConsole?.Invoke($"{"HALock"}: Manage State - {this}");
                // The cast throws for an entity that is not an HALock; the catch reports it
                // through onException.
                HALock hac = (HALock)entity;
                // Only the state field is compared to set Changed on the entity passed in; the
                // values go into this object.
                hac.Changed = entity.Current.state != entity.Prior.state;
                establishValues(entity.Current);
            }
            catch (Exception e)
            {
                onException?.Invoke($"{"HALock"} - ManageState()", e);
            }
        }
        public SOLNOTECBaseDevice establishObject(CPLLCHAState js)
        {
            try
            {
                onConsole?.Invoke($"{"HALock"}: establish ContactObject - {Name}");
                this.Name = HAExtract.getAttribute(js, "friendly_name", string.Empty);
                establishValues(js);
            }
            catch (Exception e)
            {
                onException?.Invoke($"{"HALock"}: establish ContactObject - {Name}", e);
            }
            // Returned even after an exception, so the caller may get a partly set up lock.
            return this;
        }
        private void establishValues(CPLLCHAState b)
        {
            State = HAExtract.getState(b);
            // isOn first follows locked alone; the switch below also sets it for locking.
            isOn = State == HAStates.locked;
            isAvailable = State != HAStates.unavailable;
            // States outside the four cases, such as unavailable, leave isMoving and Status as
            // they were.
            switch (State)
            {
                case HAStates.locking:
                    isOn = true;
                    isMoving = true;
                    Status = SOLNOTECLockStatus.locking;
                    break;
                case HAStates.locked:
                    isOn = true;
                    isMoving = false;
                    Status = SOLNOTECLockStatus.locked;
                    break;
                case HAStates.unlocking:
                    isOn = false;
                    isMoving = true;
                    Status = SOLNOTECLockStatus.unlocking;
                    break;
                case HAStates.unlocked:
                    isOn = false;
                    isMoving = false;
                    Status = SOLNOTECLockStatus.unlocked;
                    break;
            }
            onConsole?.Invoke($"{"HALock"}: \t isOn? {isOn} \t isMoving? {isMoving} \t Status {Status}");
        }
        public void lockLock()
        {
            onConsole?.Invoke($"{"HALock"}: lockLock \t to {this}");
            // Marks the lock as moving toward locked before posting; the next HA snapshot replaces
            // these values.
            isMoving = true;
            isOn = true;
            ((CPLLCHA)Keeper).postService($"lock/lock", new CPLLCHApostState(this));
            State = HAStates.locking;
        }
        public void lockUnLock()
        {
            onConsole?.Invoke($"{"HALock"}: lockUnLock \t to {this}");
            // Marks the lock as moving toward unlocked before posting; the next HA snapshot
            // replaces these values.
            isMoving = true;
            isOn = false;
            ((CPLLCHA)Keeper).postService($"lock/unlock", new CPLLCHApostState(this));
            State = HAStates.unlocking;
        }
        public void lockOpen()
        {
            onConsole?.Invoke($"{"HALock"}: lockOpen \t to {this}");
            ((CPLLCHA)Keeper).postService($"lock/open", new CPLLCHApostState(this));
            State = HAStates.locking;
        }
    }
}
