/*
 * Outlet state inside a csdPreset: its position and whether it is active.
 */
namespace SOLNOTEC.Device.UbyBelratia
{
    public class csdOutlet
    {
        public int position { get; set; }
        public bool active { get; set; }
    }
}
