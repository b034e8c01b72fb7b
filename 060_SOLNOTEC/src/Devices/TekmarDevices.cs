/*
 * Enumerations for the Tekmar protocol: device type codes, method identifiers, sentinel values,
 * modes, setback states and events, attribute bits, service kinds, demand and display kinds. The
 * platform gateway switches on tkmDevice to choose which extension to build for a device, and
 * passes tkmMode through when it changes a setpoint.
 */
using System;

namespace SOLNOTEC.Devices
{
  #region Tekmar Constants
  /// <summary>
  /// Each device code is a plain uint, so an incoming value can be cast straight to this type even
  /// when no member matches it.
  /// </summary>
  public enum tkmDevice : uint
  {
    // These are  all the "Tekmar Device Codes"
    sc161 = 101101,
    sc162 = 101102,
    th527 = 102301,
    th528 = 102302,
    th529 = 102303,
    th530 = 102304,
    th537 = 100102,
    th538 = 100103,
    th540 = 100101,
    th541 = 99301,
    th542 = 99302,
    th543 = 99401,
    th544 = 99203,
    th545 = 99202,
    th546 = 99201,
    th532 = 107201,
    th552 = 105103,
    th553 = 105102,
    th554 = 105101,
    th557 = 104401,
    sm654 = 105801,
    sm670 = 108401,
    sm671 = 108402,
    /// <summary>
    /// This is the largest uint, so it cannot clash with any listed code. The gateway's onChanged
    /// handler will not set up an extension while a device's Type is still this value.
    /// </summary>
    unknown = uint.MaxValue

  }

  /// <summary>
  /// These method identifiers are not in numeric order: the setpoint group and humidity entries
  /// fall between the values listed above them.
  /// </summary>
  public enum tkmMethods : ushort
  {
    NullMethod = 0,
    NetworkError = 0x107,//'THA_Network_Error
    ReportingEnabled = 0x10f,//'THA_Reporting_Enable
    OutdoorTemp = 0x117,//'THA_Outdoor_Temperature
    DeviceAttributes = 0x11f,//'THA_Device_Attributes
    ModeSetting = 0x127,//'THA_Mode_Setting
    ActiveDemand = 0x12f,//'THA_Active_Demand
    CurrentTemp = 0x137,//'THA_Temperature
    CurrentFloorTemp = 0x138,//'THA_Floor_Temperature
    HeatSetPoint = 0x13f,//'THA_Heat_Setpoint
    CoolSetPoint = 0x147,//'THA_Cool_Setpoint
    SlabSetPoint = 0x14f,//'THA_Slab_Setpoint
    FanPercent = 0x157,// 'THA_Fan_Percentage
    TakingAddress = 0x15f,//'THA_TakingAddress
    DeviceInventory = 0x167,//'THA_Device_Inventory
    SetbackEnabled = 0x16f,//'THA_Setback_Enable
    SetbackState = 0x177,//'THA_Setback_State
    SetbackEvents = 0x17f,//'THA_Setback_Event
    FirmwareRevision = 0x187,// 'THA_Firmware_Revision
    ProtocolVersion = 0x18f,//'THA_Protocol_Version
    DeviceType = 0x197,//'THA_Device_Type
    DeviceVersion = 0x19f,// 'THA_Device_Version
    DateTime = 0x1A7,//'THA_DateTime
    SetpointGroupEnabled = 0x13d,//'THA_SetpointGroup_Enable
    SetpointDevice = 0x13e,//'THA_SetpointGroup_Devices
    RelativeHumidity = 0x150,//'THA_Humidity_Inside_Setting 1
    HumidityMax = 0x151,//'THA_Humidity_Maximum
    HumidityMin = 0x152// 'THA_Humidity_Minimum
  }

  /// <summary>
  /// Each member is the largest value a field 8, 16 or 32 bits wide can hold.
  /// </summary>
  public enum tkmNA : uint
  {
    THA_NA_8 = byte.MaxValue,
    THA_NA_16 = ushort.MaxValue,
    THA_NA_32 = uint.MaxValue
  }

  public enum tkmUI : int
  {
    thermostat,
    setpoint,
    snowmelt
  }


  /// <summary>
  /// Mode setting from Telecontrol mode
  /// </summary>
  public enum tkmMode : byte
  {
    /// <summary>
    /// The values are not contiguous (Slab is 0x10 and Unknown is 0xFF), so code must not treat
    /// them as an index range.
    /// </summary>
    Off = 0x00,
    Heat = 0x01,
    Auto = 0x02,
    Cool = 0x03,
    Vent = 0x04,
    Emergency = 0x06,
    Slab = 0x10,
    Unknown = 0xFF
  }

  public enum tkmFanMode : byte
  {
    Auto = 0,
    On = 1
  }

  public enum tkmSBState : byte
  {
    wake,
    unocc_4,
    occ_4,
    sleep,
    occ_2,
    unocc_2,
    away,
    /// <summary>
    /// The implicit values run wake=0 through away=6, so the explicit 7 is the same value the next
    /// implicit member would get.
    /// </summary>
    tha_current = 7, // Current State.  Shown when THA_Setback_Enable is 0
    unknown = 0xFF
  }

  public enum tkmSBEvents : byte
  {
    zero,
    two,
    four
  }

  /// <summary>
  /// Each member is a distinct bit, so a device's attributes can be combined in one byte. For
  /// example, Heat | Cool gives 0x03.
  /// </summary>
  public enum tkmAttributes : byte
  {
    Heat = 0x01,
    Cool = 0x02,
    Slab = 0x04,
    FanPct = 0x08
  }

  public enum tkmType : int
  {
    General = 0,
    tRPC = 6
  }
  public enum tkmService : int
  {
    Update = 0,
    Request = 1,
    Report = 2,
    ResponseUpdate = 3,
    ResponseRequest = 4
  }


  /// <summary>
  /// Heat is 1 and Cool is 3, so the value 2 has no name in this enum.
  /// </summary>
  public enum tkmDemand : byte
  {
    None,
    Heat = 1,
    Cool = 3
  }
  public enum tkmDisplay
  {
    /// <summary>
    /// UnKnown is 0, so it is the value of an unset tkmDisplay.
    /// </summary>
    UnKnown,
    HVAC,
    Floor,
    Combo
  }


  #endregion

}
