/*
 * One entry of gsRoot.capabilities, which carries only its name.
 */
namespace SOLNOTEC.Device.UbyBelratia
{
    public class gsCapability
    {
        public string name { get; set; }
    }

}
