/*
 * Temperature units, the two scales that TemperatureConverter converts between.
 */
namespace Evbetro.Converter
{
    public enum TemperatureUMType
    {
        Celsius,
        Fahrenheit
    }
}
