/*
 * Outlet entry used by gsRoot and gsPreset; unlike csdOutlet, it carries icon_index.
 */
namespace SOLNOTEC.Device.UbyBelratia
{
    public class gsOutlet
    {
        public bool active { get; set; }
        public int icon_index { get; set; }
        public int position { get; set; }
    }
}
