// The platform base's internal members (its configuration, licence and pairing state) are what a platform built on it
// in another part uses: 031's Home Assistant platform derives from CPLLCSDKPlatform.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("031_SOLNOTEC")]
