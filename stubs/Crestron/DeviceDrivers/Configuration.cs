// Stand-in for Crestron's DeviceDrivers SDK (Crestron.DeviceDrivers.SDK.EntityModel): the data-driven configuration
// controller. A driver describes its setup screens as steps of items; the host shows them, takes the installer's values
// and hands each step's values back to the driver, which answers with the items it refuses. Values the driver saves
// itself (NotifyValuesChanged) become the items' current values and are kept where the host stand-in persists them.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK;

namespace Crestron.DeviceDrivers.SDK.EntityModel
{
    public class ConfigurationItemDefinition
    {
        public string Id { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public bool Persistent { get; set; }
        public bool Required { get; set; }
        public bool Masked { get; set; }
        public bool ReadOnly { get; set; }
        public string DefaultValue { get; set; }
        public string CurrentValue { get; set; }
        public string CurrentValueDisplayOverride { get; set; }
        public string UsageContext { get; set; }
        /// <summary>"String", "Number" or "Boolean".</summary>
        public string ValueType { get; set; }
        public string[] AvailableValues { get; set; }
        public long? MinValue { get; set; }
        public long? MaxValue { get; set; }

        /// <summary>The item's current value, typed by its ValueType; null where it has none.</summary>
        public DriverEntityValue? ToValue(string text)
        {
            if (text == null) return null;
            switch (ValueType)
            {
                case "Number":
                    long l;
                    if (long.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out l)) return new DriverEntityValue(l);
                    double d;
                    if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out d)) return new DriverEntityValue((long)d);
                    return null;
                case "Boolean":
                    return new DriverEntityValue(string.Equals(text, "true", StringComparison.OrdinalIgnoreCase) || text == "1");
                default:
                    return new DriverEntityValue(text);
            }
        }
    }

    public class ConfigurationStepDefinition
    {
        public string StepId { get; set; }
        public string NextStep { get; set; }
        public List<string> Items { get; set; } = new List<string>();
    }

    public class ConfigurationStepsDefinition
    {
        public List<ConfigurationItemDefinition> Items { get; set; } = new List<ConfigurationItemDefinition>();
        public List<ConfigurationStepDefinition> Steps { get; set; } = new List<ConfigurationStepDefinition>();
        public string FirstStep { get; set; }
    }

    /// <summary>The items a step refuses (item id to message), and a message for the step.</summary>
    public class ConfigurationItemErrors
    {
        public ConfigurationItemErrors(IDictionary<string, string> itemErrors, string message) { ItemErrors = itemErrors; Message = message; }
        public IDictionary<string, string> ItemErrors { get; }
        public string Message { get; }
    }

    public class DataDrivenConfigurationControllerArgs
    {
        public DataDrivenConfigurationControllerArgs(string deviceModel, string controllerId, ConfigurationStepsDefinition definition,
            IEnumerable<ConfigurationItemDefinition> transportConfigurationItems, object conditionLookup, object transformationLookup, IComponentLogger logger)
        {
            DeviceModel = deviceModel; ControllerId = controllerId; Definition = definition; TransportConfigurationItems = transportConfigurationItems;
            ConditionLookup = conditionLookup; TransformationLookup = transformationLookup; Logger = logger;
        }

        public string DeviceModel { get; }
        public string ControllerId { get; }
        public ConfigurationStepsDefinition Definition { get; }
        public IEnumerable<ConfigurationItemDefinition> TransportConfigurationItems { get; }
        public object ConditionLookup { get; }
        public object TransformationLookup { get; }
        public IComponentLogger Logger { get; }

        public static DataDrivenConfigurationControllerArgs FromResources(DriverControllerCreationArgs args, DriverImplementationResources resources, string controllerId)
        {
            return new DataDrivenConfigurationControllerArgs(args.DeviceModel, controllerId, new ConfigurationStepsDefinition(), null, null, null, resources.Logger);
        }

        public static DataDrivenConfigurationControllerArgs FromResources(DriverImplementationResources resources, DriverControllerCreationArgs args, string controllerId)
        {
            return FromResources(args, resources, controllerId);
        }
    }

    public abstract class DataDrivenConfigurationController
    {
        public enum ApplyConfigurationAction { Apply, Remove, UpdateConfiguration, Step, ApplyOnly, Test, CancelConfigurationChanges, ApplyConfigurationStep, SaveConfiguration, ValidateStep }

        protected DataDrivenConfigurationController(DataDrivenConfigurationControllerArgs args) { Args = args; }

        public DataDrivenConfigurationControllerArgs Args { get; }
        public ConfigurationStepsDefinition Definition => Args.Definition;

        /// <summary>Host side: told of each value the driver saves.</summary>
        public event Action<string, DriverEntityValue?> ValueSaved;

        protected abstract ConfigurationItemErrors ApplyConfigurationItemValues(ApplyConfigurationAction action, string stepId, IDictionary<string, DriverEntityValue?> values);

        /// <summary>The driver saves values: they become the items' current values.</summary>
        public void NotifyValuesChanged(IEnumerable<KeyValuePair<string, DriverEntityValue?>> values)
        {
            foreach (var v in values)
            {
                var item = Definition.Items.FirstOrDefault(i => i.Id == v.Key);
                if (item != null) item.CurrentValue = v.Value?.ToString();
                ValueSaved?.Invoke(v.Key, v.Value);
            }
        }

        /// <summary>Host side: the steps in order, first to last.</summary>
        public IList<ConfigurationStepDefinition> OrderedSteps()
        {
            var steps = new List<ConfigurationStepDefinition>();
            var id = Definition.FirstStep;
            while (id != null && steps.All(s => s.StepId != id))
            {
                var step = Definition.Steps.FirstOrDefault(s => s.StepId == id);
                if (step == null) break;
                steps.Add(step);
                id = step.NextStep;
            }
            steps.AddRange(Definition.Steps.Where(s => !steps.Contains(s)));
            return steps;
        }

        /// <summary>Host side: hands one step's items, at their current values, to the driver.</summary>
        public ConfigurationItemErrors ApplyStep(ConfigurationStepDefinition step, ApplyConfigurationAction action = ApplyConfigurationAction.Apply)
        {
            var values = new Dictionary<string, DriverEntityValue?>();
            foreach (var id in step.Items)
            {
                var item = Definition.Items.FirstOrDefault(i => i.Id == id);
                if (item != null) values[id] = item.ToValue(item.CurrentValue ?? item.DefaultValue);
            }
            return ApplyConfigurationItemValues(action, step.StepId, values);
        }
    }

    /// <summary>A configuration controller that hands the values to the driver's delegate.</summary>
    public class DelegateDataDrivenConfigurationController : DataDrivenConfigurationController
    {
        public delegate ConfigurationItemErrors ApplyConfigurationItemValuesFunc(ApplyConfigurationAction action, string stepId, IDictionary<string, DriverEntityValue?> values);

        readonly ApplyConfigurationItemValuesFunc _apply;

        public DelegateDataDrivenConfigurationController(DataDrivenConfigurationControllerArgs args, ApplyConfigurationItemValuesFunc apply,
            Action<object> setTransport = null, Action unsetTransport = null) : base(args)
        {
            _apply = apply;
        }

        protected override ConfigurationItemErrors ApplyConfigurationItemValues(ApplyConfigurationAction action, string stepId, IDictionary<string, DriverEntityValue?> values)
            => _apply(action, stepId, values);
    }

    /// <summary>The channel a serial driver sends through, once the host hands it a transport.</summary>
    public class DriverEntityTransportTxChannel
    {
        public object Transport { get; private set; }
        public void SetTransportImplementation(object transport) { Transport = transport; }
        public void UnsetTransportImplementation() { Transport = null; }

        /// <summary>The COM port chosen for the channel: here the processor's COM port (Crestron.RAD.ProTransports.ComPort)
        /// whose wire goes to a device stand-in, "port" on 127.0.0.1 or "host:port" (as the setting comPort).</summary>
        public string ChannelId { get; private set; }

        public void SetChannelId(string channelId)
        {
            ChannelId = channelId;
            (Transport as IDisposable)?.Dispose();
            Transport = string.IsNullOrEmpty(channelId) ? null : Crestron.RAD.ProTransports.ComPort.Parse(channelId);
        }

        /// <summary>Sends the text out of the channel's COM port; without one it is lost, as on an empty port.</summary>
        public void Send(string data) { (Transport as Crestron.RAD.Common.Interfaces.IComPort)?.Send(data); }
    }
}
