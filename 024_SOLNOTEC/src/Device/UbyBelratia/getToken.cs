/*
 * Reply of the auth call, whose token getToken stores as Token.
 */
namespace SOLNOTEC.Device.UbyBelratia
{
    public class getToken
    {
        public string token { get; set; }
    }
}
