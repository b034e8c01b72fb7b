namespace SOLNOTEC.SDK.Extension
{
    public class Commands
    {
        public int Index { get; set; }

        /// <summary>
        /// Strings start empty, not null.
        /// </summary>
        public string Command { get; set; } = string.Empty;
        public string Icon { get; set; } = string.Empty;
        public string URL { get; set; } = string.Empty;
        public string Payload { get; set; } = string.Empty;

        public bool Display { get; set; }
        public bool Error { get; set; }

        public override string ToString()
        {
            // Index and Payload are left out of this text.
            return $"Command: {Command}, Icon: {Icon}, URL: {URL}, Display: {Display}, Error: {Error}";
        }
    }
}
