namespace Evbetro.Converter
{
    public static class TemperatureConverter
    {
        /// <summary>
        /// Converte una temperatura da [°C] a [°F]
        /// </summary>
        public static float CelsiusToFahrenheit(float celsius)
        {
            return celsius * 9f / 5f + 32f;
        }

        /// <summary>
        /// Converte una temperatura da [°F] a [°C]
        /// </summary>
        public static float FahrenheitToCelsius(float fahrenheit)
        {
            return (fahrenheit - 32f) * 5f / 9f;
        }
    }
}
