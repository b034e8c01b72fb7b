namespace SOLNOTEC.SDK.Extension {
  /// <summary>
  /// The texts the wildcard serial send tile shows for a malformed button and while disabled.
  /// </summary>
  public static class SOLNOTECTextConstant {
    public const string WildcardCommandError = "Command Error";
    public const string WildcardDisabled = "Disabled";
    public const string WildcardHandheldDisabled = "Handheld Disabled";
  }
}
