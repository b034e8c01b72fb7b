/*
 * Specialises SOLNOTECProperty for list-valued properties. The constructor repeats the linking
 * steps but always declares a List of Object items typed by itemTypeRef. Add, Remove and Modifu
 * then send incremental updates to the owner's entity (insertion, deletion or replacement at an
 * index) instead of resending the whole list.
 */
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK.EntityModel;
using Crestron.SimplSharp;
using System;
using System.Collections.Generic;

namespace SOLNOTEC.SDK
{
    /// <summary>
    /// Property List
    /// </summary>
    /// <typeparam name="T">Type of the List</typeparam>
    public class SOLNOTECPropertyList<T> : SOLNOTECProperty<T>
    {
        IEnumerable<T> _value;
        /// <summary>
        /// Hides the base Value; assigning here only stores the sequence locally and sends nothing
        /// to the entity.
        /// </summary>
        public IEnumerable<T> Value
        {
            get { return _value; }
            set { _value = value; }
        }


        /// <summary>
        /// Property List Constructor
        /// </summary>
        /// <param name="owner"></param>
        /// <param name="name"></param>
        /// <param name="itemTypeRef"></param>
        public SOLNOTECPropertyList(ICPLLCOwner owner, string name, string itemTypeRef = null)
        {
            try
            {
                onConsole?.Invoke($"SOLNOTECProperty::{name} Link");
                _Owner(owner);
                Name = name;

                if (_Owner() != null)
                    _Entity(_Owner().Entity);

                _ItemRef(itemTypeRef);

                _NeedsProperty(onConsole != null);

                _Type(SOLNOTECGetType.getPropertyType<T>());
                onConsole?.Invoke($"SOLNOTECProperty {name} Type: {_Type()}");

                var driverEntityValueType = DriverEntityValueType.List;
                var itemDriverEntityValueType = DriverEntityValueType.Object;

                // Every list property is declared as a List holding Object items of itemTypeRef,
                // whatever T maps to.
                var typeDef = new DriverEntityTypeDefinition(driverEntityValueType, itemDriverEntityValueType, itemTypeRef, null, null, null, null);
                var propertyDefinition = new DriverEntityPropertyDefinition(new DriverEntityLocalizedString(), null, typeDef, null, null, null, null);

                // Registers the base getValue as the read delegate, so a read converts the base
                // class's stored value.
                _PropertyInstance(new DelegatePropertyInstance(propertyDefinition, null, getValue));
                _Entity()?.AddProperty(_Entity(), Name, _PropertyInstance());
            }
            catch (Exception e) { onException?.Invoke($"SOLNOTECProperty::{name} Link", e); }
        }
        public void Add<T1>(int index, T1 value)
        {
            // Converts the item with the owner's Base.getDriverEntityObject and announces it as an
            // insertion at index; the owner must be non-null because it is used without a check.
            _Owner().Entity.NotifyPropertyChanged(Name, DriverEntityValueUpdate.Create(DriverEntityValueUpdate.CreateListInsertion(index, _Owner().Base.getDriverEntityObject(value))));
        }
        public void Remove(int index)
        {
            // Announces deletion of the list item at index; no item is passed.
            _Owner().Entity.NotifyPropertyChanged(Name, DriverEntityValueUpdate.Create(DriverEntityValueUpdate.CreateDeletion(index)));
        }
        public void Modifu<T1>(int index, T1 value)
        {
            // Announces that the item at index is replaced by the converted value.
            _Owner().Entity.NotifyPropertyChanged(Name, DriverEntityValueUpdate.Create(DriverEntityValueUpdate.Create(index, _Owner().Base.getDriverEntityObject(value))));
        }
    }
}
