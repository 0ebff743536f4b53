/*
 * Converts Celsius and Fahrenheit readings, with separate conversions for temperature differences.
 */
namespace OvenMonitor.Tools
{
    public class Temperature
    {
        public enum Unit
        {
            Celsius = 0,
            Fahrenheit
        }
        public static double convertToFahrenheit(double aCValue)
        {
            return 9 * aCValue / 5 + 32;
        }

        /// <summary>
        /// A difference skips the 32 offset, so a rise of 10 °C is 18 °F, whereas a reading of 10
        /// °C is 50 °F.
        /// </summary>
        public static double convertDiffToFahrenheit(double aCValue)
        {
            return 9 * aCValue / 5;
        }

        public static double convertToCelsius(double aFValue)
        {
            return (aFValue - 32) * 5 / 9;
        }

        public static double convertDiffToCelsius(double aFValue)
        {
            return aFValue * 5 / 9;
        }

    }
}
