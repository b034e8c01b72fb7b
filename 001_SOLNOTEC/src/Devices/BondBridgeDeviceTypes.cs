namespace SOLNOTEC.Devices{ 
    /// <summary>
    /// The kinds of device a bridge reports, from its type codes (CF, FP, MS, GX, LT, BD) in findDevices.
    /// </summary>
    public enum BondBridgeDeviceTypes{
        fan,
        fireplace,
        shades,
        device,
        light,
        bidet
    }
}
