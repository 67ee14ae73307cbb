using CP201MCommunication;
using System;
using System.Globalization;

namespace CPLink
{
    internal static class Helper
    {
        /// <summary>
        /// The number in invariant culture, or the default when the text is not one.
        /// </summary>
        public static double TryParseDefault(string value, double defaultValue)
        {
            double result;
            return double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out result) ? result : defaultValue;
        }

        public static CommandEnum ToEnum(string name)
        {
            return (CommandEnum)Enum.Parse(typeof(CommandEnum), name);
        }
    }
}
