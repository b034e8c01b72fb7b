/*
 * Carries a single string, socket_id, which stays null until it is assigned; nothing here checks
 * its format.
 */
namespace SOLNOTEC.Device.UbyBelratia
{
    public class psSocket
    {
        // Private fields ---------------------------------------------------------------------
        private string _socketId;

        // Public properties ---------------------------------------------------------------------
        public string socket_id { get { return this._socketId; } set { this._socketId = value; } }
    }
}
