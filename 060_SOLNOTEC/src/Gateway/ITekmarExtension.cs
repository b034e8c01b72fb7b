namespace SOLNOTEC.Gateway
{
  /// <summary>
  /// Called by the gateway when a device reports a change, a temperature or a demand.
  /// </summary>
  public interface ITekmarExtension : IPlatformExtension
  {
    void onTekmarUpdate();
    void onTekmarTemperature();
    void onTekmarDemand();
  }
}
