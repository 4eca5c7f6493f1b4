using System;
using System.Globalization;
using Evbetro.Data;

namespace Evbetro.Converter
{
    /// <summary>
    /// Classe responsabile della conversione da Celsius alla unita' di misura presente nalla configurazione
    /// </summary>
    public class CelsiusToUMConverter
    {
        /// <summary>
        /// UM di default
        /// </summary>
        TemperatureUMType umDefault;

        private static CelsiusToUMConverter _Instance;

        /// <summary>
        /// The unit is fixed here from the saved preference. Any mnUM value other than the two
        /// systems listed leaves umDefault at the zero value of TemperatureUMType.
        /// </summary>
        public CelsiusToUMConverter()
        {
            switch ((UmSystemType)Globals.ApplicationPreference.mnUM)
            {
                case UmSystemType.MetricSystem:
                    umDefault = TemperatureUMType.Celsius;
                    break;
                case UmSystemType.ImperialSystem:
                    umDefault = TemperatureUMType.Fahrenheit;
                    break;
            }
        }

        /// <summary>
        /// Restituisce una istanza di questa classe
        /// </summary>
        public static CelsiusToUMConverter Instance
        {
            // Built lazily and cached, so later preference changes are not seen until Reset is
            // called.
            get
            {
                if (_Instance == null)
                    _Instance = new CelsiusToUMConverter();

                return _Instance;
            }
        }

        /// <summary>
        /// Resetta la classe
        /// </summary>
        public static void Reset()
        {
            // The next read of Instance builds a fresh converter from the current preference.
            _Instance = null;
        }

        public object Convert(object value, object parameter = null)
        {
            // A null value returns "0" and skips the format entirely.
            string converted = "0";

            if (value != null)
            {
                // Prendo il formato passato come parametro, oppure quello di default.
                string format;
                if (parameter != null)
                    format = parameter.ToString();
                else
                    format = "N1"; // Formato Numerico, una cifra decimale di precisione.

                // Leggo il valore e ridefinisco il separatore decimale
                float number = System.Convert.ToSingle(value.ToString().Replace(".", CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator));

                // Converto nella unita' di misura di default
                switch (umDefault)
                {
                    case TemperatureUMType.Celsius:
                        // The format applies after any conversion and uses the current culture.
                        // With the default "N1", 21.53 shows as 21.5.
                        converted = number.ToString(format);
                        break;
                    case TemperatureUMType.Fahrenheit:
                        converted = TemperatureConverter.CelsiusToFahrenheit(number).ToString(format);
                        break;
                    default:
                        {
                            // Reached when umDefault matches neither unit.
                            throw new FormatException("umDefault non corretta.");
                        }
                }
            }
            return converted;
        }

        /// <summary>
        /// Returns a float in Celsius. Null or empty text gives 0, and text that float.Parse cannot
        /// read throws.
        /// </summary>
        public object ConvertBack(object value, string parameter = null)
        {
            float converted = 0;

            // Leggo il valore convertendolo in stringa
            string strTemperature = System.Convert.ToString(value);

            // Verifico che il valore non sia stringa vuota
            if (!string.IsNullOrEmpty(strTemperature))
            {
                switch (umDefault)
                {
                    case TemperatureUMType.Celsius:
                        converted = float.Parse(strTemperature);
                        break;
                    case TemperatureUMType.Fahrenheit:
                        converted = TemperatureConverter.FahrenheitToCelsius(float.Parse(strTemperature));
                        break;
                    default:
                        {
                            throw new FormatException("umDefault non corretta.");
                        }
                }
            }

            return converted;
        }
    }
}
