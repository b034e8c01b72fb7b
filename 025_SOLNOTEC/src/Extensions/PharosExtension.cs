/*
 * Presents a Pharos lighting controller as a Crestron extension device. The constructor registers
 * a required IP-address attribute and the UI properties; Connect then starts a background thread
 * that wires the SOLNOTECPharos device's events and links it to the stored address. When the
 * device raises onEnd, the scene, timeline and trigger lists are rebuilt from its collections, and
 * onUpdate sets visibility and status. DoCommand routes UI commands: selection commands store an
 * index into a device collection and publish that item's name, and start, release, pause and
 * resume commands act on the selected item by name. DoCommand and each attributed operation return
 * early when unlicensed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Crestron.RAD.Common.Interfaces.ExtensionDevice;
using Crestron.RAD.DeviceTypes.ExtensionDevice;
using Crestron.RAD.Common;
using Crestron.RAD.Common.Enums;
using SOLNOTEC.Device.Pharos;
using Crestron.RAD.Common.Attributes.Programming;
using System.Threading;

namespace SOLNOTEC.Extensions
{
    public class PharosExtension : SOLNOTECExtensionCloud
    {
        #region Constants

        private const string en = "Pharos";

        private const string ei = "pharos";

        private const bool et = false;

        private const string cIP = "Local IP Address of the Pharos control box.";

        #endregion

        #region Variables

        private ClassDefinition _scene { get; set; }

        private ObjectList _scenes { get; set; }

        private ClassDefinition _timeline { get; set; }

        private ObjectList _timelines { get; set; }

        private ClassDefinition _trigger { get; set; }

        private ObjectList _triggers { get; set; }

        private SOLNOTECPharos _device { get; set; } = new SOLNOTECPharos();

        #endregion

        #region Constructor

        /// <summary>
        /// The base receives the lowercase id, display name and flag in that order. Setup
        /// exceptions are logged rather than rethrown, so the extension is still constructed if
        /// attribute or property setup fails part way.
        /// </summary>
        public PharosExtension() : base(ei, en, et)
        {
            try
            {
                onConsole("Constructor");

                establishAttributes();

                establishProperties();
            }
            catch (Exception e)
            {
                onException("Constructor", e);
            }
        }

        private void establishAttributes()
        {
            establishAttributesLicense("https://vendor.example/product/pharos-lpc/");
            establishAttributesScreen(false, true);

            // The address is a required connection attribute whose default is the "ip" fill-in
            // parameter, or an empty string. Its entered value comes back through onStrings under
            // the same "ipAddress" key.
            AddUserAttribute(UserAttributeType.SimpleText, "ipAddress", "IP Address", cIP, true,
                UserAttributeRequiredForConnectionType.Connection,
                UserAttributeDataType.String, _fillIns.getParameter("ip", ""));

            _onClick = false;
            _onlyTile = false;
        }

        private void establishProperties()
        {
            establishPropertiesMain();

            // Each class definition has a name and a numeric index property with a per-kind suffix
            // (S, Tr, Tl). onEnd fills objects using exactly these property names, so a rename
            // here must also be made there.
            _scene = CreateClassDefinition("scene");
            _scene.AddProperty(new PropertyDefinition("NameS", "", DevicePropertyType.String));
            _scene.AddProperty(new PropertyDefinition("IndexS", "", DevicePropertyType.Number));
            _scenes = CreateList(new PropertyDefinition("scenes", "", DevicePropertyType.List, _scene));

            _trigger = CreateClassDefinition("trigger");
            _trigger.AddProperty(new PropertyDefinition("NameTr", "", DevicePropertyType.String));
            _trigger.AddProperty(new PropertyDefinition("IndexTr", "", DevicePropertyType.Number));
            _triggers = CreateList(new PropertyDefinition("triggers", "", DevicePropertyType.List, _trigger));

            _timeline = CreateClassDefinition("timeline");
            _timeline.AddProperty(new PropertyDefinition("NameTl", "", DevicePropertyType.String));
            _timeline.AddProperty(new PropertyDefinition("IndexTl", "", DevicePropertyType.Number));
            _timelines = CreateList(new PropertyDefinition("timelines", "", DevicePropertyType.List, _timeline));

            // The selected-item names are written by the handle methods. The ctrl flags are set by
            // onUpdate only when the matching collection is non-empty, and onClear resets them to
            // false.
            _properties["scene"] = CreateProperty<String>(new PropertyDefinition("scene", "", DevicePropertyType.String));
            _properties["trigger"] = CreateProperty<String>(new PropertyDefinition("trigger", "", DevicePropertyType.String));
            _properties["timeline"] = CreateProperty<String>(new PropertyDefinition("timeline", "", DevicePropertyType.String));
            _properties["ctrlscenes"] = CreateProperty<bool>(new PropertyDefinition("ctrlscenes", "", DevicePropertyType.Boolean));
            _properties["ctrltimelines"] = CreateProperty<bool>(new PropertyDefinition("ctrltimelines", "", DevicePropertyType.Boolean));
            _properties["ctrltriggers"] = CreateProperty<bool>(new PropertyDefinition("ctrltriggers", "", DevicePropertyType.Boolean));
        }

        #endregion

        #region Commands

        /// <summary>
        /// Indexes into _device.Scenes, Timelines and Triggers for the item currently shown. They
        /// start at 0 and change only in the handle methods, so the step and start commands act on
        /// index 0 until a selection is made.
        /// </summary>
        private int _currentScene { get; set; }
        private int _currentTrigger { get; set; }
        private int _currentTimeline { get; set; }

        /// <summary>
        /// An unlicensed call returns Failed before any command runs. Otherwise every outcome is
        /// reported as Passed, including an exception from a bad index, an unmatched name or an
        /// unparsable parameter, which is only logged. Commands the switch does not match also
        /// pass.
        /// </summary>
        protected override IOperationResult DoCommand(String command, String[] parameters)
        {
            onConsole("DoCommand C:" + command + " P:" + (parameters.Length > 0 ? parameters[0] : ""));

            if (!_license.isLicensed)
                return new OperationResult(OperationResultCode.Failed, "License Expired");

            try
            {
                switch (command)
                {
                    case "alloff": ReleaseAll(); break;
                    case "sync": _device.Refresh(); break;
                    // parameters[0] must be the numeric index that onEnd assigned. Convert.ToInt32
                    // throws on non-numeric text, and the exception is caught below.
                    case "showScene": handleScene(Convert.ToInt32(parameters[0])); break;
                    // The neighbour is not computed here: the selected item's Last or Next value
                    // becomes the new index. For example, if scene 2 has Next holding 3,
                    // sceneRight selects index 3.
                    case "sceneLeft": handleScene(_device.Scenes[_currentScene].Last); break;
                    case "sceneRight": handleScene(_device.Scenes[_currentScene].Next); break;
                    // Start and release pass the selected item's name. SceneStart then looks the
                    // item up again by case-insensitive name, so when two scenes share a name, the
                    // first match is the one used.
                    case "sceneStart": SceneStart(_device.Scenes[_currentScene].Name); break;
                    case "sceneRelease": SceneRelease(_device.Scenes[_currentScene].Name); break;
                    case "showTimline": handleTimeline(Convert.ToInt32(parameters[0])); break;
                    case "timelineLeft": handleTimeline(_device.Timelines[_currentTimeline].Last); break;
                    case "timelineRight": handleTimeline(_device.Timelines[_currentTimeline].Next); break;
                    case "timelineStart": TimelineStart(_device.Timelines[_currentTimeline].Name); break;
                    case "timelineRelease": TimelineRelease(_device.Timelines[_currentTimeline].Name); break;
                    case "timelinePause": TimelinePause(_device.Timelines[_currentTimeline].Name); break;
                    case "timelineResume": TimelineResume(_device.Timelines[_currentTimeline].Name); break;
                    case "showTrigger": handleTrigger(Convert.ToInt32(parameters[0])); break;
                    case "triggerLeft": handleTrigger(_device.Triggers[_currentTrigger].Last); break;
                    case "triggerRight": handleTrigger(_device.Triggers[_currentTrigger].Next); break;
                    case "triggerStart": TriggerStart(_device.Triggers[_currentTrigger].Name); break;
                }
            }
            catch (Exception e)
            {
                onException("DoCommand", e);
            }

            return new OperationResult(OperationResultCode.Passed);
        }

        #region Commands - Programmable

        [ProgrammableOperation("Release All")]
        public void ReleaseAll()
        {
            // The log line is written before the license check, so unlicensed calls still appear
            // on the console but do nothing else.
            onConsole(string.Format("Release All: {0}", _license.isLicensed));

            if (!_license.isLicensed)
                return;

            _device.releaseAll();
        }

        /// <summary>
        /// Supplies the choices for the scene parameter of SceneStart and SceneRelease through
        /// their DynamicAvailableValues attribute. Names are sorted with the default string order,
        /// which can differ from the index order used by the selection commands.
        /// </summary>
        public List<String> SceneNames()
        {
            return (from x in _device.Scenes select x.Name).OrderBy(y => y).ToList();
        }

        [ProgrammableOperation("Scene Start")]
        public void SceneStart([DynamicAvailableValues("PharosExtension", "SceneNames", OperationType.Button)]String scene)
        {
            onConsole(string.Format("Scene Start: {0} {1}", scene, _license.isLicensed));

            if (!_license.isLicensed)
                return;

            // First throws when no name matches, even ignoring case. This method has no catch, so
            // the exception reaches the caller; DoCommand catches and logs it.
            Scene item = _device.Scenes.First(x => string.Equals(x.Name, scene, StringComparison.OrdinalIgnoreCase));

            _device.startScene(item);
        }

        [ProgrammableOperation("Scene Release")]
        public void SceneRelease([DynamicAvailableValues("PharosExtension", "SceneNames", OperationType.Button)]String scene)
        {
            onConsole(string.Format("Scene Release: {0} {1}", scene, _license.isLicensed));

            if (!_license.isLicensed)
                return;

            Scene item = _device.Scenes.First(x => string.Equals(x.Name, scene, StringComparison.OrdinalIgnoreCase));

            _device.releaseScene(item);
        }

        /// <summary>
        /// Timeline choices for the timeline operations, sorted by name in the same way as
        /// SceneNames.
        /// </summary>
        public List<String> TimelineNames()
        {
            return (from x in _device.Timelines select x.Name).OrderBy(y => y).ToList();
        }

        [ProgrammableOperation("Timeline Start")]
        public void TimelineStart([DynamicAvailableValues("PharosExtension", "TimelineNames", OperationType.Button)]String timeline)
        {
            onConsole(string.Format("Timeline Start: {0} {1}", timeline, _license.isLicensed));

            if (!_license.isLicensed)
                return;

            // Same lookup rule as the scene operations: the first case-insensitive name match is
            // used, and no match throws to the caller.
            Timeline item = _device.Timelines.First(x => string.Equals(x.Name, timeline, StringComparison.OrdinalIgnoreCase));

            _device.startTimeline(item);
        }

        [ProgrammableOperation("Timeline Release")]
        public void TimelineRelease([DynamicAvailableValues("PharosExtension", "TimelineNames", OperationType.Button)]String timeline)
        {
            onConsole(string.Format("Timeline Release: {0} {1}", timeline, _license.isLicensed));

            if (!_license.isLicensed)
                return;

            Timeline item = _device.Timelines.First(x => string.Equals(x.Name, timeline, StringComparison.OrdinalIgnoreCase));

            _device.releaseTimeline(item);
        }

        [ProgrammableOperation("Timeline Pause")]
        public void TimelinePause([DynamicAvailableValues("PharosExtension", "TimelineNames", OperationType.Button)]String timeline)
        {
            onConsole(string.Format("Timeline Pause: {0} {1}", timeline, _license.isLicensed));

            if (!_license.isLicensed)
                return;

            Timeline item = _device.Timelines.First(x => string.Equals(x.Name, timeline, StringComparison.OrdinalIgnoreCase));

            _device.pauseTimeline(item);
        }

        [ProgrammableOperation("Timeline Resume")]
        public void TimelineResume([DynamicAvailableValues("PharosExtension", "TimelineNames", OperationType.Button)]String timeline)
        {
            onConsole(string.Format("Timeline Resume: {0} {1}", timeline, _license.isLicensed));

            if (!_license.isLicensed)
                return;

            Timeline item = _device.Timelines.First(x => string.Equals(x.Name, timeline, StringComparison.OrdinalIgnoreCase));

            _device.resumeTimeline(item);
        }

        /// <summary>
        /// Trigger choices for TriggerStart, sorted by name.
        /// </summary>
        public List<String> TriggerNames()
        {
            return (from x in _device.Triggers select x.Name).OrderBy(y => y).ToList();
        }

        [ProgrammableOperation("Trigger Start")]
        public void TriggerStart([DynamicAvailableValues("PharosExtension", "TriggerNames", OperationType.Button)]String trigger)
        {
            onConsole(string.Format("Trigger Start {0} {1}", trigger, _license.isLicensed));

            if (!_license.isLicensed)
                return;

            Trigger item = _device.Triggers.First(x => string.Equals(x.Name, trigger, StringComparison.OrdinalIgnoreCase));

            _device.startTrigger(item);
        }

        #endregion

        #endregion

        #region Communications

        /// <summary>
        /// Set only through onStrings. spinUp links the device with whatever value this holds at
        /// that moment, which is null if the attribute has not arrived.
        /// </summary>
        private String _ipAddress { get; set; }

        /// <summary>
        /// The base handler runs first so it still processes its own keys; any other key is ignored
        /// here.
        /// </summary>
        protected override void onStrings(String key, String value)
        {
            base.onStrings(key, value);

            switch (key)
            {
                case "ipAddress": _ipAddress = value; break;
            }
        }

        /// <summary>
        /// Connected is set and the license linked before the device link begins, so the reported
        /// state does not wait for the controller. The link runs on a new thread so that Connect
        /// returns without blocking.
        /// </summary>
        public override void Connect()
        {
            onConsole("Connect");

            try
            {
                Connected = true;

                _license.Link(_licenseKey);

                Thread spinUpThread = new Thread(spinUp);

                spinUpThread.Start();
            }
            catch (Exception e)
            {
                onException("Connect", e);
            }
        }

        /// <summary>
        /// Handlers are attached before Link so that events raised while linking reach this
        /// extension. The invalid-connection and invalid-URL events both lead to the same error
        /// display. Exceptions on this thread are logged here, since nothing else catches them.
        /// </summary>
        private void spinUp()
        {
            try
            {
                onConsole("spinUp");

                _device.onConsole += onConsole;
                _device.onBegin += onBegin;
                _device.onEnd += onEnd;
                _device.onException += onException;
                _device.onInvalidConnection += handleInvalidAddress;
                _device.onInvalidUrl += handleInvalidAddress;

                _device.Link(_ipAddress);
            }
            catch (Exception e)
            {
                onException("spinUp", e);
            }
        }

        private void handleInvalidAddress()
        {
            onError("^InvalidAddress", "icRemoteButtonRed", true);
        }

        /// <summary>
        /// Rebuilds all three UI lists from scratch each time the device raises onEnd. Each entry's
        /// index is its position in the device collection, which is the index that the show
        /// commands and handle methods use to read that collection. base.onEnd runs only after all
        /// three lists are filled; if any step throws, it is skipped and the exception is logged.
        /// </summary>
        protected override void onEnd()
        {
            try
            {
                onConsole("onEnd");

                _scenes.Clear();

                // The counter doubles as the logged total. For example, three scenes get indices
                // 0, 1 and 2, and the log reads "Scenes added 3".
                int i = 0;
                foreach (Scene item in _device.Scenes)
                {
                    ObjectValue ov = CreateObject(_scene);

                    ov.GetValue<String>("NameS").Value = item.Name;
                    ov.GetValue<int>("IndexS").Value = i++;

                    _scenes.AddObject(ov);
                }

                onConsole(string.Format("Scenes added {0}", i));

                _timelines.Clear();

                i = 0;
                foreach (Timeline item in _device.Timelines)
                {
                    ObjectValue ov = CreateObject(_timeline);

                    ov.GetValue<String>("NameTl").Value = item.Name;
                    ov.GetValue<int>("IndexTl").Value = i++;

                    _timelines.AddObject(ov);
                }

                onConsole(string.Format("Timelies added {0}", i));

                _triggers.Clear();

                i = 0;
                foreach (Trigger item in _device.Triggers)
                {
                    ObjectValue ov = CreateObject(_trigger);

                    ov.GetValue<String>("NameTr").Value = item.Name;
                    ov.GetValue<int>("IndexTr").Value = i++;

                    _triggers.AddObject(ov);
                }

                onConsole(string.Format("Triggers added {0}", i));

                base.onEnd();
            }
            catch (Exception e)
            {
                onException("onEnd", e);
            }
        }

        /// <summary>
        /// Hides the main controls and all three groups; message is not used.
        /// </summary>
        protected override void onClear(string message)
        {
            ((PropertyValue<bool>)_properties["controls"]).Value = false;
            ((PropertyValue<bool>)_properties["ctrlscenes"]).Value = false;
            ((PropertyValue<bool>)_properties["ctrltimelines"]).Value = false;
            ((PropertyValue<bool>)_properties["ctrltriggers"]).Value = false;
        }

        /// <summary>
        /// The log line uses ?. only on _device itself. Nothing is published while _initializing or
        /// _hasError is set. Otherwise each group's visibility follows whether its collection has
        /// items, the status text is set to the device's Controller value, and Commit is called
        /// once after all the values are assigned.
        /// </summary>
        protected override void onUpdate()
        {
            try
            {
                onConsole(String.Format("onUpdate {0}:{1} S:{2} TL:{3} TR:{4}", _initializing, _hasError,
                    _device?.Scenes.Count,
                    _device?.Timelines.Count,
                    _device?.Triggers.Count));

                if (_hasError || _initializing)
                    return;

                ((PropertyValue<bool>)_properties["controls"]).Value = true;
                ((PropertyValue<bool>)_properties["ctrlscenes"]).Value = _device.Scenes.Count > 0;
                ((PropertyValue<bool>)_properties["ctrltimelines"]).Value = _device.Timelines.Count > 0;
                ((PropertyValue<bool>)_properties["ctrltriggers"]).Value = _device.Triggers.Count > 0;

                ((PropertyValue<String>)_properties["mainIcon"]).Value = "icLightsOnRegular";
                ((PropertyValue<String>)_properties["mainStatus"]).Value = _device.Controller;

                Commit();
            }
            catch (Exception e)
            {
                onException("onUpdate", e);
            }
        }

        /// <summary>
        /// Stores the index, then publishes that scene's name to the "scene" property before
        /// committing. The index is not range-checked here.
        /// </summary>
        private void handleScene(int scene)
        {
            onConsole(String.Format("handleScene {0}", scene));

            _currentScene = scene;
            ((PropertyValue<String>)_properties["scene"]).Value = _device.Scenes[_currentScene].Name;

            Commit();
        }

        /// <summary>
        /// Same as handleScene for timelines, published to the "timeline" property.
        /// </summary>
        private void handleTimeline(int timeline)
        {
            onConsole(String.Format("handleTimeline {0}", timeline));

            _currentTimeline = timeline;
            ((PropertyValue<String>)_properties["timeline"]).Value = _device.Timelines[_currentTimeline].Name;

            Commit();
        }

        /// <summary>
        /// Same as handleScene for triggers, published to the "trigger" property.
        /// </summary>
        private void handleTrigger(int trigger)
        {
            onConsole(String.Format("handleTrigger {0}", trigger));

            _currentTrigger = trigger;
            ((PropertyValue<String>)_properties["trigger"]).Value = _device.Triggers[_currentTrigger].Name;

            Commit();
        }

        #endregion
    }
}
