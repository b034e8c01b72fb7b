/*
 * Exposes one typed value as a property on a reflected driver entity. The constructor turns the
 * name of T into a PropertyTypes value, builds a property definition and metadata, and registers a
 * DelegatePropertyInstance whose getter reads the stored value through _getDriverValue. Setting
 * Value stores the new value and notifies the entity with the converted DriverEntityValue, so the
 * entity can both pull values through the delegate and receive pushed changes. Remove takes the
 * property off the entity by name.
 */
using System;
using System.Collections.Generic;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK.EntityModel;

namespace SOLNOTEC.SDK
{
	/// <summary>
	/// SDK Property mapping delegates<t>
	/// </summary>
	/// <typeparam name="T">Base Class Type</typeparam >
	public class SOLNOTECProperty<T> : ICPLLCProperty<T>, ICPLLCProperty
	{
		/// <summary>
		/// Console output delegate
		/// </summary>
		public Action<string> onConsole;

		public Func<object, DriverEntityValue> Converter;

		string _name;
		ReflectedAttributeDriverEntity _entity;
		DelegatePropertyInstance _psi;
		SOLNOTECProperty<DriverEntityValueRange> _range;
		/// <summary>
		/// Set once in createMapping; it picks both the definition's value type and the conversion
		/// in _getDriverValue.
		/// </summary>
		PropertyTypes _propType;
		T _value;

		/// <summary>
		/// Constructs an Attribute Mapping
		/// </summary>
		/// <param name="entity">Attribute owner</param>    
		/// <param name="name">Attribute Name</param>
		/// <param name="range">Attribute listing name</param>
		/// <param name="avail">Attribute avail name</param>
		/// <param name="units">Attribute measurement</param>
		/// <param name="typeref">As is Hz/dB/F/C</param>
		public SOLNOTECProperty(
			ReflectedAttributeDriverEntity entity,
			string name,
			string range = null,
			string avail = null,
			string units = null,
			string typeref = null,

			bool prog = false,
			bool ui = true,
			bool refresh = false
		)
		{
			// Name must be set before createMapping, which registers the property under it.
			Name = name;
			_entity = entity;

			createMapping(prog, ui, refresh, range, avail, units);
		}

		public string Name
		{
			get
			{
				return _name;
			}
			set
			{
				_name = value;
			}
		}

		private ReflectedAttributeDriverEntity _getEntity()
		{
			return _entity;
		}
		private void _setEntity(ReflectedAttributeDriverEntity newValue)
		{
			_entity = newValue;
		}

		private DelegatePropertyInstance _getPSI()
		{
			return _psi;
		}
		private void _setPSI(DelegatePropertyInstance newValue)
		{
			_psi = newValue;
		}

		private SOLNOTECProperty<DriverEntityValueRange> _getRange()
		{
			return _range;
		}
		private void _setRange(SOLNOTECProperty<DriverEntityValueRange> newValue)
		{
			_range = newValue;
		}

		private PropertyTypes _getPropertyType()
		{
			return _propType;
		}
		private void _setPropertyType(PropertyTypes newValue)
		{
			_propType = newValue;
		}

		private T _getValue()
		{
			return _value;
		}
		private void _setValue(T newValue)
		{
			_value = newValue;
		}

		public override string ToString()
		{
			return string.Format("{0}: {1}", _getPropertyType(), _getValue());
		}

		private void createMapping(bool prog, bool ui, bool refresh, string rangeName, string availName, string unitsName)
		{
			try
			{
				// Generic list types report names such as "List`1", so any List<...> maps to
				// PropertyTypes.List.
				if (typeof(T).Name.StartsWith(@"List"))
				{
					_setPropertyType(Crestron.DeviceDrivers.SDK.EntityModel.PropertyTypes.List);
				}
				else
				{
					// Other types map by short name, e.g. string is "String", int is "Int32", bool
					// is "Boolean"; a name with no enum member makes Enum.Parse throw and the
					// catch sets Unknown.
					_setPropertyType((PropertyTypes)Enum.Parse(typeof(PropertyTypes), typeof(T).Name));
				}
			}
			catch (Exception)
			{
				_setPropertyType(PropertyTypes.Unknown);
			}

			DriverEntityValueType valueType = default(DriverEntityValueType);
			DriverEntityValueType listValueType = default(DriverEntityValueType);
			string tuningMode = null;
			DriverEntityValueRange valueRange = null;
			IEnumerable<DriverEntityAvailableValue> avail = null;

			// Unknown and unlisted types keep the default value type.
			switch (_getPropertyType())
			{
				case PropertyTypes.String:
					valueType = DriverEntityValueType.String;
					break;
				case PropertyTypes.Double:
					valueType = DriverEntityValueType.Number;
					break;
				case PropertyTypes.Int16:
					valueType = DriverEntityValueType.Int;
					break;
				case PropertyTypes.Int32:
					valueType = DriverEntityValueType.Int;
					break;
				case PropertyTypes.Int64:
					valueType = DriverEntityValueType.Int;
					break;
				case PropertyTypes.Boolean:
					valueType = DriverEntityValueType.Boolean;
					break;
				case PropertyTypes.DriverEntityValueRange:
					valueType = DriverEntityValueType.ConfiguredRange;
					break;
				case PropertyTypes.DriverEntityValueRelativeRange:
					valueType = DriverEntityValueType.RelativeRange;
					break;
				// The tuning mode is set to the text of PropertyTypes.String, and the value type
				// stays at its default.
				case PropertyTypes.LightTunableTuningMode:
					tuningMode = Crestron.DeviceDrivers.SDK.EntityModel.PropertyTypes.String.ToString();
					break;
				case PropertyTypes.List:
					valueType = DriverEntityValueType.List;
					listValueType = DriverEntityValueType.AvailableValue;
					break;
			}

			Crestron.DeviceDrivers.EntityModel.Data.DriverEntityLocalizedString description = default;
			
			// Range and available values are looked up only when a name is given and the entity
			// state already holds a value under it; otherwise null is passed.
			if (!string.IsNullOrEmpty(rangeName) && _getEntity().GetState().PropertyValues.ContainsKey(rangeName))
			{
				valueRange = _getEntity().GetState().PropertyValues[rangeName].GetValueAs<DriverEntityValueRange>();
			}
			if (!string.IsNullOrEmpty(availName) && _getEntity().GetState().PropertyValues.ContainsKey(availName))
			{
				avail = _getEntity().GetState().PropertyValues[availName].GetValueAsList<DriverEntityAvailableValue>();
			}

			var d = DriverEntityPropertyDefinition.Create(valueType, listValueType, tuningMode, description, valueRange, unitsName, avail, rangeName, null, availName);
			var m = new DriverEntityPropertyMetadata(prog, ui, refresh);
			// The (object, EntityTypeLookup) overload of _getValue becomes the getter, so each
			// read by the entity converts the current stored value.
			_setPSI(new DelegatePropertyInstance(d, m, _getValue));

			// The property is registered on the entity during construction.
			_getEntity().AddProperty(_getEntity(), Name, _getPSI());

			onConsole?.Invoke(@"Mapping: " + Name);
		}

		/// <summary>
		/// Gets and Sets the property value
		/// </summary>
		public T Value
		{
			get
			{
				return _getValue();
			}
			set
			{
				// There is no equality check, so every assignment notifies the entity, even with
				// an unchanged value.
				_setValue(value);
				_getEntity().NotifyPropertyChanged(Name, _getDriverValue());
				onConsole?.Invoke(string.Format(@"[{0}]: {1}", Name, _getDriverValue()));
			}
		}

		private DriverEntityValue? _getValue(object state, EntityTypeLookup lookup)
		{
			return _getDriverValue();
		}
		private DriverEntityValue _getDriverValue()
		{
			DriverEntityValue driverEntityValue = default;

			switch (_getPropertyType())
			{
				case PropertyTypes.String:
					// T reaches Convert.ToString as object, so a null string becomes an empty
					// string.
					driverEntityValue = new DriverEntityValue(Convert.ToString(_getValue()));
					break;
				case PropertyTypes.Double:
					driverEntityValue = new DriverEntityValue(Convert.ToDouble(_getValue()));
					break;
				case PropertyTypes.Int16:
					// Int16 and Int32 are widened to long and go through the same constructor as
					// Int64.
					driverEntityValue = new DriverEntityValue((long)Convert.ToInt16(_getValue()));
					break;
				case PropertyTypes.Int32:
					driverEntityValue = new DriverEntityValue((long)Convert.ToInt32(_getValue()));
					break;
				case PropertyTypes.Int64:
					driverEntityValue = new DriverEntityValue(Convert.ToInt64(_getValue()));
					break;
				case PropertyTypes.Boolean:
					driverEntityValue = new DriverEntityValue(Convert.ToBoolean(_getValue()));
					break;
				case PropertyTypes.LightTunableTuningMode:
					driverEntityValue = new DriverEntityValue(((Definitions.LightTunableTuningMode)Convert.ChangeType(_getValue(), typeof(Definitions.LightTunableTuningMode))).ToString());
					break;
				case PropertyTypes.DriverEntityValueRange:
					{
						DriverEntityValueRange range = (DriverEntityValueRange)Convert.ChangeType(_getValue(), typeof(DriverEntityValueRange));
						driverEntityValue = new DriverEntityValue(range);
					}
					break;
				case PropertyTypes.DriverEntityValueRelativeRange:
					// The cast goes through object because a generic T cannot be cast straight to
					// a concrete type.
					driverEntityValue = new DriverEntityValue((DriverEntityValueRelativeRange)(object)_getValue());
					break;
				case PropertyTypes.List:
					driverEntityValue = new DriverEntityValue((IEnumerable<DriverEntityAvailableValue>)(object)_getValue());
					break;
			}

			// For Unknown or any unlisted type this is the default DriverEntityValue.
			return driverEntityValue;
		}
		public void Remove()
		{
			// Removal is by Name, so it relies on the name used at registration.
			_getEntity().RemoveProperty(Name);
		}
	}
}
