/*
 * Simple holder for a toggle's on/off state, a numeric units value and a feedback flag.
 */
namespace SOLNOTEC.SDK.Extension
{
    public class toggle
    {
       public toggle()
        {
        }

        public bool state
        {
            get; set;
        }
        public long units
        {
            get; set;
        }
        public bool feedback
        {
            get; set;
        }
    }
}
