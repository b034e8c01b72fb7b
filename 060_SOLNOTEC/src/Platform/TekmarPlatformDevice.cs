using SOLNOTEC.Devices;
using SOLNOTEC.Gateway;

namespace SOLNOTEC.Platform
{
  /// <summary>
  /// What the gateway keeps of one zone the Tekmar 482 reported: its device, the tile made for it
  /// once its type is known, and whether that was tried (Handled).
  /// </summary>
  public class TekmarPlatformDevice
  {
    public TekmarDevice Device { get; set; }
    public ITekmarExtension Extension { get; set; }
    public bool Handled { get; set; }
  }
}
