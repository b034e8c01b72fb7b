/*
 * Plain data classes with only auto-properties and no behavior. A trigger list holds triggers;
 * each trigger has a type, number, name, description, trigger text, a list of condition objects
 * that each carry text, and a list of action objects that have no members. Separate classes hold a
 * trigger number, variable and condition flag, and release-all action, groups and fade values.
 */
using System;
using System.Collections.Generic;

namespace SOLNOTEC.Device.Pharos
{
    public class PharosJSONgetTriggers
    {
        public List<PharosJSONgetTrigger> triggers { get; set; }
    }
    public class PharosJSOHgetTriggersC
    {
        public String text { get; set; }
    }
    public class PharosJSONgetTriggersA
    {

    }
    public class PharosJSONgetTrigger
    {
        public String type { get; set; }
        public int num { get; set; }
        public String name { get; set; }
        public String description { get; set; }
        public String trigger_text { get; set; }
        public List<PharosJSOHgetTriggersC> conditions { get; set; }
        public List<PharosJSONgetTriggersA> actions { get; set; }
    }
    public class PharosJSONpostTrigger
    {
        public int num { get; set; }
        public String var { get; set; }
        public bool conditions { get; set; }
    }
    public class PharosJSONreleaseAll
    {
        public String action { get; set; }
        public String groups { get; set; }
        public float fade { get; set; }
    }
    public class PharosJSONResponse
    {
    }
}
