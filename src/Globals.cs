/*
 * Shared font size constants, from SmallFontSize up to LargeFontSize.
 */
namespace BrariRa.Pong
{
    public static class Globals
    {
        public const float RegularFontSize = 0.06f;
        public const float LargeFontSize = 0.11f;
        public const float SmallFontSize = 0.04f;
    }
}
