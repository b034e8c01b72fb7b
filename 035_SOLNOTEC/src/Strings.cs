namespace SOLNOTEC.SDK.Extension
{
    /// <summary>
    /// The table the extension looks its hidden strings up in (ids of its settings, properties, actions and events, and
    /// its texts). No copy of it stands anywhere; it decodes nothing: each entry hands back its own name as text, and an
    /// entry the extension formats with a slot number or a value keeps a place for it ("{0}"), so the twenty slots stay
    /// twenty different ids. What needs the hidden values themselves cannot reach its result (README, part 035).
    /// </summary>
    internal static class Strings
    {
        internal static string driverCode0 => nameof(driverCode0);
        internal static string driverCode1 => nameof(driverCode1);
        internal static string driverCode2 => nameof(driverCode2);
        internal static string driverCode3 => nameof(driverCode3);
        internal static string driverCode4 => nameof(driverCode4);
        internal static string step0 => nameof(step0);
        internal static string config1 => nameof(config1);
        internal static string config2 => nameof(config2);
        internal static string config3 => nameof(config3);
        internal static string config4 => nameof(config4);
        internal static string config5 => nameof(config5) + "{0}";
        internal static string config5a => nameof(config5a) + "{0}";
        internal static string config5b => nameof(config5b) + "{0}";
        internal static string config5c => nameof(config5c) + "{0}";
        internal static string config8 => nameof(config8);
        internal static string config9 => nameof(config9);
        internal static string configBool => nameof(configBool) + "{0}";
        internal static string properties1 => nameof(properties1) + "{0}";
        internal static string properties2 => nameof(properties2) + "{0}";
        internal static string properties3 => nameof(properties3) + "{0}";
        internal static string properties4 => nameof(properties4);
        internal static string properties5 => nameof(properties5);
        internal static string properties6 => nameof(properties6);
        internal static string properties7 => nameof(properties7);
        internal static string properties9 => nameof(properties9);
        internal static string actions0 => nameof(actions0);
        internal static string actions2 => nameof(actions2);
        internal static string actions3 => nameof(actions3);
        internal static string actions4 => nameof(actions4);
        internal static string actions7 => nameof(actions7);
        internal static string actions15 => nameof(actions15);
        internal static string actions16 => nameof(actions16);
        internal static string actions17 => nameof(actions17) + "{0}";
        internal static string events0 => nameof(events0);
        internal static string events1 => nameof(events1);
        internal static string events2 => nameof(events2);
        internal static string events3 => nameof(events3);
        internal static string console0 => nameof(console0) + " {0} {1} {2}";
        internal static string console1 => nameof(console1) + " {0} {1} {2}";
        internal static string console3 => nameof(console3) + " {0} {1} {2} {3}";
        internal static string console5 => nameof(console5) + " {0} {1} {2}";
        internal static string exception23 => nameof(exception23);
        internal static string exception24 => nameof(exception24);
        internal static string exception26 => nameof(exception26);
        internal static string exception29 => nameof(exception29);
        internal static string exception30 => nameof(exception30);
        internal static string exception31 => nameof(exception31);
        internal static string onInit1 => nameof(onInit1);
        internal static string onUpdate1 => nameof(onUpdate1);
        internal static string onUpdate2 => nameof(onUpdate2);
    }

    /// <summary>
    /// The SDK's static side as the extension names it: only its hidden strings table (the configuration version the
    /// extension requires), handing back its names as <see cref="Strings"/> does.
    /// </summary>
    internal static class CPLLCSDK
    {
        internal static class Strings
        {
            internal static string version2 => nameof(version2);
        }
    }
}
