using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.SDK;
using SOLNOTEC.BaseClass;

namespace SOLNOTEC.SDK.Extension
{
    /// <summary>
    /// The licence manager's tile base: the extension base without a licence client of its own (it is the authority
    /// the clients ask), its configuration items under the name ioValues, and the page properties it publishes: the
    /// program (uiProgram), the join maps, licenseText and isInitialized.
    /// </summary>
    public class CPLLCSDKExtensionLM : CPLLCSDKExtensionBase
    {
        /// <summary>The title of the distributor link in the configuration.</summary>
        public string Distributor { get; set; } = "Distributor";

        /// <summary>The configuration items; the same object the base applies values to (nd).</summary>
        public CPLLCIO ioValues
        {
            get { return nd; }
            set { nd = value; }
        }

        protected CPLLCSDKExtensionLM(DriverControllerCreationArgs args, DriverImplementationResources resources, SOLNOTECBaseDevice startUp)
            : base(args, resources, "$root")
        {
            try
            {
                Entity = this;
                Base = this;
                Device = startUp;
                isTesting = CPLLCIO.isTesting(GetType().Assembly);
                foreach (var name in new[] { "uiProgram", "booleanJoinsMap", "uiMapping", "analogJoinMap", "licenseText" })
                {
                    Properties[name] = new SOLNOTECProperty<string>(this, name, null, null, null, null, false, true, false);
                }
                Properties["isInitialized"] = new SOLNOTECProperty<bool>(this, "isInitialized", null, null, null, null, false, true, false);
            }
            catch (System.Exception e) { onException("CPLLCSDKExtensionLM Constructor", e); }
        }
    }
}
