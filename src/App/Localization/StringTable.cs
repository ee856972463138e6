using System.Globalization;

namespace App.Localization
{
    // Stand-in for the program's hidden string table. It decodes nothing and holds none of the
    // hidden strings: it returns the index as its decimal text, so Localizer.Translate finds no
    // resource and falls back to its key.
    internal static class StringTable
    {
        public static string cc0a6723eeb301596d90563a72b47e2f8(int index)
        {
            return index.ToString(CultureInfo.InvariantCulture);
        }
    }
}
