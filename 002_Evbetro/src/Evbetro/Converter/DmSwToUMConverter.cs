/*
 * Formats depths held in decimetres of sea water for display in the unit system chosen by the
 * application preference, and parses display text back to decimetres. The constructor fixes
 * umDefault once from Globals.ApplicationPreference.mnUM. Because Instance caches one object, a
 * changed preference only takes effect after Reset drops the cached instance and the next Instance
 * call builds a new one. Convert and ConvertBack both switch on umDefault and throw
 * FormatException for a unit they do not handle.
 */
using System;
using System.Globalization;
using Evbetro.Algo.Converter;
using Evbetro.Data;

namespace Evbetro.Converter
{
    /// <summary>
    /// Classe responsabile della conversione da Dm SW alla unita' di misura presente nalla configurazione
    /// </summary>
    public class DmSwToUMConverter
    {
        private static DmSwToUMConverter _Instance;

        /// <summary>
        /// UM di default
        /// </summary>
        DepthUMType umDefault = DepthUMType.MtSw;

        /// <summary>
        /// Metres stay the unit when mnUM matches neither system, since the switch below has no
        /// default.
        /// </summary>
        public DmSwToUMConverter()
        {
            switch ((UmSystemType)Globals.ApplicationPreference.mnUM)
            {
                case UmSystemType.MetricSystem:
                    umDefault = DepthUMType.MtSw;
                    break;
                case UmSystemType.ImperialSystem:
                    umDefault = DepthUMType.FootSw;
                    break;
            }
        }

        /// <summary>
        /// Restituisce una istanza di questa classe
        /// </summary>
        public static DmSwToUMConverter Instance
        {
            get
            {
                if (_Instance == null)
                    _Instance = new DmSwToUMConverter();

                return _Instance;
            }
        }

        /// <summary>
        /// Resetta la classe
        /// </summary>
        public static void Reset()
        {
            _Instance = null;
        }

        public object Convert(object value, object parameter = null)
        {
            string converted = "0";

            if (value != null)
            {
                string format;
                if (parameter != null)
                    format = System.Convert.ToString(parameter);
                else
                {
                    // With no format passed, the unit picks one: "N0" shows metres with no
                    // decimals, and "0" shows feet as a plain integer with no group separators.
                    switch (umDefault)
                    {
                        case DepthUMType.DmSw:
                            format = "D";
                            break;
                        case DepthUMType.MtSw:
                            format = "N0";
                            break;
                        case DepthUMType.FootSw:
                            format = "0";
                            break;
                        default:
                            {
                                throw new FormatException("umDefault non corretta.");
                            }
                    }
                }

                // Prendo il valore, lo converto a float sostituendo un'eventuale virgola con un punto.
                float number = System.Convert.ToSingle(value.ToString().Replace(",", "."), CultureInfo.InvariantCulture);
                // Commas were turned into points and the text parsed with the invariant culture,
                // so "125,4" and "125.4" both give 125.4 whatever the current culture.
                switch (umDefault)
                {
                    case DepthUMType.DmSw:
                        converted = number.ToString(format);
                        break;
                    case DepthUMType.MtSw:
                        // The depth reaches DepthConverter as the nearest whole decimetre.
                        converted = DepthConverter.DmSWToMtSw((int)Math.Round(number)).ToString(format);
                        break;
                    // As in the metric case, the value is first rounded to whole decimetres, e.g.
                    // 125.6 becomes 126 before DmSWToFootSw converts it.
                    case DepthUMType.FootSw:
                        converted = DepthConverter.DmSWToFootSw((int)Math.Round(number)).ToString(format);
                        break;

                    default:
                        {
                            throw new FormatException("umDefault non corretta.");
                        }
                }
            }

            return converted;
        }

        public object ConvertBack(object value, object parameter)
        {
            // Null or empty input leaves the result at 0. Here float.Parse and int.Parse use the
            // current culture, unlike the invariant parsing in Convert.
            int converted = 0;

            // Leggo il valore convertendolo in stringa
            string strDepth = System.Convert.ToString(value);

            // Verifico che il valore non sia stringa vuota
            if (!string.IsNullOrEmpty(strDepth))
            {
                switch (umDefault)
                {
                    case DepthUMType.DmSw:
                        converted = int.Parse(strDepth);
                        break;
                    case DepthUMType.MtSw:
                        // Metres times 10 give decimetres, and the cast truncates toward zero:
                        // "12.37" gives 123.7 and becomes 123.
                        converted = (int)(float.Parse(strDepth) * 10f);
                        break;
                    case DepthUMType.FootSw:
                        // Feet become metres through the 0.3048 factor and then decimetres, again
                        // truncated: "10" gives 30.48 and becomes 30.
                        converted = (int)(float.Parse(strDepth) * 0.3048f * 10f);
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
