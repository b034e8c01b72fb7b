using Crestron.DeviceDrivers.SDK.EntityModel;
using Crestron.DeviceDrivers.SDK.EntityModel.Attributes;
using Crestron.DeviceDrivers.SDK;
using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.EntityModel.Data;
using SOLNOTEC.BaseClass;
using SOLNOTEC.Support;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SOLNOTEC.SDK.Extension {
  /// <summary>
  /// One configurable command slot; Index is 1-based and matches the number used in the attribute,
  /// property, action and event names.
  /// </summary>
  public class Commands {
    public Commands() { }
    public int Index { get; set;  }
    public string Command { get; set; } = string.Empty;
    public string Icon { get; set; } = string.Empty;
    public string URL { get; set; } = string.Empty;
    public string Payload { get; set; } = string.Empty;
    public bool Display { get; set; } = false;
    public bool Error { get; set; } = false;

    public override string ToString() {
      return string.Format("idx:{0}, command:{1}, icon:{2}, url:{3}, display:{4}, error:{5}, payload:{6}",
        Index, Command, Icon, URL, Display, Error, Payload);
    }
  }
}
