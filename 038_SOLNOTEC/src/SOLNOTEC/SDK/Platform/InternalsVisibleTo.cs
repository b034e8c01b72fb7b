// The platform base's internal members (its configuration, licence and pairing state) are what the platforms built on
// it use: it is built in 041_SOLNOTECSDK, and 038's Sensibo and 031's Home Assistant platforms and tiles read them.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("031_SOLNOTEC")]
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("038_SOLNOTEC")]
