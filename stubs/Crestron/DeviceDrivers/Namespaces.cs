// Stand-in for Crestron's DeviceDrivers SDK: namespaces the parts import and take nothing from; each holds one internal
// marker so the import resolves.
namespace Crestron.DeviceDrivers.EntityModel.Definition { internal class NamespaceMarker { } }
namespace Crestron.DeviceDrivers.SDK.EntityModel.ReflectedAttributes { internal class NamespaceMarker { } }
namespace Crestron.DeviceDrivers.EntityModel.Attribute { internal class NamespaceMarker { } }
namespace Crestron.DeviceDrivers.EntityModel.Component { internal class NamespaceMarker { } }
namespace Crestron.DeviceDrivers.EntityModel.Interfaces { internal class NamespaceMarker { } }
namespace Crestron.DeviceDrivers.EntityModel.Networking { internal class NamespaceMarker { } }
namespace Crestron.DeviceDrivers.SDK.EventHandling { internal class NamespaceMarker { } }
namespace Crestron.DeviceDrivers.EntityModel.SchemaModel { internal class NamespaceMarker { } }
namespace Crestron.DeviceDrivers.SDK.EntityModel.Definition { internal class NamespaceMarker { } }
namespace Crestron.DeviceDrivers.SDK.Extensions { internal class NamespaceMarker { } }
namespace SimplSharpNewtonsoft { internal class NamespaceMarker { } }
namespace Crestron.DeviceDrivers.SDK.Extension { internal class NamespaceMarker { } }
namespace Crestron.DeviceDrivers.EntityModel.Implementations { internal class NamespaceMarker { } }
namespace Crestron.DeviceDrivers.SDK.EntityModel.Data { internal class NamespaceMarker { } }
namespace Crestron.DeviceDrivers.SDK.Utilities { internal class NamespaceMarker { } }
namespace Crestron.DeviceDrivers.SDK.Attributes { internal class NamespaceMarker { } }
namespace Crestron.DeviceDrivers.SDK.Property { internal class NamespaceMarker { } }
namespace Crestron.DeviceDrivers.SDK.Requests { internal class NamespaceMarker { } }
namespace Crestron.DeviceDrivers.SDK.Sync { internal class NamespaceMarker { } }
