// The hidden-string lookup ShowerExtension and pssTrigger call (`using static t`, `using static x`): its table is not in
// the code. cj decodes nothing: it hands back the key as text, so the attribute, command and property names are those
// numbers, and the texts that would be shown are numbers too.
namespace SOLNOTEC.Extensions
{
    public static class t
    {
        public static string cj(int key)
        {
            return key.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }
    }

    public static class x
    {
    }
}
