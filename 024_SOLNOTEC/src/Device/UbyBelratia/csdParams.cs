/*
 * Parameters of a csdAction, which carry only a preset number.
 */
namespace SOLNOTEC.Device.UbyBelratia
{
    public class csdParams
    {
        public int preset { get; set; }
    }
}
