/*
 * Binds only a JSON object's type string; any other fields are ignored.
 */
namespace SOLNOTEC.Device.UbyBelratia
{
    public class csdType
    {
        public string type { get; set; }
    }
}
