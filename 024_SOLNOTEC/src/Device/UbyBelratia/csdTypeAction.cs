/*
 * JSON message pairing a type string with a csdAction payload.
 */
namespace SOLNOTEC.Device.UbyBelratia
{
    public class csdTypeAction
    {
        public string type { get; set; }
        public csdAction data { get; set; }
    }
}
