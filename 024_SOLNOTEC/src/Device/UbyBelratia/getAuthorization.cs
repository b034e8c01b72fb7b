/*
 * Binds a JSON object that has a single auth string field.
 */
namespace SOLNOTEC.Device.UbyBelratia
{
    public class getAuthorization
    {
        public string auth { get; set; }
    }
}
