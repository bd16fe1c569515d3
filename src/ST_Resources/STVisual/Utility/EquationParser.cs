using System.Globalization;

namespace STVisual.Utility
{
    public static class EquationParser
    {
        /// <summary>
        /// Gets the integer that the text gives
        /// </summary>
        public static int GetInt(string text)
        {
            // Only a plain integer parses; any other text throws FormatException.
            return int.Parse(text, CultureInfo.InvariantCulture);
        }
    }
}
