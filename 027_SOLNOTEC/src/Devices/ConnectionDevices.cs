/*
 * Two plain data holders, one for a single device and one for a group, each with an identifier, a
 * name, a level and an open flag, used only as values for logging.
 */
using SOLNOTEC.Support;
using System;
using Newtonsoft.Json;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using Crestron.RAD.Common.BasicDriver;
using Crestron.RAD.Common.Interfaces;
using Crestron.RAD.Common.Transports;
using Crestron.RAD.Common.Interfaces.ExtensionDevice;
using Crestron.RAD.DeviceTypes.Gateway;
using Crestron.RAD.Common.DeviceInterfaces;
using Crestron.RAD.Common.Enums;

using Crestron.RAD.Common.ExtensionMethods;
using Crestron.RAD.Common.Logging;
using Crestron.RAD.DeviceTypes.ExtensionDevice;


namespace SOLNOTEC.Devices
{
	public class QMotionDevice
	{
		public string ID { get; set; }
		public string Name { get; set; }
		public string Type { get; set; }
		public int Level { get; set; }
		public bool isOpened { get; set; }

		public override string ToString()
		{
			// Level is left out of the text. For Type "Shade", ID "7", Name "Den" and isOpened
			// true this gives "Shade  7  Den True", with two spaces between the first three
			// fields.
			return $"{Type}  {ID}  {Name} {isOpened}";
		}
	}

	public class QMotionGroup
	{
		public string ID { get; set; }
		public string Name { get; set; }
		public int Level { get; set; }
		public bool isOpened { get; set; }

		public override string ToString()
		{
			return $"{ID}  {Name} {isOpened}";
		}
	}
}
