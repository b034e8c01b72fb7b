/*
 * Maps Kasa model strings to a KasaModel holding the device category and, for some bulbs, two
 * extra numbers. Each key is a model name followed by an opening parenthesis and a region code,
 * with no closing bracket, so a full model string such as "HS100(US)" matches by prefix. getModel
 * scans the whole table and returns the first entry whose key starts the given string, or null
 * when nothing matches.
 */
#region using

using System;

#endregion

namespace SOLNOTEC.Device
{
    public static class KasaModels
    {
        /// <summary>
        /// No key is a prefix of another key, so any input matches at most one entry, and the
        /// dictionary's enumeration order cannot change the result. For example, "KL60(UN)" starts
        /// only with "KL60(UN", which gives a smartlight with 2500 and 9000.
        /// </summary>
        private static readonly System.Collections.Generic.Dictionary<string, KasaModel> _models =
            new System.Collections.Generic.Dictionary<string, KasaModel>
            {
                {"HS100(US", new KasaModel("HS100(US", KasaModelType.smartplug)},
                {"HS100(UK", new KasaModel("HS100(UK", KasaModelType.smartplug)},
                {"HS100(AU", new KasaModel("HS100(AU", KasaModelType.smartplug)},
                {"HS103(US", new KasaModel("HS103(US", KasaModelType.smartplug)},
                {"HS103(AU", new KasaModel("HS103(AU", KasaModelType.smartplug)},
                {"HS105(US", new KasaModel("HS105(US", KasaModelType.smartplug)},
                {"HS105(AU", new KasaModel("HS105(AU", KasaModelType.smartplug)},
                {"HS107(US", new KasaModel("HS107(US", KasaModelType.smartplug)},
                {"HS107(AU", new KasaModel("HS107(AU", KasaModelType.smartplug)},
                {"HS200(US", new KasaModel("HS200(US", KasaModelType.smartplug)},
                {"HS200(UK", new KasaModel("HS200(UK", KasaModelType.smartplug)},
                {"HS200(AU", new KasaModel("HS200(AU", KasaModelType.smartplug)},
                {"HS200(EU", new KasaModel("HS200(EU", KasaModelType.smartswitch)},
                {"HS210(US", new KasaModel("HS210(US", KasaModelType.smartswitch)},
                {"HS210(AU", new KasaModel("HS210(AU", KasaModelType.smartswitch)},
                {"HS220(US", new KasaModel("HS220(US", KasaModelType.smartdimmer)},
                {"HS220(AU", new KasaModel("HS220(AU", KasaModelType.smartswitch)},
                {"HS220(UK", new KasaModel("HS220(UK", KasaModelType.smartswitch)},
                {"HS220(JP", new KasaModel("HS220(JP", KasaModelType.smartswitch)},
                {"KB100(US", new KasaModel("KB100(US", KasaModelType.smartlight)},
                {"KB130(US", new KasaModel("KB130(US", KasaModelType.smartlight)},
                {"KL50(US", new KasaModel("KL50(US", KasaModelType.smartlight, 2700, 5000)},
                {"KL60(US", new KasaModel("KL60(US", KasaModelType.smartlight, 2500, 9000)},
                {"KL60(UN", new KasaModel("KL60(UN", KasaModelType.smartlight, 2500, 9000)},
                {"KL90(US", new KasaModel("KL90(US", KasaModelType.smartlight, 2500, 6500)},
                {"LB130(US", new KasaModel("LB130(US", KasaModelType.smartlight, 2700, 6500)},
                {"LB100(US", new KasaModel("LB100(US", KasaModelType.smartlight, 2500, 9000)},
                {"LB110(US", new KasaModel("LB110(US", KasaModelType.smartlight, 2500, 9000)},
                {"KL400L5(US", new KasaModel("KL400L5(US", KasaModelType.smartlightstrip)},
                {"KL420L5(US", new KasaModel("KL420L5(US", KasaModelType.smartlightstrip)},
                {"KP405(US", new KasaModel("KP405(US", KasaModelType.smartlightstrip)}
            };

        /// <summary>
        /// The lookup scans the table instead of indexing the dictionary, because the argument is
        /// longer than the stored key and only its start must match. A null key throws at
        /// StartsWith, while an empty string matches no key and returns null.
        /// </summary>
        public static KasaModel getModel(string key)
        {
            foreach (var model in _models)
                if (key.StartsWith(model.Key))
                    return model.Value;
            // Callers must handle null for any model string whose prefix is not in the table.
            return null;
        }
    }
}
