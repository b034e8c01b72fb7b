/*
 * Adds private aliases over base members to the partial Extension class, plus the ModeItem record.
 * Reading or writing cplio goes straight through to nd; cplssdp and onLog are read-only views of
 * _license and onConsole.
 */
using System;
using Crestron.SimplSharp;
using Crestron.DeviceDrivers.SDK.EntityModel;
using Crestron.DeviceDrivers.SDK.EntityModel.Attributes;
using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.EntityModel.Data;

using SOLNOTEC.BaseClass;

namespace SOLNOTEC.SDK.Extension
{
    public partial class Extension
    {
        /// <summary>The base's configuration reader and licence client, under the names this tile uses.</summary>
        private CPLLCIO cplio { get => nd; set => nd = value; }
        private SOLNOTEC.License.LicenseKey cplssdp => _license;
        private Action<string> onLog => onConsole;

        private sealed class ModeItem
        {
            public int Number { get; set; }
            public string Name { get; set; }
            public string Index { get; set; }
            public bool IsEnabled { get; set; }
            /// <summary>
            /// Set when the name or index attribute of this mode reported a change in the apply
            /// that built the item.
            /// </summary>
            public bool Changed { get; set; }
            public string OriginalName { get; set; }
            public string OriginalIndex { get; set; }
        }
    }
}
