// Stand-in for Crestron's SDK (Crestron.RAD.Common.Enums and result codes). The parts spell members
// differently from file to file; each spelling a part uses is carried here.
namespace Crestron.RAD.Common.Enums
{
    public enum UserAttributeType
    {
        Advanced, BOOLEAN, Boolean, CONNECTION_DATA, CheckBox, ControlSystemTextInput, Custom, DRIVER_SETTING, Dealer,
        DependencyNotification, DescriptionTextBlock, Display, FILE_BROWSER, Full, General, GetSet, HyperLink, Hyperlink,
        Info, Information, Informational, InputMaskedTextBox, Instruction, Integer, LABEL, Label, LaunchUrl, License, Link,
        LinkAttribute, Main, NameValue, Number, Numeric, OpenLink, Other, Property, STRING, SettingGroup, SimpleText,
        SimpleTextbox, Str, String, StringAttribute, StringEdit, StringList, Strings, TCPIP, Text, TextBox,
        TransparentTextBox, URI, Uint16, Url
    }

    public enum UserAttributeRequiredForConnectionType
    {
        After, All, Always, Any, Before, Both, CREATE, ClientCanSet, Cloud, ConnectDisconnect, Connected, Connection,
        Device, Disconnected, Driver, EachConnection, Initial, JoinNumber, NONE, Never, None, NotRequired, ON_CONNECT,
        ON_UI_LOAD, Option, Optional, OptionalField, Partial, ProgrammingOnly, REQUIRED_FOR_DEVICE_ADDITION_THROUGH_SCRIPT,
        Required, Serial, True, UserDefined, Yes
    }

    public enum UserAttributeDataType
    {
        BOOL, BOOLEAN, Bool, Boolean, BooleanType, ICON, Int, Int16, Integer, Number, Numeric, Password, PositiveInteger,
        STRING, String, String2, StringLiteral, Text, UINT, UInt16, UShort, Unsigned, UnsignedInteger, Ushort
    }

    public enum DevicePropertyType
    {
        BOOLEAN, Bool, Boolean, DataBool, Display, Double, DoubleWithHardLimits, Feedback, Int, Int16, Int32, Integer,
        IsVisible, List, MetaData, Number, Object, ObjectString, RangeInt, ReadOnly, STRING, SatisfactionLevel, Short,
        String, StringValue, Temperature, Text, USHORT, UShort, UnsignedInt
    }

    public enum Unit
    {
        Celcius, Celsius, Custom, Fahrenheit, NONE, NoUnits, None, Number, PERCENTAGE, Percent, Percentage, Seconds, Time
    }
}

namespace Crestron.RAD.Common.Interfaces.ExtensionDevice
{
    public enum OperationResultCode
    {
        Success, Successful, Succeed, Succeeded, SUCCESS, OK, Ok, Passed,
        Error, ERROR, ExecutionError, Failure, Fail, FAIL, Failed, OperationFailed, Failed_LicenseExpired, AccessDenied
    }

    public interface IOperationResult
    {
        OperationResultCode Result { get; }
        string Message { get; }
    }

    public interface IPropertyValue
    {
        string Key { get; }
        object ObjectValue { get; }
        object Value { get; set; }
    }
}
