/*
 * Maps device model strings to KasaModel records, each holding a KasaModelType and two numbers,
 * using a fixed static table and a prefix lookup over it. getModel is the only way to read the
 * table; it returns the entry whose key starts the given string, or null when no key does.
 */
using System.Collections.Generic;

namespace SOLNOTEC.Device
{
    public static class KasaModels
    {
        /// <summary>
        /// Built once at type initialization; a duplicate key in this initializer makes Add throw,
        /// and the type then fails to load. Each entry's key repeats its model name. The two
        /// numbers are 0 for every plug, switch, dimmer and strip, and also for some lights.
        /// </summary>
        private static readonly Dictionary<string, KasaModel> _models = new Dictionary<string, KasaModel>
        {
            {"HS100(US)",new KasaModel("HS100(US)",KasaModelType.smartplug,0,0)},
            {"HS110(US)",new KasaModel("HS110(US)",KasaModelType.smartplug,0,0)},
            {"MODEL-PLUG-01", new KasaModel("MODEL-PLUG-01", KasaModelType.smartplug,0,0)},
            {"HS120(US)", new KasaModel("HS120(US)", KasaModelType.smartplug,0,0)},
            // As in 033's catalogue of the same library.
            {"HS103(US)", new KasaModel("HS103(US)", KasaModelType.smartplug,0,0)},
            // A power strip: a plug whose children are its outlets (onDiscoverPlug makes one outlet per child).
            {"KP303(US)", new KasaModel("KP303(US)", KasaModelType.smartplug,0,0)},
            {"EP10(US)", new KasaModel("EP10(US)", KasaModelType.smartplug,0,0)},
            {"KP115(US)", new KasaModel("KP115(US)", KasaModelType.smartplug,0,0)},
            {"MODEL-PLUG-02", new KasaModel("MODEL-PLUG-02", KasaModelType.smartplug,0,0)},
            {"MODEL-PLUG-03", new KasaModel("MODEL-PLUG-03", KasaModelType.smartplug,0,0)},
            {"MODEL-PLUG-04", new KasaModel("MODEL-PLUG-04", KasaModelType.smartplug,0,0)},
            {"MODEL-PLUG-05", new KasaModel("MODEL-PLUG-05", KasaModelType.smartplug,0,0)},
            {"MODEL-PLUG-06", new KasaModel("MODEL-PLUG-06", KasaModelType.smartplug,0,0)},
            {"MODEL-PLUG-07", new KasaModel("MODEL-PLUG-07", KasaModelType.smartplug,0,0)},
            {"HS200(US)", new KasaModel("HS200(US)", KasaModelType.smartswitch,0,0)},
            {"HS220(US)", new KasaModel("HS220(US)", KasaModelType.smartdimmer,0,0)},
            {"KB130(US)", new KasaModel("KB130(US)", KasaModelType.smartswitch,0,0)},
            {"ES20M(US)", new KasaModel("ES20M(US)", KasaModelType.smartswitch,0,0)},
            {"EP25(US)", new KasaModel("EP25(US)", KasaModelType.smartdimmer,0,0)},         
            {"EP40(US)", new KasaModel("EP40(US)", KasaModelType.smartswitch,0,0)},
            {"KP100(US)", new KasaModel("KP100(US)", KasaModelType.smartswitch,0,0)},
            {"KP105(US)", new KasaModel("KP105(US)", KasaModelType.smartswitch,0,0)},
            {"KP400(US)", new KasaModel("KP400(US)", KasaModelType.smartdimmer,0,0)},
            {"KP401(US)", new KasaModel("KP401(US)", KasaModelType.smartswitch,0,0)},
            {"HS103(AU)", new KasaModel("HS103(AU)", KasaModelType.smartlight,0,0)},
            {"HS110(AU)", new KasaModel("HS110(AU)", KasaModelType.smartlight,0,0)},
            {"MODEL-LIGHT-01", new KasaModel("MODEL-LIGHT-01", KasaModelType.smartlight,2700,5000)},
            {"KL130(US)", new KasaModel("KL130(US)", KasaModelType.smartlight,2500,9000)},
            {"KL120(US)", new KasaModel("KL120(US)", KasaModelType.smartlight,2500,9000)},
            {"KL110(US)", new KasaModel("KL110(US)", KasaModelType.smartlight,2500,6500)},
            {"KL100(US)", new KasaModel("KL100(US)", KasaModelType.smartlight,0,0)},
            {"KL50(US)", new KasaModel("KL50(US)", KasaModelType.smartlight,2700,6500)},
            {"KL60(US)", new KasaModel("KL60(US)", KasaModelType.smartlight,2500,9000)},
            {"KL20(US)", new KasaModel("KL20(US)", KasaModelType.smartlight,2500,9000)},
            {"KL400(US)", new KasaModel("KL400(US)", KasaModelType.smartlightstrip,0,0)},
            {"KL420(US)", new KasaModel("KL420(US)", KasaModelType.smartlightstrip,0,0)},
            {"KL430(US)", new KasaModel("KL430(US)", KasaModelType.smartlightstrip,0,0)},
        };

        /// <summary>
        /// Example: "KL130(US) v2" starts with "KL130(US)" and returns that entry, while "HS100"
        /// alone is shorter than "HS100(US)" and returns null. A null key throws
        /// NullReferenceException at the StartsWith call.
        /// </summary>
        public static KasaModel getModel(string key)
        {
            foreach(var kv in _models)
            {
                // A linear scan rather than a dictionary lookup, so text after the key still
                // matches. No key here is a prefix of another, so at most one entry can match and
                // the dictionary's unspecified enumeration order does not matter. A new key that
                // prefixes an existing one would make the result depend on that order.
                // StartsWith(string) compares using the current culture.
                if(key.StartsWith(kv.Key))
                    return kv.Value;    
            }
            // No default model is supplied, so an unknown model string reaches the caller as null.
            return null;
        }
    }
}
