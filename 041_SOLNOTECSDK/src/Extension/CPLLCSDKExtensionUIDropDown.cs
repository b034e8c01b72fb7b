/*
 * Builds one drop-down selector on the owner's entity, with every property and action name derived
 * from the drop-down type with its spaces removed. establishProperties fills a range property from
 * a list of strings and adds value, visible, label and enable properties. establishActions
 * registers a get action and a set action; both store the chosen string, persist it under the save
 * key through CPLLCIO.SaveValue and raise onDropDownSelected. createUI emits a selectorbutton
 * element bound to those property names. initializeUI and updateUI cast entries of
 * _owner.Properties, so establishProperties must have run before either is called.
 */
using System;
using System.Collections.Generic;
using Crestron.DeviceDrivers.EntityModel.Data;

using Crestron.DeviceDrivers.EntityModel;

namespace SOLNOTEC.SDK.Extension
{
    public class CPLLCSDKExtensionUIDropDown : CPLLCSDKExtensionUIBase
    {
        private const string UIX = "CPLLCSDKXUIDropDown";
        string _dropdownType { get; set; }

        public System.Action<string> onDropDownSelected;
        public string prDropDownRange { get; set; }
        public string prDropDownValue { get; set; }
        public string prDropDownVisible { get; set; }
        public string prDropDownEnable { get; set; }
        public string prDropDownLabel { get; set; }

        public string ioDropDownSave { get; set; }

        public string acDropDownGet { get; set; }
        public string acDropDownSet { get; set; }

        string _dropdownValue { get; set; }

        /// <summary>
        /// Example: type "Scene List" becomes "SceneList". The properties are then "ddSceneListR"
        /// (range), "ddSceneListN" (value), "ddSceneListV" (visible), "ddSceneListL" (label) and
        /// "ddSceneListE" (enable). The save key is "ddSSceneList", and the actions are
        /// "ddSceneList" (get) and "setDdNSceneList" (set).
        /// </summary>
        public CPLLCSDKExtensionUIDropDown(ICPLLCOwner owner, string dropdownType)
        {
            _owner = owner;
            _dropdownType = dropdownType;

            string name = CPLLCSDKUIX.uiRemoveSpaces(_dropdownType);

            prDropDownRange = $"dd{name}R";
            prDropDownValue = $"dd{name}N";
            prDropDownVisible = $"dd{name}V";
            prDropDownLabel = $"dd{name}L";
            prDropDownEnable = $"dd{name}E";

            ioDropDownSave = $"ddS{name}";

            acDropDownGet = $"dd{name}";
            acDropDownSet = $"setDdN{name}";

        }



        /// <summary>
        /// Stores a starting value under the save key in the owner's nd data, which is where
        /// retrieveAttributes later reads it back.
        /// </summary>
        public void establishAttributes(string value)

        {
            _owner.nd.addData(ioDropDownSave, value);
        }

        /// <summary>
        /// Loads the stored value into _dropdownValue; initializeUI relies on this to show the
        /// saved choice.
        /// </summary>
        public override void retrieveAttributes()
        {
             _dropdownValue  = _owner.nd.getString(ioDropDownSave);
        }

        public void establishProperties(List<string> values)
        {
            try
            {
                onConsole?.Invoke($"CPLLCSDKExtensionUIDropDown[{_dropdownType}] establishProperties {values.Count}" );
                    
                // The range property is replaced on every call. Each string becomes an available
                // value whose id and label are the same text, so an empty list yields an empty
                // range.
                _owner.Properties[prDropDownRange] = new SOLNOTECProperty<IEnumerable<DriverEntityAvailableValue>>(_owner.Entity, prDropDownRange);

                var prop = ((SOLNOTECProperty<IEnumerable<DriverEntityAvailableValue>>)_owner.Properties[prDropDownRange]);
                var newValues = new List<DriverEntityAvailableValue>();

                foreach (var value in values)
                {
                    newValues.Add(CPLLCIO.CreateAvailableValue(value, value));
                                  

                }

                prop.Value = newValues;

                // The value property is given the range property's name as its last argument. The
                // range entry is created and filled above, before this line runs.
                _owner.Properties[prDropDownValue] = new SOLNOTECProperty<string>(_owner.Entity, prDropDownValue, null, prDropDownRange);
                _owner.Properties[prDropDownVisible] = new SOLNOTECProperty<bool>(_owner.Entity, prDropDownVisible);
                _owner.Properties[prDropDownLabel] = new SOLNOTECProperty<string>(_owner.Entity, prDropDownLabel);
                _owner.Properties[prDropDownEnable] = new SOLNOTECProperty<bool>(_owner.Entity, prDropDownEnable);

            }
            catch (Exception e)
            {
                onException?.Invoke("CPLLCSDKXUIDropDown[{_device.Name}] establishDropDownProperties", e);
            }
        }

        public override void establishActions()
        {

            onConsole?.Invoke("CPLLCSDKXUIDropDown[" + _dropdownType + "] establishActions");
            onConsole?.Invoke(acDropDownGet + "  " + acDropDownSet);

            // Removes any earlier action of this name before creating it again, so each call to
            // establishActions starts from a fresh registration.
            SOLNOTECAction.Remove(_owner.Entity,_owner.Actions, acDropDownGet);

            var getAction = SOLNOTECAction.get<string>(
                   _owner.Entity,
                   _owner.Actions,
                   acDropDownGet,
                   _dropdownType ?? "",
                   _dropdownType,
                    _dropdownType,
                    null,
                    prDropDownRange
                );



            // Reads the parameter named after the drop-down type, matching the parameter name
            // given to the get action above. A null choice is saved as "". This handler does not
            // write the value property; only the set handler does.
            getAction.onExecuted += (a, v) =>
            {

                try
                {
                    onConsole?.Invoke("CPLLCSDKExtensionUIDropDown[" + _dropdownType + "] establisActions get");

                    _dropdownValue = v[_dropdownType].GetValue<string>();

                    CPLLCIO.SaveValue(_owner.Base.ConfigurationController, ioDropDownSave, _dropdownValue ??"");

                    onDropDownSelected?.Invoke(_dropdownValue);
                }

                catch (Exception e)
                {
                    // Unlike the other calls, onException is invoked without a null check here.
                    onException.Invoke("CPLLCSDKXUIDropDown[" + _dropdownType + "] establishActions get", e);

                }
            };



            SOLNOTECAction.Remove(_owner.Entity, _owner.Actions, acDropDownSet);

            var setAction = SOLNOTECAction.set<string>(
                _owner.Entity,
                _owner.Actions,
                acDropDownSet

                );

            // Reads the "value" parameter and writes it into the value property so the bound
            // selector shows it, then persists the choice and notifies listeners.
            setAction.onExecuted += (a, v) =>
            {
                onConsole?.Invoke("CPLLCSDKXUIDropDown[" + _dropdownType + "] establishActions set");

                _dropdownValue = v["value"].GetValue<string>();

               ((SOLNOTECProperty<string>)_owner.Properties[prDropDownValue]).Value = _dropdownValue;
                CPLLCIO.SaveValue(_owner.Base.ConfigurationController, ioDropDownSave, _dropdownValue ?? "");

                onDropDownSelected?.Invoke(_dropdownValue);
            };


        }
            
        public override void establishEvents()
        {
            onConsole?.Invoke("CPLLCSDKXUIDropDown[" + _dropdownType + "] establishEvents ");
        }

        public override string createUI(int dropDown, int indent)
        {
            onConsole?.Invoke("CPLLCSDKXUIDropDown[" + _dropdownType + "] createUi");

            // The element id is the number padded to two digits, so 3 gives "dd03". Label, value,
            // visible and enabled are bound by property name.
            return  CPLLCSDKUIX.uiBeginOfLine("selectorbutton",indent) +
                    CPLLCSDKUIX.uiId($"dd{dropDown:00}") +
                    CPLLCSDKUIX.uiLabel(prDropDownLabel) +
                    CPLLCSDKUIX.uiValue(prDropDownValue) +
                    CPLLCSDKUIX.uiVisible(prDropDownVisible) +
                    CPLLCSDKUIX.uiEnabled(prDropDownEnable) +
                    CPLLCSDKUIX.uiEndofLine();

        }

        public void initializeUI( string dropdownLabel)
        {
            
            onConsole?.Invoke("CPLLCSDKXUIDropDown[" + _dropdownType + "] initializeUI " + dropdownLabel);
            // Reads the saved value first, so the value property receives the persisted choice
            // rather than whatever the field held before.
            retrieveAttributes();

            ((SOLNOTECProperty<string>)_owner.Properties[prDropDownLabel]).Value = dropdownLabel;
          ((SOLNOTECProperty<string>)_owner.Properties[prDropDownValue]).Value = _dropdownValue;
            
        }

        /// <summary>
        /// Applies the visibility and the enabled state.
        /// </summary>
        public override void updateUI(bool visible = true, bool enabled = true)
        {
            onConsole?.Invoke("CPLLCSDKXUIDropDown updateUI");

            ((SOLNOTECProperty<bool>)_owner.Properties[prDropDownVisible]).Value = visible;
            ((SOLNOTECProperty<bool>)_owner.Properties[prDropDownEnable]).Value = enabled;

        }
    }
}
